/*
 * Decodes quick check-in barcodes, which carry a JSON payload after a four-character prefix, and
 * applies them to an order. It attaches any Yandex Pay token, checks in the guest by phone and
 * applies any promocode. The guest info view opens only after a successful check-in.
 */
using System;
using Newtonsoft.Json;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using static Plugin.SailPlay.App.Helpers.BarcodeScannedHelper;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>
    /// Код быстрого чекина «s_p:{json}» или «s-p:{json}» (или набранный в русской раскладке «ы_зЖ...»)
    /// </summary>
    public static class QuickCheckinHelper
    {
        private const string Prefix = "s_p:";
        private const string RussianLayoutPrefix = "ы_зЖ";

        public static QuickCheckin ConvertFromBarcode(string barcode)
        {
            // Text typed in the Russian layout is converted key for key first, so the prefix and
            // the JSON braces and quotes become readable.
            barcode = barcode.Replace("\n", "");
            if (barcode.StartsWith(RussianLayoutPrefix))
                barcode = KeyboardLayoutConverter.ConvertRuToEn(barcode);

            // The first four characters are skipped whatever they are, so "s-p:" works as well.
            // Invalid JSON makes DeserializeObject throw, while a JSON null gives null, which the
            // later null-conditional checks tolerate.
            return JsonConvert.DeserializeObject<QuickCheckin>(barcode.Substring(Prefix.Length));
        }

        public static bool HasPromocode(QuickCheckin quickCheckin) => !string.IsNullOrWhiteSpace(quickCheckin?.Promocode);

        public static bool HasGuest(QuickCheckin quickCheckin) => !string.IsNullOrWhiteSpace(quickCheckin?.GuestInfo?.Phone);

        /// <summary>
        /// Применить код к заказу (гость, промокод, токен Yandex Pay) и открыть информацию о госте
        /// </summary>
        public static void ScanAndNavigate(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            var quickCheckin = ConvertFromBarcode(barcode);

            var token = quickCheckin?.GuestInfo?.YandexPaymentToken;
            // The token is attached before the check-in and whether or not the check-in succeeds.
            if (!string.IsNullOrWhiteSpace(token))
                PluginContext.YPayService.AddYToken(order, token, operationService);

            var guestAdded = HasGuest(quickCheckin) && OnPhoneCheckInScanned(quickCheckin.GuestInfo.Phone, order, operationService, viewManager);

            // The promocode is applied even if the guest check-in failed, and its result is
            // ignored here.
            if (HasPromocode(quickCheckin))
                OnPromocodeScanned(quickCheckin.Promocode, order, operationService, viewManager);

            if (guestAdded)
                ShowGuestInfo(order.Id, operationService, viewManager);
        }

        private static void ShowGuestInfo(Guid orderId, IOperationService operationService, IViewManager viewManager)
            => PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(orderId, viewManager, ex => { }, operationService));
    }
}
