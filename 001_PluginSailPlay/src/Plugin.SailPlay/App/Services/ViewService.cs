using System.Globalization;
using System.Windows;
using Oem.Core.Interfaces;
using Plugin.SailPlay.App.Wpf.Views;
using Plugin.SailPlay.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.SailPlay.App.Services
{
    /// <summary>
    /// Plugin dialogs on the front screen, all shown through PluginContext.ViewSession.
    /// </summary>
    public class ViewService : IViewService
    {
        /// <summary>
        /// Отобразить ошибку начисления
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="operationService"></param>
        /// <param name="order"></param>
        /// <param name="vm"></param>
        public void ShowCheckInErrorDialog(string errorMessage,
            IOperationService operationService,
            IOrder order,
            IViewManager vm)
        {
            // The error view receives only the order id, not the order object.
            PluginContext.ViewSession.ShowView(() => CheckInErrorView.Generator(order.Id, vm,
                errorMessage, operationService));
        }

        /// <summary>
        /// Отобразить окно конфигурации
        /// </summary>
        public void ShowConfiguration()
        {
        }


        /// <summary>
        /// Отобразить окно ручного ввода кода
        /// </summary>
        /// <returns></returns>
        public string ShowManualCodeInput()
        {
            return string.Empty;
        }

        /// <summary>
        /// Отобразить уведомление, что заказ будет оплачен определённым способом
        /// </summary>
        /// <param name="operationService"></param>
        /// <param name="order"></param>
        /// <param name="paymentName"></param>
        /// <param name="paymentSum"></param>
        /// <param name="vm"></param>
        /// <param name="currencyInfo"></param>
        public void ShowPaymentNotification(IOperationService operationService,
            IOrder order,
            string paymentName,
            string paymentSum,
            IViewManager vm,
            CultureInfo currencyInfo = null)
        {
            // Without a culture, the currency symbol comes from ru-RU. paymentSum is inserted
            // exactly as given and is not formatted with this culture.
            if (currencyInfo == null)
                currencyInfo = new CultureInfo("ru-RU");

            // Example: paymentName "X" and paymentSum "150.00" give the title «X» and the bold
            // text "150.00" followed by the culture's currency symbol.
            var title = $"Заказ будет оплачен «{paymentName}»";
            var descriptionNormal = $"В размере: ";
            var descriptionBold = $"{paymentSum} {currencyInfo.NumberFormat.CurrencySymbol}";

            PluginContext.ViewSession.ShowView(() => CustomNotificationView.Generator(title,
                descriptionNormal,
                descriptionBold));
        }

        /// <summary>
        /// Отобразить окно ожидания сканирования
        /// </summary>
        /// <param name="operationService"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public string ShowScanWaiting(IOperationService operationService, IOrder order)
        {
            return string.Empty;
        }
    }
}
