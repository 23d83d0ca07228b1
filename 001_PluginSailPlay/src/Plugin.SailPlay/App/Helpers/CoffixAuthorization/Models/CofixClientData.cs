/*
 * Cofix credential record read from both Cofix JSON files; JSON keys match the property names, and
 * TerminalId selects an entry.
 */
using System;
using Newtonsoft.Json;

namespace Plugin.SailPlay.App.Helpers.CoffixAuthorization.Models
{
    public class CoffixClientData
    {
        [JsonProperty]
        public string AccessToken { get; set; }

        [JsonProperty]
        public string ApiUrl { get; set; }

        [JsonProperty]
        public Guid TerminalId { get; set; }
    }
}
