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

        /// <summary>
        /// Cached under "ConfigCache_" plus the file name. With useCache false the config is
        /// reread, and it replaces the cached entry with a fresh expiration.
        /// </summary>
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
            YPayConfiguration configFile = LoadConfig();
            PluginContext.AppCache.Add("ConfigCache_" + ConfigFileName, configFile, DateTime.Now + CacheExpiration);
            return configFile;

            // Source order is the backup file, then the local config file, then values seeded from
            // the global plugin config. A failure ends in the default config.
            YPayConfiguration LoadConfig()
            {
                Log.Information("Loading config {ConfigName}", ConfigFileName);

                try
                {
                    // A failure reading the backup is only logged, so loading falls through to the
                    // main file.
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
                    YPayConfiguration config;

                    if (File.Exists(path))
                    {
                        string configData = File.ReadAllText(path);

                        config = configData.FromXml<YPayConfiguration>();

                        // XML that deserializes to null falls back to the default, and that
                        // default is not saved.
                        if (config == null)
                        {
                            Log.Information("Загруженный локальный конфиг оказался пустым, будет применен стандартный\n ConfigData: " + configData);
                            config = GetDefaultConfig();
                        }
                        else
                        {
                            Log.Information("Загружен локальный конфиг: \n ConfigData: " + configData);
                        }
                        
                    }
                    else
                    {
                        // With no local file, BranchId and OrderPrefix are copied from the global
                        // plugin config and saved, so later loads read the file instead.
                        var globalConfig = new PluginConfigLoader().Load(useCache: true);
                        config = new YPayConfiguration
                        {
                            BranchId = globalConfig.YPayConfiguration.BranchId,
                            OrderPrefix = globalConfig.YPayConfiguration.OrderPrefix
                        };
                        this.Save(config);
                    }
                    return config;
                }
                catch (InvalidOperationException e)
                {
                    // Parse errors surfacing as InvalidOperationException are logged at
                    // information level, not as errors.
                    Log.Information("Ошибка при чтении XML: " + e.Message + ". Будет использован дефолтный конфиг");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Произошло исключение при загрузке конфигурации: " + e.Message);
                    Log.Information("Будет использован дефолтный конфиг.");
                }

                return GetDefaultConfig();
            }
        }

        protected override YPayConfiguration GetDefaultConfig() => new YPayConfiguration();
    }
}
