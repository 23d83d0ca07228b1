using System;
using System.IO;
using LazyCache;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api;
using Serilog;
using YandexPay.Sdk.Models;

namespace Plugin.SailPlay.App.Helpers.Config
{
    /// <summary>
    /// Загрузчик конфигурации для YandexPay Sdk
    /// </summary>
    public class YQuickPayConfigLoader : BaseConfigLoader<YPayConfiguration>
    {
        public static string FileName = "y_quick_pay_config.xml";

        protected override string BaseConfigFileName => "base.sail_play_config.xml";
        
        protected override string ConfigFileName => FileName;

        public override YPayConfiguration Load(bool useCache = true)
        {
            // Конфиг для yandex
            if (useCache)
            {
                Log.Information("Config {ConfigName} will be taken from cache if it has not expired.", this.ConfigFileName);
                return PluginContext.AppCache.GetOrAdd("ConfigCache_" + ConfigFileName, 
                    entry =>
                    {
                        entry.AbsoluteExpirationRelativeToNow = CacheExpiration;
                        YPayConfiguration config = LoadConfig();
                        Log.Information("Config {ConfigName} saved to cache", ConfigFileName);
                        return config;
                    });
            }
            YPayConfiguration config1 = LoadConfig();
            PluginContext.AppCache.Add("ConfigCache_" + ConfigFileName, config1, DateTime.Now + CacheExpiration);
            return config1;

            YPayConfiguration LoadConfig()
            {
                Log.Information("Loading config {ConfigName}", ConfigFileName);

                try
                {
                    string backupPath = GetBackupConfigFilePath();
                    if (File.Exists(backupPath))
                    {
                        return GetConfigAsObject(File.ReadAllText(backupPath));
                    }
                }
                catch (Exception e)
                {
                    Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
                }

                string path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigFileName);

                try
                {
                    YPayConfiguration c;

                    if (File.Exists(path))
                    {
                        string configData = File.ReadAllText(path);

                        c = configData.FromXml<YPayConfiguration>();

                        if (c == null)
                        {
                            Log.Information("Загруженный локальный конфиг оказался пустым, будет применен стандартный\n ConfigData: " + configData);
                            c = GetDefaultConfig();
                        }
                        else
                        {
                            Log.Information("Загружен локальный конфиг: \n ConfigData: " + configData);
                        }
                        
                    }
                    else
                    {
                        var globalConfig = new PluginConfigLoader().Load(useCache: true);
                        c = new YPayConfiguration
                        {
                            BranchId = globalConfig.YPayConfiguration.BranchId,
                            OrderPrefix = globalConfig.YPayConfiguration.OrderPrefix
                        };
                        this.Save(c);
                    }
                    return c;
                }
                catch (InvalidOperationException e)
                {
                    Log.Information("Ошибка при чтении XML: " + e.Message + ". Будет использован дефолтный конфиг");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Произошло исключение при загрузке конфигурации: " + e.Message);
                    Log.Information("Будет использован дефолтный конфиг.");
                }

                var defaultConfig = GetDefaultConfig();
                return defaultConfig;
            }
        }

        protected override YPayConfiguration GetDefaultConfig() => new YPayConfiguration();
    }
}
