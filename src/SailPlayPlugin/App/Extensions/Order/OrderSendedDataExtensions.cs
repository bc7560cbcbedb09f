/*
 * Stores a per-order "sent to loyalty service" flag as order external data under one key. This
 * flag lets the send methods skip orders that were already sent.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderSendedDataExtensions
    {
        private const string SendedKey = "SendedData";

        public static bool IsSended(this IOrder order)
        {
            // An order that has no stored value counts as not sent.
            return order.GetExternalData<bool?>(SendedKey) ?? false;
        }

        public static IOrder AsSended(this IOrder order, IOperationService operationService = null)
        {
            return order.TrySetExternalData(SendedKey, true, operationService);
        }

        public static IOrder AsUnsended(this IOrder order, IOperationService operationService = null)
        {
            return order.TrySetExternalData(SendedKey, false, operationService);
        }
    }
}
