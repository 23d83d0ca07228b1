/*
 * Loads the config under the shared cache key and caches it as the base loader does, but reads
 * disk with its own routine. It tries the backup copy first, then the configs folder file. When
 * that file is missing, it builds a new config from fields of the main plugin config and saves it.
 * Any failure after the backup stage ends in the default, which is not saved.
 */
using System;
using System.IO;
using Clients.SailPlay.Models;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api;
using Serilog;

namespace Plugin.SailPlay.App.Helpers.Config;

public sealed class SailPlayConfigLoader : BaseConfigLoader<SailPlayConfig>
{
    public static string FileName = "sail_play_config.xml";

    protected override string BaseConfigFileName => "base.sail_play_config.xml";
    protected override string ConfigFileName => FileName;

    public override SailPlayConfig Load(bool useCache = true)
    {
        if (useCache)
        {
            Log.Information("Config {ConfigName} will be taken from cache if it has not expired.", ConfigFileName);

            return PluginContext.AppCache.GetOrAdd($"ConfigCache_{ConfigFileName}", (ICacheEntry entry) =>
            {
                entry.AbsoluteExpirationRelativeToNow = CacheExpiration;

                var data = LoadConfig();
                Log.Information("Config {ConfigName} saved to cache", ConfigFileName);
                return data;
            });
        }

        var configFile = LoadConfig();
        PluginContext.AppCache.Add($"ConfigCache_{ConfigFileName}", configFile, DateTime.Now + CacheExpiration);
        return configFile;
    }

    private SailPlayConfig LoadConfig()
    {
        Log.Information("Loading config {ConfigName}", ConfigFileName);
        SailPlayConfig config;
        string filePath;

        //Спасательный трос для пресловутых контейнеров и прочего функционала, который будет переустановлен
        try
        {
            filePath = GetBackupConfigFilePath();
            if (File.Exists(filePath))
            {
                // A backup copy is returned as read. An error here is logged, and the configs
                // folder is tried next.
                return config = GetConfigAsObject(File.ReadAllText(filePath));
            }
        }
        catch (Exception ex)
        {
            Resto.Front.Api.PluginContext.Log.Error(ex.Message, ex);
        }

        filePath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigFileName);

        try
        {
            if (File.Exists(filePath))
            {
                var data = File.ReadAllText(filePath);
                config = data.FromXml<SailPlayConfig>();
                // A null parse result is replaced by the default, which is returned but not saved.
                if (config == null)
                {
                    Log.Information("Загруженный локальный конфиг оказался пустым, будет применен стандартный");
                    config = GetDefaultConfig();
                }
                else
                {
                    Log.Information("Загружен локальный конфиг.");
                }

                return config;
            }

            // Seeds this config from the cached main plugin config when no local file exists,
            // converting the pin code and store department fields with ToString. After the Save
            // below the file exists, so later loads read it instead.
            var pluginConfig = new PluginConfigLoader().Load();

            config = new SailPlayConfig
            {
                PinCode = pluginConfig.PinCode.ToString(),
                Server = pluginConfig.SailPlayServer,
                StoreDepartmentId = pluginConfig.StoreDepartmentId.ToString(),
                StoreDepartmentKey = pluginConfig.StoreDepartmentKey.ToString()
            };

            Save(config);
            return config;
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException is logged only as information and any other exception
            // as an error; both fall through to the unsaved default below.
            Log.Information($"Ошибка при чтении XML: {ex.Message}. Будет использован дефолтный конфиг");
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Произошло исключение при загрузке конфигурации: {ex.Message}");
            Log.Information("Будет использован дефолтный конфиг.");
        }

        // Also reached when the Save above throws, in which case the freshly built config is
        // discarded.
        config = GetDefaultConfig();

        return config;
    }

    protected override SailPlayConfig GetDefaultConfig()
    {
        return new SailPlayConfig
        {
            StoreDepartmentId = "YOUR_STORE_DEPARTMENT_ID",
            StoreDepartmentKey = "YOUR_STORE_DEPARTMENT_KEY",
            PinCode = "YOUR_PIN_CODE",
            Server = "https://sailplay.ru"
        };
    }
}
