// YandexPay.Sdk's own enums (missing from the source), written from their callers and the Yandex Pay merchant API's wire values.
namespace YandexPay.Sdk.Enums
{
    public enum PaymentStatus { PENDING, AUTHORIZED, CAPTURED, VOIDED, REFUNDED, CONFIRMED, PARTIALLY_REFUNDED, FAILED }

    public enum Status { PENDING, SUCCESS, FAIL }

    public enum Operations { AUTHORIZE, BIND_CARD, REFUND, CAPTURE, VOID, RECURRING, PREPAYMENT, SUBMIT, PAYMENT }
}
