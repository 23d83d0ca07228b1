/*
 * Edits the plugin's feature switches (bonus write-off, MTS cashback, cheque processor and MTS
 * premium) loaded from the plugin config file. Each property reads and writes the loaded
 * PluginConfig object directly. Edits change that object at once, but reach the file only through
 * ConfigSave. ConfigSave asks for permission, writes the file, replaces the "PluginConfig" cache
 * entry with one that expires after one minute, and closes the view.
 */
using System;
using LazyCache;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Wpf.Base;
using Resto.Front.Api.UI;

namespace Plugin.SailPlay.App.Wpf.Models.Config {
    internal class PluginConfiguratorModel : BaseModel {
        #region Fields

        private readonly IViewManager _viewManager;
        /// <summary>
        /// Null when the parameterless constructor was used, which CanConfigSave reports as false.
        /// </summary>
        private readonly PluginConfig _config;

        #endregion

        #region Properties

        public bool EnabledBonusWriteOff {
            get => _config.EnabledBonusWriteOff;
            set {
                if (_config.EnabledBonusWriteOff != value) {
                    _config.EnabledBonusWriteOff = value;
                    OnPropertyChanged(nameof(EnabledBonusWriteOff));
                }
            }
        }

        public bool EnabledMtsCashback {
            get => _config.EnabledMtsCashback;
            set {
                if (_config.EnabledMtsCashback != value) {
                    _config.EnabledMtsCashback = value;
                    OnPropertyChanged(nameof(EnabledMtsCashback));
                }
            }
        }

        public bool EnabledChequeProcessor {
            get => _config.EnabledChequeProcessor;
            set {
                if (_config.EnabledChequeProcessor != value) {
                    _config.EnabledChequeProcessor = value;
                    OnPropertyChanged(nameof(EnabledChequeProcessor));
                }
            }
        }

        public bool EnabledMtsPremium {
            get => _config.EnabledMtsPremium;
            set {
                if (_config.EnabledMtsPremium != value) {
                    _config.EnabledMtsPremium = value;
                    OnPropertyChanged(nameof(EnabledMtsPremium));
                }
            }
        }

        #endregion

        #region .ctor

        public PluginConfiguratorModel() { }

        public PluginConfiguratorModel(IViewManager viewManager) {
            _config = new PluginConfigLoader().Load();
            _viewManager = viewManager;
        }

        #endregion

        #region Methods

        public void ConfigSave() {
            // Nothing is written unless the permission popup returns true.
            if (ViewModel.ShowCheckPermissionPopup(_viewManager)) {
                RunLoadingOperation(() => {
                    new PluginConfigLoader().Save(_config);

                    // Remove followed by Add replaces the cached object, so readers of the key
                    // pick up the saved settings until the entry expires one minute later.
                    PluginContext.AppCache.Remove("PluginConfig");
                    PluginContext.AppCache.Add("PluginConfig", _config, DateTimeOffset.Now.AddMinutes(1));

                    PluginContext.ViewSession.Close();
                });
            }
        }

        public bool CanConfigSave() {
            try {
                // Saving needs only a loaded config; the flag values themselves are not validated.
                if (_config == null) return false;
                return true;
            } catch {
                return false;
            }
        }

        #endregion
    }
}
