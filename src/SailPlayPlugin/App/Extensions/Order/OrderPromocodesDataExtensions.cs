/*
 * Keeps one promo code per order under a fixed external data key. Clearing stores an empty string
 * rather than removing the key. Reading a key that was never set returns the default from
 * GetExternalData.
 */
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
	public static class OrderPromocodesDataExtensions
	{
		private const string PromocodesDataKey = "PromocodesData";

		public static IOrder SetPromocodeData(this IOrder order, string promocode, Resto.Front.Api.IOperationService operationService = null) =>
			order.TrySetExternalData(PromocodesDataKey, promocode, operationService);

		public static IOrder ClearPromocodeData(this IOrder order, Resto.Front.Api.IOperationService operationService = null) =>
			order.SetPromocodeData(string.Empty, operationService);

		public static string GetPromocodeData(this IOrder order) =>
			order.GetExternalData<string>(PromocodesDataKey);
	}
}
