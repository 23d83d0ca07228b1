/*
 * Classifies a scanned string and applies it to an iiko order. The first validator that accepts
 * the code decides how it is handled: as a quick check-in, an MTS Premium link, an MTS cashback
 * code, a guest phone, a loyalty card or a promocode. Each branch writes its result into the order
 * through extension methods and reports success as a bool or a PromocodeStatus. Phone and card
 * check-ins share one path that looks up the guest through the user client and stores the parsed
 * check-in data.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Clients.MtsPremium.Enum;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Params;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Validators;
using Plugin.SailPlay.App.Wpf.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using static Plugin.SailPlay.App.Helpers.PromocodeHelper;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>
    /// Распознавание сканированных кодов и применение их к заказу
    /// </summary>
    public static class BarcodeScannedHelper
    {
        /// <summary>
        /// Finds an 8-4-4-4-12 GUID anywhere in the string. Only lowercase letters and digits
        /// match, which is why the caller lowercases the barcode first.
        /// </summary>
        private static readonly Regex GuidRegex = new Regex("[a-z0-9]{8}-([a-z0-9]{4}-){3}[a-z0-9]{12}", RegexOptions.Compiled);

        /// <summary>
        /// Код, отсканированный на экране заказа: быстрый чекин, ссылка МТС Premium, кешбэк МТС, телефон, карта или промокод
        /// </summary>
        /// <returns>Код распознан и применён</returns>
        public static bool OnBarcodeScanned(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            // The order of checks matters because the first accepting validator takes the code.
            // For example, a string accepted as a phone returns that branch's result and is never
            // tried as a card or a promocode.
            if (new QuickCheckinValidator().Validate(barcode).IsValid)
            {
                // A quick check-in always counts as handled, whatever its inner steps achieved.
                QuickCheckinHelper.ScanAndNavigate(barcode, order, operationService, viewManager);
                return true;
            }

            if (new BonusLinkValidator().Validate(barcode).IsValid)
                return OnBonusLinkScanned(barcode, order, operationService, viewManager) == PromocodeStatus.Applied;

            if (new CashbackBarcodeValidator().Validate(barcode).IsValid)
                return OnCashbackBarcodeScanned(barcode, order, operationService, viewManager);

            if (new PhoneValidator().Validate(barcode).IsValid)
                return OnPhoneCheckInScanned(barcode, order, operationService, viewManager);

            if (new CardNumberValidator().Validate(barcode).IsValid)
                return OnCardCheckInScanned(barcode, order, operationService, viewManager);

            // Returns false unless the action-select promocode validator accepts the code.
            return new ActionSelectPromocodeValidator().Validate(barcode).IsValid
                   && OnPromocodeScanned(barcode, order, operationService, viewManager);
        }

        /// <summary>
        /// Ссылка МТС Premium с идентификатором клиента
        /// </summary>
        public static PromocodeStatus OnBonusLinkScanned(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            if (!PluginContext.Config.EnabledMtsPremium)
                return PromocodeStatus.MtsPassNotAvailable;

            // Guid.Parse throws FormatException when the link contains no GUID, because a failed
            // Match has an empty Value.
            var clientId = Guid.Parse(GuidRegex.Match(barcode.ToLower()).Value);
            // Sets the premium client id first and then marks the premium status as active.
            order.SetPremiumClientId(clientId, operationService)
                .SetPremiumStatus(PremiumStatus.Active, operationService);

            Log.Information("MTS Premium client {ClientId} added to order {OrderId}", clientId, order.Id);
            return PromocodeStatus.Applied;
        }

        /// <summary>
        /// Код кешбэка МТС «{id подарка}&amp;{промокод}@»
        /// </summary>
        public static bool OnCashbackBarcodeScanned(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager,
            WindowsParrent windowsParrent = WindowsParrent.Default)
        {
            // For "<gift guid>&PROMO1@" the newlines and '@' are removed and the split gives the
            // gift guid and "PROMO1". Any segments after a second '&' are ignored.
            var parts = barcode.Replace("\n", "").Replace("@", "").Split('&');
            // parts[0] always exists because Split returns at least one element. A code without
            // '&' therefore passes the GUID parse and fails on the length check.
            if (!PluginContext.Config.EnabledMtsCashback || !Guid.TryParse(parts[0], out var giftId) || parts.Length < 2)
                return false;

            // The promocode part is stored as the order's promocode data, and the gift id is
            // stored next to it.
            order.SetPromocodeData(parts[1], operationService)
                .SetCashbackGiftId(giftId, operationService);

            Log.Information("MTS Cashback gift {GiftId} added to order {OrderId} ({Window})", giftId, order.Id, windowsParrent);
            return true;
        }

        /// <summary>
        /// Plus signs are removed before the lookup, so "+7…" is searched as "7…".
        /// </summary>
        public static bool OnPhoneCheckInScanned(string phone, IOrder order, IOperationService operationService, IViewManager viewManager)
            => CheckIn(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone.Replace("+", "")), order, operationService,
                "string_failed_get_user_phone_number_info");

        public static bool OnCardCheckInScanned(string cardNumber, IOrder order, IOperationService operationService, IViewManager viewManager)
            => CheckIn(new KeyValuePair<UserIdParam, object>(UserIdParam.PartnerKey, cardNumber), order, operationService,
                "string_failed_get_user_card_number_info");

        public static bool OnPromocodeScanned(string promocode, IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            // The phone from an earlier check-in is passed to the promocode check. Without a
            // check-in, null is passed.
            var status = CheckPromocode(promocode, order.GetCheckinData()?.UserPhone);
            // A rejected code records its status on the order and does not store the promocode
            // itself.
            if (status != PromocodeStatus.Applied)
            {
                order.SetPromocodeStatus(status, operationService);
                return false;
            }

            order.SetPromocodeData(promocode, operationService);
            return true;
        }

        private static bool CheckIn(KeyValuePair<UserIdParam, object> userId, IOrder order, IOperationService operationService, string errorKey)
        {
            // A null response body and any status other than OK both count as failure.
            var user = PluginContext.UserClient.GetUserInfo(userId).Data;
            if (user?.Status != ResponceStatus.OK)
            {
                // The localized template receives the phone or card value as {0}. An unknown key
                // displays the key text itself.
                PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString(errorKey), userId.Value));
                return false;
            }

            // Marks the check-in as not entered by hand, then stores the guest data parsed from
            // the response.
            order.SetCheckInByHand(false, operationService)
                .SetCheckinData(CheckinData.Parse(user), operationService);
            return true;
        }
    }
}
