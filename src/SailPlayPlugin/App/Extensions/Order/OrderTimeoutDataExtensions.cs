using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    /// <summary>
    /// Tri-state flag. MarketingActionCalc writes true when the calc StatusCode is 0 and null
    /// otherwise.
    /// </summary>
    public static class OrderTimeoutDataExtensions
    {
        private const string TimeoutDataKey = "TimeoutData";

        /// <summary>
        /// Установить событие таймаута по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="value">Событие таймаута по заказу</param>
        /// <param name="operationService">Сервис операции (обязательно передавать если заказ закрыт)</param>
        /// <returns>Заказ с установленным событием таймаута</returns>
        public static IOrder SetTimeoutData(this IOrder order, bool? value, IOperationService operationService = null)
        {
            return order.TrySetExternalData(TimeoutDataKey, value, operationService);
        }

        /// <summary>
        /// Получить событие таймаута по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Событие таймаута</returns>
        public static bool? GetTimeoutData(this IOrder order)
        {
            return order.GetExternalData<bool?>(TimeoutDataKey);
        }
    }
}
