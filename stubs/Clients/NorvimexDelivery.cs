// Stand-in for the maker's Clients.NorvimexDelivery (delivery API client), written from this project's callers: they only resolve these types, no member is called.
using Clients.NorvimexDelivery.Interfaces;

namespace Clients.NorvimexDelivery.Interfaces
{
    public interface IDeliveryClient { }

    public interface INorvimexClientConfig { }
}

namespace Clients.NorvimexDelivery.Models
{
    public class NorvimexClientConfig : INorvimexClientConfig { }
}

namespace Clients.NorvimexDelivery.Clients
{
    public class DeliveryClient : IDeliveryClient
    {
        public DeliveryClient(INorvimexClientConfig config) { }
    }
}
