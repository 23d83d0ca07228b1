/*
 * Base for window and control view models: exposes the linked model's loading flag and message, a
 * culture key and the department name. It also minimizes the window while the permission popup is
 * shown. SetModel links model and view model both ways before calling the InitializeViewModel
 * hook. Construction starts loading the department name in the background, and the property fills
 * in when that finishes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Plugin.SailPlay.App.Helpers;
using Resto.Front.Api.UI;

#nullable enable

namespace Plugin.SailPlay.App.Wpf.Base
{
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        private bool _disposedValue;
        private string? _departmentName;
        
        public string? DepartmentName
        {
            get => _departmentName;
            set
            {
                _departmentName = value;
                OnPropertyChanged();
            }
        }
        
        public string CultureKey
        {
            get => _cultureKey;
            set
            {
                _cultureKey = value;
                OnPropertyChanged();
            }
        }

        public string CultureUriPath => CultureHelper.GetCultureUriPath();
        
        public BaseModel? Model { get; set; }
        
        public Window? Window { get; set; }
        
        public UserControl? UserControl { get; set; }
        
        public bool IsLoading
        {
            // With no model attached, the getter reads false and the setter does nothing.
            get => Model?.IsLoading ?? false;
            set
            {
                if (Model != null && Model.IsLoading != value)
                {
                    Model.IsLoading = value;
                    OnPropertyChanged();
                }
            }
        }

        public string LoadingMessage
        {
            get => Model?.LoadingMessage ?? string.Empty;
            set
            {
                if (Model != null && Model.LoadingMessage != value)
                {
                    Model.LoadingMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Model is set before InitializeViewModel so overrides can use it; the back link lets the
        /// model raise changes on this view model.
        /// </summary>
        public void SetModel(BaseModel model)
        {
            Model = model;
            Model.ViewModel = this;
            InitializeViewModel();
        }

        private async void InitializeAsync()
        {
            await LoadDepartmentNameAsync();
        }
        
        /// <summary>
        /// Field initializers run before the constructor body: a non-empty configured country wins,
        /// otherwise the UI culture key is used.
        /// </summary>
        private string _cultureKey = string.IsNullOrEmpty(PluginContext.Config.Country) 
            ? CultureHelper.GetUICultureKey() 
            : PluginContext.Config.Country;
        public BaseViewModel()
        {
            InitializeAsync();
        }
        
        /// <summary>
        /// Reads the name on the thread pool, then assigns it after the await. The assignment runs
        /// on the context the constructor ran on, when there is one, so the change notification is
        /// raised there.
        /// </summary>
        private async Task LoadDepartmentNameAsync()
        {
            var departmentName = "";
            await Task.Run(() => { departmentName = DepartmentHelper.GetDepartmentName(); });
            DepartmentName = departmentName;
        }

        public virtual void InitializeViewModel()
        {
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        
        /// <summary>
        /// Requires Window to be set. Minimizes the window, shows the popup, and returns true when
        /// the popup gives a result. The finally block restores the window maximized even when the
        /// popup throws. Dispatcher.Invoke runs both state changes on the window's thread.
        /// </summary>
        public bool ShowCheckPermissionPopup(IViewManager viewManager)
        {
            try
            {
                Window!.Dispatcher.Invoke(() =>
                {
                    Window!.WindowState = WindowState.Minimized;
                });

                return viewManager.ShowCheckPermissionPopup("B_ADM", true, null) != null;
            }
            finally
            {
                Window!.Dispatcher.Invoke(() =>
                {
                    Window!.WindowState = WindowState.Maximized;
                });
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    PropertyChanged = null;
                }

                _disposedValue = true;
            }
        }

        ~BaseViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
