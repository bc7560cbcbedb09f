/*
 * Backs the guest-actions window for one order. Each navigation method asks the plugin's view
 * session to show another window, built by that view's Generator from the order id, view manager,
 * operation service and error callback this model holds. GoToPaymentEditor instead clears check-in
 * data and the promocode from the order, runs the promotion calculation through the view manager,
 * sets a zero SailPlay discount and then closes the window. ClosePopUp reports cancellation
 * through the error callback. Both closing paths dispose the model, and disposing nulls the held
 * references.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;
using System;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Модель окна "Действия с гостем"
    /// </summary>
    public class ActionSelectorModel : BaseModel
    {
        private Guid _orderId;
        private IViewManager _viewManager;
        private IOperationService _operationService;
        private Action<Exception> _onError;

        /// <summary>
        /// Leaves the order id at Guid.Empty and the services and callback null, so the navigation
        /// methods would pass those values on to the next view.
        /// </summary>
        public ActionSelectorModel() { }

        public ActionSelectorModel(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;
        }

        public void GoToRegistrationPopUp()
        {
            // The next view is built inside the ShowView delegate rather than beforehand, and it
            // receives this model's dependencies unchanged; the other three GoTo methods follow
            // the same shape.
            RunLoadingOperation(() => PluginContext.ViewSession.ShowView(() => GuestRegistrationView.Generator(_orderId, _viewManager,
                _operationService, _onError)));
        }

        public void GoToNewCardPopUp()
        {
            RunLoadingOperation(() => PluginContext.ViewSession.ShowView(() => NewCardView.Generator(_orderId, _viewManager,
                _operationService, _onError)));
        }

        public void GoToCheckInPopUp()
        {
            RunLoadingOperation(() => PluginContext.ViewSession.ShowView(() => GuestCheckinView.Generator(_orderId, _viewManager,
                _operationService, _onError)));
        }

        public void GoToPromocodePopUp()
        {
            RunLoadingOperation(() => PluginContext.ViewSession.ShowView(() => OrderPromocodeView.Generator(_orderId, _viewManager,
                _operationService, _onError)));
        }

        public void GoToPaymentEditor()
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    var order = PluginContext.Operations.GetOrderById(_orderId);

                    //Очищаем Checkindata и промокод
                    order.ClearPromocodeData(_operationService)
                        .SetCheckinData(null, _operationService);

                    SetLoadingMessage(CultureHelper.GetCultureString("string_calculation_of_promotions_for_order"));
                    _viewManager.ShowRetryCalcIfError(_operationService, order, ViewModel.Window);

                    SetLoadingMessage(CultureHelper.GetCultureString("string_apply_promotions_to_an_order"));
                    //Убираем наши скидки и промокоды
                    order.AddSailPlayDiscount(decimal.Zero, _operationService);

                    //Моделька свою задачу выполнила, закрываемся
                    Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                    // Errors are logged and handed to the caller's callback instead of being
                    // rethrown; the null-conditional call also copes with a callback already
                    // cleared by Dispose.
                    _onError?.Invoke(ex);
                }
                finally
                {
                    // Runs on both the success and the failure path, so the window closes either
                    // way; Dispatcher.Invoke puts Close on the window's UI thread whichever thread
                    // runs this delegate.
                    ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
                }
            });
        }

        public void ClosePopUp()
        {
            try
            {
                // Cancellation reaches the caller as an OperationCanceledException passed to the
                // error callback, not thrown; if the callback throws, Dispose is skipped but the
                // finally block still closes the window.
                _onError?.Invoke(new OperationCanceledException());
                Dispose();
            }
            finally
            {
                ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The references are dropped only on a managed dispose; afterwards the GoTo methods
            // would hand null services to the next view, and the error callback becomes a no-op.
            if (disposing)
            {
                _viewManager = null;
                _operationService = null;
                _onError = null;
            }

            base.Dispose(disposing);
        }
    }
}
