using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Base of the windows' view models: passes the model's property changes on to the view.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private BaseModel _model;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The model; every property change of it is raised here under the same name.
        /// </summary>
        public BaseModel Model
        {
            get => _model;
            set
            {
                if (_model != null)
                {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                }

                _model = value;

                if (_model != null)
                {
                    _model.PropertyChanged += OnModelPropertyChanged;
                }

                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The window showing the view model.
        /// </summary>
        public Window Window { get; set; }

        /// <summary>
        /// Whether the model runs a loading operation.
        /// </summary>
        public bool IsLoading => Model?.IsLoading ?? false;

        /// <summary>
        /// The message of the model's loading operation.
        /// </summary>
        public string LoadingMessage => Model?.LoadingMessage;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);

            // The commands' can-execute states read the model, which changes on other threads too.
            Window?.Dispatcher.BeginInvoke((Action)CommandManager.InvalidateRequerySuggested);
        }
    }
}
