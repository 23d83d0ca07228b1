/*
 * Switches a check-in error screen between an error state and a scan state. Commands and ShowError
 * flip IsScanStateActive and raise StartScanRequested or ShowErrorViewRequested so the view can
 * swap panels. The error text lives in the CheckInErrorModel held as the base Model. The
 * constructor assigns no model, so a caller must set one before the setters or CloseCommand run.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using System;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    public class CheckInErrorViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field; the property raises a change notification only when the value actually
        /// differs.
        /// </summary>
        private bool _isScanStateActive;

        public event Action StartScanRequested;
        public event Action ShowErrorViewRequested;

        public string ErrorMessage
        {
            get => Model?.ErrorMessage;
            set
            {
                Model.ErrorMessage = value;
            }
        }

        public bool IsScanStateActive
        {
            get => _isScanStateActive;
            set
            {
                if (_isScanStateActive != value)
                {
                    _isScanStateActive = value;
                    OnPropertyChanged(nameof(IsScanStateActive));
                }
            }
        }

        public CheckInErrorModel Model => base.Model as CheckInErrorModel;

        public bool IsEmptyViewManager => Model?.ViewManager is null;

        public RelayCommand CloseScanCommand =>
            new RelayCommand(_ =>
            {
                IsScanStateActive = false;
                ShowErrorViewRequested?.Invoke();
            });

        /// <summary>
        /// Raises StartScanRequested first, then enters scan state and clears the previous error
        /// text, so any handler of the event still sees the old message.
        /// </summary>
        public RelayCommand ScanCommand =>
            new RelayCommand(_ =>
            {
                StartScanRequested?.Invoke();
                IsScanStateActive = true;
                ErrorMessage = string.Empty;
            });

        public RelayCommand CloseCommand =>
            new RelayCommand(_ =>
            {
                Model.Close();
            });

        public CheckInErrorViewModel()
        {
        }

        /// <summary>
        /// Stores the message and leaves scan state before raising the event, so the error panel
        /// opens with the new text.
        /// </summary>
        public void ShowError(string message)
        {
            ErrorMessage = message;
            IsScanStateActive = false;
            ShowErrorViewRequested?.Invoke();
        }
    }
}
