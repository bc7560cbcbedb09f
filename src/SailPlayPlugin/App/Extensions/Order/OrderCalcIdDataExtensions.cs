using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    /// <summary>
    /// Stores the calc id in the order's external data under "CalcIdData" and reads it back.
    /// </summary>
    public static class OrderCalcIdDataExtensions
    {
        private const string CalcIdDataKey = "CalcIdData";

        /// <summary>
        /// Установить идентификатор Awesome сервиса для продажи по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="calcId">Идентификатор Awesome сервиса для продажи</param>
        /// <param name="operationService">Сервис операции (обязательно передавать если заказ закрыт)</param>
        /// <returns>Заказ с установленным идентификатором</returns>
        public static IOrder SetCalcIdData(this IOrder order, int calcId, IOperationService operationService = null)
        {
            return order.TrySetExternalData(CalcIdDataKey, calcId, operationService);
        }

        /// <summary>
        /// Получить идентификатор Awesome сервиса для продажи по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Идентификатор Awesome сервиса для продажи</returns>
        public static int? GetCalcIdData(this IOrder order)
        {
            // The value is read as int? so that an absent id can be told apart from an id of 0.
            return order.GetExternalData<int?>(CalcIdDataKey);
        }
    }
}
