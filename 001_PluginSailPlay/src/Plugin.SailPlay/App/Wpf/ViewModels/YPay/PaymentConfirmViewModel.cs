/*
 * Sends close and confirm commands for a payment confirmation window to a PaymentConfirmModel and
 * passes an exception handler through to it. The constructor assigns no model, so one must be set
 * before the handler setter or either command is used.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.YPay;
using System;
using System.Reactive.Disposables;

namespace Plugin.SailPlay.App.Wpf.ViewModels.YPay
{
    /// <summary>
    /// ViewModel окна подтверждения оплаты Я.Пэй
    /// </summary>
    public class PaymentConfirmViewModel : BaseViewModel
    {
        /// <summary>
        /// The getter returns null without a model; the setter needs Model to already be a
        /// PaymentConfirmModel.
        /// </summary>
        public Action<Exception> ExceptionHandler
        {
            get => Model?.ExceptionHandler;
            set => Model.ExceptionHandler = value;
        }

        public PaymentConfirmModel Model => base.Model as PaymentConfirmModel;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();


        #region Commands
        public RelayCommand CloseCommand =>
            new RelayCommand(_ =>
            {
                Model.Close();
            });

        public RelayCommand ConfirmCommand =>
            new RelayCommand(_ =>
            {
                Model.Confirm();
            });

        #endregion Commands
        public PaymentConfirmViewModel()
        {

        }

        /// <summary>
        /// Disposing a CompositeDisposable disposes its contained items, and calling Dispose again
        /// does no further harm.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
        }
    }
}
