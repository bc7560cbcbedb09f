using System;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Model of the window that applies a promo code to the order.
    /// </summary>
    internal class OrderPromocodeModel : BaseModel
    {
        private readonly Guid _orderId;
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;
        private readonly Action<Exception> _onError;

        private string _promocode = string.Empty;
        private bool _isPromoCodeApplied;
        private string _promocodeButtonText = CultureHelper.GetCultureString("string_apply");

        /// <summary>
        /// The promo code typed or scanned; changing an applied code takes it off the order.
        /// </summary>
        public string Promocode
        {
            get => _promocode;
            set
            {
                // Without this check, writing back the same text (for example, the keyboard
                // returning it unchanged) would take an applied code off the order.
                if (_promocode == value)
                {
                    return;
                }

                _promocode = value;
                OnPropertyChanged();

                // Any edit to an applied code takes it off the order, so the order only ever
                // carries the code that was checked and is shown.
                if (IsPromoCodeApplied)
                {
                    _operationService.GetOrderById(_orderId).ClearPromocodeData(_operationService);
                    IsPromoCodeApplied = false;
                }
            }
        }

        /// <summary>
        /// Whether the promo code is set on the order.
        /// </summary>
        public bool IsPromoCodeApplied
        {
            get => _isPromoCodeApplied;
            set
            {
                // No equality check here: every write raises the change and refreshes the button
                // text.
                _isPromoCodeApplied = value;
                OnPropertyChanged();

                PromocodeButtonText = CultureHelper.GetCultureString(
                    _isPromoCodeApplied ? "string_cancel" : "string_apply");
            }
        }

        /// <summary>
        /// Text of the button that applies the promo code or takes it off.
        /// </summary>
        public string PromocodeButtonText
        {
            get => _promocodeButtonText;
            set
            {
                _promocodeButtonText = value;
                OnPropertyChanged();
            }
        }

        public OrderPromocodeModel()
        {
        }

        public OrderPromocodeModel(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;

            // The promo code already set on the order
            RunLoadingOperation(() =>
            {
                // Missing promo code data is treated as an empty code.
                var promocode = _operationService.GetOrderById(_orderId).GetPromocodeData() ?? string.Empty;

                // Set through the field so loading never goes through the setter's clearing of an
                // applied code.
                _promocode = promocode;
                OnPropertyChanged(nameof(Promocode));
                // Blank or whitespace-only stored data counts as not applied.
                IsPromoCodeApplied = !string.IsNullOrWhiteSpace(promocode);
            });
        }

        /// <summary>
        /// Empties the promo code, taking it off the order.
        /// </summary>
        public void ClearingInput()
        {
            RunLoadingOperation(() =>
            {
                // The order is cleared first; the field is then written directly so the setter
                // does not clear it a second time.
                _operationService.GetOrderById(_orderId).ClearPromocodeData(_operationService);

                _promocode = string.Empty;
                OnPropertyChanged(nameof(Promocode));
                IsPromoCodeApplied = false;
            });
        }

        /// <summary>
        /// Checks the promo code with SailPlay and sets it on the order, or takes an applied code off.
        /// </summary>
        public void ApplyPromocode()
        {
            RunLoadingOperation(() =>
            {
                var order = _operationService.GetOrderById(_orderId);

                // The same button toggles: when a code is applied, it is taken off without asking
                // SailPlay.
                if (IsPromoCodeApplied)
                {
                    order.ClearPromocodeData(_operationService);
                    IsPromoCodeApplied = false;
                    return;
                }

                // With no check-in data, or a blank phone, the check is made with a null phone.
                var phone = order.GetCheckinData()?.UserPhone;
                phone = string.IsNullOrWhiteSpace(phone)
                    ? null
                    : phone;

                SetLoadingMessage(CultureHelper.GetCultureString("string_request_for_information_by_promo_code"));

                // On a failed check, nothing is set on the order and the code stays not applied.
                if (!PromocodeHelper.CheckPromocode(Promocode, phone))
                {
                    return;
                }

                SetLoadingMessage(CultureHelper.GetCultureString("string_application_of_promo_code"));
                // The code is set on the order only after the check passes.
                order.SetPromocodeData(Promocode, _operationService);
                IsPromoCodeApplied = true;
            });
        }

        /// <summary>
        /// Asks for the promo code on the host's keyboard.
        /// </summary>
        public void ShowPromocodeKeyboard()
        {
            try
            {
                var promocode = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_promo_code"), Promocode, 12);

                // Null when the keyboard was cancelled
                if (promocode != null)
                {
                    // Goes through the setter, so a changed code takes an applied one off the
                    // order; the same text changes nothing.
                    Promocode = promocode;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Goes back to the action selector.
        /// </summary>
        public void GoToBackPopUp()
        {
            PluginContext.ViewSession.ShowView(() =>
                ActionSelectorView.Generator(_orderId, _viewManager, _operationService, _onError));
        }

        /// <summary>
        /// Cancels the move to payment.
        /// </summary>
        public void ClosePopUp()
        {
            try
            {
                // Cancellation is reported to the caller as an OperationCanceledException; the
                // window session closes even if the callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Calculates the order's SailPlay actions, applies their discounts and goes on to payment.
        /// </summary>
        public void GoToPaymentEditor()
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    var order = _operationService.GetOrderById(_orderId);

                    SetLoadingMessage(CultureHelper.GetCultureString("string_calculation_of_promotions_for_order"));
                    // Calculation runs before the discount is added, keeping this order of steps.
                    _viewManager.ShowRetryCalcIfError(_operationService, order, ViewModel.Window);

                    SetLoadingMessage(CultureHelper.GetCultureString("string_apply_promotions_to_an_order"));
                    order.AddSailPlayDiscount(decimal.Zero, _operationService);
                }
                catch (Exception ex)
                {
                    // Failures are only logged, not passed to _onError; the window closes either
                    // way.
                    Log.Error(ex, ex.Message);
                }
                finally
                {
                    // Closing goes through the window's Dispatcher, so it runs on the window's
                    // thread whatever thread the operation uses.
                    ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
                }
            });
        }
    }
}
