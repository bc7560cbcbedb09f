using System.Windows;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Joins a window with its view model and model.
    /// </summary>
    public static class MvvmFactory
    {
        public static Window CreateWindow(BaseModel model, BaseViewModel viewModel, Window view)
        {
            viewModel.Model = model;
            model.ViewModel = viewModel;
            viewModel.Window = view;
            view.DataContext = viewModel;

            return view;
        }
    }
}
