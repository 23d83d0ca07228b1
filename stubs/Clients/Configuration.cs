// Stand-in for the maker's Clients.Configuration (terminal remote-config API client), written from this project's callers; reads a JSON file per terminal.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Clients.Configuration.Models;
using Newtonsoft.Json;
using RestSharp;

namespace Clients.Configuration.Models
{
    public class Terminal
    {
        public TerminalConfig Config { get; set; }
    }

    public class TerminalConfig
    {
        public SailplaySettings Sailplay { get; set; }
        public MtsCashbackSettings MtsCashback { get; set; }
        public MtsPremiumSettings MtsPremium { get; set; }
        public PluginSettings Plugin { get; set; }
        public YandexQuickPaySettings YandexQuickPay { get; set; }
    }

    public class SailplaySettings
    {
        public string PinCode { get; set; }
        public string Server { get; set; }
        public string StoreDepartmentId { get; set; }
        public string StoreDepartmentKey { get; set; }
    }

    public class MtsCashbackSettings
    {
        public bool Enabled { get; set; }
        public string Server { get; set; }
        public string AuthorizationToken { get; set; }
    }

    public class MtsPremiumSettings
    {
        public bool Enabled { get; set; }
        public string LocationId { get; set; }
    }

    public class PluginSettings
    {
        public string Country { get; set; }
        public bool EnabledBonusWriteOff { get; set; }
        public bool EnabledChequeProcessor { get; set; }
    }

    public class YandexQuickPaySettings
    {
        public string BranchId { get; set; }
        public string OrderPrefix { get; set; }
    }
}

namespace Clients.Configuration.Clients
{
    public interface ITerminalClient
    {
        RestResponse<Terminal> GetTerminal(string server, Guid terminalsGroupId, Guid terminalId);
    }

    // The store is a directory holding <terminal id>.json (or <terminals group id>.json for the whole group).
    public class TerminalClient : ITerminalClient
    {
        public string Directory { get; }

        public TerminalClient(string directory = null) =>
            Directory = directory ?? Path.Combine(Path.GetTempPath(), "terminal-configs");

        public void Put(Guid id, Terminal terminal)
        {
            System.IO.Directory.CreateDirectory(Directory);
            File.WriteAllText(Path.Combine(Directory, id + ".json"), JsonConvert.SerializeObject(terminal, Formatting.Indented));
        }

        public RestResponse<Terminal> GetTerminal(string server, Guid terminalsGroupId, Guid terminalId)
        {
            var file = new[] { terminalId, terminalsGroupId }.Select(id => Path.Combine(Directory, id + ".json")).FirstOrDefault(File.Exists);
            return file == null
                ? Rest.Reply<Terminal>(HttpStatusCode.NotFound)
                : Rest.Reply(HttpStatusCode.OK, JsonConvert.DeserializeObject<Terminal>(File.ReadAllText(file)));
        }
    }
}
