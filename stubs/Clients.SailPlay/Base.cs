// Stand-in for the maker's Clients.SailPlay (SailPlay loyalty API client): client base, converters and extensions, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using Clients.SailPlay.Base.Extensions;
using Clients.SailPlay.Enums;
using Clients.SailPlay.InMemory;
using Clients.SailPlay.Models;
using Newtonsoft.Json;
using RestSharp;
using Serilog;

namespace Clients.SailPlay.Base
{
    // Every call goes to the in-memory server named by Config().Server, as the store department of the config (id, key, PIN).
    // Missing or offline server: StatusCode 0 with ErrorException. Unknown department: 401. Bad input: 400. Entity not
    // found or refused: 200 with Status Error and Message, as SailPlay answers.
    public abstract class BaseClient
    {
        protected readonly Func<SailPlayConfig> Config;
        protected readonly ILogger Logger;

        protected BaseClient(Func<SailPlayConfig> config, ILogger logger)
        {
            Config = config;
            Logger = logger;
        }

        /// <summary>
        /// This stub answers every call from the in-memory SailPlayServer under a lock on that
        /// server and sends no HTTP request, unlike a client of the SailPlay web API. Network
        /// failure is only imitated by a missing or Offline server.
        /// </summary>
        protected RestResponse<T> Call<T>(Func<SailPlayServer, SailPlayDepartment, (HttpStatusCode, T)> action, [CallerMemberName] string method = null)
            where T : BaseResponceContent, new()
        {
            var config = Config();
            var server = SailPlayServer.Find(config?.Server);
            RestResponse<T> response;
            if (server == null || server.Offline)
            {
                var error = new WebException($"SailPlay server '{config?.Server}' is not reachable", WebExceptionStatus.ConnectFailure);
                response = new RestResponse<T> { ResponseStatus = ResponseStatus.Error, ErrorException = error, ErrorMessage = error.Message };
            }
            else
                lock (server)
                {
                    var department = server.Department(config);
                    (HttpStatusCode Code, T Content) result;
                    try
                    {
                        result = department == null ? Fail<T>("Invalid store department id, key or PIN code", HttpStatusCode.Unauthorized) : action(server, department);
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        result = Fail<T>(e.Message, HttpStatusCode.BadRequest);
                    }
                    response = result.Content.ToRestResponse(result.Code);
                }
            Logger?.Debug("SailPlay {Method}: {Code} {Status} {Message}", method, (int)response.StatusCode, response.Data?.Status, response.Data?.Message ?? response.ErrorMessage);
            return response;
        }

        protected static (HttpStatusCode, T) Ok<T>(T content) => (HttpStatusCode.OK, content);

        protected static (HttpStatusCode, T) Fail<T>(string message, HttpStatusCode code = HttpStatusCode.OK) where T : BaseResponceContent, new()
            => (code, new T { Status = ResponceStatus.Error, Message = message });
    }
}

namespace Clients.SailPlay.Base.Extensions
{
    public static class RestResponseExtensions
    {
        public static RestResponse<T> ToRestResponse<T>(this T content, HttpStatusCode code) where T : BaseResponceContent => new RestResponse<T>
        {
            Data = content,
            Content = JsonConvert.SerializeObject(content),
            ContentType = "application/json",
            StatusCode = code,
            StatusDescription = code.ToString(),
            IsSuccessStatusCode = (int)code >= 200 && (int)code < 300,
            ResponseStatus = ResponseStatus.Completed
        };
    }
}

namespace Clients.SailPlay.Converters
{
    // Reads the loosely typed values of the params dictionaries.
    public static class ParamConverter
    {
        public static object Value<TParam>(IDictionary<TParam, object> param, TParam key) => param != null && param.TryGetValue(key, out var v) ? v : null;

        public static string ToText(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        public static int ToInt(object value) => Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture);

        public static string Digits(object value) => new string(ToText(value).Where(char.IsDigit).ToArray());

        public static List<string> ToStrings(object value) =>
            (value is string s ? new[] { s } : value as IEnumerable<string> ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

        public static IDictionary<int, Product> ToCart(object value) => value as IDictionary<int, Product> ?? throw new ArgumentException("cart is required");
    }
}

namespace Clients.SailPlay.Extensions
{
    public static class GuidExtensions
    {
        // Non-negative and below 2^30, so callers may add two and take Math.Abs without overflow.
        public static int ToInt32(this Guid guid) => BitConverter.ToInt32(guid.ToByteArray(), 0) & 0x3FFFFFFF;
    }
}
