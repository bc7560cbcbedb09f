/*
 * Code-behind for the new card window. Generator builds the view, a NewCardModel holding the
 * optional order id, services and error callback, and a NewCardViewModel, then returns the window
 * MvvmFactory.CreateWindow produces from the three.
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
    /// Interaction logic for NewCardView.xaml
    /// </summary>
    public partial class NewCardView
    {
        public NewCardView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            Window view = new NewCardView();

            var model = new NewCardModel(orderId, viewManager, operationService, onError);

            // The default constructor gives the view model its own model if none is set, while the
            // model built above goes to the factory separately.
            var viewModel = new NewCardViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
