/*
 * Refund request body whose properties Json.NET writes in camel case, such as branchId; the amount
 * is kept as a string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace YandexPay.Sdk.Models
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RefundRequest
    {
        public string BranchId { get; set; }
        public string ExternalOperationId { get; set; }
        public string RefundAmount { get; set; }
    }
}
