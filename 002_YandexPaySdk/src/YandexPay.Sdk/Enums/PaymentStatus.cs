/*
 * Payment states, held by OrderInfo as the state of an order.
 */
namespace YandexPay.Sdk.Enums
{
    public enum PaymentStatus { PENDING, AUTHORIZED, CAPTURED, VOIDED, REFUNDED, CONFIRMED, PARTIALLY_REFUNDED, FAILED }
}
