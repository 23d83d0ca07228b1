/*
 * Runs whole screen and scanner flows of the plug-in against a fresh PluginFixture. Afterwards it
 * inspects the order, the in-memory SailPlay guest, the host log and host messages. Where a flow
 * ends by opening a window that cannot be shown under Mono, Record.Exception swallows the
 * exception, and only the state written before that point is checked. Scan gives every barcode its
 * own one-latte order, so each scan's result is checked in isolation. The menu test switches the
 * host culture after start-up to show that the plug-in follows it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Clients.SailPlay.InMemory;
using Ninject;
using Oem.Client;
using Oem.Core.Interfaces;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Handlers;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.SailPlay.Tests
{
    public class ScreenJobsTests
    {
        [Fact]
        public void PaymentScreen_AddsDiscountAndPointsPayments_GuestNameComments_AttributesAndOemPreAuthorization()
        {
            using var fixture = new PluginFixture();
            // A 10% action on SKU 1001 prices each latte at 225 instead of 250.
            fixture.SailPlay.AddAction(new SailPlayAction { Name = "Latte -10%", Sku = "1001", DiscountPercent = 10 });
            var order = fixture.OpenOrder(fixture.Latte);
            fixture.Host.AddItem(order, fixture.Cheesecake, comment: "no sugar");
            // Order is latte 250 + cheesecake 300 + two lattes 500 = 1050. The action takes 25 off
            // each of the three lattes, giving the 75 discount payment and an OEM sum of 1050 - 75
            // = 975.
            fixture.Host.AddItem(order, fixture.Latte, 2);
            order.SetCheckinData(CheckinData.Parse(fixture.SailPlay.User(PluginFixture.GuestPhone).ToData()), fixture.Host);
            // Asks to spend 100 of the guest's 500 points, which the payment screen turns into the
            // Points payment.
            order.SetPointsData(100, fixture.Host);
            // The out result is discarded; only the pre-authorization line in the log is checked
            // below.
            PluginContext.Kernel.Get<ILoyaltyService>().TryAuthorizate(OemPartner.AddClient("OEM-1", true).Id, order, fixture.Host, out _);

            // Captures any exception so the assertions still see what the screen handler did
            // before it.
            Record.Exception(() => fixture.Host.NavigateToPaymentScreen(order));

            Assert.Equal(100m, order.PaymentList.Single(p => p.Type == fixture.Points).Sum);
            Assert.Equal(75m, order.PaymentList.Single(p => p.Type == fixture.Discount).Sum);
            // The guest's first name lands on both latte lines, while the cheesecake keeps the
            // comment it was added with.
            Assert.Equal(new[] { "Anna", "no sugar", "Anna" }, order.ItemList.Select(i => i.CommentText).ToArray());
            // The order's external data JSON must carry the cashier's id as waiterId.
            Assert.Contains($"\"waiterId\":\"{fixture.Cashier.Id}\"", fixture.Host.TryGetOrderExternalDataByKey(order, "ExternalData_json"));
            // The check-in is recorded on the SailPlay side as a custom variable on the guest.
            Assert.True(fixture.SailPlay.User(PluginFixture.GuestPhone).CustomVars.ContainsKey("check-in start"));
            Assert.Contains(fixture.Host.Log.Lines, line => line.Contains("OEM pre-authorization") && line.Contains("Sum: 975")
                && line.Contains("ProductCode: \"1001\", Name: \"Latte\", Price: 225"));
            // The flow must finish without asking the cashier anything.
            Assert.Empty(fixture.Host.ViewManager.Popups);
        }

        // OnScreenChanged's lambda mentions the guest windows, so under Mono it never runs; this is the clearing it does
        // (ClearOrder, then RemoveCommentAboutGuestToPosition).
        [Fact]
        public void OrderEditScreen_ClearingCode_RemovesOnlyTheSailPlayPaymentsAndGuestNameComments()
        {
            using var fixture = new PluginFixture();
            fixture.SailPlay.AddAction(new SailPlayAction { Name = "Latte -10%", Sku = "1001", DiscountPercent = 10 });
            var order = fixture.OpenOrder(fixture.Latte);
            fixture.Host.AddItem(order, fixture.Cheesecake, comment: "no sugar");
            order.SetCheckinData(CheckinData.Parse(fixture.SailPlay.User(PluginFixture.GuestPhone).ToData()), fixture.Host);
            order.SetPointsData(50, fixture.Host);
            Record.Exception(() => fixture.Host.NavigateToPaymentScreen(order));
            fixture.Host.AddPayment(order, fixture.Cash, 100);
            // The Points payment, the Discount payment (25 for the one latte) and the cash added
            // by hand.
            Assert.Equal(3, order.PaymentList.Count);

            // First clearing step: ClearSailPlayPrefers runs inside an edit session and takes
            // effect only on SubmitChanges.
            fixture.Host.CreateEditSession().ClearSailPlayPrefers(order).SubmitChanges(fixture.Host);

            // Only the cash payment survives, with its sum unchanged.
            Assert.Equal(new[] { (fixture.Cash, 100m) }, order.PaymentList.Select(p => ((PaymentType)p.Type, p.Sum)).ToArray());

            // ClearOrder leaves comments alone; the guest name is still there until the second
            // step.
            Assert.Equal(new[] { "Anna", "no sugar" }, order.ItemList.Select(i => i.CommentText).ToArray());
            var handler = typeof(NavigatingScreenEventsHandler);
            // Calls the handler's private method by reflection on an uninitialized instance,
            // skipping its constructor. This works only while the method uses no instance fields.
            handler.GetMethod("RemoveCommentAboutGuestToPosition", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(FormatterServices.GetUninitializedObject(handler), new object[] { order, fixture.Host });
            // The guest-name comment becomes null, and the cashier's own comment stays.
            Assert.Equal(new[] { null, "no sugar" }, order.ItemList.Select(i => i.CommentText).ToArray());
        }

        // The guest-info window it then opens can't be shown under Mono: the data is on the order before that.
        [Fact]
        public void QuickCheckinCode_ScannedOnOrderScreen_PutsItsGuestPromocodeAndYandexTokenOnTheOrder()
        {
            using var fixture = new PluginFixture();
            // AddAction returns the action, whose Id ties promocode SPRING to a 20% discount.
            fixture.SailPlay.AddPromocode("SPRING", fixture.SailPlay.AddAction(new SailPlayAction { Name = "Spring", DiscountPercent = 20 }).Id);
            var order = fixture.OpenOrder(fixture.Latte);

            // The quick check-in code carries a promocode plus guest info with a phone and a
            // Yandex payment token; the trailing newline is kept as a scanner sends it.
            Record.Exception(() => BarcodeScannedHelper.OnBarcodeScanned(
                "s-p:{\"promocode\":\"SPRING\",\"guest_info\":{\"phone\":\"79991112233\",\"yandex_payment_token\":\"p.on-token-1\"}}\n",
                order, fixture.Host, fixture.Host.ViewManager));

            var checkin = order.GetCheckinData();
            // Check-in data is filled from the SailPlay guest found by that phone: the name and
            // the 500 points come from the fixture.
            Assert.Equal((PluginFixture.GuestPhone, "Anna", 500), (checkin.UserPhone, checkin.FirstName, checkin.TotalPoints));
            Assert.Equal("SPRING", order.GetPromocodeData());
            // The token is read back through the plug-in's Yandex Pay service for this order.
            Assert.Equal("p.on-token-1", PluginContext.YPayService.GetToken(order, fixture.Host));
        }

        [Fact]
        public void BarcodeOnOrderScreen_PhoneCardMtsAndPromocodeScans_AreAppliedToTheOrder()
        {
            // Both MTS options are switched on before the plug-in starts; without them the premium
            // and cashback scans are not applied.
            using var fixture = new PluginFixture(f => { f.Config.EnabledMtsPremium = true; f.Config.EnabledMtsCashback = true; });
            fixture.SailPlay.AddUser("79995556677", "5555555555").FirstName = "Boris";
            fixture.SailPlay.AddPromocode("SPRING", fixture.SailPlay.AddAction(new SailPlayAction { Name = "Spring", DiscountPercent = 20 }).Id);
            var (client, gift) = (Guid.NewGuid(), Guid.NewGuid());

            // The leading '+' on the phone is accepted.
            var byPhone = Scan(fixture, "+" + PluginFixture.GuestPhone, true);
            // A ten-digit card number finds the second guest, Boris.
            var byCard = Scan(fixture, "5555555555", true);
            // A phone unknown to SailPlay is not applied and raises the error asserted below.
            var unknownPhone = Scan(fixture, "79990009999", false);
            // The MTS Premium link carries the client GUID in upper case; it is still parsed back
            // to the same Guid.
            var premium = Scan(fixture, "https://premium.mts.ru/client/" + client.ToString().ToUpperInvariant(), true);
            // Cashback code layout: GUID, '&', promocode, '@'. The GUID becomes the gift id and
            // CB123 the promocode.
            var cashback = Scan(fixture, $"{gift}&CB123@\n", true);
            // Typed in lower case although created as SPRING; it is stored as typed.
            var promocode = Scan(fixture, "spring", true);
            var unknownPromocode = Scan(fixture, "NOPE42", false);

            Assert.Equal((PluginFixture.GuestPhone, "Anna"), (byPhone.GetCheckinData().UserPhone, byPhone.GetCheckinData().FirstName));
            Assert.Equal(("79995556677", "Boris"), (byCard.GetCheckinData().UserPhone, byCard.GetCheckinData().FirstName));
            Assert.Null(unknownPhone.GetCheckinData());
            // Host messages are (kind, title, text) tuples; the text is the localized format
            // filled with the phone.
            Assert.Contains(("Error", "SailPlay", string.Format(CultureHelper.GetCultureString("string_failed_get_user_phone_number_info"), "79990009999")),
                fixture.Host.Messages);
            Assert.Equal((client, Clients.MtsPremium.Enum.PremiumStatus.Active), (premium.GetPremiumClientId(), premium.GetPremiumStatus()));
            Assert.Equal(("CB123", gift), (cashback.GetPromocodeData(), cashback.GetCashbackGiftId()));
            Assert.Equal("spring", promocode.GetPromocodeData());
            // An unknown promocode stores the NotFound status and no promocode data.
            Assert.Equal((PromocodeHelper.PromocodeStatus.NotFound, null), (unknownPromocode.GetPromocodeStatus(), unknownPromocode.GetPromocodeData()));
        }

        [Fact]
        public void PluginMenuButtons_AreInTheHostsLanguage_AndRebuiltInTheNewOne()
        {
            // The culture is set in configure, so the plug-in registers its menu buttons in
            // Russian at start-up.
            using var fixture = new PluginFixture(f => f.Host.Settings.UICulture = new CultureInfo("ru-RU"));
            Assert.Equal(new[] { "Настройка SailPlay", "Настройка плагина SailPlay" }, fixture.Host.PluginsMenuButtons);

            // After the culture change the same two buttons must be rebuilt in English.
            fixture.Host.ChangeCulture(new CultureInfo("en-US"));

            Assert.Equal(new[] { "SailPlay configuration", "SailPlay plug-in configuration" }, fixture.Host.PluginsMenuButtons);
        }

        /// <summary>
        /// Opens a one-latte order, fails the test if OnBarcodeScanned's result differs from
        /// applied, and returns the order for later checks.
        /// </summary>
        private static Order Scan(PluginFixture fixture, string barcode, bool applied)
        {
            var order = fixture.OpenOrder(fixture.Latte);
            Assert.Equal(applied, BarcodeScannedHelper.OnBarcodeScanned(barcode, order, fixture.Host, fixture.Host.ViewManager));
            return order;
        }
    }
}
