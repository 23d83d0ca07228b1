/*
 * Loads the main plugin config with its own disk routine. On the cached path only, it overwrites
 * Country with the current culture name and saves when the value differs. Its LoadConfig follows
 * the base order: backup copy, configs folder, base file beside the assembly, then default. Only
 * the backup stage has its own catch, so an error in a later stage goes to the outer catch, which
 * returns the default without saving.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api;
using Serilog;

namespace Plugin.SailPlay.App.Helpers.Config;

public sealed class PluginConfigLoader : BaseConfigLoader<PluginConfig>
{
    public static string FileName = "sail_play_plugin_config.xml";

    protected override string BaseConfigFileName => "base.sail_play_plugin_config.xml";
    protected override string ConfigFileName => FileName;

    public override PluginConfig Load(bool useCache = true)
    {
        PluginConfig config;
        if (useCache)
        {
            Log.Information("Config {ConfigName} will be taken from cache if it has not expired.", ConfigFileName);

            config = PluginContext.AppCache.GetOrAdd($"ConfigCache_{ConfigFileName}", (ICacheEntry entry) =>
            {
                entry.AbsoluteExpirationRelativeToNow = CacheExpiration;

                var data = LoadConfig();
                Log.Information("Config {ConfigName} saved to cache", ConfigFileName);
                return data;
            });
            // Runs after every cached Load, including cache hits; the uncached path below skips
            // it.
            CorrectCountry(config);
            return config;
        }

        config = LoadConfig();
        PluginContext.AppCache.Add($"ConfigCache_{ConfigFileName}", config, DateTime.Now + CacheExpiration);
        return config;
    }

    private void CorrectCountry(PluginConfig config)
    {
        var oldValue = config.Country;
        // The cached object is changed in place. For example, a stored Country of ru-RU on a
        // machine whose current culture is en-US becomes en-US and is saved. An unchanged value
        // causes no write.
        config.Country = CultureInfo.CurrentCulture.Name;

        if (oldValue != config.Country)
        {
            Save(config);
            Log.Information("Country был изменен с {old} на {new}", oldValue, config.Country);
        }
    }

    private PluginConfig LoadConfig()
    {
        Log.Information("Loading config {ConfigName}", ConfigFileName);
        try
        {
            PluginConfig config = GetDefaultConfig();
            string filePath = string.Empty;

            //Спасательный трос для пресловутых контейнеров и прочего функционала, который будет переустановлен
            try
            {
                filePath = GetBackupConfigFilePath();
                if (File.Exists(filePath))
                {
                    // A backup copy is returned as read, without the null check that the later
                    // stages apply.
                    return config = GetConfigAsObject(File.ReadAllText(filePath));
                }
            }
            catch (Exception ex)
            {
                Resto.Front.Api.PluginContext.Log.Error(ex.Message, ex);
            }

            // пробуем загрузить из папки вашего плагина в iiko
            filePath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigFileName);
            if (File.Exists(filePath))
            {
                var data = File.ReadAllText(filePath);
                // Parsed with FromXml directly rather than GetConfigAsObject. A null result falls
                // back to the default, which is returned without saving.
                config = data.FromXml<PluginConfig>();
                if (config == null)
                {
                    Resto.Front.Api.PluginContext.Log.Info("The loaded local config was empty, the base one will be applied");
                    config = GetDefaultConfig();
                }
                else
                {
                    Resto.Front.Api.PluginContext.Log.Info("Loaded local config.");
                }

                return config;
            }

            // если не получилось, пробуем загрузить из поставочного пакета по умолчанию
            filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
            if (File.Exists(filePath))
            {
                var data = File.ReadAllText(filePath);
                config = data.FromXml<PluginConfig>();
                if (config == null)
                {
                    Resto.Front.Api.PluginContext.Log.Info("The loaded basic config was empty, the standard one will be applied");
                    config = GetDefaultConfig();
                }
                else
                {
                    Resto.Front.Api.PluginContext.Log.Info("Loaded base config.");
                }

                // A base config is saved so that later loads find it in the configs folder and the
                // backup location.
                Save(config);
                return config;
            }

            Resto.Front.Api.PluginContext.Log.Info("No configs found, default will be applied");
            Save(config);
            return config;
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown by Save, ends here with an unsaved default.
            Resto.Front.Api.PluginContext.Log.Error("There was an error loading the config. ErrorMessage:" + ex.Message, ex);
            return GetDefaultConfig();
        }
    }

    protected override PluginConfig GetDefaultConfig()
    {
        return PluginConfig.Default;
    }
}
