using System;
using System.Windows;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Model of the dialog that confirms the guest by a code sent by SMS.
    /// </summary>
    internal class SmsKeyboardModel : BaseModel
    {
        private readonly string _phone;
        private readonly IViewManager _viewManager;
        private readonly Action<bool> _onValueChange;
        private readonly SailPlaySmsHelper _smsHelper;

        private int _numberSecondsBeforeSending;
        private string _resendButtonText;
        private string _code = string.Empty;
        private WindowState _windowState = WindowState.Normal;

        private static string SendSmsButtonDefaultText => CultureHelper.GetCultureString("string_send_sms_code");

        /// <summary>
        /// Seconds left before another code may be sent.
        /// </summary>
        public int NumberSecondsBeforeSending
        {
            get => _numberSecondsBeforeSending;
            set
            {
                _numberSecondsBeforeSending = value;

                // Example: 30 shows the "string_seconds" text formatted with 30; zero or less
                // shows the send text.
                ResendButtonText = _numberSecondsBeforeSending > 0
                    ? string.Format(CultureHelper.GetCultureString("string_seconds"), _numberSecondsBeforeSending)
                    : SendSmsButtonDefaultText;

                // ResendButtonText raises its change before this property raises its own.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text of the button that sends the code.
        /// </summary>
        public string ResendButtonText
        {
            get => _resendButtonText;
            set
            {
                _resendButtonText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The code the guest tells.
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// State of the dialog's window (minimised while the host's keyboard is up).
        /// </summary>
        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged();
            }
        }

        public SmsKeyboardModel()
        {
        }

        public SmsKeyboardModel(string phone, IViewManager viewManager, Action<bool> onValueChange)
        {
            _phone = phone;
            _viewManager = viewManager;
            _onValueChange = onValueChange;

            // Set through the setter so the button starts with the send text rather than null.
            NumberSecondsBeforeSending = 0;

            // The helper drives the countdown through this setter, which also updates the button
            // text.
            _smsHelper = new SailPlaySmsHelper(secondsLeft => NumberSecondsBeforeSending = secondsLeft);
        }

        /// <summary>
        /// Sends a new code to the guest's phone.
        /// </summary>
        public void SendSmsCode()
        {
            RunLoadingOperation(() =>
            {
                SetLoadingMessage(CultureHelper.GetCultureString("string_waiting_for_sms_to_be_sent"));
                _smsHelper.SendAndGetSmsCode(_phone);
            });
        }

        /// <summary>
        /// Asks for the code on the host's keyboard.
        /// </summary>
        public void ShowSmsCodeKeyboard()
        {
            try
            {
                // Null when the keyboard was cancelled
                Code = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_code_from_sms"), Code, 4) ?? Code;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Reports the guest as not confirmed and closes the dialog.
        /// </summary>
        public void Cancel()
        {
            Finish(false);
        }

        /// <summary>
        /// Reports the guest as confirmed and closes the dialog.
        /// </summary>
        public void Ok()
        {
            Finish(true);
        }

        /// <summary>
        /// Whether the code typed is the one sent.
        /// </summary>
        public bool CanOk()
        {
            // False when there is no helper (the parameterless constructor), so OK stays disabled.
            return _smsHelper?.SmsCodeCheck(Code) == true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _smsHelper?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void Finish(bool isConfirmed)
        {
            try
            {
                // The callback runs before Dispose; the window closes even if either of them
                // throws.
                _onValueChange?.Invoke(isConfirmed);
                Dispose();
            }
            finally
            {
                ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
            }
        }
    }
}
