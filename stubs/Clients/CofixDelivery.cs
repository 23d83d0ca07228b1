// Stand-in for the maker's Clients.CofixDelivery (Cofix delivery API client), written from this project's callers.
using System.Threading.Tasks;
using Clients.CofixDelivery.Models;
using RestSharp;
using RestSharp.Authenticators;

namespace Clients.CofixDelivery.Models
{
    public interface ICofixClientConfig
    {
        string AccessToken { get; }
        string ApiUrl { get; }
    }

    public class CofixClientConfig : ICofixClientConfig
    {
        public string AccessToken { get; set; }
        public string ApiUrl { get; set; }
    }

    public class CofixOrder { }
}

namespace Clients.CofixDelivery.Clients
{
    public class DeliveryClientAuthenticator : IAuthenticator
    {
        private readonly ICofixClientConfig _config;

        public DeliveryClientAuthenticator(ICofixClientConfig config) => _config = config;

        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            request.AddOrUpdateHeader("Authorization", $"Bearer {_config.AccessToken}");
            return default;
        }
    }
}
