/*
 * Code-behind of the guest profile window. The constructor loads the XAML and merges the localised
 * strings. Generator gives the model a phone and an order id that may be null, so the profile can
 * open without an order. It pairs the model with a new view model through MvvmFactory and returns
 * the window without showing it.
 */
using System;
using System.Windows;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using SailPlayPlugin.App.Wpf.ViewModels;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for GuestProfileView.xaml
    /// </summary>
    public partial class GuestProfileView
    {
        public GuestProfileView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(string phone, Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            var view = new GuestProfileView();

            var model = new GuestProfileModel(phone, orderId, viewManager, operationService, onError);

            var viewModel = new GuestProfileViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
