// Stand-in for the maker's TerminalMonitoring.Sdk (request monitoring of the terminal), written from this project's callers.
using RestSharp;
using Serilog;

namespace TerminalMonitoring.Sdk.Interfaces
{
    public interface IRequestItemProcessingService
    {
        void Process(string request, RestResponse response);
    }
}

namespace TerminalMonitoring.Sdk.Services
{
    // Logs the requests reported to it with their status codes.
    public sealed class RequestItemProcessingService : Interfaces.IRequestItemProcessingService
    {
        public void Process(string request, RestResponse response)
            => Log.Information("Monitored request {Request}: {StatusCode}", request, (int)response.StatusCode);
    }
}
