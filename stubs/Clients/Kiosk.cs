// Stand-in for the maker's Clients.Kiosk (kiosk pairing-code API client), written from this project's callers; codes kept in memory,
// issued for store departments the in-memory SailPlay knows.
using System.Collections.Generic;
using System.Net;
using Clients.Kiosk.Interfaces;
using Clients.Kiosk.Models;
using Clients.SailPlay.InMemory;
using RestSharp;

namespace Clients.Kiosk.Models
{
    public class KioskCode
    {
        public string Code { get; set; }
    }
}

namespace Clients.Kiosk.Interfaces
{
    public interface IKioskClient
    {
        RestResponse<KioskCode> CreateCode(string storeDepartmentId, string storeDepartmentKey);
    }
}

namespace Clients.Kiosk.Clients
{
    public class KioskClient : IKioskClient
    {
        // Codes issued, each with the store department it pairs a kiosk to.
        public Dictionary<string, string> Codes { get; } = new Dictionary<string, string>();

        public RestResponse<KioskCode> CreateCode(string storeDepartmentId, string storeDepartmentKey)
        {
            if (!SailPlayServer.KnowsDepartment(storeDepartmentId, storeDepartmentKey))
                return Rest.Reply<KioskCode>(HttpStatusCode.BadRequest);
            lock (Codes)
            {
                var seed = $"{storeDepartmentId}:{storeDepartmentKey}:{Codes.Count}".GetHashCode();
                string code;
                while (Codes.ContainsKey(code = ((uint)seed++ % 1000000).ToString("D6"))) { }
                Codes[code] = storeDepartmentId;
                return Rest.Reply(HttpStatusCode.Created, new KioskCode { Code = code });
            }
        }
    }
}
