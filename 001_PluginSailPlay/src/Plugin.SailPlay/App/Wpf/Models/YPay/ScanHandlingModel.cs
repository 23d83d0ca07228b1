/*
 * Backs a window that waits for a barcode scan during Yandex quick pay handling. OnBarcodeScanned
 * passes the scanned string to ScanHandler and then closes the window. Close instead reports a
 * PaymentActionFailedException to ExceptionHandler and then closes, so the caller learns through a
 * callback which way the window ended.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Resto.Front.Api.Exceptions;
using System;

namespace Plugin.SailPlay.App.Wpf.Models.YPay {
    /// <summary>
    /// Модел для ScanHandlingView
    /// </summary>
    public class ScanHandlingModel : BaseModel {
        private Action<string> _scanHandler;
        private Action<Exception> _exceptionHandler;
        public Action<Exception> ExceptionHandler {
            get => _exceptionHandler;
            set {
                _exceptionHandler = value;
                OnPropertyChanged(nameof(ExceptionHandler));
            }
        }
        /// <summary>
        /// Обработчик событий сканирования
        /// </summary>
        public Action<string> ScanHandler {
            get => _scanHandler;
            set {
                // With no handler set, the null-conditional gives null and ?? true allows the
                // assignment; otherwise the value is stored only when it differs from the current
                // handler.
                if (!_scanHandler?.Equals(value) ?? true) {
                    _scanHandler = value;
                    OnPropertyChanged(nameof(ScanHandler));
                }
            }
        }
        /// <summary>
        /// Конструтор с параметрами
        /// </summary>
        /// <param name="exceptionHandler"></param>
        /// <param name="scanHandler"></param>
        public ScanHandlingModel(Action<Exception> exceptionHandler, Action<string> scanHandler) {
            ExceptionHandler = exceptionHandler;
            ScanHandler = scanHandler;
        }
        /// <summary>
        /// Закрытие модели ScanHandlingView
        /// </summary>
        public void Close() {
            ExceptionHandler(new PaymentActionFailedException("Обработка оплаты Yandex quick pay, была приостановлена", false));
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }
        /// <summary>
        /// Подтверждение сканирования
        /// </summary>
        public void OnBarcodeScanned(string value) {
            // The handler runs first, on the calling thread; the window closes only after it
            // returns.
            ScanHandler(value);
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }
    }
}
