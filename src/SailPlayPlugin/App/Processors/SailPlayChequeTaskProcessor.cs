using System;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using Resto.Front.Api.Data.Security;
using Serilog;
using Resto.Front.Api.Data.Orders;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Models;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SailPlayPlugin.App.Helpers;
using Resto.Front.Api.Data.Common;
using Awesome.Iiko.SailPlayClients.ResponceContent;

namespace SailPlayPlugin.App.Processors
{
	/// <summary> Процессор печати чеков фискализатором: добавляет в чек сведения программы лояльности </summary>
	public sealed class SailPlayChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
	{
		/// <summary>
		/// Первичен ли данный процессор
		/// </summary>
		public bool IsPrimary { get { return false; } }

		public SailPlayChequeTaskProcessor() { }

		/// <summary> Не удалять! Для использования ремоутинга </summary>
		public override object InitializeLifetimeService() { return null; }

		/// <summary> Обработчик метода, вызываемого непосредственно перед внесением денег в кассу </summary>
		/// <param name="device">Устройство</param>
		/// <param name="sumToPayIn">Сумма, вносимая в кассу</param>
		/// <param name="isCloseSession">Внесение в кассу происходит для закрытия сессии? (true - да; false - нет)</param>
		/// <param name="cashier">Ссылка на пользователя, выполняющего операцию</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager) { }

		/// <summary> Обработчик метода, вызываемого непосредственно перед изъятием денег из кассы </summary>
		/// <param name="device">Устройство</param>
		/// <param name="availableSum">Доступная для изъятия из кассы сумма</param>
		/// <param name="sumToPayOut">Сумма, изымаемая из кассы</param>
		/// <param name="isCloseSession">Изъятие из кассы происходит для закрытия сессии? (true - да; false - нет)</param>
		/// <param name="cashier">Ссылка на пользователя, выполняющего операцию</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager) { }

		public void AfterDoCheckAction(ChequeTask chequeTask, Resto.Front.Api.Data.Device.Results.PostResult result, ICashRegisterInfo device, IViewManager viewManager)
		{

		}

		/// <summary> Обработчик метода, вызываемого после внесения денег в кассу </summary>
		/// <param name="device">Устройство</param>
		/// <param name="sum">Сумма, вносимая в кассу</param>
		/// <param name="result">Результат выполнения операции фискализации</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void AfterPayIn(ICashRegisterInfo device, decimal sum, Resto.Front.Api.Data.Device.Results.PostResult result, IViewManager viewManager) { }

		/// <summary> Обработчик метода, вызываемого после изъятия денег из кассы </summary>
		/// <param name="device">Устройство</param>
		/// <param name="sum">Сумма, изымаемая из кассы</param>
		/// <param name="result">Результат выполнения операции фискализации</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void AfterPayOut(ICashRegisterInfo device, decimal sum, Resto.Front.Api.Data.Device.Results.PostResult result, IViewManager viewManager) { }

		/// <summary> Обработчик метода, вызываемого после печати X-отчета </summary>
		/// <param name="device">Устройство</param>
		/// <param name="result">Результат выполнения операции фискализации</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void AfterXReport(ICashRegisterInfo device, Resto.Front.Api.Data.Device.Results.PostResult result, IViewManager viewManager) { }

		/// <summary> Обработчик метода, вызываемого после печати Z-отчета </summary>
		/// <param name="device">Устройство</param>
		/// <param name="result">Результат выполнения операции фискализации</param>
		/// <param name="authUser">Пользователь, который указал свой PIN на фискализаторе</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void AfterZReport(ICashRegisterInfo device, Resto.Front.Api.Data.Device.Results.PostResult result, IUser authUser, IViewManager viewManager) { }

		/// <summary> Обработчик метода, вызываемого перед печатью X-отчета </summary>
		/// <param name="device">Устройство</param>
		/// <param name="authUser">Пользователь, который указал свой PIN на фискализаторе</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) { }

		/// <summary> Обработчик метода, вызываемого перед печатью Z-отчета </summary>
		/// <param name="device">Устройство</param>
		/// <param name="cashRest">Остаток денег в кассе на момент печати Z-отчета</param>
		/// <param name="authUser">Пользователь, который указал свой PIN на фискализаторе</param>
		/// <param name="viewManager">Менеджер представлений</param>
		public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager) { }

		/// <summary> Обработчик метода, вызываемого перед печатью чека фискализатором </summary>
		/// <param name="chequeTask">Печатаемый чек</param>
		/// <param name="device">Фискализатор</param>
		/// <param name="chequeExtensions">Вспомогательные данные для печати чеков</param>
		/// <param name="viewManager">Менеджер представлений</param>
		/// <returns>Результат метода</returns>
		public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
		{
			// Every exception below is logged, and an empty result is returned instead, so a
			// loyalty error never propagates out of the cheque handler.
			try
			{
				Log.Information("{MethodName} {@Device}", nameof(BeforeDoCheckAction), device);

				// With no order to look up, null is returned and nothing is added to the cheque.
				if (chequeTask == null || chequeTask.OrderId == null) { return null; }

				var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);

				// Root of the markup printed after the cheque. Each section below has its own try,
				// so a failure in one section still leaves the earlier sections in place.
				XElement afterCheque = new XElement("left");

				var calc = order.GetMarketingActionCalcData();
				// Without a successful loyalty calculation the whole block is skipped, including
				// gifts and check-in data.
				if (calc == null || calc.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
				{
					return null;
				}
				var pointsCount = order.GetSailPlayPointsCount();
				var discountPointsCount = order.GetSailPlayDiscountPointsCount();

				try
				{
					if (calc.Cart.TextBlocks.Any())
					{
						afterCheque.Add(new XElement("line"));
						afterCheque.Add(new XElement("left", CultureHelper.GetCultureString("string_more_about_order")));
						calc.Cart.TextBlocks.Select((text, index) => new { text, index })
						.ToList()
						.ForEach(item =>
						{
							afterCheque.Add(new XElement("left", item.text.Value));
							// Separates text blocks but puts nothing after the last one. With 3
							// blocks, "np" follows only the first and second.
							if (calc.Cart.TextBlocks.Count != item.index + 1)
							{
								afterCheque.Add(new XElement("np"));
							}
						});
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, ex.Message);
				}

				try
				{
					// Only product items the order flags as gifts. The query is deferred and is
					// evaluated once by Any and again by ToList.
					var gifts = order.Items
					.Where(item => item is IOrderProductItem)
					.Where(item => order.PositionIsGift(item.Id))
					.Select(item => item as IOrderProductItem);
					if (gifts.Any())
					{
						afterCheque.Add(new XElement("line"));
						afterCheque.Add(new XElement("left", CultureHelper.GetCultureString("string_gifts")));
						gifts.ToList().ForEach(item =>
						{
							// The leading space indents each gift under its heading.
							afterCheque.Add(new XElement("left", $" {item.Product.Name}"));
						});
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, ex.Message);
				}
				decimal total = 0;
				try
				{
					// Example: 50 written-off points plus a 120.5 promotion discount gives 170.5,
					// printed as "-170.50".
					total = discountPointsCount + pointsCount;
					// The section is printed only when at least one amount is positive. The total
					// line is also printed when only points were written off.
					if (total > 0)
					{
						afterCheque.Add(new XElement("line"));
						if (pointsCount > 0)
						{
							// Points are printed as they are, without two-decimal formatting, and
							// with a literal minus sign.
							afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_written_off_bonuses")), new XAttribute("right", $"-{pointsCount}")));
						}
						if (discountPointsCount > 0)
						{
							afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_promotion_discount")), new XAttribute("right", $"-{discountPointsCount:0.00}")));

							// Only positions whose price went down are listed. Example: Price 300
							// and NewPrice 250 print "-50.00".
							calc.Cart.Positions.Where(item => item.Price - item.NewPrice > 0).ToList().ForEach(item =>
							{
								var discount = item.Price - item.NewPrice;
								string productName = "";
								try
								{
									// If the SKU is not a Guid, or no product matches it, the
									// exception is logged and the line is printed with an empty
									// name.
									productName = PluginContext.Operations.GetAllProducts().FirstOrDefault(itemProduct => itemProduct.Id == Guid.Parse(item.Product.Sku)).Name;
								}
								catch (Exception ex)
								{
									Log.Error(ex, ex.Message);
								}
								afterCheque.Add(new XElement("pair", new XAttribute("left", $" {productName}"), new XAttribute("right", $"-{discount:0.00}")));
							});
						}
						afterCheque.Add(new XElement("line"));
						afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_total_discount")), new XAttribute("right", $"-{total:0.00}")));
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, ex.Message);
				}

				try
				{
					// Present only when a check-in was made for the order. Without one, the
					// balance section is omitted.
					CheckinData checkin = order.GetCheckinData();

					if (checkin != null)
					{
						afterCheque.Add(new XElement("line"));
						afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_bonuses_before_purchase")), new XAttribute("right", checkin.TotalPoints.ToString())));
						// Points accrued for this cart by the loyalty calculation.
						afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_accumulated_bonuses")), new XAttribute("right", calc.Cart.TotalPoints.ToString())));
						// The same written-off points as above, shown here without a minus sign.
						afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_written_off_bonuses")), new XAttribute("right", pointsCount.ToString())));
						afterCheque.Add(new XElement("line"));
						// Example: a balance of 200 before purchase, 50 written off and 30 accrued
						// gives 180.
						int totalPoints = checkin.TotalPoints - pointsCount + calc.Cart.TotalPoints;
						afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_bonus_after_purchase")), new XAttribute("right", totalPoints.ToString())));
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, ex.Message);
				}

				// All sections go out as one document printed after the cheque, even when the
				// markup is empty.
				BeforeDoCheckActionResult result = new BeforeDoCheckActionResult();
				result.AfterCheque = new List<Document>() { new Document() { Markup = afterCheque } };
				return result;
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message);
			}
			// Reached only after an exception. Unlike the early exits, it returns an empty result
			// rather than null.
			return new BeforeDoCheckActionResult();
		}

		/// <summary> Зарегистрировать обработчик печати чеков фискализатором </summary>
		/// <returns>IDisposable - что-то вроде хэндла на регистрацию обработчика, необходим для последующего снятия регистрации</returns>
		public static IDisposable Register()
		{
			// Stays null when registration fails, so callers must allow a null handle.
			IDisposable disposable = null;
			try
			{
				disposable = PluginContext.Operations.RegisterChequeTaskProcessor(new SailPlayChequeTaskProcessor());
				Serilog.Log.Information("{ProcessorName} was registered.", nameof(SailPlayChequeTaskProcessor));
			}
			catch (Resto.Front.Api.Exceptions.LicenseRestrictionException ex)
			{
				// A license restriction is logged with the processor name. Any other failure is
				// logged by its message only.
				Serilog.Log.Error(ex, "{ProcessorName} was not registered.", nameof(SailPlayChequeTaskProcessor));
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, ex.Message);
			}
			return disposable;
		}
	}
}
