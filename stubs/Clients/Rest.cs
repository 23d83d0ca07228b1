// Stand-in helper for the maker's REST client libraries: builds the RestSharp 108 responses they return.
using System.Net;
using System.Net.Http;
using RestSharp;

namespace Clients
{
    internal static class Rest
    {
        public static RestResponse<T> Reply<T>(HttpStatusCode code, T data = default)
        {
            var ok = (int)code >= 200 && (int)code < 300;
            return new RestResponse<T>
            {
                StatusCode = code,
                IsSuccessStatusCode = ok,
                ResponseStatus = ResponseStatus.Completed,
                Data = data,
                ErrorException = ok ? null : new HttpRequestException($"Request failed with status code {code}")
            };
        }
    }
}
