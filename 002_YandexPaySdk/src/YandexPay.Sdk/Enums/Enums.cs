// YandexPay.Sdk's own enums (missing from the source), written from their callers and the Yandex Pay merchant API's wire values.
namespace YandexPay.Sdk.Enums
{
    public enum PaymentStatus { PENDING, CAPTURED, CONFIRMED, REFUNDED }

    public enum Status { PENDING, SUCCESS, FAIL }

    public enum Operations { PAYMENT, REFUND }
}
