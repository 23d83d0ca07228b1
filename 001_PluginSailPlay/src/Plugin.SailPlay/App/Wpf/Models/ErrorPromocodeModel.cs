/*
 * Turns a failed promocode status into a message and takes the user back to the window that opened
 * this one. The status comes from the order, where earlier code stored it, and the message is set
 * once in the constructor. A status with no case leaves ErrorMessage null. GoToBackPopUp picks the
 * return view from the stored parent value.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Views;
using Serilog;
using Plugin.SailPlay.App.Wpf.Enums;

namespace Plugin.SailPlay.App.Wpf.Models
{
    public class ErrorPromocodeModel : BaseModel
    {
        private readonly IOperationService _operationService;
        private readonly Guid _orderId;
        private readonly IViewManager _viewManager;
        private readonly Action<Exception> _onError;
        /// <summary>
        /// Decides which view GoToBackPopUp opens.
        /// </summary>
        private readonly WindowsParrent _windowsParrent;
        private string _errorMessage;

        /// <summary>
        /// Getter-Setter: Сообщение об ошибке
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // Unlike the other models here, it notifies on every set, even when the value is
                // unchanged.
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public ErrorPromocodeModel()
        { }

        public ErrorPromocodeModel(Guid orderGuid, IViewManager viewManager, Action<Exception> onError,
            IOperationService operationService, string promocode, WindowsParrent windowsParrent)
        {
            _operationService = operationService;
            _orderId = orderGuid;
            _viewManager = viewManager;
            _onError = onError;
            _windowsParrent = windowsParrent;

            var order = PluginContext.Operations.GetOrderById(orderGuid);
            // Read from the order rather than passed in. For example, ActionSelectorModel calls
            // SetPromocodeStatus just before opening the error view.
            var status = order.GetPromocodeStatus();

            switch (status)
            {
                case PromocodeHelper.PromocodeStatus.NotFound:
                    ErrorMessage = "Промокод " + promocode + " не найден. Проверьте корректность данных.";
                    break;
                case PromocodeHelper.PromocodeStatus.NotAvailable:
                    ErrorMessage = "Промокод " + promocode + " не доступен к применению. Проверьте настройки акции.";
                    break;
                // The timeout text leaves out the promocode, since the code was never found.
                case PromocodeHelper.PromocodeStatus.TimeOut:
                    ErrorMessage = "Не удалось найти промокод, проверьте подключение к интернету";
                    break;
                // The cashback not-found and not-available cases reuse the wording of the plain
                // promocode cases.
                case PromocodeHelper.PromocodeStatus.MtsCashBackNotFound:
                    ErrorMessage = "Промокод " + promocode + " не найден. Проверьте корректность данных.";
                    break;
                case PromocodeHelper.PromocodeStatus.MtsCashBackNotAvailable:
                    ErrorMessage = "Промокод " + promocode + " не доступен к применению. Проверьте настройки акции.";
                    break;
                case PromocodeHelper.PromocodeStatus.MtsPassNotAvailable:
                    ErrorMessage = "Проверьте настройки МТС Premium Pass";
                    break;
                case PromocodeHelper.PromocodeStatus.MtsPassInactive:
                    ErrorMessage = "Подписка МТС Premium не активна";
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Метод перехода на окно ввода данных промокода
        /// </summary>
        public void GoToBackPopUp()
        {
            try
            {
                // OrderGuestInfo goes back to guest info, and Default or UsePromocode go back to
                // promocode entry. Any other parent value shows nothing.
                if (_windowsParrent == WindowsParrent.OrderGuestInfo)
                {
                    PluginContext.ViewSession.ShowView(() =>
                        OrderGuestInfoView.Generator(_orderId, _viewManager, _onError, _operationService));
                }
                else if (_windowsParrent == WindowsParrent.Default || _windowsParrent == WindowsParrent.UsePromocode)
                {
                    PluginContext.ViewSession.ShowView(() =>
                        UsePromocodeView.Generator(_orderId, _viewManager, _onError, _operationService));
                }
            }
            catch (Exception e)
            {
                // A failure to open the view is logged and swallowed, so this window stays on
                // screen.
                Log.Error(e, e.Message);
                return;
            }
        }
    }
}
