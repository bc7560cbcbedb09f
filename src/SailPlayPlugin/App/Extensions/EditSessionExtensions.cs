/*
 * Edit-session helpers that take SailPlay content back out of an order before it is paid.
 * ClearSailPlayPrefers finds the two SailPlay payment types, deletes the order's external payments
 * of either type, and then calls ClearingGiftsFromOrder to delete the gift positions listed in the
 * order's stored marketing calculation. Both return the same session so the caller can chain them
 * and finish with SubmitChanges, which passes the session and the plugin credentials to the
 * operation service.
 */
using System;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Order = Resto.Front.Api.Data.Orders.IOrder;
using OrderRootItem = Resto.Front.Api.Data.Orders.IOrderRootItem;
using OrderProductItem = Resto.Front.Api.Data.Orders.IOrderProductItem;
using Resto.Front.Api;
using SailPlayPlugin.App.Extensions.Order;

namespace SailPlayPlugin.App.Extensions
{
    public static class EditSessionExtensions
    {
        /// <summary>
        /// Сохраняет внесенные изменения в текущую сессию редактирования заказа
        /// </summary>
        public static ISubmittedEntities SubmitChanges(this IEditSession editSession, IOperationService operationService = null)
        {
            // With no service given, the shared PluginContext.Operations is used; credentials
            // always come from PluginContext.
            return (operationService ?? PluginContext.Operations).SubmitChanges(PluginContext.Credentials, editSession);
        }

        /// <summary>
        /// Отчищает список подарков в калькуляции.
        /// </summary>
        public static IEditSession ClearingGiftsFromOrder(this IEditSession editSession, Resto.Front.Api.Data.Orders.IOrder order)
        {
            CalcResponceContent? responceCalcContent = order.GetMarketingActionCalcData();
            // An order without a stored calculation keeps all its items.
            if (responceCalcContent == null)
            {
                return editSession;
            }
            // Проверка успешности выполнения
            if (responceCalcContent.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
            {
                // A calculation whose status is not Success is ignored, so no gifts are removed.
                return editSession;
            }

            Gift?[] gifts = responceCalcContent.GetGifts();

            // For each non-null gift the whole item list is scanned; an item is deleted only when
            // its product id equals the gift's Sku, its amount is exactly 1, its price equals the
            // gift price, and the order marks the position as a gift. For example, a gift item
            // with amount 2 stays. Every item meeting all four tests is deleted, not just the
            // first.
            gifts.Where(item => item != null).ToList().ForEach(item =>
            {
                try
                {
                    order.Items.ToList().ForEach(orderRootItem =>
                    {
                        if (orderRootItem is OrderProductItem orderProductItem)
                        {
                            if (orderProductItem.Product.Id != item.Sku)
                                return;

                            if (orderProductItem.Amount != 1)
                                return;

                            if (orderProductItem.Price != item.Price)
                                return;

                            if (!order.PositionIsGift(orderProductItem.Id))
                                return;

                            editSession.DeleteOrderItem(order, orderRootItem);
                        }
                    });
                }
                catch (EntityNotFoundException entityNotFoundException)
                {
                    // A failure while handling one gift is logged, and the loop moves on to the
                    // next gift.
                    Serilog.Log.Warning(
                        "Product with id:{ProductId} not found: {ErrorMessage}",
                        item.Sku,
                        entityNotFoundException.Message);
                }
                catch (Exception exception)
                {
                    Serilog.Log.Error(
                        exception,
                        "Product with id:{ProductId} could not be retrieved: {ErrorMessage}",
                        item.Sku,
                        exception.Message);
                }
            });
            return editSession;
        }

        /// <summary>
        /// Removes SailPlay payments first and then SailPlay gifts, in the same session.
        /// </summary>
        public static IEditSession ClearSailPlayPrefers(this IEditSession editSession, Resto.Front.Api.Data.Orders.IOrder order)
        {
            // If a payment type is not found, its id is null, and the comparison below never
            // matches it.
            var discountPaymentType = PluginContext
                .Operations
                .GetSailPlayDiscountPaymentType()?.Id;

            var paymentType = PluginContext
                .Operations
                .GetSailPlayPaymentType()?.Id;

            // Очищаем оплату типом SailPlay (если есть).
            order.Payments.ToList().ForEach(item =>
            {
                // Only external payments are checked; other payments stay even if their type
                // matches.
                if (item.IsExternal)
                {
                    if (discountPaymentType == item.Type.Id || paymentType == item.Type.Id)
                    {
                        editSession.DeleteExternalPaymentItem(item, order);
                    }
                }
            });
            // Очищаем подарки
            return editSession.ClearingGiftsFromOrder(order);
        }
    }
}
