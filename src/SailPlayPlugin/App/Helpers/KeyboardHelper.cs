using System.Windows;
using Resto.Front.Api.UI;

namespace SailPlayPlugin.App.Helpers
{
    /// <summary>
    /// Asks for text on the host's on-screen keyboard.
    /// </summary>
    public static class KeyboardHelper
    {
        /// <summary>
        /// Shows the host's keyboard dialog with the plug-in's window minimised meanwhile.
        /// Answers the text typed, or null when the dialog was cancelled.
        /// </summary>
        public static string ShowKeyboard(IViewManager viewManager, Window window, string title, string value, int maxLength)
        {
            var state = window.Dispatcher.Invoke(() => window.WindowState);
            window.Dispatcher.Invoke(() => window.WindowState = WindowState.Minimized);

            try
            {
                return viewManager.ShowKeyboard(title, value, maxLength);
            }
            finally
            {
                window.Dispatcher.Invoke(() => window.WindowState = state);
            }
        }
    }
}
