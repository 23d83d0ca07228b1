/*
 * One operation of a payment, holding its kind and its status.
 */
using YandexPay.Sdk.Enums;

namespace YandexPay.Sdk.Models
{
    public class Operation
    {
        public Operations OperationType { get; set; }
        public Status Status { get; set; }
    }
}
