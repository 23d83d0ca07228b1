/*
 * Per-order Yandex Pay data. ToString serializes the whole object to a JSON string with Json.NET.
 */
using System;
using Newtonsoft.Json;

namespace YandexPay.Sdk.Models
{
    public class YPayData
    {
        public Guid OrderId { get; set; }
        public bool IsAddPaymentAutomatically { get; set; }
        public bool IsShowNotificationBeforeAddPayment { get; set; }
        public string SaleToken { get; set; }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
