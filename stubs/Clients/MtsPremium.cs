// Stand-in for the maker's Clients.MtsPremium (MTS Premium partner API client), written from this project's callers; an in-memory MTS Premium.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Clients.MtsPremium.Interfaces;
using Clients.MtsPremium.Models;
using RestSharp;
using Serilog;

namespace Clients.MtsPremium.Enum
{
    public enum PremiumStatus { None, Active }
}

namespace Clients.MtsPremium.Interfaces
{
    public interface IMtsConfig
    {
        string Server { get; set; }
        string AuthorizationToken { get; set; }
        string LocationId { get; set; }
    }

    public interface IPremiumClient
    {
        RestResponse<LocationData> GetLocationData(string locationId);
        RestResponse SetHistoryItem(Guid clientId, string locationId, Guid orderId, DateTime time, Preference[] preferences);
    }
}

namespace Clients.MtsPremium.Models
{
    public class MtsConfig : IMtsConfig
    {
        public static MtsConfig Default => new MtsConfig();
        public string Server { get; set; }
        public string AuthorizationToken { get; set; }
        public string LocationId { get; set; }
    }

    public class LocationData
    {
        public string Address { get; set; }
    }

    public class Preference { }

    public class HistoryItem
    {
        public Guid ClientId { get; set; }
        public string LocationId { get; set; }
        public Guid OrderId { get; set; }
    }
}

namespace Clients.MtsPremium.Clients
{
    public class PremiumClient : IPremiumClient
    {
        // The in-memory MTS Premium shared by all clients: accepted tokens, locations by id, history items received.
        public static readonly HashSet<string> Tokens = new HashSet<string>();
        public static readonly Dictionary<string, LocationData> Locations = new Dictionary<string, LocationData>();
        public static readonly List<HistoryItem> HistoryItems = new List<HistoryItem>();

        private readonly IMtsConfig _config;
        private readonly ILogger _logger;

        public PremiumClient(IMtsConfig config, ILogger logger)
        {
            _config = config;
            _logger = logger;
        }

        private HttpStatusCode Check(string locationId) =>
            !Tokens.Contains(_config.AuthorizationToken ?? "") ? HttpStatusCode.Forbidden
            : locationId == null || !Locations.ContainsKey(locationId) ? HttpStatusCode.NotFound
            : HttpStatusCode.OK;

        public RestResponse<LocationData> GetLocationData(string locationId)
        {
            lock (Tokens)
            {
                var code = Check(locationId);
                _logger?.Information("MTS Premium location {LocationId}: {StatusCode}", locationId, code);
                return Rest.Reply(code, code == HttpStatusCode.OK ? Locations[locationId] : null);
            }
        }

        public RestResponse SetHistoryItem(Guid clientId, string locationId, Guid orderId, DateTime time, Preference[] preferences)
        {
            lock (Tokens)
            {
                var code = Check(locationId);
                if (code == HttpStatusCode.OK && HistoryItems.Any(i => i.OrderId == orderId))
                    code = HttpStatusCode.Conflict;
                if (code == HttpStatusCode.OK)
                    HistoryItems.Add(new HistoryItem { ClientId = clientId, LocationId = locationId, OrderId = orderId });
                _logger?.Information("MTS Premium history item for order {OrderId}: {StatusCode}", orderId, code);
                return Rest.Reply<object>(code);
            }
        }
    }
}

namespace Clients.MtsPremium.Extensions
{
    public static class RestClientLogExtensions
    {
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            var response = client.ExecuteAsync<T>(request).GetAwaiter().GetResult();
            logger?.Information("{Method} {Resource}: {StatusCode}", request.Method, request.Resource, response.StatusCode);
            return response;
        }
    }
}
