using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Linq;
using Resto.Front.Api.UI;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using Awesome.Iiko.SailPlayClients.Enums;
using System.Runtime.InteropServices;
using RestSharp;
using System.Threading.Tasks;
using DeliveryOrder = Resto.Front.Api.Data.Orders.IDeliveryOrder;
using Order = Resto.Front.Api.Data.Orders.IOrder;
using OrderExt = SailPlayPlugin.App.Extensions.Order.OrderSailPlayExtensions;
using Awesome.Iiko.SailPlayClients.Clients;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;

namespace SailPlayPlugin.App.Handlers
{
    /// <summary>
    /// Выполняет операции по обновлению заказа на доставку в базе SailPlay при его изменениях
    /// </summary>
    public sealed class DeliveryOrderHandler : IDisposable
    {
        /// <summary>
        /// Список идентификаторов заказов на доставку, которые уже были обработаны
        /// </summary>
        private readonly List<Guid> _createdOrderIds;

        /// <summary>
        /// Список идентификаторов закрытых заказов на доставку, которые уже были обработаны
        /// </summary>
        private readonly List<Guid> _closedOrderIds;

        /// <summary>
        /// Содержит выполняемые операции обработчика
        /// </summary>
        private readonly IDisposable _subscription;

        /// <summary>
        /// Создает новый обработчик <see cref="DeliveryOrderHandler"/>
        /// </summary>
        [UsedImplicitly]
        internal DeliveryOrderHandler()
        {
            // Deliveries that exist at startup count as already seen, so only deliveries first
            // seen later get a calc id lookup.
            _createdOrderIds = PluginContext.Operations.GetOrders(false, false)
                .OfType<DeliveryOrder>()
                .Select(item => item.DeliveryId)
                .ToList();
            // Deliveries already closed at startup are never sent by this handler.
            _closedOrderIds = PluginContext
                .Operations.GetOrders(false, false)
                .OfType<DeliveryOrder>()
                .Where(item => item.Status == OrderStatus.Closed)
                .Select(item => item.DeliveryId)
                .ToList();
            // Both delivery subscriptions watch the same event. One reacts to a delivery seen for
            // the first time, the other to a close not yet recorded.
            var disp = new CompositeDisposable();

            // Подписка на событие изменения заказа на доставку и передача в SailPlay
            disp.Add(PluginContext
                .Notifications
                .DeliveryOrderChanged
                .Where(item => !_createdOrderIds.Contains(item.Entity.DeliveryId))
                .Subscribe(DeliveryOrderChangedHandle));

            // Подписка на событие закрытия заказа на доставку и передача в SailPlay
            disp.Add(PluginContext.Notifications.DeliveryOrderChanged
                .Where(item => item.Entity.Status == OrderStatus.Closed)
                .Where(item => { lock (_closedOrderIds) return !_closedOrderIds.Contains(item.Entity.DeliveryId); })
                .Subscribe(DeliveryOrderClosedHandle));

            // Подписка на событие отмены заказа на доставку - удаление из SailPlay
            disp.Add(
                PluginContext
                .Notifications
                .BeforeDeleteOrder
                .Subscribe(OnBeforeDeleteOrder));

            this._subscription = disp;
        }

        /// <summary>
        /// Перед удалением заказа обращается в SailPlay для удаления.
        /// </summary>
        /// <param name="arg"></param>
        /// <exception cref="System.OperationCanceledException">Выбрасывается в случае отсутствия ответа от SailPlay</exception>
        private void OnBeforeDeleteOrder((Order order, IUser User, Resto.Front.Api.UI.IViewManager ViewManager) arg)
        {
            // OperationCanceledException is rethrown to the notification caller after the popup.
            // Any other error is only logged.
            try
            {
                OnDeleteOrder(arg.order);
            }
            catch (System.OperationCanceledException e)
            {
                arg.ViewManager.ShowErrorPopup(CultureHelper.GetCultureString("string_unable_to_access_sailplay_for_permanent_removal_please_try_again_later"));
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "Cancel order operation failed.");
            }
        }

        /// <summary>
        /// Удаляет заказ из SailPlay
        /// </summary>
        /// <param name="order"></param>
        /// <exception cref="System.OperationCanceledException">Выбрасывается в случае ошибки отправки DeletePurchase в SailPlay</exception>
        private void OnDeleteOrder(Order order)
        {
            // Orders that are not deliveries, or that fail IsNorvimexDelivery, are not deleted
            // from SailPlay.
            if (order is DeliveryOrder deliveryOrder)
            {
                // скип если заказ не доставка Norvimex.
                if (!deliveryOrder.IsNorvimexDelivery())
                    return;

                RestResponse<DeletedPurchaseResponceContent> response = OrderExt.DeleteFromSailPlay(order);
                // A missing response, missing data or a non-success status throws
                // OperationCanceledException. A "Purchase not found" message is accepted, since
                // there is no purchase left to delete.
                if (response == null)
                {
                    throw new System.OperationCanceledException();
                }
                if (response.Data == null)
                {
                    throw new System.OperationCanceledException();
                }
                if (response.Data.Status != ResponceStatus.Success)
                {
                    if (response.Data.Message.Contains("Purchase not found"))
                    {
                        // silence
                    }
                    else
                        throw new System.OperationCanceledException();
                }   
            }
        }

        /// <summary>
        /// Передает измененный заказ на доставку в SailPlay после закрытия.
        /// Дополнительно запрашивает и устанавливает пользовательские данные с расчетом доставки
        /// </summary>
        private void DeliveryOrderClosedHandle(EntityChangedEventArgs<DeliveryOrder> arg)
        {
            // The id is recorded before the task starts, so a later close event for the same
            // delivery is filtered out and not sent twice.
            lock (_closedOrderIds) _closedOrderIds.Add(arg.Entity.DeliveryId);

            // Runs off the notification thread. Nothing awaits the task, so errors are logged
            // inside it.
            Task.Run(() =>
            {
                try
                {
                    var deliveryOrder = arg.Entity;

                    if (deliveryOrder != null)
                    {
                        // Without a stored calc id nothing is sent. The id is already recorded as
                        // closed, so this handler won't pick the delivery up again.
                        int? calcId = deliveryOrder.GetCalcIdData();

                        if (calcId != null)
                        {
                            // Main client phone with "+" removed, e.g. "+71234567890" becomes
                            // "71234567890". It is null when no phone is main.
                            string? phone = arg.Entity?.Client
                                ?.Phones
                                ?.FirstOrDefault(o => o.IsMain == true)
                                ?.Value
                                ?.Replace("+", "");

                            deliveryOrder.SendToSailPlay(calcId.Value, phone);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                }
            });
        }

        /// <summary>
        /// Передает измененный заказ на доставку в SailPlay.
        /// Дополнительно запрашивает и устанавливает пользовательские данные с расчетом доставки
        /// </summary>
        private void DeliveryOrderChangedHandle(EntityChangedEventArgs<DeliveryOrder> arg)
        {
            // Recorded at once so the change filter drops later events for this delivery, and the
            // calc id is fetched only once.
            _createdOrderIds.Add(arg.Entity.DeliveryId);

            // Уже закрытую доставку передает в SailPlay задача ниже, после получения расчета
            if (arg.Entity.Status == OrderStatus.Closed)
                lock (_closedOrderIds) _closedOrderIds.Add(arg.Entity.DeliveryId);

            Task.Run(() =>
            {
                try
                {
                    var deliveryOrder = arg.Entity;

                    if (deliveryOrder != null)
                    {
                        // scip non norvimex deliveries
                        if (!deliveryOrder.IsNorvimexDelivery())
                            return;

                        // The calc id is stored on the order before the close check, because
                        // DeliveryOrderClosedHandle reads it back with GetCalcIdData.
                        var calcId = PluginContext
                             .DeliveryClient
                             .GetDeliveryCalcId(deliveryOrder.DeliveryId);

                        if (calcId != null)
                        {
                            deliveryOrder.SetCalcIdData(calcId.Value);
                        }

                        if (deliveryOrder.Status == Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                        {
                            // Called directly because the closed-delivery subscription filter
                            // already excludes this id, which was recorded above.
                            DeliveryOrderClosedHandle(arg);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                }
            });
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Ends all three subscriptions. Tasks already started keep running.
            this._subscription.Dispose();

            GC.SuppressFinalize(this);
        }
    }
}
