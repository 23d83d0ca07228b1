/*
 * Settings for the Yandex Pay client: server, authorization token, order prefix and branch.
 */
namespace YandexPay.Sdk.Models
{
    public class YPayConfiguration
    {
        public string Server { get; set; }
        public string AuthorizationToken { get; set; }
        public string OrderPrefix { get; set; }
        public string BranchId { get; set; }
    }
}
