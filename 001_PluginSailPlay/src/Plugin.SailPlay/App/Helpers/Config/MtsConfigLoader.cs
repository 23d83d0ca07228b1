/*
 * Loads the config through the base loader. When the config has no authorization token, it fills
 * LocationId and the token from a JSON list in the configs folder, matching first by host terminal
 * id and then by terminals group id. The result is saved on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clients.MtsPremium.Models;
using Newtonsoft.Json;
using Plugin.SailPlay.App.Helpers.MtsAuthorization.Models;
using Resto.Front.Api;
using Serilog;

namespace Plugin.SailPlay.App.Helpers.Config;

public sealed class MtsConfigLoader : BaseConfigLoader<MtsConfig>
{
    public static string FileName = "mts_config.xml";

    protected override string BaseConfigFileName => "base.mts_config.xml";
    protected override string ConfigFileName => FileName;

    public override MtsConfig Load(bool useCache = true)
    {
        var config = base.Load(useCache);

        if (string.IsNullOrWhiteSpace(config.AuthorizationToken))
        {
            var terminalId = PluginContext.Operations.GetHostTerminal().Id.ToString();
            // Ids are compared case-insensitively with the string form of the Id. On a miss here,
            // the file is read again for the group lookup.
            var authData = GetAuthenticationData().FirstOrDefault(item => item.TerminalId.Equals(terminalId, StringComparison.OrdinalIgnoreCase));
            if (authData != null)
            {
                // This changes the object returned by Load, which on a cache hit is the cached
                // instance itself.
                config.LocationId = authData.LocationId;
                config.AuthorizationToken = authData.AuthorizationToken;
            }
            else
            {
                terminalId = PluginContext.Operations.GetHostTerminalsGroup().Id.ToString();
                authData = GetAuthenticationData().FirstOrDefault(item => item.TerminalId.Equals(terminalId, StringComparison.OrdinalIgnoreCase));
                if (authData != null)
                {
                    config.LocationId = authData.LocationId;
                    config.AuthorizationToken = authData.AuthorizationToken;
                }
            }
        }

        // Runs whether or not anything changed, so each Load rewrites both files and resets the
        // cache entry's expiration.
        Save(config);

        return config;
    }

    protected override MtsConfig GetDefaultConfig()
    {
        return MtsConfig.Default;
    }

    public IEnumerable<MtsClientData> GetAuthenticationData()
    {
        try
        {
            var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "mts_authorization.json");
            // A missing file, or any read or JSON error, yields an empty sequence, and Load then
            // leaves the token blank.
            if (!File.Exists(path))
                return Enumerable.Empty<MtsClientData>();

            return JsonConvert.DeserializeObject<List<MtsClientData>>(File.ReadAllText(path));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while getting authorization data from the configs folder: {ErrorMessage}", ex.Message);
            return Enumerable.Empty<MtsClientData>();
        }
    }
}
