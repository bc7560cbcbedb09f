using System;
using System.Threading.Tasks;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Resto.Front.Api;
using Order = Resto.Front.Api.Data.Orders.IOrder;
using OrderExt = SailPlayPlugin.App.Extensions.Order.OrderSailPlayExtensions;

using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;

namespace SailPlayPlugin.App.Handlers
{
    /// <summary>
    /// Обработчик событий работы с заказом
    /// </summary>
    public sealed class OrderEventsHandler : IDisposable
    {
        /// <summary>
        /// Выполняемые задания, связанные с событиями заказа <see cref="IOrder"/>
        /// </summary>
        private CompositeDisposable? _disposable;

        /// <summary>
        /// Создает экземпляр <see cref="OrderEventsHandler"/>.
        /// </summary>
        [UsedImplicitly]
        public OrderEventsHandler() => SetUp();

        /// <inheritdoc/>
        public void Dispose() => this._disposable?.Dispose();

        /// <summary>
        /// Подписывается на необходимые события заказа
        /// </summary>
        private void SetUp()
        {
            // This subscription does nothing with orders. It exists only to route errors in the
            // order stream to OnOrderChangedError, which rebuilds every subscription.
            var disp = new CompositeDisposable();
            // Подписка на событие изменение заказа
            disp.Add(PluginContext
                .Notifications
                .OrderChanged
                .Select(e => e.Entity)
                .Subscribe(order =>
                {
                }, OnOrderChangedError));

            // Подписка на событие изменение заказа
            disp.Add(PluginContext
                .Notifications
                .OrderChanged
                .Where(e => e.EventType == EntityEventType.Updated)
                .Where(e => e.Entity.Status == OrderStatus.Closed)
                .Subscribe(SendOrderToSailPlay));

            // Подписка на событие стонирования заказа
            disp.Add(PluginContext
                .Notifications
                .OrderStorned
                .Subscribe(DeleteOrderFromSailPlay));
            
            // This field is replaced on every rebuild, so Dispose always releases the latest set.
            this._disposable = disp;
        }

        /// <summary>
        /// Обработчик события закрытия или изменения заказа <see cref="IOrder"/>. Отправляет данные о заказе покупателя в SailPlay.
        /// </summary>
        /// <remarks>
        /// Если заказ относится к доставке то отправку запрещяем т.к доставка зарегистрируется в 
        /// SailPlay после установки иденифкатора расчета доставки
        /// </remarks>
        /// <param name="args"></param>
        private void SendOrderToSailPlay(EntityChangedEventArgs<Order> args)
        {
            // Sending runs on the thread pool so the notification thread is not blocked. Nothing
            // awaits the task, so every error must be caught and logged inside it.
            Task.Run(() =>
            {
                try
                {
                    // Delivery orders are skipped here because the delivery is registered in
                    // SailPlay only once its settlement identifier is set.
                    if (args.Entity is not IDeliveryOrder)
                    {
                        SendOrderToSailPlay(args.Entity);
                    }
                }
                catch (Exception exception)
                {
                    Serilog.Log.Error(exception, "Event {EventName} failed with error: {ErrorMessage}", nameof(SendOrderToSailPlay), exception.Message);
                }
            });
        }

        /// <summary>
        /// Отправляет данные о заказе покупателя в SailPlay
        /// </summary>
        private void SendOrderToSailPlay(Order order)
        {
            OrderExt.SendToSailPlay(order);
        }

        /// <summary>
        /// Обработчик удаляет покупку из базы SailPlay при удалении заказа.
        /// </summary>
        /// <remarks>
        /// Если заказ относится к доставке то удаление запрещяем т.к доставка просто будет удалена
        /// </remarks>
        private void DeleteOrderFromSailPlay((Order order, Guid orderId, IUser user) arg)
        {
            try
            {
                // Delivery orders are never removed from SailPlay by this handler.
                if (arg.order is IDeliveryOrder)
                    return;
                DeleteOrderFromSailPlay(arg.order);
            }
            catch (Exception exception)
            {
                Serilog.Log.Error(exception, "Event {EventName} failed with error: {ErrorMessage}", nameof(DeleteOrderFromSailPlay), exception.Message);
            }
        }

        /// <summary>
        /// Удаляет заказ из базы данных SailPlay
        /// </summary>
        private void DeleteOrderFromSailPlay(Order order)
        {
            OrderExt.DeleteFromSailPlay(order);
        }

        /// <summary>
        /// Выполняется при ошибке в потоке событий заказа: логирует ошибку и заново подписывается на события
        /// </summary>
        private void OnOrderChangedError(Exception exception)
        {
            // The null-conditional keeps logging from throwing when no exception object is given.
            Log.Error(exception, exception?.Message);

            // The old set, including the closed-order and storno subscriptions, is released before
            // SetUp adds new ones. Otherwise every error would leave duplicate handlers that send
            // each order again.
            this._disposable?.Dispose();

            this.SetUp();
        }
    }
}
