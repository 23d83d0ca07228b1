/*
 * Backs a prompt for a scan during Yandex quick pay handling. ScanCode only closes the window and
 * reports nothing. Close reports a PaymentActionFailedException to ExceptionHandler before
 * closing.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Resto.Front.Api.Exceptions;
using System;

namespace Plugin.SailPlay.App.Wpf.Models.YPay {
    public class ScanRequestHandlingModel : BaseModel {
        private Action<Exception> _exceptionHandler;

        public Action<Exception> ExceptionHandler {
            get => _exceptionHandler;
            set {
                _exceptionHandler = value;
                OnPropertyChanged(nameof(ExceptionHandler));
            }
        }

        public ScanRequestHandlingModel(Action<Exception> exceptionHandler) {
            ExceptionHandler = exceptionHandler;
        }

        public void Close() {
            ExceptionHandler(new PaymentActionFailedException("Обработка оплаты Yandex quick pay, была приостановлена", false));
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }

        public void ScanCode() {
            // No scan value passes through this model; the only signal sent back to the caller is
            // the exception reported by Close.
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }
    }
}
