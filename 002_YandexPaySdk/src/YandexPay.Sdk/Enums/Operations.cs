/*
 * Kinds of operation, used as the type of each Operation record.
 */
namespace YandexPay.Sdk.Enums
{
    public enum Operations { AUTHORIZE, BIND_CARD, REFUND, CAPTURE, VOID, RECURRING, PREPAYMENT, SUBMIT, PAYMENT }
}
