/*
 * Backs the guest check-in popup for one order, where the guest is identified by phone number or
 * card number entered through on-screen keyboards. The constructor pre-fills the fields from
 * check-in data already stored on the order. The two inputs lock each other out: typing into one
 * disables the other until it is cleared. GoToUserInfo looks the guest up with the SailPlay user
 * client, trying the phone before the card, stores the result on the order and switches the view
 * session to the guest info screen; on failure it posts an error and stays here. Back and close
 * either reopen the action selector or report cancellation through the error callback.
 */
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Interfaces;
using Awesome.Iiko.SailPlayClients.Params;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    internal class GuestCheckinModel : BaseModel
    {
        /// <summary>
        /// Order whose check-in data is read on load and written by GoToUserInfo; it is also passed
        /// on to the next views.
        /// </summary>
        private Guid _orderId;
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;
        /// <summary>
        /// Callback handed along to every view in this flow; ClosePopUp passes it an
        /// OperationCanceledException to signal that the user backed out.
        /// </summary>
        private readonly Action<Exception> _onError;
        
        #region Поля
        
        private string _phone = string.Empty;
        private string _cardNumber = string.Empty;
        /// <summary>
        /// Each flag is cleared by the other input's setter whenever that input changes. It is set
        /// back to true only when an input is cleared or left empty.
        /// </summary>
        private bool _isPhoneEnabled = true;
        private bool _isCardNumberEnabled = true;
        
        #endregion
        
        #region Свойства
        
        /// <summary>
        /// Номер телефона
        /// </summary>
        public string Phone
        {
            get => _phone;
            set
            {
                // Plus signs are stripped before the comparison, so "+79001234567" and
                // "79001234567" count as the same value and raise no change.
                var clearValue = value.Replace("+", "");
                if(!_phone.Equals(clearValue))
                {
                    _phone = clearValue;
                    // A number starting with 79 and longer than 11 digits is cut to 11:
                    // "790012345678" (12 digits) becomes "79001234567". Any other number keeps its
                    // length.
                    if (_phone.Length > 11 && _phone[0] == '7' && _phone[1] == '9')
                    {
                        _phone = _phone.Substring(0, 11);
                    }

                    // Any change, even to an empty string, disables the card field. Callers that
                    // empty the phone must re-enable both flags afterwards, as ShowPhoneKeyboard
                    // and ClearingInputs do.
                    IsCardNumberEnabled = false;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Номер карты
        /// </summary>
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                if (!_cardNumber.Equals(value))
                {
                    _cardNumber = value;
                    // Mirrors the phone setter: any change locks the phone field. The card number
                    // is stored as entered, with no stripping or truncation.
                    IsPhoneEnabled = false;
                    OnPropertyChanged();
                }
            }
        }


        public bool IsPhoneEnabled
        {
            get => _isPhoneEnabled;
            set
            {
                if (!_isPhoneEnabled.Equals(value))
                {
                    _isPhoneEnabled = value;
                    OnPropertyChanged();
                }
            }
        }


        public bool IsCardNumberEnabled
        {
            get => _isCardNumberEnabled;
            set
            {
                if (!_isCardNumberEnabled.Equals(value))
                {
                    _isCardNumberEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        /// <summary>
        /// Leaves the services and order id unset; LoadCheckinData then returns at once through its
        /// null check.
        /// </summary>
        public GuestCheckinModel()
        {
        }

        public GuestCheckinModel(Guid orderId, IViewManager viewManager, IOperationService operationService,
            Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;

            // Опперация блокирующая основное окно загрузки
            // Получение информации о госте производится в этой же операции так, как её результаты нужны на следующем окне
            RunLoadingOperation(LoadCheckinData);
        }

        /// <summary>
        /// Pre-fills the form from check-in data already attached to the order. The phone is
        /// preferred over the card, so at most one of the two is set and at most one input ends up
        /// disabled. Any failure, including a failed order lookup, is logged and leaves the fields
        /// empty.
        /// </summary>
        public void LoadCheckinData()
        {
            IOrder order = null;
            try
            {
                if (_operationService == null) return;
                order = _operationService.GetOrderById(_orderId);
                var checkinData = order.GetCheckinData();
                if (checkinData != null)
                {
                    // Заполнить значения полей
                    if (!String.IsNullOrWhiteSpace(checkinData.UserPhone))
                        Phone = checkinData.UserPhone;
                    else if (!String.IsNullOrWhiteSpace(checkinData.OriginId))
                        CardNumber = checkinData.OriginId;
                }
            }
            catch (Exception ex)
            {
                // The order can still be null here if the lookup itself threw, hence the
                // null-conditional arguments.
                Log.Error(ex, "An error occurred while loading user data attached to order {OrderNum}:{OrderId}: {ErrorMessage}",
                    order?.Number, order?.Id, ex.Message);
            }
        }

        /// <summary>
        /// Показать окошко клавиатуры для ввода номера телефона
        /// </summary>
        public void ShowPhoneKeyboard()
        {
            try
            {
                // Установка значения полю
                Phone = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_phone_number_title"),
                    Phone.Replace("+", ""), 12);


                // If the entry ends up empty, neither input is filled, so both are unlocked again;
                // the Phone setter has just disabled the card field.
                if(String.IsNullOrWhiteSpace(Phone))
                {
                    IsPhoneEnabled = true;
                    IsCardNumberEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Показать окошко клавиатуры для ввода номера карты
        /// </summary>
        public void ShowCardNumberKeyboard()
        {
            try
            {
                // Установка значения полю
                CardNumber = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_card_number_title"),
                    CardNumber, 10);

                // Same unlocking as for the phone when the card entry ends up empty.
                if (String.IsNullOrWhiteSpace(CardNumber))
                {
                    IsPhoneEnabled = true;
                    IsCardNumberEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Clearing Phone disables the card field, and clearing CardNumber can disable the phone
        /// field. Both flags are therefore reset last; doing it in another order would leave an
        /// input locked.
        /// </summary>
        public void ClearingInputs()
        {
            Phone = String.Empty;
            CardNumber = String.Empty;
            IsPhoneEnabled = true;
            IsCardNumberEnabled = true;
        }

        /// <summary>
        /// Reopens the action selector for the same order, handing over the same services and
        /// callback.
        /// </summary>
        public void GoToBackPopUp()
        {
            PluginContext.ViewSession.ShowView(() =>
                ActionSelectorView.Generator(_orderId, _viewManager, _operationService, _onError));
        }

        public void ClosePopUp()
        {
            try
            {
                // Cancellation is reported through the error callback. The finally block closes
                // the view session even if the callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Looks the guest up by whichever identifier is filled, phone first. Each failure path
        /// posts an error message and returns, which keeps this screen open. Only a successful
        /// lookup stores the parsed data on the order and moves on to the next screen.
        /// </summary>
        public void GoToUserInfo()
        {
            // Опперация блокирующая основное окно загрузки
            // Получение информации о госте производится в этой же операции так, как её результаты нужны на следующем окне
            RunLoadingOperation(() =>
            {
                var order = _operationService.GetOrderById(_orderId);

                SetLoadingMessage(CultureHelper.GetCultureString("string_request_information_about_guest"));
                if (!String.IsNullOrWhiteSpace(Phone))
                {
                    // Получить информацию о госте и заполнить данные на последующих окнах

                    var userInfo = PluginContext.UserClient.GetUserInfo(
                        new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, Phone)).Data;
                    if (userInfo == null || userInfo.Status != ResponceStatus.Ok)
                    {
                        // Сообщить ошибку
                        _operationService.AddErrorMessage(string.Format(
                            CultureHelper.GetCultureString("string_failed_get_user_phone_number_info"), Phone));
                        return;
                    }

                    // Phone check-ins pass the configured SMS verification setting to
                    // CheckinData.Parse, while the card path below always passes false.
                    order.SetCheckinData(CheckinData.Parse(userInfo, PluginContext.SailPlayConfig.IsEnabledPhoneCheckinSmsVerefication), _operationService);
                }
                else if (!String.IsNullOrWhiteSpace(CardNumber))
                {
                    // Получить информацию о госте
                    var userInfo = PluginContext.UserClient.GetUserInfo(
                        new KeyValuePair<UserIdParam, object>(UserIdParam.CardNumber, CardNumber)).Data;
                    if (userInfo == null || userInfo.Status != ResponceStatus.Ok)
                    {
                        // Сообщить ошибку
                        _operationService.AddErrorMessage(string.Format(
                            CultureHelper.GetCultureString("string_failed_get_user_card_number_info"),
                            CardNumber));
                        return;
                    }

                    order.SetCheckinData(CheckinData.Parse(userInfo, false), _operationService);
                }
                else
                {
                    // Neither identifier was entered, so nothing is requested from the server.
                    _operationService.AddErrorMessage(CultureHelper
                        .GetCultureString("string_you_must_enter_phone_or_card_number"));
                    return;
                }

                SetLoadingMessage(CultureHelper.GetCultureString("string_opening_information_about_guest"));

                // Переход к экрану информации о госте
                PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId, _viewManager,
                    _operationService, _onError));
            });
        }
    }
}
