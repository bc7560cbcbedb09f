/*
 * Code-behind for the guest registration window. The constructor loads the view and applies the
 * language dictionary through CultureHelper. Generator builds the view, model and view model and
 * returns the window that MvvmFactory.CreateWindow makes from them.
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
    /// Interaction logic for GuestRegistrationView.xaml
    /// </summary>
    public partial class GuestRegistrationView
    {
        public GuestRegistrationView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            Window view = new GuestRegistrationView();

            // The order id may be null; it reaches the model together with the view manager,
            // operation service and error callback.
            var model = new GuestRegistrationModel(orderId, viewManager, operationService, onError);

            var viewModel = new GuestRegistrationViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
