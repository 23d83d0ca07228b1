/*
 * Runs Yandex Pay payments against a local YandexPayServer that accepts ApiKey. The tests cover
 * paying the rest of an order and refunding it on storno, a declined token, a client with a wrong
 * key, and the token transformers. StartWithYandexPay writes the Yandex Pay config file with the
 * server's BaseUrl and the same key, so the plugin's requests are accepted. Client builds a
 * YPayClient directly for the key check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Clients.General.HttpClient;
using Plugin.SailPlay.App.Helpers.Config;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Xunit;
using YandexPay.Sdk.Models;
using YandexPay.Sdk.Services;
using YandexPay.Server;

namespace Plugin.SailPlay.Tests
{
    public class YandexPayTests
    {
        private const string ApiKey = "ypay-key";

        private static PluginFixture StartWithYandexPay(YandexPayServer server) => new PluginFixture(f =>
            f.WriteConfig(YQuickPayConfigLoader.FileName, new YPayConfiguration
            {
                Server = server.BaseUrl, AuthorizationToken = ApiKey, OrderPrefix = "shop", BranchId = "branch-1"
            }));

        [Fact]
        public void YandexPayItem_PaysWhatIsLeftAtYandexPay_AndStornoRefundsIt()
        {
            using var server = new YandexPayServer(ApiKey);
            server.Start();
            using var fixture = StartWithYandexPay(server);
            var order = fixture.OpenOrder(fixture.Latte, fixture.Cheesecake);
            // Cash covers 100, so the Yandex Pay item takes the remaining 450.
            fixture.Host.AddPayment(order, fixture.Cash, 100);
            // The token is attached to the order before the payment item is added, and it is the
            // token the server later records.
            PluginContext.YPayService.AddYToken(order, "p.on-token-1", fixture.Host);

            Assert.True(PluginContext.YPayService.AddYPaymentItem(order, fixture.Host, fixture.Host.ViewManager));
            Assert.Equal(450m, Assert.Single(order.PaymentList, p => p.Type == fixture.YandexPay).Sum);
            // With the payments already in the order, Pay is called with no type and a zero sum;
            // the order must end Closed and the server order CAPTURED.
            Assert.True(fixture.Host.Pay(order, null, 0));

            var paid = Assert.Single(server.Orders.Values);
            var yandexOrderId = fixture.Host.TryGetOrderExternalDataByKey(order, YPayService.YPayOrderIdKey);
            // The order id the server sees is the config's OrderPrefix, a hyphen, and the id
            // stored in the order's external data.
            Assert.Equal("shop-" + yandexOrderId, paid.OrderId);
            Assert.Equal(450m, paid.Amount);
            Assert.Equal("p.on-token-1", paid.PaymentToken);
            Assert.Equal("CAPTURED", paid.PaymentStatus);
            Assert.Equal(OrderStatus.Closed, order.Status);
            // The Yandex Pay data entry must be empty once the payment has gone through.
            Assert.True(string.IsNullOrEmpty(fixture.Host.TryGetOrderExternalDataByKey(order, YPayService.YPayDataKey)));

            Assert.True(fixture.Host.Storno(order));

            Assert.Equal("REFUNDED", paid.PaymentStatus);
            Assert.Equal(450m, paid.Refunded);
            Assert.Equal("SUCCESS", paid.Operations.Single(o => o.OperationType == "REFUND").Status);

            // a refund the server refuses shows its reason
            Assert.False(fixture.Host.Storno(order));
            // The popup text is a fixed message and the server's 'CODE: reason', joined by CRLF.
            Assert.Equal("Не удалось выполнить возврат для оплаты Yandex Pay\r\nORDER_NOT_CAPTURED: order is REFUNDED", fixture.Host.ViewManager.Popups.Last().Text);
        }

        [Fact]
        public void PayByToken_DeclinedTokenIsRefusedWithItsReason()
        {
            using var server = new YandexPayServer(ApiKey);
            // A declined token makes the server refuse the payment while the order still exists
            // there, so that order stays PENDING.
            server.DeclinedTokens.Add("p.on-poor");
            server.Start();
            using var fixture = StartWithYandexPay(server);
            var order = fixture.OpenOrder(fixture.Latte);
            PluginContext.YPayService.AddYToken(order, "p.on-poor", fixture.Host);

            Assert.False(fixture.Host.Pay(order, fixture.YandexPay, 250));

            Assert.Equal("PENDING", Assert.Single(server.Orders.Values).PaymentStatus);
            Assert.NotEqual(OrderStatus.Closed, order.Status);
            var popup = Assert.Single(fixture.Host.ViewManager.Popups);
            Assert.Equal("Error", popup.Kind);
            Assert.Equal("Недостаточно средств у покупателя\r\n(на выбраном методе оплаты в акаунте Yandex.Pay)", popup.Text);
        }

        [Fact]
        public async Task Client_WithAWrongKey_GetsTheReason()
        {
            using var server = new YandexPayServer(ApiKey);
            server.Start();

            var refused = await Client(server, "wrong-key").Pay(Guid.NewGuid(), 10m, "s.on-token");

            // The client returns the 401 status and the 'CODE: message' reason as a result rather
            // than failing, and the server stores no order.
            Assert.Equal(401, refused.StatusCode);
            Assert.Equal("UNAUTHORIZED: invalid Api-Key", refused.Reason);
            Assert.Empty(server.Orders);
        }

        /// <summary>
        /// Plain p.on and s.on tokens pass through unchanged. The s_p: and s-p: prefixes carry JSON
        /// whose guest_info.yandex_payment_token is returned. A code with no known prefix yields an
        /// empty string.
        /// </summary>
        [Theory]
        [InlineData("p.on-abc123", "p.on-abc123")]
        [InlineData("s.on-xyz", "s.on-xyz")]
        [InlineData("s_p:{\"promocode\":\"WELCOME\",\"guest_info\":{\"phone\":\"79991112233\",\"yandex_payment_token\":\"p.on-from-checkin\"}}", "p.on-from-checkin")]
        [InlineData("s-p:{\"guest_info\":{\"phone\":\"79991112233\",\"yandex_payment_token\":\"p.qr-1\"}}", "p.qr-1")]
        [InlineData("1234567890", "")]
        public void TransformerProcessor_PicksTheTransformerByPrefix(string code, string token)
        {
            // The plugin is not started; the test uses only the kernel's TransformerProcessor.
            using var fixture = new PluginFixture(start: false);

            Assert.Equal(token, PluginContext.Kernel.Get<TransformerProcessor>().Process(code));
        }

        /// <summary>
        /// Takes the key as given, so a wrong key reaches the server unchanged.
        /// </summary>
        private static YPayClient Client(YandexPayServer server, string key) => new YPayClient(Log.Logger, options => new GenericHttpClient(options),
            new YPayConfiguration { Server = server.BaseUrl, AuthorizationToken = key, OrderPrefix = "ord", BranchId = "branch-1" });
    }
}
