/*
 * Payload of the Response from a refund call; it has no fields.
 */
namespace YandexPay.Sdk.Models
{
    public class RefundResponse { }
}
