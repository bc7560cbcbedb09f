/*
 * Binds the promocode window to OrderPromocodeModel. Properties read through with null-safe
 * defaults and write into the model, and commands forward to its methods. Clearing and applying
 * need a non-empty code, and paying needs a code that has already been applied.
 */
using SailPlayPlugin.App.Validators;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using System;
using System.Windows;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel окна добавления промокода в заказ
    /// </summary>
    internal class OrderPromocodeViewModel : BaseViewModel
    {
        public new OrderPromocodeModel Model => base.Model as OrderPromocodeModel;

        public string Promocode
        {
            get => Model?.Promocode;
            set => Model.Promocode = value;
        }

        public bool IsPromoCodeApplied
        {
            get => Model?.IsPromoCodeApplied ?? false;
            set => Model.IsPromoCodeApplied = value;
        }

        public string PromocodeButtonText
        {
            get => Model?.PromocodeButtonText;
            set => Model.PromocodeButtonText = value;
        }

        #region Commands
        /// <summary>
        /// Uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so a code made only of spaces still
        /// enables clear and apply.
        /// </summary>
        public RelayCommand ClearingInputCommand => new RelayCommand(_ => Model?.ClearingInput(), _ => !String.IsNullOrEmpty(Promocode));

        public RelayCommand ApplyPromocodeCommand => new RelayCommand(_ => Model?.ApplyPromocode(), _ => !String.IsNullOrEmpty(Promocode));

        public RelayCommand ShowPromocodeKeyboardCommand => new RelayCommand(_ => Model?.ShowPromocodeKeyboard());

        public RelayCommand BackCommand => new RelayCommand(_ => Model?.GoToBackPopUp());

        public RelayCommand CloseCommand => new RelayCommand(_ => Model?.ClosePopUp());

        /// <summary>
        /// Disabled until the model reports the code as applied; false when there is no model.
        /// </summary>
        public RelayCommand PayCommand => new RelayCommand(_ => Model?.GoToPaymentEditor(),
            _ => IsPromoCodeApplied);
        #endregion Commands

        public OrderPromocodeViewModel()
        {
            // Creates a model only when the base class has not set one.
            base.Model = base.Model ?? new OrderPromocodeModel();
        }
    }
}
