using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using SailPlayPlugin.App.Helpers;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Base of the windows' models: property change notification and loading operations shown by the view.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged, IDisposable
    {
        private string _loadingMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The view model of the window the model belongs to.
        /// </summary>
        public BaseViewModel ViewModel { get; set; }

        /// <summary>
        /// Whether a loading message is shown.
        /// </summary>
        public bool IsLoading => _loadingMessage != null;

        /// <summary>
        /// The message shown while an operation runs; null when none runs.
        /// </summary>
        public string LoadingMessage => _loadingMessage;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Runs the action off the UI thread while the view shows the loading message.
        /// </summary>
        /// <remarks>
        /// The thread is an STA one, so an operation may show a modal window of its own
        /// (the SMS code dialog of the guest info screen).
        /// </remarks>
        protected void RunLoadingOperation(Action action)
        {
            SetLoadingMessage(CultureHelper.GetCultureString("string_loading"));

            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "A loading operation failed: {ErrorMessage}", ex.Message);
                }
                finally
                {
                    ClearLoadingMessage();

                    // Ends the dispatcher of a window the operation has shown.
                    Dispatcher.FromThread(Thread.CurrentThread)?.InvokeShutdown();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        protected void SetLoadingMessage(string message)
        {
            _loadingMessage = message;
            OnPropertyChanged(nameof(LoadingMessage));
            OnPropertyChanged(nameof(IsLoading));
        }

        protected void ClearLoadingMessage()
        {
            SetLoadingMessage(null);
        }
    }
}
