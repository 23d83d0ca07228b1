/*
 * Payment state of an order together with a reason text.
 */
using YandexPay.Sdk.Enums;

namespace YandexPay.Sdk.Models
{
    public class OrderInfo
    {
        public PaymentStatus PaymentStatus { get; set; }
        public string Reason { get; set; }
    }
}
