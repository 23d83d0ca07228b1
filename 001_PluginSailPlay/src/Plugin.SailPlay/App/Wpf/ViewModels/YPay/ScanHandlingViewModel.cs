/*
 * View model for a scan window. Exposes the ScanHandlingModel's scan callback and a close command
 * to the view; Model is the base model cast, null if it has another type.
 */
using System;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.YPay;

namespace Plugin.SailPlay.App.Wpf.ViewModels.YPay
{
    public class ScanHandlingViewModel : BaseViewModel
    {
        public event Action StartScanRequested;

        public ScanHandlingModel Model => base.Model as ScanHandlingModel;

        public Action<string> ScanHandler
        {
            get => Model?.ScanHandler;
            set => Model.ScanHandler = value;
        }

        public RelayCommand CloseCommand => new RelayCommand(_ => Model.Close());
    }
}
