/*
 * Resolves Cofix delivery credentials from JSON files in the plugin's configs directory, and can
 * send one authenticated request with a given config. TryGetAuthenticationData first searches the
 * per-terminal list in the authorization file through GetAuthenticationData, then falls back to a
 * single-object config file. Both file readers log any exception and return an empty result, so
 * callers see missing and unreadable files the same way. CheckToken does not touch the files and
 * uses whatever config the caller passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clients.CofixDelivery.Clients;
using Clients.CofixDelivery.Models;
using Clients.MtsPremium.Extensions;
using Newtonsoft.Json;
using Plugin.SailPlay.App.Helpers.CoffixAuthorization.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Plugin.SailPlay.App.Helpers.CoffixAuthorization
{
    public static class CoffixAuthorizationHelper
    {
        private const string configPath = "cofix_config.json";
        private const string authorizationPath = "cofix_authorization.json";

        /// <summary>
        /// Sends a GET for one order with a fixed id, using an authenticator built from the same
        /// config. It returns the raw response without examining its status or data, so the caller
        /// decides what the result means.
        /// </summary>
        public static RestResponse<CofixOrder> CheckToken(ICofixClientConfig cofixClientConfig)
        {
            using RestClient client = new RestClient(cofixClientConfig.ApiUrl)
            {
                Authenticator = new DeliveryClientAuthenticator(cofixClientConfig)
            }.UseNewtonsoftJson();

            RestRequest request = new RestRequest
            {
                Resource = string.Format("/orders/{0}", 99999999),
                Method = Method.Get
            };

            return client.Execute<CofixOrder>(request, Log.Logger);
        }

        public static IEnumerable<CoffixClientData> GetAuthenticationData()
        {
            try
            {
                string path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), authorizationPath);
                if (!File.Exists(path))
                {
                    return Enumerable.Empty<CoffixClientData>();
                }

                // The file is read again on every call with no caching, so edits take effect on
                // the next lookup.
                return JsonConvert.DeserializeObject<List<CoffixClientData>>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while getting authorization data from the configs folder: {ErrorMessage}", ex.Message);
                return Enumerable.Empty<CoffixClientData>();
            }
        }

        public static CoffixClientData GetAuthenticationData(Guid terminalsGroupId)
        {
            // Returns the first entry whose TerminalId equals the given id, or null when none
            // match or the list is empty.
            return GetAuthenticationData().FirstOrDefault(item => item.TerminalId == terminalsGroupId);
        }

        public static CoffixClientData TryGetAuthenticationData(Guid terminalsGroupId)
        {
            try
            {
                CoffixClientData clientData = GetAuthenticationData(terminalsGroupId);
                if (clientData != null)
                {
                    return clientData;
                }

                // Fallback: the TerminalId in this single-object config is not compared, so the
                // same credentials are returned for any terminal id.
                string path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), configPath);
                if (!File.Exists(path))
                {
                    return null;
                }

                CoffixClientData fileData = JsonConvert.DeserializeObject<CoffixClientData>(File.ReadAllText(path));
                // Both the token and the URL must be non-blank; if either is missing the result is
                // null rather than partial credentials.
                if (!string.IsNullOrWhiteSpace(fileData.AccessToken) && !string.IsNullOrWhiteSpace(fileData.ApiUrl))
                {
                    return fileData;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while trying to get authorization data: {ErrorMessage}", ex.Message);
                return null;
            }
        }
    }
}
