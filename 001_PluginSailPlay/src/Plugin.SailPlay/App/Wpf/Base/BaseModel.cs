/*
 * Base for window models: holds the loading flag and the message shown while work runs, and runs
 * background actions under a timed loading state. It raises property changes both on itself and on
 * the linked view model. The view model reads IsLoading and LoadingMessage straight from here, so
 * forwarding each change to ViewModel.OnPropertyChanged is what refreshes bindings on the view
 * model.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Plugin.SailPlay.App.Helpers;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Base
{
    public abstract class BaseModel : IDisposable
    {
        private bool _disposedValue;
        private bool _isLoading;
        private string _loadingMessage;
        
        public BaseViewModel ViewModel { get; set; }
        
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Notifies only on an actual change, so setting the same value again raises
                // nothing.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public string LoadingMessage
        {
            get => _loadingMessage;
            set
            {
                if (_loadingMessage != value)
                {
                    _loadingMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Hook run by MvvmFactory after the view model and view are wired to this model.
        /// </summary>
        internal virtual void Run()
        {
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            ViewModel?.OnPropertyChanged(prop);
        }

        public void SetLoadingMessage(string text = null)
        {
            IsLoading = true;
            LoadingMessage = text ?? CultureHelper.GetCultureString("string_wait_please");
        }
        
        /// <summary>
        /// Shows the loading state with the default text, then runs the action on a background task
        /// and waits at most the timeout (15 seconds if none is given). Once the wait returns, the
        /// loading state is cleared whether the action finished, failed or is still running. An
        /// exception from the action arrives through Wait and is logged.
        /// </summary>
        public void RunLoadingOperation(Action action, TimeSpan? timeout = default) 
        {
            timeout ??= TimeSpan.FromSeconds(15);
            SetLoadingMessage();
            
            Task.Run(() =>
            {
                try
                {
                    if (action != null)
                    {
                        Task.Run(action).Wait(timeout.Value);
                    }
                    else
                    {
                        Log.Information("RunLoadingOperation skipped because action is nul");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        public void ClearLoadingMessage()
        {
            IsLoading = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dropping the handlers releases the subscribers held through the event.
                    PropertyChanged = null;
                }

                _disposedValue = true;
            }
        }

        ~BaseModel()
        {
            Dispose(false);
        }

        public delegate void MessageHandler(string body, string title);
    }
}
