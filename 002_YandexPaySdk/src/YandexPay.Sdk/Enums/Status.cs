/*
 * Outcome values, held by Operation as the status of each operation.
 */
namespace YandexPay.Sdk.Enums
{
    public enum Status { PENDING, SUCCESS, FAIL }
}
