using System;
using System.Globalization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using SailPlayPlugin.App.Models;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderCheckinDataExtensions
    {
        private const string CheckinDataKey = nameof(CheckinData);

        /// <summary>
        /// Установить данные чек-ина по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="checkinData">Данные чек-ина</param>
        /// <param name="operationService">Сервис операции (обязательно передавать если заказ закрыт)</param>
        /// <returns>Заказ с установленными данными чек-ина</returns>
        public static IOrder SetCheckinData(this IOrder order, CheckinData checkinData, IOperationService operationService = null)
        {
            // Recording "check-in start" is best effort. A failure is logged and swallowed, so the
            // check-in data below is still saved.
            try
            {
                // This is skipped for a blank or null phone, which includes ClearCheckinData. The
                // timestamp is UTC in the round-trip "O" format with culture-independent digits.
                if (!string.IsNullOrWhiteSpace(checkinData?.UserPhone))
                    PluginContext.UserClient.AddCustomVar(checkinData.UserPhone, "check-in start", DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, ex.Message);
            }

            return order.TrySetExternalData(CheckinDataKey, checkinData, operationService);
        }

        /// <summary>
        /// Очистить данные чек-ина по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">Сервис операции (обязательно передавать если заказ закрыт)</param>
        /// <returns>Заказ с очищенными данными чек-ина</returns>
        public static IOrder ClearCheckinData(this IOrder order, IOperationService operationService = null)
        {
            // Clearing stores null. Because the phone is then null, no custom variable is sent.
            return order.SetCheckinData(null, operationService);
        }

        /// <summary>
        /// Получить данные чек-ина по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Данные чек-ина</returns>
        public static CheckinData GetCheckinData(this IOrder order)
        {
            return order.GetExternalData<CheckinData>(CheckinDataKey);
        }
    }
}
