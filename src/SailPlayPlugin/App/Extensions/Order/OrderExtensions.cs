using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderExtensions
    {
        /// <summary>
        /// Получить текущую версию заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Текущая версия заказа</returns>
        public static IOrder GetCurrentVersion(this IOrder order)
        {
            // Re-reads the order by id so callers work on its current revision instead of a
            // snapshot they were handed.
            return PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);
        }
    }
}
