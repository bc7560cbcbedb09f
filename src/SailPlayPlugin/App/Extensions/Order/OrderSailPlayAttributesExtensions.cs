/*
 * Builds the PurchaseAttributes for a purchase from order times, staff ids, check-in points and
 * string-coded payment, delivery, discount and timeout values. The payment, delivery, discount and
 * timeout helpers each catch their own errors and fall back to null or a fixed string. A failing
 * lookup inside them therefore does not stop the attributes from being built.
 */
using Awesome.Iiko.SailPlayClients.Models;
using Polly;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using System;
using System.Linq;
using System.Security.Policy;

namespace SailPlayPlugin.App.Extensions.Order
{
	public static class OrderSailPlayAttributesExtensions
	{
		public static PurchaseAttributes GetOrderAttributes(this IOrder order)
		{
			if (order == null)
				return null;

			var checkinData = order.GetCheckinData();

			return new PurchaseAttributes
			{
				PaymentType = order.GetPaymentType(),
				DeliveryType = order.GetDeliveryType(),
				OpenDateTime = order.OpenTime,
				CloseDateTime = order.CloseTime,
				CashierId = order.Cashier?.Id,
				WaiterId = order.Waiter?.Id,
				BeforeTotalPoints = checkinData?.TotalPoints,
				NotDiscount = order.GetNotDiscountValue(),
				Timeout = order.GetTimeoutValue()
			};
		}

		/// <summary>
		/// Delivery orders get null; other orders get the lower-cased text of their timeout data,
		/// or null if there is none or the lookup fails.
		/// </summary>
		private static string GetTimeoutValue(this IOrder order)
		{
			string timeoutAttribute = null;

			try
			{
				if (order is IDeliveryOrder)
					return null;

				var timeout = order.GetTimeoutData();

				return timeout?.ToString().ToLower();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "An error occurred while attempting to determine the value of the NotDiscount attribute: {ErrorMessage}", ex.Message);
			}

			return timeoutAttribute;
		}

		/// <summary>
		/// Yields "true" only for a non-delivery order whose SailPlay discount payments total zero
		/// or less; otherwise the value is null, never "false".
		/// </summary>
		private static string GetNotDiscountValue(this IOrder order)
		{
			string notDiscountAttribute = null;

			try
			{
				if (order is IDeliveryOrder)
					return null;

				var discount = order.GetSailPlayDiscountPointsCount();

				if (discount <= decimal.Zero)
					notDiscountAttribute = "true";
			}
			catch (Exception ex)
			{
				Log.Error(ex, "An error occurred while attempting to determine the value of the NotDiscount attribute: {ErrorMessage}", ex.Message);
			}

			return notDiscountAttribute;
		}

		/// <summary>
		/// A delivery order gives its service type name, or "Delivery" if reading it throws; any
		/// other order gives "Common".
		/// </summary>
		private static string GetDeliveryType(this IOrder order)
		{
			if (order is IDeliveryOrder deliveryOrder)
			{
				try
				{
					return deliveryOrder.OrderType.OrderServiceType.ToString();
				}
				catch (Exception)
				{
					return "Delivery";
				}
			}

			return "Common";
		}

		private static string GetPaymentType(this IOrder order)
		{
			try
			{
				var discountPaymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();

				var pointsPaymentType = PluginContext.Operations.GetSailPlayPaymentType();

				// SailPlay points and discount payments are excluded, and the remaining payments
				// are grouped by payment kind. Example: two payments of the same kind give that
				// kind's name, while two different kinds give "Combined".
				var paymentTypeGroup = order
						.Payments
						.Where(item => item.Type.Id != discountPaymentType?.Id)
						.Where(item => item.Type.Id != pointsPaymentType?.Id)
						.GroupBy(item => item.Type.Kind)
						.Select(item => item.Key);

				var count = paymentTypeGroup?.Count() ?? 0;

				if (count == 1)
				{
					return paymentTypeGroup.First().ToString();
				}
				else if (count > 1)
				{
					return "Combined";
				}
				else
				{
					return "None";
				}
			}
			catch (Exception)
			{
				return "None";
			}
		}
	}
}
