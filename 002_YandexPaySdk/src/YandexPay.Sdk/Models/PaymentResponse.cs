/*
 * Payload of the Response from a pay call; it has no fields.
 */
namespace YandexPay.Sdk.Models
{
    public class PaymentResponse { }
}
