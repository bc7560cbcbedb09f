/*
 * Handles SailPlay points and SailPlay discount, both recorded as external payments on an order.
 * The count methods sum the payments of the matching payment type on the order's current version
 * and return 0 when the order or the type is missing. AddSailPlayDiscount derives the discount
 * from the drop in SailPlay cart price. It queues the points and discount payments in one edit
 * session and submits them together. It then adds each gift product as its own priced gift
 * position.
 */
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Serilog;
using System;
using System.Linq;

namespace SailPlayPlugin.App.Extensions.Order
{
	public static class OrderPaymentsExtensions
	{
		public static int GetSailPlayPointsCount(this IOrder order)
		{
			order = order?.GetCurrentVersion();
			if (order == null)
				return 0;

			var paymentType = PluginContext.Operations.GetSailPlayPaymentType();

			if (paymentType == null)
				return 0;

			// The cast truncates the fractional part: payments of 10.5 and 2.3 sum to 12.8, which
			// is returned as 12.
			return (int)order
				.Payments
				.Where(item => item.Type.Id == paymentType.Id)
				.Sum(item => item.Sum);
		}

		public static decimal GetSailPlayDiscountPointsCount(this IOrder order)
		{
			order = order?.GetCurrentVersion();
			if (order == null)
				return 0;

			var paymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();

			if (paymentType == null)
				return 0;

			return order
				.Payments
				.Where(item => item.Type.Id == paymentType.Id)
				.Sum(item => item.Sum);
		}

		/// <summary>
		/// With the default of 0 points, no points payment is added and only the discount is
		/// applied.
		/// </summary>
		public static IOrder AddSailPlayDiscount(this IOrder order, decimal points = default, Resto.Front.Api.IOperationService operationService = null)
		{
			order = order?.GetCurrentVersion();

			if (order == null)
				return order;

			try
			{
				var marketingActionCalcData = order.GetMarketingActionCalcData();

				if (operationService == null)
					operationService = PluginContext.Operations;

				// Any status other than Ok, or missing calculation data, leaves the order
				// untouched.
				if (marketingActionCalcData != null && marketingActionCalcData.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
				{
					if (marketingActionCalcData.Cart == null)
						return order;

					if (marketingActionCalcData.Cart.Positions == null)
						return order;

					var oldPrice = marketingActionCalcData.Cart.Positions.Select(i => i.Price).Sum();
					var newPrice = marketingActionCalcData.Cart.Positions.Select(i => i.NewPrice).Sum();
					// Example: positions priced 100 and 50 with new prices 90 and 50 give a
					// discount of 150 - 140 = 10.
					var discount = oldPrice - newPrice;

					Log.Information("Old SailPlay cart price: {OldPrice}", oldPrice);
					Log.Information("New cart price from SailPlay: {NewPrice}", newPrice);
					Log.Information("Sum of points for substitution in receipt: {Points}", points);
					Log.Information("Estimated discount amount for substitution in receipt: {Discount}", discount);

					var editSession = operationService.CreateEditSession();

					// AddPoints and AddDiscount return the same order and swallow their own
					// errors, so one failing payment does not stop the other from being queued.
					order = order
						.AddPoints(points, editSession)
						.AddDiscount(discount, editSession);

					try
					{
						// An InvalidOperationException on submit is only logged, and gift items
						// are still added afterwards.
						editSession.SubmitChanges(operationService);
					}
					catch (InvalidOperationException ex)
					{
						Log.Information(ex.Message);
					}

					foreach (var gift in marketingActionCalcData.GetGifts())
					{
						try
						{
							// Each gift is submitted separately. A missing product is skipped with
							// a warning. Any other error reaches the outer catch, which stops the
							// remaining gifts.
							order = order.AddOrderProductGiftItem(operationService.GetProductById(gift.Sku), 1, gift.Price, operationService);
						}
						catch (EntityNotFoundException ex)
						{
							Log.Warning("When adding a gift item, no product was found with {ProductId}. Error: {ErrorMessage}", gift.Sku, ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message);
			}

			return order;
		}

		private static IOrder AddDiscount(this IOrder order, decimal discount, IEditSession editSession)
		{
			// A zero or negative discount, for example when the new cart price exceeds the old
			// one, adds no payment.
			if (discount > 0)
			{
				try
				{
					var paymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();

					// Each payment item gets a fresh GUID in CustomData.
					editSession.AddExternalPaymentItem(discount, false, new ExternalPaymentItemAdditionalData { CustomData = Guid.NewGuid().ToString() }, null, paymentType, order);

					Log.Information("A discount was added to the order in the amount of: {Discount}", discount);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Failed to add discount: {ErrorMessage}", ex.Message);
				}
			}

			return order;
		}

		private static IOrder AddPoints(this IOrder order, decimal points, IEditSession editSession)
		{
			if (points > 0)
			{
				try
				{
					var paymentType = PluginContext.Operations.GetSailPlayPaymentType();

					editSession.AddExternalPaymentItem(points, false, new ExternalPaymentItemAdditionalData { CustomData = Guid.NewGuid().ToString() }, null, paymentType, order);

					Log.Information("A bonus type has been added to the order in the amount of: {Points}", points);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Failed to add bonus points: {ErrorMessage}", ex.Message);
				}
			}
			return order;
		}
	}
}
