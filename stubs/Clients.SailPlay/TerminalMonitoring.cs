// Stand-in for the maker's TerminalMonitoring.Sdk (request monitoring of the terminal), written from this project's callers.
using System.Collections.Generic;
using RestSharp;

namespace TerminalMonitoring.Sdk.Interfaces
{
    public interface IRequestItemProcessingService
    {
        void Process(string request, RestResponse response);
    }
}

namespace TerminalMonitoring.Sdk.Services
{
    // Keeps "request status-code" lines of the requests reported to it.
    public sealed class RequestItemProcessingService : Interfaces.IRequestItemProcessingService
    {
        readonly List<string> _items = new List<string>();

        public IReadOnlyList<string> Items
        {
            get { lock (_items) return _items.ToArray(); }
        }

        public void Process(string request, RestResponse response)
        {
            lock (_items) _items.Add($"{request} {(int)response.StatusCode}");
        }
    }
}
