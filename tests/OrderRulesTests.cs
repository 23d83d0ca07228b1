/*
 * Tests the order rules the plug-in builds on, each against its own PluginFixture host. The rules
 * are the SailPlay purchase attributes taken from payments and order kind, when discount and
 * points payments are added, which card BIN is reported, how the cart is built, how the SailPlay
 * payment types are found, and where the config loaders read and write. The config test also
 * writes a base file beside the plug-in's assembly and deletes it in finally.
 */
using System.IO;
using System.Linq;
using Clients.MtsCashback.Models;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Helpers.Config;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.SailPlay.Tests
{
    public class OrderRulesTests
    {
        [Fact]
        public void PurchaseAttributes_FollowTheOrdersPaymentsAndKind()
        {
            using var fixture = new PluginFixture();
            var card = fixture.Host.AddPaymentType("Visa", PaymentTypeKind.Card);
            (string, string, string) Attributes(Order order, params (PaymentType Type, decimal Sum)[] payments)
            {
                foreach (var payment in payments)
                    fixture.Host.AddPayment(order, payment.Type, payment.Sum);
                var attributes = order.GetOrderAttributes();
                return (attributes.PaymentType, attributes.NotDiscount, attributes.DeliveryType);
            }

            // With no payment the kind is "None". Cash with points gives "Cash" and NotDiscount
            // "true", while card with the SailPlay discount gives "Card" and null.
            Assert.Equal(("None", null, "Common"), Attributes(fixture.OpenOrder(fixture.Latte)));
            Assert.Equal(("Cash", "true", "Common"), Attributes(fixture.OpenOrder(fixture.Latte), (fixture.Cash, 200), (fixture.Points, 50)));
            Assert.Equal(("Card", null, "Common"), Attributes(fixture.OpenOrder(fixture.Latte), (card, 225), (fixture.Discount, 25)));
            // Cash and card together give "Combined". YandexPay mixed with cash still gives
            // "YandexQuickPay".
            Assert.Equal(("Combined", "true", "Common"), Attributes(fixture.OpenOrder(fixture.Latte), (fixture.Cash, 100), (card, 150)));
            Assert.Equal(("YandexQuickPay", "true", "Common"), Attributes(fixture.OpenOrder(fixture.Latte), (fixture.YandexPay, 200), (fixture.Cash, 50)));

            var delivery = fixture.Host.CreateDeliveryOrder("evo", fixture.Host.AddClient("Client", null, "79990000009"), OrderServiceType.DeliveryPickUp);
            Assert.Equal(("Cash", null, "DeliveryPickUp"), Attributes(delivery, (fixture.Cash, 250)));
            // The delivery's source was created as "evo" and is reported upper-cased as "EVO".
            Assert.Equal("EVO", delivery.GetOrderAttributes().Source);
        }

        [Fact]
        public void SailPlayDiscountAndPointsPayments_AreAddedOnlyWhenPositive()
        {
            using var fixture = new PluginFixture();
            var order = fixture.OpenOrder(fixture.Latte);
            Assert.True(BarcodeScannedHelper.OnBarcodeScanned(PluginFixture.GuestPhone, order, fixture.Host, fixture.Host.ViewManager));
            // The guest is checked in and the calculation is run, but no points are asked for yet.
            order.MarketingActionCalc();

            // With neither a positive discount nor points, nothing is added to the payments.
            order.AddSailPlayDiscount();
            Assert.Empty(order.PaymentList);
            Assert.False(order.SailPlayDiscountAdded());

            // SetPointsData returns the order, so the call chains. Only the 40 points payment is
            // added, and no discount payment, so SailPlayDiscountAdded stays false.
            order.SetPointsData(40).AddSailPlayDiscount();
            Assert.Equal(new[] { (fixture.Points.Name, 40m) }, order.PaymentList.Select(p => (p.Type.Name, p.Sum)).ToArray());
            Assert.False(order.SailPlayDiscountAdded());
        }

        [Fact]
        public void PaymentBin_IsTakenFromCardPaymentsCustomData_BiggestSumWins_InvalidBinsSkipped()
        {
            using var fixture = new PluginFixture();
            var card = fixture.Host.AddPaymentType("Visa", PaymentTypeKind.Card);
            var order = fixture.OpenOrder(fixture.Latte, fixture.Cheesecake);
            // Sums are added per BIN. 41111111 has 90 + 20 = 110, which beats 220220 with 100.
            fixture.Host.AddPayment(order, card, 100, "{\"Bin\":\"220220\"}");
            fixture.Host.AddPayment(order, card, 90, "{\"Bin\":\"41111111\"}");
            fixture.Host.AddPayment(order, card, 20, "{\"Bin\":\"41111111\"}");
            // BINs of 5 digits, BINs with a letter, and custom data that is not JSON are skipped,
            // even with the bigger sum of 500. The cash payment has no BIN at all.
            fixture.Host.AddPayment(order, card, 500, "{\"Bin\":\"12345\"}");
            fixture.Host.AddPayment(order, card, 500, "{\"Bin\":\"12a456\"}");
            fixture.Host.AddPayment(order, card, 500, "220220999");
            fixture.Host.AddPayment(order, fixture.Cash, 500);

            Assert.Equal("41111111", order.GetBinNumber());
            // An order with no card payment gives null.
            Assert.Null(fixture.OpenOrder(fixture.Latte).GetBinNumber());
        }

        [Fact]
        public void Cart_LeavesDeletedItemsOut_AndKeepsModifiersWithTheirParentPositions()
        {
            using var fixture = new PluginFixture();
            var syrup = fixture.Host.AddProduct("Syrup", "2001", 30);
            var order = fixture.OpenOrder(fixture.Latte);
            var latte = order.ItemList.Single();
            // Two syrups at 30 each make the modifier's price 60 in the cart.
            latte.ModifierList.Add(new OrderModifierItem { Product = syrup, Amount = 2, Price = 30 });
            // The cheesecake is marked deleted, so the cart keeps only the Latte and its modifier,
            // 2 positions.
            fixture.Host.AddItem(order, fixture.Cheesecake).Deleted = true;

            var cart = ((IOrder)order).Items.GetCart(order);

            Assert.Equal(2, cart.Count);
            var parent = cart.Single(p => p.Value.Sku == "1001");
            var modifier = cart.Single(p => p.Value.Sku == "2001").Value;
            Assert.Equal((false, 1m, 250m), (parent.Value.IsModifer, parent.Value.Quantity, parent.Value.Price));
            // The modifier points back to its parent through ParentPositionNum, which equals the
            // parent's key in the cart.
            Assert.Equal((true, 2m, 60m, (int?)parent.Key), (modifier.IsModifer, modifier.Quantity, modifier.Price, modifier.ParentPositionNum));
        }

        [Fact]
        public void SailPlayPaymentTypes_AreFoundByNameThenKey_AndDiscountByKeyThenName()
        {
            using var fixture = new PluginFixture();
            var operations = fixture.Host;

            Assert.Same(fixture.Points, operations.GetSailPlayPaymentType());
            Assert.Same(fixture.Discount, operations.GetSailPlayDiscountPaymentType());

            // After renaming the points type, a type named like the discount is added. Both
            // lookups still return the fixture's types, so the points type is still found by its
            // key, and a key match beats a name match for the discount.
            fixture.Points.Name = "Bonuses";
            var namedDiscount = fixture.Host.AddPaymentType("Discount Norvimex Club", PaymentTypeKind.External);
            Assert.Same(fixture.Points, operations.GetSailPlayPaymentType());
            Assert.Same(fixture.Discount, operations.GetSailPlayDiscountPaymentType());

            // A type named "sailplay" now wins the points lookup over the keyed type. The discount
            // type loses its key but is still found by its name.
            var byName = fixture.Host.AddPaymentType("sailplay", PaymentTypeKind.External);
            fixture.Discount.PaymentSystemKey = null;
            Assert.Same(byName, operations.GetSailPlayPaymentType());
            Assert.Same(fixture.Discount, operations.GetSailPlayDiscountPaymentType());

            // With no name matching and another type keyed "sailplaypay" added, no points type is
            // returned. The discount lookup falls back to the type with the matching name.
            byName.Name = "Other";
            fixture.Discount.Name = "Other discount";
            fixture.Host.AddPaymentType("Second bonuses", PaymentTypeKind.External, "sailplaypay");
            Assert.Null(operations.GetSailPlayPaymentType());
            Assert.Same(namedDiscount, operations.GetSailPlayDiscountPaymentType());
        }

        [Fact]
        public void ConfigLoader_PrefersTheLiveFileToTheBaseFileToTheDefault_AndSaveWritesTheLiveFile()
        {
            using var fixture = new PluginFixture();
            var loader = new MtsCashbackConfigLoader();
            var live = Path.Combine(fixture.Configs, MtsCashbackConfigLoader.FileName);
            var baseFile = Path.Combine(Path.GetDirectoryName(typeof(MtsCashbackConfigLoader).Assembly.Location), "base.mts_cashback_config.xml");
            File.Delete(live);
            try
            {
                // With no live file and no base file, the built-in default is returned and written
                // out as the live file.
                Assert.Equal("YOUR_AUTHORIZATION_TOKEN", loader.Load(false).AuthorizationToken);
                Assert.Contains("YOUR_AUTHORIZATION_TOKEN", File.ReadAllText(live));

                File.Delete(live);
                // The base file sits beside the plug-in's assembly. When the live file is missing,
                // it is loaded and copied to the live file.
                File.WriteAllText(baseFile, new MtsCashbackConfig { Server = "http://base", AuthorizationToken = "base-token" }.ToXml());
                Assert.Equal("base-token", loader.Load(false).AuthorizationToken);
                Assert.Contains("base-token", File.ReadAllText(live));

                fixture.WriteConfig(MtsCashbackConfigLoader.FileName, new MtsCashbackConfig { Server = "http://live", AuthorizationToken = "live-token" });
                Assert.Equal(("http://live", "live-token"), Pair(loader.Load(false)));

                // A live file with broken XML falls back to the base file, not to the default.
                File.WriteAllText(live, "<MtsCashbackConfig><Server>broken");
                Assert.Equal(("http://base", "base-token"), Pair(loader.Load(false)));

                // Save writes the live file, and Load with its default argument reads the saved
                // values back.
                loader.Save(new MtsCashbackConfig { Server = "http://saved", AuthorizationToken = "saved-token" });
                Assert.Contains("saved-token", File.ReadAllText(live));
                Assert.Equal(("http://saved", "saved-token"), Pair(loader.Load()));

                // MTS Premium tokens by terminal come from the configs folder, not from the plug-in's assembly.
                File.WriteAllText(Path.Combine(fixture.Configs, "mts_authorization.json"),
                    $"[{{\"terminal_id\":\"{fixture.Host.Terminal.Id}\",\"location_id\":\"location-7\",\"authorization_token\":\"terminal-token\"}}]");
                var mts = new MtsConfigLoader().Load(false);
                Assert.Equal(("location-7", "terminal-token"), (mts.LocationId, mts.AuthorizationToken));
            }
            finally
            {
                // The base file lies outside the fixture's configs folder, so it is deleted here
                // even when an assertion fails.
                File.Delete(baseFile);
            }
        }

        /// <summary>
        /// Gives the server and token as one tuple so each load is checked with a single assertion.
        /// </summary>
        static (string, string) Pair(MtsCashbackConfig config) => (config.Server, config.AuthorizationToken);
    }
}
