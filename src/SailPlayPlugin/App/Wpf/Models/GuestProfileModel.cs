/*
 * Backs the profile editor for a guest identified by phone number. The constructor loads the
 * guest's current profile from the SailPlay user client into bindable properties, each edited
 * through an on-screen keyboard or the gender buttons. The birth date is kept as eight digits,
 * ddMMyyyy, and converted to yyyy-MM-dd for validation and saving. Save sends all fields in one
 * update keyed by the phone. With no order it then closes the view session; otherwise it stores
 * the updated guest as the order's check-in data and opens the guest info screen.
 */
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Params;
using Resto.Front.Api;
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
    internal class GuestProfileModel : BaseModel
    {
        /// <summary>
        /// Guest identifier used both to load the profile and as the key of the update in Save. It
        /// is set only in the constructor.
        /// </summary>
        private string _phone;
        /// <summary>
        /// Null when the editor is opened without an order; Save then closes the session instead of
        /// updating check-in data.
        /// </summary>
        private Guid? _orderId;
        private IViewManager _viewManager;
        private IOperationService _operationService;
        private Action<Exception> _onError;
        
        #region Fields

        /// <summary>
        /// Held as digits only in ddMMyyyy order, e.g. "25121990"; an empty string means no date.
        /// </summary>
        private string _birthDate = string.Empty;
        /// <summary>
        /// Female is the default, and LoadUserInfo also uses it in place of Gender.None coming from
        /// the server.
        /// </summary>
        private Gender _gender = Gender.Female;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _middleName = string.Empty;

        #endregion
        
        #region Properties

        /// <summary>
        /// День рождения
        /// </summary>
        public string BirthDate 
        { 
            get => _birthDate;
            set
            {
                if (_birthDate != value)
                {
                    _birthDate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Пол
        /// </summary>
        public Gender Gender
        {
            get => _gender;
            set
            {
                if (_gender != value)
                {
                    _gender = value;
                    OnPropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Имя
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Фамилия
        /// </summary>
        public string LastName
        {
            get => _lastName;
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Отчество
        /// </summary>
        public string MiddleName 
        {
            get => _middleName;
            set
            {
                if (_middleName != value)
                {
                    _middleName = value;
                    OnPropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Reorders the stored ddMMyyyy digits into yyyy-MM-dd, so "25121990" gives "1990-12-25".
        /// Returns null for an empty date, and Save sends that as the birthday. A value shorter
        /// than eight characters throws IndexOutOfRangeException, and characters beyond the eighth
        /// are ignored; IsValidDate rejects both cases.
        /// </summary>
        public string CorrectBirthDate
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_birthDate))
                    return null;

                string day = String.Join("", _birthDate[0], _birthDate[1]);
                string month = String.Join("",  _birthDate[2], _birthDate[3]);
                string year = String.Join("",  _birthDate[4], _birthDate[5], _birthDate[6], _birthDate[7]);

                return $"{year}-{month}-{day}";
            }
        }
        
        /// <summary>
        /// A date is valid only if it has at most eight characters, converts and parses, and lies
        /// before the current time. For example, "31021990" becomes "1990-02-31", which
        /// DateTime.Parse rejects with FormatException, so the result is false. "2512" throws
        /// IndexOutOfRangeException inside CorrectBirthDate, which also gives false.
        /// </summary>
        public bool IsValidDate
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_birthDate))
                    return false;

                if (_birthDate.Length > 8)
                    return false;
                
                try
                {
                    DateTime parsedDate = DateTime.Parse(CorrectBirthDate);
                    // Future dates are rejected. A parsed date falls at midnight, so today's date
                    // normally still passes.
                    if (parsedDate >= DateTimeOffset.Now.DateTime)
                        return false;
                    return true;
                }
                catch (IndexOutOfRangeException)
                {
                    return false;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            
        }
        #endregion

        public GuestProfileModel()
        {
        }

        /// <summary>
        /// The loading operation starts right away, so the fields hold server data once the popup
        /// finishes loading.
        /// </summary>
        public GuestProfileModel(
            string phone, 
            Guid? orderId,
            IViewManager viewManager,
            IOperationService operationService,
            Action<Exception> onError)
        {
            _phone = phone;
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;
            
            // Опперация блокирующая основное окно загрузки. 
            // Получение информации о госте производится в этой же операции так, как её результаты нужны на следующем окне
            RunLoadingOperation(() =>
            {
                SetLoadingMessage(CultureHelper.GetCultureString("string_getting_information_about_guest"));
                LoadUserInfo();
            });
        }

        /// <summary>
        /// При нажатии на поле, вызывается окно клавиатуры
        /// </summary>
        public void ShowBirthDateKeyboard()
        {
            try
            {
                // The keyboard accepts dots, as in "25.12.1990". They are removed so the stored
                // value becomes "25121990".
                string value = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, 
                    CultureHelper.GetCultureString("string_enter_guest_date_birth"),
                    BirthDate, 10);
                value = value?.Replace(".", "");
                
                // Если не происходит выход, устанавливаем значения полю
                if(value != null)
                    BirthDate = value;

                // Validation runs even when the keyboard returned null, so an empty or invalid
                // current date also shows the error and resets the field.
                if (IsValidDate)
                    return;
                _operationService.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_date_entered"));
                BirthDate = String.Empty;
            }
            catch (Exception ex)
            {
                // Any exception during entry or validation is treated as an invalid date: an error
                // is shown and the field is cleared.
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_date_entered"));
                Log.Error(ex, ex.Message);
                BirthDate = String.Empty;
            }
        }
        
        /// <summary>
        /// При нажатии на поле, вызывается окно клавиатуры
        /// </summary>
        public void ShowFirstNameKeyboard()
        {
            try
            {
                // Получение ввода с клавиатуры
                var firstName = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, 
                    CultureHelper.GetCultureString("string_enter_guest_name"), 
                    FirstName, 25);

                // Установка значения полю
                FirstName = firstName;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// При нажатии на поле, вызывается окно клавиатуры
        /// </summary>
        public void ShowLastNameKeyboard()
        {
            try
            {
                // Получение ввода с клавиатуры
                string lastName = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, 
                    CultureHelper.GetCultureString("string_enter_guest_last_name"),
                    LastName, 25);

                // Установка значения полю
                LastName = lastName;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// При нажатии на поле, вызывается окно клавиатуры
        /// </summary>
        public void ShowMiddleNameKeyboard()
        {
            try
            {
                // Получение ввода с клавиатуры
                var middleName = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window,  
                    CultureHelper.GetCultureString("string_enter_guest_middle_name"),
                    MiddleName, 25);

                // Установка значения полю
                MiddleName = middleName;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// The gender buttons set the value directly, and only Male or Female can be chosen here.
        /// </summary>
        public void MaleSelect() => Gender = Gender.Male;

        public void FemaleSelect() => Gender = Gender.Female;

        /// <summary>
        /// The callback gets an OperationCanceledException, and the session is closed in finally
        /// even if the callback throws.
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

        /// <summary>
        /// All five profile fields are sent in one update keyed by the phone, so unchanged values
        /// are resent as loaded. A failed or missing response posts an error and keeps the editor
        /// open.
        /// </summary>
        public void Save()
        {
            // Опперация блокирующая основное окно загрузки. 
            // Обновление информации о госте производится в этой же операции так, как её результаты нужны на следующем окне
            RunLoadingOperation(() =>
            {
                SetLoadingMessage(CultureHelper.GetCultureString("string_saving_information_about_guest"));

                // The null-conditional ?.Data tolerates a null response; the check below covers
                // both a null response and null data.
                var newUserData = PluginContext.UserClient.UpdateUser(
                    new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone),
                    new Dictionary<UpdateUserParam, object>
                    {
                        { UpdateUserParam.BirthDay, CorrectBirthDate },
                        { UpdateUserParam.LastName, LastName },
                        { UpdateUserParam.FirstName, FirstName },
                        { UpdateUserParam.MiddleName, MiddleName },
                        { UpdateUserParam.Sex, Gender }
                    }
                )?.Data;

                if (newUserData is null || newUserData.Status != ResponceStatus.Ok)
                {
                    // Сообщить ошибку
                    _operationService.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_save_user_data"));
                    return;
                }

                // Without an order there is no check-in to update, so a successful save just
                // closes the popup.
                if (_orderId == null)
                {
                    PluginContext.ViewSession.Close();
                    return;
                }
                            
                var order = _operationService.GetOrderById(_orderId.Value);
                
                SetLoadingMessage(CultureHelper.GetCultureString("string_opening_information_about_guest"));

                // The SMS verification flag is false here, unlike a phone check-in, which uses the
                // configured setting.
                order.SetCheckinData(CheckinData.Parse(newUserData, false), _operationService);

                // Переход к экрану информации о госте
                PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(
                    _orderId.Value, 
                    _viewManager,
                    _operationService, _onError));
            });
        }

        /// <summary>
        /// Runs inside the constructor's loading operation. On failure the error is posted and the
        /// fields keep their defaults: empty strings and Female.
        /// </summary>
        private void LoadUserInfo()
        {
            var userInfo =  PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone)).Data;
            if (userInfo is null || userInfo.Status != ResponceStatus.Ok)
            {
                // Сообщить ошибку
                _operationService.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_to_get_information_about_user_number"), _phone));
                return;
            }
                
            Gender = userInfo.Sex == Gender.None ? Gender.Female : userInfo.Sex;
            FirstName = userInfo.FirstName;
            LastName = userInfo.LastName;
            MiddleName = userInfo.MiddleName;
            // Formatted as ddMMyyyy to match the digits-only form that CorrectBirthDate slices; a
            // missing date becomes an empty string.
            BirthDate = userInfo.BirthDate?.ToString("ddMMyyyy") ?? string.Empty;
        }
    }
}
