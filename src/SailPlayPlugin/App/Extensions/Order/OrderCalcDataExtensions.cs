/*
 * Keeps a promotion calculation result attached to an order under a fixed external-data key and
 * recomputes it on demand. MarketingActionCalc reloads the current order and builds a request from
 * three parts: the check-in phone, the promo code and the flattened cart. It sends the request
 * through PluginContext.PurchaseClient.Calc, then records a timeout flag and the calculation
 * result on the order. Both writes go through TrySetExternalData with the same operation service
 * the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Awesome.Iiko.SailPlayClients.Params;


namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderCalcDataExtensions
    {
        private const int VerboseDefaultValue = 1;

        private const string MarketingActionCalcDataKey = "MarketingActionCalcData";

        /// <summary>
        /// Сохранить данные о распределении долей по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="calcData">Данные о распределении долей</param>
        /// <param name="operationService">Сервис операции (обязательно передавать если заказ закрыт)</param>
        /// <returns>Заказ с установленными данными о распределении долей</returns>
        public static IOrder SetMarketingActionCalcData(this IOrder order, CalcResponceContent calcData, IOperationService operationService = null)
        {
            return order.TrySetExternalData(MarketingActionCalcDataKey, calcData, operationService);
        }

        /// <summary>
        /// Получить данные о распределении долей по заказу
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Данные о распределении долей</returns>
        public static CalcResponceContent GetMarketingActionCalcData(this IOrder order)
        {
            return order.GetExternalData<CalcResponceContent>(MarketingActionCalcDataKey);
        }

        public static IOrder MarketingActionCalc(this IOrder order, IOperationService operationService = null)
        {
            try
            {
                // Works on the latest version fetched by Id; a null order, or a lookup that yields
                // null, makes the method return null without calling the service.
                order = order?.GetCurrentVersion();
                if (order is null)
                    return null;

                var checkinData = order.GetCheckinData();
                // A blank or whitespace-only phone is sent as null rather than as an empty string.
                var phone = !string.IsNullOrWhiteSpace(checkinData?.UserPhone) ? checkinData?.UserPhone : null;

                // Yields zero or one coupon: a missing or blank promo code is filtered out, so
                // CouponNumbers becomes an empty array.
                var promocodes = new List<string>
                {
                    order.GetPromocodeData() ?? string.Empty
                }
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .ToList();

                var responseCalc = PluginContext.PurchaseClient.
                    Calc(new Dictionary<CalcParam, object>
                    {
                        { CalcParam.UserPhone, phone },
                        { CalcParam.CouponNumbers, promocodes.ToArray() },
                        { CalcParam.Cart, order.Items.GetCart() },
                        { CalcParam.Verbose, VerboseDefaultValue },
                    });

                // A StatusCode of 0 stores true; any other code stores null.
                order = order.SetTimeoutData(responseCalc.StatusCode == 0 ? true : default(bool?), operationService);

                // Anything other than a successful CalcResponceContent stores null, so a result
                // from an earlier call is not left on the order.
                if (responseCalc.Data is CalcResponceContent data && data.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
                    order.SetMarketingActionCalcData(data, operationService);
                else
                    order.SetMarketingActionCalcData(null, operationService);
                return order;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so callers such as ShowRetryCalcIfError
                // still see the failure.
                Serilog.Log.Error(ex, ex.Message);
                throw;
            }
        }
    }
}
