/*
 * Checks presenters, PhoneHelper and WPF view models directly, without showing any window.
 * Presenters and PhoneHelper are called as plain methods. GuestProfileModel is found by its full
 * type name and driven through reflection. View-model tests first call SkipFirstNotifyFailure to
 * absorb a one-off Mono type-load failure. PluginFixture is created only where the code under test
 * reads PluginContext or an order.
 */
using System;
using System.Globalization;
using System.Linq;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Converters.Presenters;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.Models;
using Resto.Front.Api.InMemory;
using Xunit;
using Status = Plugin.SailPlay.App.Helpers.PromocodeHelper.PromocodeStatus;

namespace Plugin.SailPlay.Tests
{
    public class ScreenModelRulesTests
    {
        /// <summary>
        /// For 79991112233 the country code 7 and the next three digits 999 are shown, the middle
        /// five are masked and the last two kept. The 375 case shows code 375 and 29 the same way.
        /// Shorter input shows what there is: just '+7' or '+', or for 2812345 a tail padded with
        /// spaces.
        /// </summary>
        [Theory]
        [InlineData("7", "+7")]
        [InlineData("", "+")]
        [InlineData("79991112233", "+7 999 XXX XX 33")]
        [InlineData("375291234567", "+375 29 XXX XX 67")]
        [InlineData("2812345", "+2 812 XXX XX   ")]
        public void PhonePresenter_MasksTheMiddleDigitsAfterTheCountryCode(string typed, string shown)
        {
            Assert.Equal(shown, new PhonePresenter().Convert(typed));
        }

        [Fact]
        public void DatePresenter_FormatsADate_AndShowsThePlaceholderForAnInvalidOne()
        {
            // Input is yyyy-MM-dd and output dd.MM.yyyy. 31 February is not a date, so the
            // underscore placeholder is shown instead.
            Assert.Equal("17.05.2000", new DatePresenter().Convert("2000-05-17"));
            Assert.Equal("__.__.____", new DatePresenter().Convert("2000-02-31"));
        }

        [Fact]
        public void PhoneHelper_ConvertsPhonesByCountry_FallingBackToTheTerminalCountry()
        {
            using var fixture = new PluginFixture();
            // The thread culture is restored in finally so later tests are not affected.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // the plug-in's config takes its Country from the terminal's culture on every load
                CultureInfo.CurrentCulture = new CultureInfo("be-BY");
                // A null culture falls back to the terminal culture set just above, be-BY, giving
                // 375.
                Assert.Equal("375", PhoneHelper.GetCodeCountry(null));
                // A phone matching no known prefix is assigned the terminal culture.
                Assert.Equal("be-BY", PhoneHelper.GetCultureKeyFromPhone("4412345"));
            }
            finally { CultureInfo.CurrentCulture = culture; }

            Assert.Equal("380", PhoneHelper.GetCodeCountry("uk-UA"));
            // 'by-BY' maps to 375 as well, and a culture with no entry such as de-DE falls back to
            // 7.
            Assert.Equal("375", PhoneHelper.GetCodeCountry("by-BY"));
            Assert.Equal("7", PhoneHelper.GetCodeCountry("de-DE"));

            // GetPhoneCode returns the code with a leading '+'.
            Assert.Equal("+7", PhoneHelper.GetPhoneCode(PluginContext.Operations, "kk-KZ"));
            fixture.Host.Settings.UICulture = new CultureInfo("uk-UA");
            // A blank culture key falls back to the host's UI culture, here uk-UA, giving +380.
            Assert.Equal("+380", PhoneHelper.GetPhoneCode(PluginContext.Operations, " "));

            // Strips '+' and the code; a phone that does not start with the code is returned
            // unchanged.
            Assert.Equal("291234567", PhoneHelper.GetPhoneWithoutCountryCode("+375291234567", "be-BY"));
            Assert.Equal("79991112233", PhoneHelper.GetPhoneWithoutCountryCode("79991112233", "be-BY"));
            // Adds the code only once and drops the '+'.
            Assert.Equal("375291234567", PhoneHelper.GetPhoneWithCountryCode("291234567", "be-BY"));
            Assert.Equal("375291234567", PhoneHelper.GetPhoneWithCountryCode("+375291234567", "be-BY"));

            Assert.Equal("uk-UA", PhoneHelper.GetCultureKeyFromPhone("+380501234567"));
            Assert.Equal("ru-RU", PhoneHelper.GetCultureKeyFromPhone("79991112233"));

            // Keeps '+', the leading digits and the last two, and masks five in between: 4+5+2 for
            // 11 digits, 5+5+2 for 12. A 7-digit number is returned unmasked.
            Assert.Equal("+7999XXXXX33", PhoneHelper.MaskedPhone(PluginFixture.GuestPhone));
            Assert.Equal("+37529XXXXX67", PhoneHelper.MaskedPhone("+375291234567"));
            Assert.Equal("1234567", PhoneHelper.MaskedPhone("1234567"));
        }

        [Fact]
        public void GuestProfile_AcceptsOnlyARealPastBirthDateTypedAsDdMmYyyy()
        {
            // Typed as ddMMyyyy, so 17052000 becomes 2000-05-17.
            Assert.Equal("2000-05-17", GuestProfile("17052000", "CorrectBirthDate"));
            Assert.Equal(true, GuestProfile("17052000", "IsValidDate"));
            // Rejected: empty, one digit too many or too few, 31 February, and a year in the
            // future.
            foreach (var typed in new[] { "", "170520001", "1705200", "31022000", "01012999" })
                Assert.Equal(false, GuestProfile(typed, "IsValidDate"));
        }

        [Fact]
        public void SelectModifier_KeepsCountsWithinTheItemAndGroupLimits()
        {
            SkipFirstNotifyFailure();
            Product vanilla = new Product { Name = "Vanilla" }, caramel = new Product { Name = "Caramel" };
            // Group allows 1 to 2 syrups in total; vanilla at most 1 and selected by default,
            // caramel at most 2.
            var group = new GroupModifier { ProductGroup = new ProductGroup { Name = "Syrups" }, MinimumAmount = 1, MaximumAmount = 2 };
            group.ItemList.Add(new GroupModifierItem { Product = vanilla, MaximumAmount = 1, DefaultAmount = 1 });
            group.ItemList.Add(new GroupModifierItem { Product = caramel, MaximumAmount = 2 });

            // Every argument but the group is null; these checks use only the group.
            var model = new SelectModifierProductModel(group, null, null, null, null, null);
            int Count(Product product) => model.ModifiersItems.Single(i => i.Id == product.Id).Count;

            // Vanilla's default amount already counts as one selected.
            Assert.Equal(("Syrups", 1, 2, 1), (model.ProductName, model.MinModifiers, model.MaxModifiers, model.SelectedModifiers));
            // Vanilla is at its own limit of 1, so adding it changes nothing.
            model.AddModifier(vanilla.Id);
            Assert.Equal((1, 1), (Count(vanilla), model.SelectedModifiers));
            // Ids are accepted as string or Guid. The first call adds caramel (total 2), and the
            // second is refused because the group maximum 2 is reached.
            model.AddModifier(caramel.Id.ToString());
            model.AddModifier(caramel.Id);
            Assert.Equal((1, 2), (Count(caramel), model.SelectedModifiers));

            // The second removal finds vanilla at 0 and leaves it there.
            model.RemoveModifier(vanilla.Id);
            model.RemoveModifier(vanilla.Id);
            Assert.Equal((0, 1), (Count(vanilla), model.SelectedModifiers));
            // With one group slot free again, caramel can reach its own maximum of 2.
            model.AddModifier(caramel.Id);
            Assert.Equal((2, 2), (Count(caramel), model.SelectedModifiers));

            // Clearing sets every count to 0, below the group minimum and the default.
            model.ClearModifiers();
            Assert.Equal((0, 0, 0), (Count(vanilla), Count(caramel), model.SelectedModifiers));
        }

        [Fact]
        public void ErrorPromocode_ShowsTheMessageForThePromocodeStatusOfTheOrder()
        {
            SkipFirstNotifyFailure();
            using var fixture = new PluginFixture();
            var order = fixture.OpenOrder(fixture.Latte);
            // The MTS cashback statuses reuse the promocode texts; Applied has no error message.
            var expected = new[]
            {
                (Status.NotFound, "Промокод SUMMER не найден. Проверьте корректность данных."),
                (Status.NotAvailable, "Промокод SUMMER не доступен к применению. Проверьте настройки акции."),
                (Status.TimeOut, "Не удалось найти промокод, проверьте подключение к интернету"),
                (Status.MtsCashBackNotFound, "Промокод SUMMER не найден. Проверьте корректность данных."),
                (Status.MtsCashBackNotAvailable, "Промокод SUMMER не доступен к применению. Проверьте настройки акции."),
                (Status.MtsPassNotAvailable, "Проверьте настройки МТС Premium Pass"),
                (Status.MtsPassInactive, "Подписка МТС Premium не активна"),
                (Status.Applied, null)
            };

            foreach (var (status, message) in expected)
            {
                // The model reads the status from the order by its id, so the status is set before
                // each model is built.
                order.SetPromocodeStatus(status);
                // SUMMER is the promocode text placed into the messages.
                Assert.Equal(message, new ErrorPromocodeModel(order.Id, null, null, null, "SUMMER", WindowsParrent.OrderGuestInfo).ErrorMessage);
            }
        }

        private static object GuestProfile(string birthDate, string property)
        {
            SkipFirstNotifyFailure();
            // throwOnError true makes the test fail at once if the type cannot be found by that
            // name.
            var type = typeof(ErrorPromocodeModel).Assembly.GetType("Plugin.SailPlay.App.Wpf.Models.GuestProfileModel", true);
            // Needs a parameterless constructor; BirthDate is then set as typed text.
            var model = Activator.CreateInstance(type);
            type.GetProperty("BirthDate").SetValue(model, birthDate);
            return type.GetProperty(property).GetValue(model);
        }

        // Mono fails only the first JIT of BaseModel.OnPropertyChanged (it names BaseViewModel, whose Window field is WPF).
        private static void SkipFirstNotifyFailure()
        {
            // A setter that raises property change absorbs the first failure, so later models JIT
            // the method normally.
            try { new SelectModifierProductModel().MinModifiers = 0; } catch (TypeLoadException) { }
        }
    }
}
