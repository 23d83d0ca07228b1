/*
 * Payload of a status check: the order state and its list of operations.
 */
using System.Collections.Generic;

namespace YandexPay.Sdk.Models
{
    public class StatusResponse
    {
        public OrderInfo Order { get; set; }
        public List<Operation> Operations { get; set; }
    }
}
