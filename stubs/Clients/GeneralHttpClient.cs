// Stand-in for the maker's Clients.General.HttpClient (generic JSON HTTP client), written from this project's callers; real HTTP over System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Clients.General.HttpClient.Extensions;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models;
using Clients.General.HttpClient.Models.Configurations;
using Newtonsoft.Json;

namespace Clients.General.HttpClient
{
    public enum ContentType { Json }

    public class GenericHttpClient : IGenericHttpClient
    {
        private readonly System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();
        private readonly string _baseUrl;

        public GenericHttpClient(HttpClientOptions options)
        {
            _baseUrl = options.BaseUrl?.TrimEnd('/');
            if (options.Timeout > TimeSpan.Zero) _client.Timeout = options.Timeout;
        }

        public async Task<Response<T>> ExecuteAsync<T>(Action<Request> configure, CancellationToken cancellationToken)
        {
            var request = new Request();
            configure(request);
            var result = new Response<T>();
            try
            {
                using var message = new HttpRequestMessage(request.Method, _baseUrl + request.Path);
                if (request.Headers != null)
                    foreach (var header in request.Headers)
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value?.ToString());
                if (request.Body != null)
                    message.Content = new StringContent(JsonConvert.SerializeObject(request.Body), Encoding.UTF8, "application/json");
                using var response = await _client.SendAsync(message, cancellationToken).ConfigureAwait(false);
                result.BodyRaw = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"Response status code does not indicate success: {(int)response.StatusCode} ({response.ReasonPhrase}).");
                result.Body = result.BodyRaw.ConvertTo<T>();
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }
    }
}

namespace Clients.General.HttpClient.Interfaces
{
    public interface IGenericHttpClient
    {
        delegate IGenericHttpClient Factory(HttpClientOptions options);

        Task<Response<T>> ExecuteAsync<T>(Action<Request> configure, CancellationToken cancellationToken);
    }
}

namespace Clients.General.HttpClient.Models
{
    public class Request
    {
        public object Body { get; set; }
        public ContentType ContentType { get; set; }
        public HttpMethod Method { get; set; } = HttpMethod.Get;
        public string Path { get; set; }
        public Dictionary<string, object> Headers { get; set; }
    }

    public class Response<T>
    {
        public bool IsSuccess { get; set; }
        public T Body { get; set; }
        public string BodyRaw { get; set; }
        public Exception Exception { get; set; }
    }
}

namespace Clients.General.HttpClient.Models.Configurations
{
    public class HttpClientOptions
    {
        public string BaseUrl { get; set; }
        public TimeSpan Timeout { get; set; }
    }
}

namespace Clients.General.HttpClient.Extensions
{
    public static class StringExtensions
    {
        public static T ConvertTo<T>(this string value) =>
            string.IsNullOrWhiteSpace(value) ? default : JsonConvert.DeserializeObject<T>(value);
    }
}
