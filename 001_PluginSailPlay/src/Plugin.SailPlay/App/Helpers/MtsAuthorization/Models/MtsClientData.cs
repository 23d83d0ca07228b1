/*
 * Holds MTS authorization values, mapping snake_case JSON keys such as location_id onto the
 * properties; all three values are kept as strings.
 */
using Newtonsoft.Json;

namespace Plugin.SailPlay.App.Helpers.MtsAuthorization.Models
{
    public class MtsClientData
    {
        [JsonProperty("authorization_token")]
        public string AuthorizationToken { get; set; }

        [JsonProperty("location_id")]
        public string LocationId { get; set; }

        [JsonProperty("terminal_id")]
        public string TerminalId { get; set; }
    }
}
