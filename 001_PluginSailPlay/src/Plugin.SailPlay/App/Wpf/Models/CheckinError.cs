/*
 * Backs a check-in error window that also accepts a new scan. A scan is handled only while the
 * view model reports that scanning is active. The trimmed value is turned into a loyalty client id
 * by a service taken from the Ninject kernel, and that client is then authorized on the order. On
 * success the window closes. An unreadable code or a failed authorization shows an error through
 * the view model and leaves the window open for another scan.
 */
using System;
using Ninject;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.ViewModels;

namespace Plugin.SailPlay.App.Wpf.Models
{
    public class CheckInErrorModel : BaseModel
    {
        private readonly IOperationService _operationService;
        /// <summary>
        /// Resolved only in the full constructor. The parameterless constructor leaves it null, and
        /// OnBarcodeScanned uses it without a null check.
        /// </summary>
        private readonly Oem.Core.Interfaces.ILoyaltyService _loyaltyService;

        private string _errorMessage;

        public Guid OrderId { get; }
        public IViewManager ViewManager { get; private set; }

        public CheckInErrorModel()
        {
        }

        public CheckInErrorModel(Guid orderId, IViewManager viewManager, string errorMessage,
            IOperationService operationService)
        {
            _loyaltyService = PluginContext.Kernel.Get<Oem.Core.Interfaces.ILoyaltyService>();
            ViewManager = viewManager;
            _operationService = operationService;

            OrderId = orderId;
            _errorMessage = errorMessage;
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // Raises a change notification only when the text actually changes.
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }

        public void OnBarcodeScanned(string value)
        {
            var scanViewModel = ViewModel as CheckInErrorViewModel;
            // Scans are ignored when the view model is a different type or scanning is switched
            // off.
            if (scanViewModel == null || !scanViewModel.IsScanStateActive)
            {
                return;
            }

            RunLoadingOperation(() =>
            {
                SetLoadingMessage("Обработка кода, пожалуйста подождите");
                var order = PluginContext.Operations.GetOrderById(OrderId);
                // A null id means the scanned value was not recognised as a client code, which
                // leads to the incorrect-barcode message.
                int? oemClientId = _loyaltyService.GetOemClientIdFromScan(value.Trim());
                if (oemClientId != null)
                {
                    // On failure, errorDescription carries the reason and is shown as is.
                    if (_loyaltyService.TryAuthorizate((int)oemClientId, order, _operationService,
                            out var errorDescription))
                    {
                        Close();
                        return;
                    }

                    var checkInErrorViewModel = ViewModel as CheckInErrorViewModel;
                    if (checkInErrorViewModel != null)
                    {
                        checkInErrorViewModel.ShowError(errorDescription);
                    }
                }
                else
                {
                    var checkInErrorViewModel = ViewModel as CheckInErrorViewModel;
                    if (checkInErrorViewModel != null)
                    {
                        checkInErrorViewModel.ShowError("Некорректный штрихкод. Повторите сканирование.");
                    }
                }
            });
        }

        /// <summary>Закрытие окна</summary>
        public void Close()
        {
            ViewModel.Window.Dispatcher.Invoke(ViewModel.Window.Close);
        }

        /// <summary>
        /// Clears only the view manager. The loyalty and operation services are readonly and stay
        /// set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ViewManager = null;
            }

            base.Dispose(disposing);
        }
    }
}
