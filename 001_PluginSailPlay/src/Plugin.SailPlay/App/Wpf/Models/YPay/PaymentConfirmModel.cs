/*
 * Backs a payment confirmation window. Confirm just closes it, while Close first reports a
 * ConstraintViolationException to the caller's handler, so dismissing the window reaches the
 * caller as an error rather than a silent cancel.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Resto.Front.Api.Exceptions;
using System;

namespace Plugin.SailPlay.App.Wpf.Models.YPay {
    /// <summary>
    /// Модель подтверждения оплаты
    /// </summary>
    public class PaymentConfirmModel : BaseModel {
        private Action<Exception> _exceptionHandler;
        public Action<Exception> ExceptionHandler {
            get => _exceptionHandler;
            set {
                _exceptionHandler = value;
                OnPropertyChanged(nameof(ExceptionHandler));
            }
        }
        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        /// <param name="exceptionHandler"></param>
        public PaymentConfirmModel(Action<Exception> exceptionHandler) {
            ExceptionHandler = exceptionHandler;
        }
        /// <summary>
        /// Закрытие модели подтверждения
        /// </summary>
        public void Close() {
            // The handler is called first, on the calling thread; only the close goes through the
            // dispatcher.
            ExceptionHandler(new ConstraintViolationException("Can't cancel confirmation"));
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }
        /// <summary>
        /// Подтверждение
        /// </summary>
        public void Confirm() {
            // Closes without calling ExceptionHandler, which the caller can take as confirmation.
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }
    }
}
