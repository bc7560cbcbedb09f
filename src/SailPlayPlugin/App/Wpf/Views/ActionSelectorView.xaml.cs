/*
 * Code-behind of the action selector window. The constructor loads the XAML and then merges the
 * localised strings, so that DynamicResource string keys resolve. Generator builds the view, a
 * model bound to the order and host services, and a new view model; MvvmFactory links them and
 * sets the DataContext. The window is returned without being shown.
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
    /// Interaction logic for ActionSelectorView.xaml
    /// </summary>
    public partial class ActionSelectorView
    {
        public ActionSelectorView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            var view = new ActionSelectorView();

            var model = new ActionSelectorModel(orderId, viewManager, operationService, onError);

            var viewModel = new ActionSelectorViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
