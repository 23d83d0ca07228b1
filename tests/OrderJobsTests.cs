/*
 * Runs the plug-in's order jobs against an in-memory iikoFront host, a SailPlay server and MTS
 * clients that PluginFixture builds for each test. The jobs covered are refusing manual SailPlay
 * payments, the receipt block, sending paid and storned orders to SailPlay and MTS, Bravanex pipe
 * messages, and delivery item comments. Much of the work runs in the background, so tests poll
 * with PluginFixture.WaitUntil, or sleep where they must show that something did not happen. Some
 * state is process-wide: the static token lists of the MTS clients and the product-number cache.
 * Tests that touch it set it and put it back. OrderAtPaymentScreen prepares the checked-in,
 * discounted order that several tests start from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Clients.LocalChanel;
using Clients.LocalChanel.Interfaces;
using Clients.MtsCashback.Clients;
using Clients.MtsCashback.Models;
using Clients.MtsPremium.Clients;
using Clients.MtsPremium.Models;
using Clients.SailPlay.InMemory;
using Newtonsoft.Json;
using Ninject;
using Plugin.SailPlay.App.Extensions.Order.Bravanex;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Helpers.Config;
using BravanexOrderHandler = Plugin.SailPlay.App.Models.Bravanex.BravanexOrderHandler;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.SailPlay.Tests
{
    public class OrderJobsTests
    {
        /// <summary>
        /// Runs once for each SailPlay payment type name. Paying by hand with either type must be
        /// refused, and the order must stay New with no payment.
        /// </summary>
        [Theory]
        [InlineData("SailPlay")]
        [InlineData("SailPlayDiscount")]
        public void ManualPaymentWithASailPlayPaymentType_IsRefusedWithTheLocalisedMessage(string paymentTypeName)
        {
            using var fixture = new PluginFixture();
            var order = fixture.OpenOrder(fixture.Latte);
            var type = fixture.Host.PaymentTypes.Single(t => t.Name == paymentTypeName);

            Assert.False(fixture.Host.Pay(order, type, 250));

            // ShowErrorPopup records the kind "Error" with a null title, so the expected tuple
            // carries a null title and the exact localised text.
            Assert.Contains(("Error", (string)null, CultureHelper.GetCultureString("string_payment_type_is_not_available_for_manual_input")), fixture.Host.ViewManager.Popups);
            Assert.Empty(order.PaymentList);
            Assert.Equal(OrderStatus.New, order.Status);
        }

        [Fact]
        public void Receipt_GetsTheSailPlayBlock_WithDiscountBonusesBeforeAndAfterAndAccrued()
        {
            using var fixture = new PluginFixture();
            // Latte costs 250, and the 10% action gives 25 off. With 100 points the total discount
            // is 125, and 125 is left to pay.
            var order = OrderAtPaymentScreen(fixture, points: 100);
            fixture.Host.AddProduct("Mocha", "M-1", 300);
            // Both products are added before the cache is reset, so the catalogue read afresh
            // includes them. Their numbers differ only in letter case.
            fixture.Host.AddProduct("Mocha large", "m-1", 350);
            // dish names come from a process-wide cache of the catalogue: this host's catalogue is read afresh
            typeof(ProductHelpers).GetField("ProductNumberToGuid", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Dictionary<string, Guid>());

            // Single fails the test unless exactly one cheque processor result with exactly one
            // after-cheque document comes back.
            var markup = fixture.Host.RunChequeTaskProcessors(order).Single().AfterCheque.Single().Markup;

            // Each pair element becomes a (left, right) tuple. A missing attribute casts to null
            // instead of throwing.
            var pairs = markup.Elements("pair").Select(p => ((string)p.Attribute("left"), (string)p.Attribute("right"))).ToList();
            Assert.Contains((CultureHelper.GetCultureString("string_written_off_bonuses"), "-100"), pairs);
            Assert.Contains((CultureHelper.GetCultureString("string_stock_discount"), "-25.00"), pairs);
            // The dish line's left text begins with a space, so the name is matched together with
            // it.
            Assert.Contains((" Latte", "-25.00"), pairs);
            // -125.00 is the 100 written-off points plus the 25.00 action discount.
            Assert.Contains((CultureHelper.GetCultureString("string_total_discount"), "-125.00"), pairs);
            Assert.Contains((CultureHelper.GetCultureString("string_bonuses_before_surgery"), "500"), pairs);
            Assert.Contains((CultureHelper.GetCultureString("string_accumulated_bonuses"), "11"), pairs);
            // 411 is the 500 held before the order, minus the 100 written off, plus the 11
            // accrued.
            Assert.Contains((CultureHelper.GetCultureString("string_bonus_after_surgery"), "411"), pairs);
            Assert.Contains("Ten off", markup.Elements("left").Select(e => e.Value));
        }

        [Fact]
        public void PaidOrder_IsSentToSailPlay_WithAttributes_ThenToMtsPremiumAndCashback_AndDeliveryOrdersAreLeftOut()
        {
            var clientId = Guid.NewGuid();
            var gift = Guid.NewGuid();
            // The configs are written inside the fixture's set-up callback, so they are in place
            // when the fixture finishes building.
            using var fixture = new PluginFixture(f =>
            {
                f.Config.EnabledMtsCashback = true;
                f.WriteConfig(MtsConfigLoader.FileName, new MtsConfig { Server = "http://mts", AuthorizationToken = "premium-token", LocationId = "location-1" });
                f.WriteConfig(MtsCashbackConfigLoader.FileName, new MtsCashbackConfig { Server = "http://cashback", AuthorizationToken = "cashback-token" });
            });
            // The MTS clients keep their tokens and locations in static lists shared by every
            // test. They are filled under a lock here and emptied in finally, even when an
            // assertion fails.
            lock (PremiumClient.Tokens)
            {
                PremiumClient.Tokens.Add("premium-token");
                PremiumClient.Locations["location-1"] = new LocationData();
                CertificateClient.Tokens.Add("cashback-token");
            }
            try
            {
                var order = fixture.OpenOrder(fixture.Latte);
                // The scanned code is a cashback promocode. Later it must show up in
                // CertificateClient.Notifications once the order is paid.
                Assert.True(BarcodeScannedHelper.OnBarcodeScanned($"{gift}&CB123@", order, fixture.Host, fixture.Host.ViewManager));
                order.SetPremiumClientId(clientId);
                order = OrderAtPaymentScreen(fixture, points: 100, order: order);
                var other = fixture.OpenOrder(fixture.Cheesecake);

                // A second, plain order is paid first. Both orders must reach SailPlay, and the
                // wait below checks both.
                Assert.True(fixture.Host.Pay(other, fixture.Cash, 300));
                // 125 is what is left of 250 after the 25 discount payment and the 100 points
                // payment.
                Assert.True(fixture.Host.Pay(order, fixture.Cash, 125));

                // Purchases are looked up by the text "number / id". The same form is used for
                // every order below.
                var orderNum = $"{order.Number} / {order.Id}";
                PluginFixture.WaitUntil(() =>
                {
                    // Notifications are read under the lock on CertificateClient.Tokens, the lock
                    // that guards the other static lists here.
                    lock (CertificateClient.Tokens)
                        return fixture.SailPlay.FindPurchase(orderNum) != null && CertificateClient.Notifications.Any(n => n.Promocode == $"{gift}&CB123@");
                });
                PluginFixture.WaitUntil(() => fixture.SailPlay.FindPurchase($"{other.Number} / {other.Id}") != null);
                var purchase = fixture.SailPlay.FindPurchase(orderNum);
                // The price is 250 less the 25 action discount. The 100 points paid stay in the
                // price and are reported as DebitedPoints.
                Assert.Equal(225m, purchase.Price);
                Assert.Equal(100, purchase.DebitedPoints);
                Assert.Equal(6, purchase.PointsDelta);
                Assert.Equal("Cash", purchase.Attributes.PaymentType);
                Assert.Null(purchase.Attributes.NotDiscount);
                Assert.Equal(500, purchase.Attributes.BeforeTotalPoints);
                // The balance is 500 - 100 + 6 = 406, matching the PointsDelta above.
                Assert.Equal(406, fixture.SailPlay.Balance(PluginFixture.GuestPhone));
                Assert.True(order.IsSendedToSailPlay());
                // The external data stored on the order under "ExternalData_json" must be JSON
                // naming a Common delivery type.
                Assert.Contains("\"deliveryType\":\"Common\"", fixture.Host.TryGetOrderExternalDataByKey(order, "ExternalData_json"));
                lock (PremiumClient.Tokens)
                    Assert.Contains(PremiumClient.HistoryItems, i => i.OrderId == order.Id && i.ClientId == clientId && i.LocationId == "location-1");
                Assert.True(order.IsSendedToMts());

                // The delivery's client has the same phone as the checked-in guest. A missing
                // purchase therefore shows that delivery orders are left out, not that the guest
                // is unknown.
                var delivery = fixture.Host.CreateDeliveryOrder("EVO", fixture.Host.AddClient("Anna", null, "+" + PluginFixture.GuestPhone));
                fixture.Host.AddItem(delivery, fixture.Cheesecake);
                Assert.True(fixture.Host.Pay(delivery, fixture.Cash, 300));
                // An absent purchase can't be waited for, so the test sleeps to give the
                // background job time before checking.
                Thread.Sleep(1800);
                Assert.Null(fixture.SailPlay.FindPurchase($"{delivery.Number} / {delivery.Id}"));
            }
            finally
            {
                lock (PremiumClient.Tokens)
                {
                    PremiumClient.Tokens.Remove("premium-token");
                    PremiumClient.Locations.Remove("location-1");
                    CertificateClient.Tokens.Remove("cashback-token");
                }
            }
        }

        [Fact]
        public void StornedOrder_IsDeletedFromSailPlay_AndThePointsAreTakenBack()
        {
            using var fixture = new PluginFixture();
            var order = OrderAtPaymentScreen(fixture, points: 100);
            // As in the test above, the order is paid with cash 125, and SailPlay ends at 406
            // points.
            Assert.True(fixture.Host.Pay(order, fixture.Cash, 125));
            var orderNum = $"{order.Number} / {order.Id}";
            PluginFixture.WaitUntil(() => fixture.SailPlay.FindPurchase(orderNum) != null);
            Assert.Equal(406, fixture.SailPlay.Balance(PluginFixture.GuestPhone));

            // The assertions follow straight after Storno with no wait. The purchase must be
            // marked Deleted, and both the 100 points debited and the 6 accrued must be undone,
            // leaving 500.
            Assert.True(fixture.Host.Storno(order));

            Assert.True(fixture.SailPlay.FindPurchase(orderNum).Deleted);
            Assert.Equal(500, fixture.SailPlay.Balance(PluginFixture.GuestPhone));
        }

        [Fact]
        public void CurrentOrder_IsWrittenToTheBravanexPipe_WithItemsTotalsAndGuest()
        {
            using var fixture = new PluginFixture();
            // The kernel's pipe client is the in-memory PipeClient. Its Sent list holds each
            // message as a JSON string.
            var pipe = (PipeClient)PluginContext.Kernel.Get<IPipeClient>();
            var order = fixture.OpenOrder(fixture.Latte, fixture.Cheesecake);
            OrderAtPaymentScreen(fixture, points: 100, order: order);

            // Every sent message is deserialized, and the last one for this order is returned.
            // Earlier messages sent before the discounts were applied are skipped.
            BravanexOrderHandler Last()
            {
                lock (pipe.Sent)
                    return pipe.Sent.Select(JsonConvert.DeserializeObject<BravanexOrderHandler>).LastOrDefault(m => m.OrderId == order.Id);
            }
            // The wait ends once the message carries the whole discount: the 25 action discount
            // plus 100 points.
            PluginFixture.WaitUntil(() => Last()?.Order.Discounts.DiscountAmount == 125m);

            var message = Last().Order;
            Assert.Equal(order.Number.ToString(), message.OrderNumber);
            // 550 is Latte 250 plus Cheesecake 300. 550 - 125 = 425 to pay.
            Assert.Equal(550m, message.Summary.Subtotal);
            Assert.Equal(425m, message.Summary.TotalToPay);
            Assert.Equal("Anna", message.GuestInfo.Name);
            Assert.Equal("26", message.Bonuses.BonusBalance);
            // Only sku 1001 gets the 10% action, so its price drops from 250 to 225, while 1003
            // keeps 300.
            Assert.Equal(new[] { ("1001", 250m, 225m), ("1003", 300m, 300m) },
                message.Items.Select(i => (i.Sku, i.OriginalPrice, i.DiscountedPrice)).ToArray());

            // A compound item sends its component's own modifiers and the common ones.
            IOrderModifierItem Modifier(string name, string number) => new OrderModifierItem { Product = fixture.Host.AddProduct(name, number, 30) };
            var compound = new CompoundItem { Product = fixture.Cheesecake, Modifiers = new[] { Modifier("Jam", "2001") }, CommonModifiers = new[] { Modifier("Cream", "2002") } };
            var compoundOrder = new CompoundOrder { Compounds = new[] { compound } };
            fixture.Host.Orders.Add(compoundOrder);
            // Assert.Single returns the one item built from the single compound, failing if there
            // are more or none.
            var half = Assert.Single(compoundOrder.GetOrderForBravanex().Order.Items);
            Assert.Equal(new[] { "2001", "2002" }, half.Modifiers.Select(m => m.Sku).ToArray());
        }

        [Fact]
        public void NewDeliveryOrderOfASailPlayGuest_GetsTheGuestsFirstNameInItsLastCookingItemComment()
        {
            using var fixture = new PluginFixture();
            // This SailPlay user's phone belongs to the second delivery's client, whose item has
            // no comment of its own. That item should get just "Boris".
            fixture.SailPlay.AddUser("79995556677").FirstName = "Boris";
            var client = fixture.Host.AddClient("Client", null, "+" + PluginFixture.GuestPhone);
            var delivery = fixture.Host.CreateDeliveryOrder("Site", client);
            var first = fixture.Host.AddItem(delivery, fixture.Latte);
            var last = fixture.Host.AddItem(delivery, fixture.Cheesecake, comment: "no sugar");
            var otherDelivery = fixture.Host.CreateDeliveryOrder("Site", fixture.Host.AddClient("Boris", null, "+79995556677"));
            var otherItem = fixture.Host.AddItem(otherDelivery, fixture.Latte);

            // The first delivery's client is named "Client", yet the comment gets "Anna", so the
            // name comes from the guest's SailPlay record. It is added with a space after the
            // existing comment, and only on the last item.
            PluginFixture.WaitUntil(() => last.CommentText == "no sugar Anna" && otherItem.CommentText == "Boris");
            Assert.Null(first.CommentText);

            // Raising another change for the same order and waiting must not append the name a
            // second time.
            fixture.Host.Changed(delivery);
            Thread.Sleep(1800);
            Assert.Equal("no sugar Anna", last.CommentText);
        }

        // Guest checked in by phone, a 10% action on the server, the points wanted set, then the payment screen (calc, payments).
        internal static Order OrderAtPaymentScreen(PluginFixture fixture, int points, Order order = null)
        {
            // The action takes 10% off sku 1001, which is 25 off the 250 Latte. Each call adds a
            // new action, so the method is meant to be called once per fixture.
            fixture.SailPlay.AddAction(new SailPlayAction { Name = "Ten off", DiscountPercent = 10, Sku = "1001" });
            order ??= fixture.OpenOrder(fixture.Latte);
            // Scanning the guest's phone checks the guest in. The call must report the barcode as
            // handled.
            Assert.True(BarcodeScannedHelper.OnBarcodeScanned(PluginFixture.GuestPhone, order, fixture.Host, fixture.Host.ViewManager));
            order.SetPointsData(points);
            // Any exception from the navigation is swallowed. The payments the navigation leaves
            // are checked below instead.
            Record.Exception(() => fixture.Host.NavigateToPaymentScreen(order));
            // The SailPlay discount payment must be 25, the 10% of 250. The points payment must
            // equal the points asked for.
            Assert.Equal(25m, order.PaymentList.Where(p => p.Type == fixture.Discount).Sum(p => p.Sum));
            Assert.Equal(points, order.PaymentList.Where(p => p.Type == fixture.Points).Sum(p => p.Sum));
            return order;
        }

        // An order whose items are compound items (iikoFront's pizza halves), each with its one component.
        sealed class CompoundOrder : Order, IOrder
        {
            public IOrderRootItem[] Compounds { get; set; }
            /// <summary>
            /// Code that reads the order through IOrder sees these compound items instead of
            /// ItemList.
            /// </summary>
            IReadOnlyList<IOrderRootItem> IOrder.Items => Compounds;
        }

        /// <summary>
        /// The item is its own primary component and has no secondary one, so it stands for a
        /// single whole with one set of modifiers. Its cost and sum are fixed at 150.
        /// </summary>
        sealed class CompoundItem : IOrderCompoundItem, IOrderCompoundItemComponent
        {
            public Guid Id { get; } = Guid.NewGuid();
            public bool Deleted => false;
            public OrderItemStatus Status => OrderItemStatus.Added;
            public IOrderItemComment Comment => null;
            public decimal Amount => 1;
            public IOrderCompoundItemComponent PrimaryComponent => this;
            public IOrderCompoundItemComponent SecondaryComponent => null;
            public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; }
            public IProduct Product { get; set; }
            public decimal Cost => 150;
            public decimal ResultSum => 150;
            public IReadOnlyList<IOrderModifierItem> Modifiers { get; set; }
        }
    }
}
