/*
 * Code-behind of the guest check-in window. The constructor loads the XAML and then merges the
 * localised strings for DynamicResource lookups. Generator passes the order id, view manager,
 * operation service and error callback to the model, and pairs it with a fresh view model.
 * MvvmFactory links them, and the window is returned unshown.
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
    /// Interaction logic for GuestCheckinView.xaml
    /// </summary>
    public partial class GuestCheckinView
    {
        public GuestCheckinView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            var view = new GuestCheckinView();

            var model = new GuestCheckinModel(orderId, viewManager, operationService, onError);

            var viewModel = new GuestCheckinViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
