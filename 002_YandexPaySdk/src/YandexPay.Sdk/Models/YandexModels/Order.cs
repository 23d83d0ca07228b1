/*
 * Builds the order body for a payment request. Json.NET writes it in camel case, and the currency
 * is always RUB.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace YandexPay.Sdk.Models.YandexModels
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Order
    {
        public Order(string orderId, decimal sum, int quantity, string token)
        {
            // The invariant culture with "0.00" always gives two decimals and a dot, so 1234.5
            // becomes "1234.50" under any culture.
            var amount = sum.ToString("0.00", CultureInfo.InvariantCulture);
            OrderId = orderId;
            OrderAmount = amount;
            PaymentToken = token;
            // The cart holds a single item whose product id is the order id; its total and the
            // cart total are both the same amount string.
            Cart = new { items = new[] { new { productId = orderId, quantity = new { count = quantity.ToString() }, total = amount } }, total = new { amount } };
        }

        public string OrderId { get; }
        public string CurrencyCode { get; } = "RUB";
        public string OrderAmount { get; }
        public object Cart { get; }
        public string PaymentToken { get; }
    }
}
