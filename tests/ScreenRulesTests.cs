/*
 * Checks the rules behind the plug-in's screens. These are the validators that recognise scanned
 * codes, the quick check-in decoder and retrying the calc after a server failure. They also
 * include promocode status and service-message parsing, SMS code confirmation, and guest history,
 * privilege and personal-offer views built from SailPlay data. Most tests change the fixture's
 * in-memory SailPlay between calls, for instance by switching it Offline, so the same helper is
 * seen succeeding and failing. SailPlaySmsHelper is reached only through reflection by type name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Clients.SailPlay.InMemory;
using Clients.SailPlay.Models;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Validators;
using Xunit;
using static Plugin.SailPlay.App.Helpers.PromocodeHelper;

namespace Plugin.SailPlay.Tests
{
    public class ScreenRulesTests
    {
        [Fact]
        public void ScannedCodes_AreRecognisedByTheirValidators_AndMtsCodesAreIgnoredWhenMtsIsOff()
        {
            using var fixture = new PluginFixture();
            var guid = Guid.NewGuid().ToString();

            // Host matching ignores case and the id must be a GUID; another host or a numeric id
            // fails.
            Assert.True(new BonusLinkValidator().Validate("https://PREMIUM.MTS.RU/c/" + guid.ToUpperInvariant()).IsValid);
            Assert.False(new BonusLinkValidator().Validate("https://example.com/c/" + guid).IsValid);
            Assert.False(new BonusLinkValidator().Validate("https://premium.mts.ru/c/12345").IsValid);
            // Needs GUID, '&', code and a closing '@'; a newline after the '@' is accepted.
            Assert.True(new CashbackBarcodeValidator().Validate(guid + "&CB1@\n").IsValid);
            Assert.False(new CashbackBarcodeValidator().Validate(guid + "&CB1").IsValid);
            Assert.False(new CashbackBarcodeValidator().Validate("not-a-guid&CB1@").IsValid);
            // International numbers with '+' pass; a leading 0 or only ten digits fails.
            Assert.True(new PhoneValidator().Validate("+375291234567").IsValid);
            Assert.True(new PhoneValidator().Validate("+998901234567").IsValid);
            Assert.False(new PhoneValidator().Validate("09991112233").IsValid);
            Assert.False(new PhoneValidator().Validate("7999111223").IsValid);
            // Ten digits pass and nine fail.
            Assert.True(new CardNumberValidator().Validate("1234567890").IsValid);
            Assert.False(new CardNumberValidator().Validate("123456789").IsValid);
            // Three characters plus a trailing newline pass; two are too short and 31 too long.
            Assert.True(new ActionSelectPromocodeValidator().Validate("ABC\n").IsValid);
            Assert.False(new ActionSelectPromocodeValidator().Validate("AB").IsValid);
            Assert.False(new ActionSelectPromocodeValidator().Validate(new string('A', 31)).IsValid);

            var order = fixture.OpenOrder(fixture.Latte);
            // The default fixture has both MTS options off, so even codes the validators accept
            // are not applied and nothing is stored on the order.
            Assert.False(BarcodeScannedHelper.OnBarcodeScanned("https://premium.mts.ru/c/" + guid, order, fixture.Host, fixture.Host.ViewManager));
            Assert.False(BarcodeScannedHelper.OnBarcodeScanned(guid + "&CB1@", order, fixture.Host, fixture.Host.ViewManager));
            Assert.Equal((null, null, null), (order.GetPremiumClientId(), order.GetCashbackGiftId(), order.GetPromocodeData()));
        }

        [Fact]
        public void QuickCheckinCode_TypedInTheRussianLayout_IsConvertedBeforeDecoding()
        {
            // The keys of a quick check-in code as typed on a Russian keyboard layout.
            const string typedInRussian = "ы_зЖХЭпгуые_штащЭЖХЭзрщтуЭЖЭ79991112233ЭЪЪ";

            // The expected string is the decoder's input form after key-by-key conversion to the
            // English layout.
            Assert.Equal("s_p:{\"guest_info\":{\"phone\":\"79991112233\"}}", KeyboardLayoutConverter.ConvertRuToEn(typedInRussian));
            // ConvertFromBarcode does the layout conversion itself and accepts the trailing
            // newline; this code has a guest but no promocode.
            var code = QuickCheckinHelper.ConvertFromBarcode(typedInRussian + "\n");
            Assert.Equal(("79991112233", true, false), (code.GuestInfo.Phone, QuickCheckinHelper.HasGuest(code), QuickCheckinHelper.HasPromocode(code)));
        }

        [Fact]
        public void CalcRetry_IsOfferedWhileTheServerFails_AndStopsWhenTheCashierSaysNo()
        {
            using var fixture = new PluginFixture();
            var order = fixture.OpenOrder(fixture.Latte);
            // One calc while the server is up; Offline is set only afterwards, so the retries
            // fail.
            order.MarketingActionCalc(fixture.Host);
            fixture.SailPlay.Offline = true;
            // Answers are queued in order: yes to the first retry prompt, no to the second.
            fixture.Host.ViewManager.QueueYesNo(true);
            fixture.Host.ViewManager.QueueYesNo(false);

            fixture.Host.ViewManager.ShowRetryCalcIfError(fixture.Host, order);

            // A failed calc, a yes, a second failed calc and a no give two prompts and two Calc
            // log lines with status 0.
            Assert.Equal(2, fixture.Host.ViewManager.Popups.Count(p => p.Kind == "YesNo"
                && p.Text == CultureHelper.GetCultureString("string_failed_to_calculate_shares_for_this_order")));
            Assert.Equal(2, fixture.Host.Log.Lines.Count(line => line.Contains("SailPlay \"Calc\": 0")));
            // The order holds no calc data at the end.
            Assert.Null(order.GetMarketingActionCalcData());
        }

        [Fact]
        public void PromocodeStatus_FollowsTheServer_AndServiceMessagesGiveTextAndButtons()
        {
            using var fixture = new PluginFixture();
            fixture.SailPlay.AddUser("79995556677");
            // Service text format: 'Message {text} BUTTON {a, b}', where the buttons are separated
            // by commas.
            var action = fixture.SailPlay.AddAction(new SailPlayAction { Name = "Cookie", ServiceMsg = "Message {Add a cookie?} BUTTON {Yes, No thanks}" });
            fixture.SailPlay.AddPromocode("COOKIE", action.Id);
            // Passing phone restricts this promocode to the fixture's guest.
            fixture.SailPlay.AddPromocode("ANNAONLY", action.Id, phone: PluginFixture.GuestPhone);

            // The lower-case code still matches COOKIE.
            Assert.Equal(PromocodeStatus.Applied, CheckPromocode("cookie"));
            Assert.Equal(PromocodeStatus.Applied, CheckPromocode("ANNAONLY", PluginFixture.GuestPhone));
            // Another guest using Anna's code gets NotAvailable rather than NotFound.
            Assert.Equal(PromocodeStatus.NotAvailable, CheckPromocode("ANNAONLY", "79995556677"));
            Assert.Equal(PromocodeStatus.NotFound, CheckPromocode("MISSING"));
            // Only the two failing checks raise errors, in the order they ran; the successful ones
            // show nothing.
            Assert.Equal(new[] { "string_promo_code_not_available_for_use", "string_promo_code_was_not_found" }.Select(CultureHelper.GetCultureString),
                fixture.Host.Messages.Where(m => m.Kind == "Error").Select(m => m.Text));
            Assert.Equal("Add a cookie?", GetPromoCodeServiceMessage("COOKIE"));
            Assert.Equal(new[] { "Yes", "No thanks" }, GetPromoCodeButtons("COOKIE"));
            // Without a Message part the text is empty, and without a BUTTON part the buttons are
            // null.
            Assert.Equal((string.Empty, null), (GetMessage("BUTTON {Yes}"), GetButtons("Message {Hi}")));
            fixture.SailPlay.Offline = true;
            // With the server offline the status is TimeOut.
            Assert.Equal(PromocodeStatus.TimeOut, CheckPromocode("COOKIE"));
        }

        [Fact]
        public void SmsCode_IsConfirmedOnlyWhenItMatchesTheCodeTheServerSent()
        {
            using var fixture = new PluginFixture();
            var type = typeof(CultureHelper).Assembly.GetType("Plugin.SailPlay.App.Helpers.SailPlaySmsHelper");
            // Built through reflection with a null Action<int> callback; disposed at the end of
            // the test.
            using var helper = (IDisposable)Activator.CreateInstance(type, (Action<int>)null);
            bool Check(string code) => (bool)type.GetMethod("SmsCodeCheck").Invoke(helper, new object[] { code });
            // Off xunit's synchronisation context, which would wait for the helper's 30 s resend countdown.
            void Send() => Task.Run(() => type.GetMethod("SendAndGetSmsCode").Invoke(helper, new object[] { PluginFixture.GuestPhone })).Wait();

            // Before any code is sent nothing is confirmed, and the message list shows this raises
            // no message.
            Assert.False(Check("0000"));
            Send();
            var sent = fixture.SailPlay.SmsCode(PluginFixture.GuestPhone);
            // A second send inside the resend interval is refused with an error, and the first
            // code stays current on the server.
            Send();
            // Chooses a four-digit value that cannot equal the sent code.
            var wrong = sent == "0000" ? "1111" : "0000";

            // A code missing its first digit fails without a message; only the wrong full code
            // below adds the invalid-code error.
            Assert.False(Check(sent.Substring(1)));
            Assert.False(Check(wrong));
            Assert.True(Check(sent));
            Assert.Equal(sent, fixture.SailPlay.SmsCode(PluginFixture.GuestPhone));
            Assert.Equal(new[]
            {
                ("Notification", "string_sms_code_sent"), ("Error", "string_sms_is_not_available_for_sending_at_moment"),
                ("Error", "string_invalid_sms_code"), ("Notification", "string_code_confirmed")
            }.Select(m => (m.Item1, CultureHelper.GetCultureString(m.Item2))), fixture.Host.Messages.Select(m => (m.Kind, m.Text)));
        }

        [Fact]
        public void GuestPointsHistory_RunsTheBalanceBackFromTheTotal_PrivilegesPickTheirOnlyLimit_AndPersonalOffersAreFlagged()
        {
            using var fixture = new PluginFixture();
            var guest = fixture.SailPlay.User(PluginFixture.GuestPhone);
            // Dates are relative to now, so the rows keep their order whenever the test runs.
            var now = DateTimeOffset.Now;
            guest.History.Clear();
            guest.History.Add(new HistoryRow { ActionDate = now.AddDays(-10), Action = "registration", Name = "registration" });
            guest.History.Add(new HistoryRow { ActionDate = now.AddDays(-9), Action = "extra", Name = "Welcome", PointsDelta = 500 });
            // One purchase both earns 20 and debits 100; the history shows it as two entries.
            guest.History.Add(new HistoryRow { ActionDate = now.AddDays(-5), Action = "purchase", Name = "12 / x", OrderNum = "12 / x", PointsDelta = 20, DebitedPointsDelta = 100 });
            guest.History.Add(new HistoryRow { ActionDate = now.AddDays(-1), Action = "gift_purchase", Name = "Cookie", PointsDelta = -50 });
            // Four limit combinations: uses only, discount only, quantity only, and uses plus
            // quantity.
            foreach (var limits in new[] { ((int?)3, (decimal?)null, (decimal?)null), (null, 150m, null), (null, null, 2m), (1, null, 5m) })
                fixture.SailPlay.AddAction(new SailPlayAction { Name = "A" + fixture.SailPlay.Actions.Count, MaxUsesPerUser = limits.Item1,
                    MaxDiscountPerUser = limits.Item2, MaxQuantityPerUser = limits.Item3 });
            // TotalPoints 370 is the current balance that the history is run backwards from.
            var checkin = new CheckinData { UserPhone = PluginFixture.GuestPhone, TotalPoints = 370 };

            var history = checkin.GetPointsHistory().ToList();

            string S(string key) => CultureHelper.GetCultureString(key);
            // Newest first. 370 after the -50 gift and 420 before it, which is the balance after
            // the +20 earning. That gives 400 after the -100 debit and 500 before it, matching
            // Welcome's +500. Registration ends at 0. OrderNum '12 / x' appears as №12.
            Assert.Equal(new[]
            {
                (0, S("string_gift_purchase_history_title"), -50, 370),
                (1, string.Format(S("string_purchase_history_title"), "№12"), 20, 420),
                (2, string.Format(S("string_purchase_history_title"), "№12"), -100, 400),
                (3, S("string_extra_history_title"), 500, 500),
                (4, S("string_registration_history_title"), 0, 0)
            }, history.Select(h => (h.Id, h.Title, h.DeltaPoints, h.CurrentPointBalance ?? -1)).ToArray());
            // The debit entry gets the debited description; the Welcome entry uses the action
            // name.
            Assert.Equal(S("string_purchase_debited_history_description"), history[2].Description);
            Assert.Equal("Welcome", history[3].Description);
            // Each privilege shows its single limit, with a checks suffix for uses, none for
            // discount and a positions suffix for quantity; A3, with two limits, is not listed.
            Assert.Equal(new[] { ("A0", 3, S("string_pcs_checks")), ("A1", 150, ""), ("A2", 2, S("string_positions")) },
                checkin.GetPrivilege().Select(p => (p.Description, p.Count, p.CountPrefix)).ToArray());

            // Adds an action carrying one attribute.
            void Offer(string name, string key, string value) => fixture.SailPlay.AddAction(new SailPlayAction { Name = name }).Attributes[key] = value;
            Offer("Coupon", "type", "coupon");
            Offer("Personal", "Personal", "1");
            Offer("Discount", "type", "discount");
            // A label of coupon on the Discount action does not make it personal.
            fixture.SailPlay.Actions.Last().Attributes["label"] = "coupon";
            // Only type coupon or Personal set to 1 mark an action as a personal offer.
            Assert.Equal(new[] { "Coupon", "Personal" }, checkin.GetPersonalActions().Select(a => a.Description).ToArray());
        }
    }
}
