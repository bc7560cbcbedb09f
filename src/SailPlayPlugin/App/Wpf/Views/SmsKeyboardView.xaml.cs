/*
 * Code-behind for the SMS keyboard window. Generator builds an SmsKeyboardModel from the phone
 * string, view manager and optional callback, pairs it with an SmsKeyboardViewModel, and returns
 * the window from MvvmFactory.CreateWindow.
 */
using System;
using System.Windows;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.ViewModels;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SmsKeyboardView.xaml
    /// </summary>
    public partial class SmsKeyboardView
    {
        public SmsKeyboardView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// onValueChange defaults to null, so callers may omit it; the model receives whatever is
        /// passed.
        /// </summary>
        public static Window Generator(string phone, IViewManager viewManager, Action<bool> onValueChange = null)
        {
            Window view = new SmsKeyboardView();

            var model = new SmsKeyboardModel(phone, viewManager, onValueChange);

            var viewModel = new SmsKeyboardViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
