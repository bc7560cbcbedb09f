/*
 * Hooks the move to the payment screen to offer SailPlay actions on regular orders. For an order
 * with a positive total that is not a delivery, it removes earlier SailPlay payments and gifts in
 * a new edit session and submits it. It then shows ActionSelectorView through
 * PluginContext.ViewSession. Only OperationCanceledException, whether thrown here or passed back
 * by the view's error callback, leaves the handler. Any other error is logged. The view session is
 * closed whichever way the handler ends.
 */
using Awesome.Iiko.SailPlayClients.Enums;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Wpf.Views;
using DeliveryOrder = Resto.Front.Api.Data.Orders.IDeliveryOrder;
using Resto.Front.Api;
using Awesome.Iiko.SailPlayClients.ResponceContent;

namespace SailPlayPlugin.App.Handlers
{
    /// <summary>
    /// Обработчик событий экранов приложения iiko
    /// </summary>
    public sealed class NavigatingScreenEventsHandler : IDisposable
    {
        /// <summary>
        /// Содержит задачи
        /// </summary>
        private readonly CompositeDisposable _disposable;

        /// <summary>
        /// Создает новый экземпляр <see cref="NavigatingScreenEventsHandler"/>
        /// </summary>
        [UsedImplicitly]
        public NavigatingScreenEventsHandler()
        {
            // The subscription is kept in a CompositeDisposable so that Dispose ends it.
            var handlers = new CompositeDisposable();
            handlers.Add(PluginContext
                .Notifications
                .NavigatingToPaymentScreen
                .Subscribe(OnNavigatingToPaymentScreen));
            // The field is set only after the subscription exists, so Dispose can find it.
            this._disposable = handlers;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Disposing the composite removes the payment-screen subscription.
            this._disposable?.Dispose();
        }

        /// <summary>
        /// Метод вызывается при открытии окна оплаты заказа. Автоматически открывает окно <see cref="ActionSelectorView"/>
        /// </summary>
        /// <param name="arg"> Аргумент имеет следующую структуру:
        /// <see cref="IOrder"/> - Оплачиваемый заказ;<br></br>
        /// <see cref="IPointOfSale"/> - Точка продаж;<br></br>
        /// <see cref="IOperationService"/> - Шлюз для выполнения операций;<br></br>
        /// <see cref="IViewManager"/> - Шлюз для взаимодействия с пользовательским интерфейсом;<br></br>
        /// <see cref="INavigatingToPaymentScreenOperationContext"/> - Контекст выполняемой операции
        /// </param>
        private void OnNavigatingToPaymentScreen((IOrder order, IPointOfSale pos, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) arg)
        {
            // The finally below closes the view session after a normal return, a logged error and
            // a rethrown cancellation alike.
            try
            {
                // Cancellation raised inside the inner overload reaches this method unchanged and
                // is rethrown by the next catch.
                OnNavigatingToPaymentScreen(arg.order, arg.operationService, arg.viewManager);
                return;
            }
            catch (System.OperationCanceledException) { throw; }
            catch (Exception exception)
            {
                // Any other error is logged and swallowed, so the move to the payment screen goes
                // on.
                Serilog.Log.Error(exception, "An error occurred while executing the transition to payment screen script: {ErrorMessage}", exception.Message);
                return;
            }
            finally
            {
                // Closes the view opened by ShowView, on every exit path.
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Метод вызывается при открытии окна оплаты заказа. Автоматически открывает окно <see cref="ActionSelectorView"/>
        /// </summary>
        private void OnNavigatingToPaymentScreen(IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            try
            {
                // An order whose total is zero or negative, such as one fully covered by
                // discounts, gets no SailPlay view.
                if (order.ResultSum <= 0)
                {
                    return;
                }

                // Delivery orders are skipped here.
                if (order is DeliveryOrder deliveryOrder)
                {
                    return;
                }

                Serilog.Log.Information("Proceed to the payment screen.");

                // Holds an error reported by the view's callback. The check after ShowView sees it
                // only if the callback is called before ShowView returns.
                Exception? exception = null;

                try
                {
                    try
                    {
                        // Clears old SailPlay payments and gifts before new actions are offered.
                        // InvalidOperationException is dropped and other errors are logged at
                        // Information, so clearing never stops the view from opening.
                        operationService.CreateEditSession()
                        .ClearSailPlayPrefers(order)
                        .SubmitChanges(operationService);
                    }
                    catch (System.InvalidOperationException) { }
                    catch (Exception ex) { Log.Information(ex, ex.Message); }
                }
                finally
                {
                    // This runs in finally, so the selector view is shown even when clearing or
                    // submitting failed.
                    PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(order.Id, viewManager, operationService, ex => exception = ex));
                }


                // A reported OperationCanceledException passes through the catch below to the
                // caller. Any other reported error is only logged.
                if (exception is not null)
                    throw exception;
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation is passed to the outer handler, which rethrows it after closing the
                // view session.
                throw;
            }
            catch (Exception exception)
            {
                // Other errors, including ones reported by the view, are logged and the handler
                // returns normally.
                Log.Error(exception, exception.Message);
            }
        }
    }
}
