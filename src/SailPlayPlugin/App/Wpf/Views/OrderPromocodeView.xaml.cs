/*
 * Code-behind for the order promo code window. Generator ties the view to an OrderPromocodeModel
 * for the given order and an OrderPromocodeViewModel via MvvmFactory.CreateWindow. On first load
 * the window brings itself to the front. The promo code box reclaims focus one second after losing
 * it. Errors from either step are logged instead of propagated.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using SailPlayPlugin.App.Wpf.ViewModels;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for OrderPromocodeView.xaml
    /// </summary>
    public partial class OrderPromocodeView
    {
        public OrderPromocodeView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);

            // Detached again inside the handler, so the activation below fires only for the first
            // Loaded event.
            Loaded += Window_Loaded;
        }

        public static Window Generator(Guid orderGuid, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            Window view = new OrderPromocodeView();

            var model = new OrderPromocodeModel(orderGuid, viewManager, operationService, onError);

            var viewModel = new OrderPromocodeViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferring through the dispatcher lets Activate run after the Loaded event has
            // finished, not during it.
            Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                try
                {
                    Activate();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
                finally
                {
                    // Runs whether or not Activate succeeded, keeping the one-shot behaviour even
                    // on failure.
                    Loaded -= Window_Loaded;
                }
            }));
        }

        private void PromocodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                try
                {
                    // Sleeping on a thread-pool thread keeps the UI responsive during the
                    // one-second delay. Focus must be set on the UI thread, so it is posted back
                    // through Dispatcher. An exception thrown by Focus itself happens outside this
                    // try.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    Dispatcher.BeginInvoke((ThreadStart)(() =>
                    {
                        PromocodeTextBox.Focus();
                    }));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
            });
        }
    }
}
