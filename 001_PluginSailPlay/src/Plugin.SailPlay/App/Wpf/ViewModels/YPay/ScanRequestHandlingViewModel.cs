/*
 * Backs a scan-request window. ScanCommand raises StartScanRequested and then turns
 * IsScanStateActive on, ScanCodeCommand and CloseCommand forward to the ScanRequestHandlingModel,
 * and each command property builds a new RelayCommand on every read.
 */
using System;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.YPay;
using Resto.Front.Api;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.ViewModels.YPay
{
    public class ScanRequestHandlingViewModel : BaseViewModel
    {
        private readonly ILogger _logger;
        private readonly Action<string> _scanCodeHandler;
        private bool _isScanStateActive = false;

        public event Action StartScanRequested;
        
        public ScanRequestHandlingModel Model => base.Model as ScanRequestHandlingModel;

        /// <summary>
        /// The event fires before the flag is set, so subscribers still see IsScanStateActive at
        /// its previous value.
        /// </summary>
        public RelayCommand ScanCommand => new RelayCommand(_ => { StartScanRequested?.Invoke(); IsScanStateActive = true;});
        public RelayCommand CloseCommand => new RelayCommand(_ => {Model.Close();});
        
        public RelayCommand ScanCodeCommand => new RelayCommand(_ => { Model.ScanCode(); });

        public bool IsScanStateActive
        {
            get => _isScanStateActive;
            set
            {
                // Equal values are skipped, so PropertyChanged is raised only on a real change.
                if (_isScanStateActive != value)
                {
                    _isScanStateActive = value;
                    OnPropertyChanged(nameof(IsScanStateActive));
                }
            }
        }
    }
}
