/*
 * Pushes point-of-sale orders to the loyalty service as purchases and removes them again. Before
 * sending, each send overload checks the order's "sent" flag and returns early if it is set. The
 * flag is set only when the service replies with status Ok. Exceptions are logged and swallowed,
 * and the same order instance is returned, so a failed send can be retried. The document number
 * built by GetSailPlayOrderNum is the key that both creation and deletion use.
 */
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using SailPlayPlugin.App.Helpers;
using Serilog;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderSailPlayExtensions
    {
        /// <summary>
        /// Joins the visible order number and the order id. For example, number 42 with id X gives
        /// "42 / X".
        /// </summary>
        public static string GetSailPlayOrderNum(this IOrder order)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            return $"{order.Number} / {order.Id}";
        }

        /// <summary>
        /// Sends only the document number, purchase type, calcId and attributes, tied to the given
        /// phone. This overload sends no cart, points or promocodes.
        /// </summary>
        public static IOrder SendToSailPlay(this IOrder order, int calcId, string phone)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if (order.IsSended())
            {
                return order;
            }

            try
            {
                var attributes = order.GetOrderAttributes();
                var response = PluginContext.PurchaseClient.CreatePurchase(new Dictionary<Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam, object>
                {
                    { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.DocumentNum, order.GetSailPlayOrderNum() },
                    { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.PurchaseType, 1 },
                    { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.CalcId, calcId },
                    { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.FieldsAttributes, attributes }
                }, new KeyValuePair<Awesome.Iiko.SailPlayClients.Params.UserIdParam, object>(Awesome.Iiko.SailPlayClients.Params.UserIdParam.Phone, phone));

                if (response?.Data?.Status == ResponceStatus.Ok)
                {
                    order.AsSended();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while creating order {OrderNum}:{OrderId} in SailPlay: {ErrorMessage}", order.Number, order.Id, ex.Message);
            }

            return order;
        }

        /// <summary>
        /// The purchase carries the cart, a single promocode entry and the points sum. The user is
        /// taken from the order's check-in data when there is any.
        /// </summary>
        public static IOrder SendToSailPlay(this IOrder order)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if (order.IsSended())
            {
                return order;
            }

            try
            {
                var attributes = order.GetOrderAttributes();
                var checkin = order.GetCheckinData();

                RestSharp.RestResponse<PurchaseResponceContent> response;

                // With check-in data, the points to spend and the phone come from the order and
                // the check-in.
                if (checkin != null)
                {
                    response = PluginContext.PurchaseClient.CreatePurchase(new Dictionary<Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam, object>
                    {
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.DocumentNum, order.GetSailPlayOrderNum() },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.Promocodes, new[] { order.GetPromocodeData() } },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.PointsSum, order.GetSailPlayPointsCount() },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.Cart, order.Items.GetCart() },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.PurchaseType, 1 },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.FieldsAttributes, attributes }
                    }, new KeyValuePair<Awesome.Iiko.SailPlayClients.Params.UserIdParam, object>(Awesome.Iiko.SailPlayClients.Params.UserIdParam.Phone, checkin.UserPhone));
                }
                else
                {
                    // Without check-in, the points sum is 0 and a default key/value pair stands
                    // for the user id, so no phone is attached.
                    response = PluginContext.PurchaseClient.CreatePurchase(new Dictionary<Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam, object>
                    {
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.DocumentNum, order.GetSailPlayOrderNum() },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.Promocodes, new[] { order.GetPromocodeData() } },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.PointsSum, 0 },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.Cart, order.Items.GetCart() },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.PurchaseType, 1 },
                        { Awesome.Iiko.SailPlayClients.Params.CreatePurchaseParam.FieldsAttributes, attributes }
                    }, default(KeyValuePair<Awesome.Iiko.SailPlayClients.Params.UserIdParam, object>));
                }

                if (response?.Data?.Status == ResponceStatus.Ok)
                {
                    order.AsSended();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while creating order {OrderNum}:{OrderId} in SailPlay: {ErrorMessage}", order.Number, order.Id, ex.Message);
            }

            return order;
        }

        /// <summary>
        /// Does not look at the sent flag and does not clear it. It returns null when the call
        /// throws, after logging the error.
        /// </summary>
        public static RestResponse<DeletedPurchaseResponceContent> DeleteFromSailPlay(this IOrder order)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            try
            {
                return PluginContext.PurchaseClient.DeletePurchase(order.GetSailPlayOrderNum());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while deleting order {OrderNum}:{OrderId} from SailPlay: {ErrorMessage}", order.Number, order.Id, ex.Message);
            }

            return null;
        }
    }
}
