/*
 * Wrapper for each client reply: a status code read from JSON "code", a reason and typed data.
 */
using Newtonsoft.Json;

namespace YandexPay.Sdk.Models
{
    public class Response<T>
    {
        [JsonProperty("code")] public int StatusCode { get; set; }
        public string Reason { get; set; }
        public T Data { get; set; }
    }
}
