/*
 * Fetches this terminal's remote configuration from a config server and writes each section out as
 * an XML config file. GetAndSaveRemoteConfigs gets the host terminal group and terminal ids from
 * the operation service and calls the terminal client. It then walks the SailPlay, MtsCashback,
 * MtsPremium and Plugin sections in that fixed order, handing a factory for each config object to
 * SaveRemoteConfig. SaveRemoteConfig writes through SaveConfig into the plugin's configs
 * directory. When the updater backup folder exists, it writes the same content there too. Failures
 * are logged, not thrown.
 */
using System;
using System.IO;
using Clients.Configuration.Clients;
using Clients.MtsCashback.Models;
using Clients.MtsPremium.Models;
using Clients.SailPlay.Models;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api;
using Serilog;
using YandexPay.Sdk.Models;
using Plugin.SailPlay.App.Extensions;

namespace Plugin.SailPlay.App.Services
{
    internal class RemoteConfigService : IRemoteConfigService
    {
        private readonly ILogger _logger;
        private readonly ITerminalClient _terminalClient;
        private readonly IOperationService _operationService;
        private readonly IPluginIntegrationService _integrationService;

        public RemoteConfigService(ILogger logger,
            ITerminalClient terminalClient,
            IOperationService operationService,
            IPluginIntegrationService pluginIntegrationService)
        {
            _logger = logger;
            _terminalClient = terminalClient;
            _operationService = operationService;
            _integrationService = pluginIntegrationService;
        }

        /// <summary>
        /// Base address passed to GetTerminal, chosen by PluginContext.ReleaseType; "test" and
        /// "dev" take the first branch and any other value takes the second.
        /// </summary>
        private string Server =>
            (PluginContext.ReleaseType == "test" || PluginContext.ReleaseType == "dev") ?
            "https://config.example" : 
            "https://config.example";
        public void GetAndSaveRemoteConfigs()
        {
            // Both ids come from the terminal the plugin runs on and are sent with Server to
            // GetTerminal.
            var groupId = _operationService.GetHostTerminalsGroup().Id;
            var terminalId = _operationService.GetHostTerminal().Id;
            var restResponse = _terminalClient.GetTerminal(Server, groupId, terminalId);
            // A null response, an unsuccessful one, or one without Data or Config ends the run
            // with nothing written and nothing logged.
            if (restResponse is null)
                return;

            if (!restResponse.IsSuccessful)
                return;
            
            var remoteConfig = restResponse.Data?.Config;

            if (remoteConfig is null)
                return;

            // Sections are handled in order, and a missing section returns at once, so the later
            // ones are skipped. With MtsCashback null, only the SailPlay file is written. With
            // Plugin null, the SailPlay, MtsCashback and MtsPremium files are written, but not the
            // YPay or plugin files.
            if (remoteConfig.Sailplay is null)
            {
                Log.Information("Failed to get remote 'Sailplay' configuration.");
                return;
            }
            else
            {
                // SailPlayConfig receives PinCode, StoreDepartmentId and StoreDepartmentKey as
                // strings via ToString, while PluginConfig below takes the same values as they
                // are.
                SaveRemoteConfig(SailPlayConfigLoader.FileName,
                    () => new SailPlayConfig
                    {
                        PinCode = remoteConfig.Sailplay.PinCode.ToString(),
                        Server = remoteConfig.Sailplay.Server,
                        StoreDepartmentId = remoteConfig.Sailplay.StoreDepartmentId.ToString(),
                        StoreDepartmentKey = remoteConfig.Sailplay.StoreDepartmentKey.ToString()
                    });
            }

            if (remoteConfig.MtsCashback is null)
            {
                Log.Information("Failed to get remote 'MtsCashback' configuration.");
                return;
            }
            else
            {
                SaveRemoteConfig(MtsCashbackConfigLoader.FileName,
                    () => new MtsCashbackConfig
                    {
                        Server = remoteConfig.MtsCashback.Server,
                        AuthorizationToken = remoteConfig.MtsCashback.AuthorizationToken
                    });
            } 
            
            if (remoteConfig.MtsPremium is null)
            {
                Log.Information("Failed to get remote 'MtsPremium' configuration.");
                return;
            }
            else
            {
                // MtsConfig takes Server and AuthorizationToken from the MtsCashback section and
                // only LocationId from MtsPremium.
                SaveRemoteConfig(MtsConfigLoader.FileName,
                    () => new MtsConfig
                    {
                        Server = remoteConfig.MtsCashback.Server,
                        AuthorizationToken = remoteConfig.MtsCashback.AuthorizationToken,
                        LocationId = remoteConfig.MtsPremium.LocationId
                    });
            }

            if (remoteConfig.Plugin is null)
            {
                Log.Information("Failed to get remote 'Plugin' configuration.");
                return;
            }
            else
            {
                // Both YPay factories read YandexQuickPay, which is not checked for null here; a
                // null section makes the factory throw inside SaveRemoteConfig, where the error is
                // logged and that file is not written.
                SaveRemoteConfig(YQuickPayConfigLoader.FileName,
                    () => new YPayConfiguration
                    {
                        BranchId = remoteConfig.YandexQuickPay.BranchId,
                        OrderPrefix = remoteConfig.YandexQuickPay.OrderPrefix
                    });
                
                // The plugin config repeats the SailPlay and YPay values written above, adds the
                // Enabled flags from the MtsPremium and MtsCashback sections, and sets
                // UpdateServer to a constant address.
                SaveRemoteConfig(PluginConfigLoader.FileName,
                    () => new PluginConfig
                    {
                        PinCode = remoteConfig.Sailplay.PinCode,
                        SailPlayServer = remoteConfig.Sailplay.Server,
                        StoreDepartmentId = remoteConfig.Sailplay.StoreDepartmentId,
                        StoreDepartmentKey = remoteConfig.Sailplay.StoreDepartmentKey,
                        Country = remoteConfig.Plugin.Country,
                        UpdateServer = "https://updates.example/",
                        EnabledBonusWriteOff = remoteConfig.Plugin.EnabledBonusWriteOff,
                        EnabledChequeProcessor = remoteConfig.Plugin.EnabledChequeProcessor,
                        EnabledMtsPremium = remoteConfig.MtsPremium.Enabled,
                        EnabledMtsCashback = remoteConfig.MtsCashback.Enabled,
                        YPayConfiguration = new YPayConfiguration
                        {
                            BranchId = remoteConfig.YandexQuickPay.BranchId,
                            OrderPrefix = remoteConfig.YandexQuickPay.OrderPrefix
                        }
                    });
            }
        }

        /// <summary>
        /// The factory is invoked inside the try, so an exception while building the config is
        /// logged under the file name and neither copy is written. The primary copy goes to the
        /// integration service's configs directory. The backup copy goes to
        /// CommonApplicationData\VersionControl\UpdateSystem\backup\plugins\&lt;name&gt;, where
        /// name is the last segment of PluginContext.Integration's configs directory path; for
        /// example, a path ending in \SailPlayCfg gives \plugins\SailPlayCfg.
        /// </summary>
        private void SaveRemoteConfig<T>(string fileName, Func<T> func)
            where T : class
        {
            try
            {
                var config = func.Invoke();
                var configDirectoryPath = _integrationService.GetConfigsDirectoryPath();
                SaveConfig(configDirectoryPath, fileName, config);

                var backupPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var configName = new DirectoryInfo(PluginContext.Integration.GetConfigsDirectoryPath()).Name;

                configDirectoryPath = Path.Combine(backupPath,
                    "VersionControl", "UpdateSystem", "backup", "plugins", configName);

                // The backup folder is never created here; if it is absent, only the primary copy
                // exists and an information message is logged.
                if (!Directory.Exists(configDirectoryPath))
                {
                    _logger.Information("Отсутствует папка конфига от апдейтера");
                    return;
                }

                // SaveConfig catches its own errors, so a failed primary write does not stop this
                // backup write.
                SaveConfig(configDirectoryPath, fileName, config);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while saving file {FileName}: {Message}", fileName, ex.Message);
            }
        }

        /// <summary>
        /// Serializes config with the ToXml extension and overwrites path\fileName with that text,
        /// creating the file if it is absent. A null config writes nothing and logs nothing. Errors
        /// such as a missing directory or denied access are logged and swallowed.
        /// </summary>
        private void SaveConfig<T>(string path, string fileName, T config)
            where T : class
        {
            try
            {
                if (config is null)
                    return;

                var fileContent = config.ToXml();

                File.WriteAllText(Path.Combine(path, fileName), fileContent);

                _logger.Information("File {FileName} saved to path {Path}",
                    fileName, path);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while saving file {FileName}: {Message}", fileName, ex.Message);
            }
        }
    }
}
