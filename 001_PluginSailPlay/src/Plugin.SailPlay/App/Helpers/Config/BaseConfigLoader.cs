/*
 * Loads and saves one XML configuration type and keeps the result in the application cache for ten
 * minutes. Load either returns the cached entry or reads from disk. On disk, LoadConfig tries a
 * backup copy, then the configs folder, then a base file beside the assembly, and finally the
 * default object. Save writes the configs folder file and the backup copy, then refreshes the same
 * cache key, so Load and Save share one entry named after ConfigFileName. Subclasses supply the
 * file names and the default, and they may override serialization or paths.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.SailPlay.App.Extensions;
using Resto.Front.Api;
using Serilog;

namespace Plugin.SailPlay.App.Helpers.Config;

public abstract class BaseConfigLoader<TConfig>
    where TConfig : class
{
    protected readonly TimeSpan CacheExpiration = TimeSpan.FromMinutes(10);

    protected abstract string BaseConfigFileName { get; }
    protected abstract string ConfigFileName { get; }

    protected abstract TConfig GetDefaultConfig();

    protected virtual string GetConfigAsString(TConfig config)
    {
        return config.ToXml();
    }

    protected virtual TConfig GetConfigAsObject(string config)
    {
        return config.FromXml<TConfig>();
    }

    protected virtual string GetBaseConfigFilePath()
    {
        // Returns null when no base file name is set, which makes LoadConfig skip the base-file
        // stage.
        return string.IsNullOrWhiteSpace(BaseConfigFileName) ? null : Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
    }

    protected virtual string GetBackupConfigFilePath()
    {
        var commonAppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        var backupAppFolderPath = Path.Combine(commonAppDataFolderPath, "VersionControl", "UpdateSystem", "backup", "plugins");
        // Only the last folder name of the configs directory is used. For a configs path ending in
        // Configs\MyPlugin, the backup lands in backup\plugins\MyPlugin under the common
        // application data folder, followed by ConfigFileName.
        var workFolder = new DirectoryInfo(PluginContext.Integration.GetConfigsDirectoryPath()).Name;
        var backFilePath = Path.Combine(backupAppFolderPath, workFolder, ConfigFileName);
        
        Resto.Front.Api.PluginContext.Log.Info($"GetBackupConfigFilePath: {backFilePath}");
        
        return backFilePath;
    }


    protected virtual string GetConfigFilePath()
    {
        return Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigFileName);
    }
    
    /// <summary>
    /// Get loaded configurations
    /// </summary>
    /// <param name="useCache">
    /// <code>true</code> if the configuration will be taken from the cache.<br/>
    /// <code>false</code> if the configurations are loaded from disk
    /// </param>
    public virtual TConfig Load(bool useCache = true)
    {
        if (useCache)
        {
            // With the cache, disk is read only when the key is missing or expired, and the
            // factory gives the new entry a ten-minute absolute expiration.
            return PluginContext.AppCache.GetOrAdd($"ConfigCache_{ConfigFileName}", (ICacheEntry entry) =>
            {
                entry.AbsoluteExpirationRelativeToNow = CacheExpiration;

                var config = LoadConfig();
                Log.Information("Config {ConfigName} saved to cache", ConfigFileName);
                return config;
            });
        }

        // Without the cache, disk is always read, and the result overwrites the cached entry so
        // later cached calls see it.
        var configFile = LoadConfig();
        PluginContext.AppCache.Add($"ConfigCache_{ConfigFileName}", configFile, DateTime.Now + CacheExpiration);
        return configFile;
    }

    private TConfig LoadConfig()
    {
        Log.Information("Loading config {ConfigName}", ConfigFileName);
        TConfig config = GetDefaultConfig();
        var filePath = string.Empty;
        
        //Спасательный трос для пресловутых контейнеров и прочего функционала, который будет переустановлен
        try
        {
            // The backup copy is checked first; if it exists, it is returned without being written
            // back to either file.
            filePath = GetBackupConfigFilePath();
            if (File.Exists(filePath))
            {
                return config = GetConfigAsObject(File.ReadAllText(filePath));
            }
        }
        catch (Exception ex)
        {
            // A deserialization failure that wraps an XmlException is logged as a damaged file.
            // Any exception ends only its own stage, and the next stage is tried.
            if (ex.InnerException is XmlException xmlEx)
            {
                Resto.Front.Api.PluginContext.Log.Info($"Файл повреждён. Ошибка при десериализации XML {filePath}: {ex.Message}. InnerExMessage:{xmlEx.Message}.");
            }
            else
            {
                Resto.Front.Api.PluginContext.Log.Error(ex.Message, ex);
            }
        }
        
        // пробуем загрузить из папки вашего плагина в iiko
        try
        {
            filePath = GetConfigFilePath();
            if (filePath != null && File.Exists(filePath))
            {
                config = GetConfigAsObject(File.ReadAllText(filePath));
                return config;
            }
        }
        catch (Exception ex)
        {
            if (ex.InnerException is XmlException xmlEx)
            {
                Resto.Front.Api.PluginContext.Log.Info($"Файл повреждён. Ошибка при десериализации XML {filePath}: {ex.Message}. InnerExMessage:{xmlEx.Message}.");
            }
            else
            {
                Resto.Front.Api.PluginContext.Log.Error(ex.Message, ex);
            }
        }

        // если не получилось, пробуем загрузить из поставочного пакета по умолчанию
        try
        {
            filePath = GetBaseConfigFilePath();
            if (filePath != null && File.Exists(filePath))
            {
                config = GetConfigAsObject(File.ReadAllText(filePath));
                // A config taken from the base file is saved, so the next load finds it in the
                // configs folder and the backup location. If Save throws here, the catch below
                // logs it and the default is used instead.
                Save(config);
                return config;
            }
        }
        catch (Exception ex)
        {
            if (ex.InnerException is XmlException xmlEx)
            {
                Resto.Front.Api.PluginContext.Log.Info($"Файл повреждён. Ошибка при десериализации XML {filePath}: {ex.Message}. InnerExMessage:{xmlEx.Message}.");
            }
            else
            {
                Resto.Front.Api.PluginContext.Log.Error(ex.Message, ex);
            }
        }

        // This is reached when no stage returned. The default is written out, and because this
        // Save is outside any try, a write failure propagates out of LoadConfig.
        Save(config);
        return config;
    }

    /// <summary>
    /// Save config to file
    /// </summary>
    /// <param name="config">Configuration</param>
    public virtual void Save(TConfig config)
    {
        // The main file is written first and without a guard, so a failure here skips both the
        // backup write and the cache update. A backup failure is only logged.
        File.WriteAllText(GetConfigFilePath(), config.ToXml());

        try
        {
            File.WriteAllText(GetBackupConfigFilePath(), config.ToXml(), System.Text.Encoding.UTF8);
        }
        catch (Exception ex)
        {
            Resto.Front.Api.PluginContext.Log.Error($"An error occurred while saving the backup config: {ex.Message}", ex);
        }

        PluginContext.AppCache.Add($"ConfigCache_{ConfigFileName}", config, DateTime.Now + CacheExpiration);
        Log.Information("Config {ConfigName} saved to cache", ConfigFileName);
    }
}
