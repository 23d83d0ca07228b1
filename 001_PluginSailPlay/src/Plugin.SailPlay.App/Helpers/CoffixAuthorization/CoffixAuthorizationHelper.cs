using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

        public static RestResponse<CofixOrder> CheckToken(ICofixClientConfig cofixClientConfig)
        {
            RestClient client = new RestClient(cofixClientConfig.ApiUrl)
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
                Assembly assembly = Assembly.GetExecutingAssembly();
                string resourceName = "Plugin.SailPlay.App.Helpers.CoffixAuthorization.data.json";

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return JsonConvert.DeserializeObject<List<CoffixClientData>>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while getting authorization data from resources: {ErrorMessage}", ex.Message);
                return Enumerable.Empty<CoffixClientData>();
            }
        }

        public static CoffixClientData GetAuthenticationData(Guid terminalsGroupId)
        {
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

                string path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), configPath);
                if (!File.Exists(path))
                {
                    return null;
                }

                CoffixClientData fileData = JsonConvert.DeserializeObject<CoffixClientData>(File.ReadAllText(path));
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
