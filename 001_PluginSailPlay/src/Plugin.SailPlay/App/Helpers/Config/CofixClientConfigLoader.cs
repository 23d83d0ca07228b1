/*
 * Loads the client config through the base loader. When authorization data exists for the host
 * terminals group, it replaces that config with a new one that carries only the access token and
 * API URL. It then logs the status of a token check.
 */
using System.Net;
using Clients.CofixDelivery.Models;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.SailPlay.App.Helpers.CoffixAuthorization;
using Resto.Front.Api;
using RestSharp;
using Serilog;

namespace Plugin.SailPlay.App.Helpers.Config;

public sealed class CofixClientConfigLoader : BaseConfigLoader<CofixClientConfig>
{
    public static string FileName = "cofix_config.xml";

    /// <summary>
    /// A null base file name means no base-file stage when loading from disk.
    /// </summary>
    protected override string BaseConfigFileName => null;
    protected override string ConfigFileName => FileName;

    public override CofixClientConfig Load(bool useCache = true)
    {
        var config = base.Load(useCache);

        var terminalId = PluginContext.Operations.GetHostTerminalsGroup().Id;
        var authData = CoffixAuthorizationHelper.TryGetAuthenticationData(terminalId);
        if (authData != null)
        {
            Log.Information("Authorization token received.");
            Log.Information("HostTerminalsGroupID: {HostTerminalsGroupId}", terminalId);
            // The replacement is neither saved nor cached, so the lookup and the token check run
            // again on every Load, whether cached or not.
            config = new CofixClientConfig
            {
                AccessToken = authData.AccessToken,
                ApiUrl = authData.ApiUrl
            };

            // Проверка доступа к данным по токену
            var result = CoffixAuthorizationHelper.CheckToken(config);

            Log.Information("Check Token result: {StatusCode}", result.StatusCode);

            if (result.StatusCode != HttpStatusCode.NotFound)
            {
                Log.Error("Incorrect token TerminalId:{TerminalId} {@RestResponse}", terminalId, result);
            }
        }

        return config;
    }

    protected override CofixClientConfig GetDefaultConfig()
    {
        return new CofixClientConfig();
    }
}
