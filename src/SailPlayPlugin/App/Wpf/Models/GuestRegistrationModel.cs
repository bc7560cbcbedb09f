/*
 * View-model behind the guest registration screen: it collects a phone number, an SMS confirmation
 * code and an optional loyalty card number, then creates or updates the guest's loyalty account
 * through PluginContext.UserClient. The SailPlaySmsHelper sends the code and reports a countdown
 * back through NumberSecondsBeforeSending, which in turn drives the resend button text.
 * CanRegistration gates the action until the phone is valid and the helper accepts the entered
 * code. Registration then checks whether the phone already has an account, picks one of four
 * branches based on that and on the card number, optionally writes check-in data into the order,
 * and moves on to GuestProfileView.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Validators;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;
using System;

namespace SailPlayPlugin.App.Wpf.Models
{
    internal class GuestRegistrationModel : BaseModel
    {
        /// <summary>
        /// Свойство идентификатора заказа
        /// </summary>
        public readonly Guid? _orderId;
        /// <summary>
        /// Свойство менеджера представлений
        /// </summary>
        private readonly IViewManager _viewManager;
        /// <summary>
        /// Свойство операций заказов
        /// </summary>
        private readonly IOperationService _operationService;
        /// <summary>
        /// Свойство обратного вызова при возникновении ошибки
        /// </summary>
        private readonly Action<Exception> _onError;

        /// <summary>
        /// Свойство помощника при работе с сообщениями SMS и SailPlay
        /// </summary>
        private readonly SailPlaySmsHelper _smsHelper;
        /// <summary>
        /// Свойство количество секунд, оставшихся до начала отправки
        /// </summary>
        private int _numberSecondsBeforeSending;
        /// <summary>
        /// Свойство номер телефона
        /// </summary>
        private string _phone;
        /// <summary>
        /// Свойство кода, полученного из sms-сообщения
        /// </summary>
        private string _code;
        /// <summary>
        /// Свойство номер карты лояльности
        /// </summary>
        private string _cardNumber;
        /// <summary>
        /// Свойство текста на кнопке отправки sms-сообщения
        /// </summary>
        private string _resendButtonText;
        /// <summary>
        /// Свойство текста по умолчанию на кнопке отправки sms-сообщения
        /// </summary>
        private static string SendSmsButtonDefaultText => "string_send_sms_code".GetCultureString();

        /// <summary>
        /// Set from the SMS helper's countdown callback; any positive value turns the button into a
        /// countdown, for example 30 formats "string_seconds" with 30, while 0 or less restores
        /// SendSmsButtonDefaultText.
        /// </summary>
        public int NumberSecondsBeforeSending
        {
            get => _numberSecondsBeforeSending;
            set
            {
                _numberSecondsBeforeSending = value;

                if (_numberSecondsBeforeSending > 0)
                {
                    ResendButtonText = string.Format("string_seconds".GetCultureString(), _numberSecondsBeforeSending);
                }
                else
                {
                    ResendButtonText = SendSmsButtonDefaultText;
                }

                OnPropertyChanged(nameof(NumberSecondsBeforeSending));
            }
        }
        /// <summary>
        /// Changing the phone resets the countdown to 0 and clears Code, so a code entered for an
        /// earlier number never counts toward the new one.
        /// </summary>
        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;

                NumberSecondsBeforeSending = 0;
                Code = string.Empty;

                OnPropertyChanged(nameof(Phone));
            }
        }
        public string Code
        {
            get => _code;
            set
            {
                _code = value;

                OnPropertyChanged(nameof(Code));
            }
        }
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                _cardNumber = value;

                OnPropertyChanged(nameof(CardNumber));
            }
        }
        public string ResendButtonText
        {
            get => _resendButtonText;
            set
            {
                _resendButtonText = value;

                OnPropertyChanged(nameof(ResendButtonText));
            }
        }

        /// <summary>
        /// Leaves every field at its default: _smsHelper and Phone are null, so CanRegistration
        /// returns false and ShowPhoneKeyboard fails inside its try block and only logs.
        /// </summary>
        public GuestRegistrationModel()
        {
        }

        public GuestRegistrationModel(
            Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            this._orderId = orderId;
            this._viewManager = viewManager;
            this._operationService = operationService;
            this._onError = onError;

            // Goes through the property setter so ResendButtonText gets its default text and
            // change notification from the start.
            NumberSecondsBeforeSending = 0;

            _phone = string.Empty;
            _code = string.Empty;
            _cardNumber = string.Empty;

            ResendButtonText = SendSmsButtonDefaultText;

            // The callback writes each countdown value into NumberSecondsBeforeSending, which is
            // how the resend button text follows the helper's timer.
            _smsHelper = new SailPlaySmsHelper(
                secondsLeft =>
                {
                    NumberSecondsBeforeSending = secondsLeft;

                    return;
                });
        }

        /// <summary>
        /// Reports cancellation to the caller by passing an OperationCanceledException to the error
        /// callback; the finally block closes the view session even if that callback throws.
        /// </summary>
        public void ClosePopUp()
        {
            try
            {
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }
        public void ShowPhoneKeyboard()
        {
            try
            {
                // Any "+" is removed before the current value is shown for editing; the result
                // goes through the Phone setter, which also clears the code and countdown.
                Phone = KeyboardHelper.ShowKeyboard(
                    _viewManager, ViewModel.Window, "string_enter_phone_number_title".GetCultureString(), Phone.Replace("+", ""), 12);
            }
            catch (Exception ex)
            {
                // Errors from the keyboard are only logged, and because the assignment happens
                // after the call returns, the field keeps its previous value.
                Log.Error(ex, ex.Message);
            }
        }
        public void ShowSmsCodeKeyboard()
        {
            try
            {
                Code = KeyboardHelper.ShowKeyboard(
                    _viewManager, ViewModel.Window, "string_enter_code_from_sms".GetCultureString(), Code, 4);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
        public void ShowCardNumberKeyboard()
        {
            try
            {
                CardNumber = KeyboardHelper.ShowKeyboard(
                    _viewManager, ViewModel.Window, "string_enter_card_number_title".GetCultureString(), CardNumber, 10);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// Uses the Phone setter, so clearing also resets Code and the resend countdown.
        /// </summary>
        public void ClearingInput()
        {
            Phone = string.Empty;
        }
        /// <summary>
        /// Without an order there is nothing to go back to, so the window closes; with one, the
        /// action selector for that order is shown again.
        /// </summary>
        public void GoToBack()
        {
            if (!_orderId.HasValue)
            {
                ViewModel.Window.Close();
            }
            else
            {
                PluginContext.ViewSession.ShowView(() =>
                {
                    return ActionSelectorView.Generator(_orderId.Value, _viewManager, _operationService, _onError);
                });
            }
        }
        /// <summary>
        /// Runs inside RunLoadingOperation and updates the loading message at each step. Whether
        /// the phone already has an account (isExist) and whether a valid card was entered decide
        /// among four branches: create by phone, create by phone with card, link a card to an
        /// existing account by merging, or refuse because the number is taken. Every failure adds
        /// an error message and returns without changing the view.
        /// </summary>
        public void Registration()
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    SetLoadingMessage("string_checking_existing_guests".GetCultureString());
                    var response = PluginContext.UserClient.GetUserInfo(
                        new System.Collections.Generic.KeyValuePair<Awesome.Iiko.SailPlayClients.Params.UserIdParam, object>(
                            Awesome.Iiko.SailPlayClients.Params.UserIdParam.phone, _phone),
                        0);

                    // A missing response and an unsuccessful response produce the same error and
                    // stop before any account is created.
                    if (response is null)
                    {
                        _operationService.AddErrorMessage("string_failed_to_create_guest_account".GetCultureString());
                        return;
                    }
                    else if (!response.IsSuccessful)
                    {
                        _operationService.AddErrorMessage("string_failed_to_create_guest_account".GetCultureString());
                        return;
                    }

                    var data = response.Data;
                    // The account counts as existing only when the response carries data with
                    // status ok; null data falls through as "not existing".
                    var isExist = data?.Status is Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.ok;
                    // The card is treated as empty whenever it fails CardNumberValidator, so a
                    // typed but invalid card number leads to the phone-only branches.
                    var cardIsEmpty = !new CardNumberValidator().Validate(CardNumber).IsValid;

                    if (!isExist && cardIsEmpty)
                    {
                        SetLoadingMessage("string_create_guest_by_phone_number".GetCultureString());

                        data = PluginContext.UserClient.CreateUser(
                            new System.Collections.Generic.Dictionary<Awesome.Iiko.SailPlayClients.Params.UserIdParam, object>
                            {
                                { Awesome.Iiko.SailPlayClients.Params.UserIdParam.phone, _phone }
                            }).Data;

                        if (data is null || data.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.ok)
                        {
                            _operationService.AddErrorMessage("string_failed_to_create_guest_account".GetCultureString());
                            return;
                        }

                        _operationService.AddNotificationMessage("string_guest_registered_successfully".GetCultureString());
                    }
                    else if (!isExist && !cardIsEmpty)
                    {
                        // New guest with a card: phone and card number are sent together in one
                        // CreateUser call.
                        SetLoadingMessage("string_creating_guest_by_phone_number_with_attached_card".GetCultureString());

                        data = PluginContext.UserClient.CreateUser(
                            new System.Collections.Generic.Dictionary<Awesome.Iiko.SailPlayClients.Params.UserIdParam, object>
                            {
                                { Awesome.Iiko.SailPlayClients.Params.UserIdParam.phone, _phone },
                                { Awesome.Iiko.SailPlayClients.Params.UserIdParam.card_number, _cardNumber }
                            }).Data;

                        if (data?.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.ok)
                        {
                            _operationService.AddNotificationMessage("string_guest_registered_successfully".GetCultureString());
                        }
                        else
                        {
                            _operationService.AddErrorMessage("string_account_has_not_been_created".GetCultureString());
                            return;
                        }
                    }
                    else if (isExist && !cardIsEmpty)
                    {
                        // Existing guest with a card: the card is first registered as an account
                        // of its own, and MergeUsers then moves that card account into the phone
                        // account.
                        SetLoadingMessage("string_linking_new_card_to_guest".GetCultureString());
                        var createResult = PluginContext.UserClient.CreateUser(
                            new System.Collections.Generic.Dictionary<Awesome.Iiko.SailPlayClients.Params.UserIdParam, object>
                            {
                                { Awesome.Iiko.SailPlayClients.Params.UserIdParam.card_number, _cardNumber }
                            }).Data;
                        if (createResult is null || createResult.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.ok)
                        {
                            _operationService.AddErrorMessage("string_account_has_not_been_created".GetCultureString());
                            return;
                        }

                        // data now holds the merge result, and that result is what the order's
                        // check-in data is parsed from below.
                        data = PluginContext.UserClient.MergeUsers(
                            new System.Collections.Generic.KeyValuePair<Awesome.Iiko.SailPlayClients.Params.FromUserParam, object>(
                                Awesome.Iiko.SailPlayClients.Params.FromUserParam.card_number, _cardNumber),
                            new System.Collections.Generic.KeyValuePair<Awesome.Iiko.SailPlayClients.Params.ToUserParam, object>(
                                Awesome.Iiko.SailPlayClients.Params.ToUserParam.phone, _phone)).Data;

                        if (data is null || data.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.ok)
                        {
                            _operationService.AddErrorMessage("string_failed_to_register_new_guest_card".GetCultureString());
                            return;
                        }

                        _operationService.AddNotificationMessage("string_new_card_registered".GetCultureString());
                    }
                    else
                    {
                        // Remaining case: the phone already has an account and no valid card was
                        // given, so nothing is created.
                        Log.Error("Unable to create an account for {Phone} because the number is already taken.", _phone);

                        _operationService.AddErrorMessage(
                            string.Format("string_unable_to_create_an_account_because_number_is_already_taken".GetCultureString(), _phone));

                        return;
                    }

                    // data is the last successful response from the chosen branch; it is parsed
                    // into check-in data for the order only when an order id was supplied.
                    if (_orderId.HasValue)
                    {
                        SetLoadingMessage("string_adding_guest_to_order".GetCultureString());

                        _operationService.GetOrderById(_orderId.Value).SetCheckinData(
                            CheckinData.Parse(data), _operationService);
                    }

                    PluginContext.ViewSession.ShowView(() =>
                    {
                        return GuestProfileView.Generator(_phone, _orderId, _viewManager, _operationService, _onError);
                    });
                }
                catch (Exception ex)
                {
                    // Unexpected errors are logged and reported through PluginContext.Operations
                    // rather than the injected _operationService.
                    Log.Error(ex, ex.Message);

                    PluginContext.Operations.AddErrorMessage(
                        "string_account_has_not_been_created".GetCultureString());
                }
            });
        }
        /// <summary>
        /// Requires a valid phone and a code the SMS helper accepts; "is true" also yields false
        /// when the helper is null, and any exception is logged and treated as false.
        /// </summary>
        public bool CanRegistration()
        {
            try
            {
                return new PhoneValidator().Validate(Phone).IsValid && _smsHelper?.SmsCodeCheck(_code) is true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return false;
            }
        }
        /// <summary>
        /// Sends to the current phone inside a loading operation; the countdown then arrives
        /// through the helper's callback.
        /// </summary>
        public void SendSmsCode()
        {
            RunLoadingOperation(() =>
            {
                SetLoadingMessage("string_waiting_for_sms_to_be_sent".GetCultureString());
                _smsHelper.SendAndGetSmsCode(_phone);
            });
        }
        /// <summary>
        /// Переопределенный метод Dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the SMS helper; the null check covers models built
            // with the parameterless constructor.
            if (disposing)
            {
                _smsHelper?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
