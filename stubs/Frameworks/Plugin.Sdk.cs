// Stand-in for the maker's Plugin.Sdk (external data, cache options, extensions, attributes), written from this project's callers.
using System;
using System.Collections.Concurrent;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models.CacheOptions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.Sdk.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PrecreationAttribute : Attribute { }
}

namespace Plugin.Sdk.Extensions
{
    public static class TimeExtensions
    {
        public static TimeSpan Seconds(this int value) => TimeSpan.FromSeconds(value);
        public static TimeSpan Minutes(this int value) => TimeSpan.FromMinutes(value);
        public static TimeSpan Hours(this int value) => TimeSpan.FromHours(value);
        public static TimeSpan Days(this int value) => TimeSpan.FromDays(value);
    }

    public static class LoggerExtensions
    {
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);
    }
}

namespace Plugin.Sdk.Models.CacheOptions
{
    public enum CacheType { MEMORY }

    public class ExternalDataCacheOptions
    {
        public CacheType CacheType { get; set; }
        public bool IsPublic { get; set; }
    }
}

namespace Plugin.Sdk.Interfaces
{
    public interface IExternalDataService
    {
        string TryGetOrderExternalData(string key, IOrder order);
        void SetOrderExternalData(string key, string value, IOrder order);
    }
}

namespace Plugin.Sdk.Services
{
    public class ExternalDataService : IExternalDataService
    {
        readonly IOperationService _operationService;
        readonly ICredentials _credentials;
        readonly ConcurrentDictionary<(Guid, string), string> _cache = new ConcurrentDictionary<(Guid, string), string>();

        public ExternalDataService(IOperationService operationService, ICredentials credentials)
        {
            _operationService = operationService;
            _credentials = credentials;
        }

        public ExternalDataCacheOptions DefaultExternalDataCacheOptions { get; set; }

        bool Cached => DefaultExternalDataCacheOptions?.CacheType == CacheType.MEMORY;

        public string TryGetOrderExternalData(string key, IOrder order)
        {
            if (Cached && _cache.TryGetValue((order.Id, key), out var value)) return value;
            value = _operationService.TryGetOrderExternalDataByKey(order, key);
            if (Cached && value != null) _cache[(order.Id, key)] = value;
            return value;
        }

        public void SetOrderExternalData(string key, string value, IOrder order)
        {
            var session = _operationService.CreateEditSession();
            session.AddOrderExternalData(key, value, DefaultExternalDataCacheOptions?.IsPublic ?? false, order);
            _operationService.SubmitChanges(session, _credentials);
            if (Cached) _cache[(order.Id, key)] = value;
        }
    }
}
