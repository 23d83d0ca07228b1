// YandexPay.Sdk's own models (missing from the source), written from their callers and the Yandex Pay merchant API's JSON.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using YandexPay.Sdk.Enums;

namespace YandexPay.Sdk.Models
{
    public class YPayConfiguration
    {
        public string Server { get; set; }
        public string AuthorizationToken { get; set; }
        public string OrderPrefix { get; set; }
        public string BranchId { get; set; }
    }

    public class YPayData
    {
        public Guid OrderId { get; set; }
        public bool IsAddPaymentAutomatically { get; set; }
        public bool IsShowNotificationBeforeAddPayment { get; set; }
        public string SaleToken { get; set; }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    public class Response<T>
    {
        [JsonProperty("code")] public int StatusCode { get; set; }
        public string Status { get; set; }
        public string Reason { get; set; }
        public T Data { get; set; }
    }

    public class StatusResponse
    {
        public OrderInfo Order { get; set; }
        public List<Operation> Operations { get; set; }
    }

    public class OrderInfo
    {
        public PaymentStatus PaymentStatus { get; set; }
        public string Reason { get; set; }
    }

    public class Operation
    {
        public Operations OperationType { get; set; }
        public Status Status { get; set; }
    }

    public class PaymentResponse { }

    public class RefundResponse { }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RefundRequest
    {
        public string BranchId { get; set; }
        public string ExternalOperationId { get; set; }
        public string RefundAmount { get; set; }
    }
}
