/*
 * Edits and verifies the MTS Cashback connection settings, the authorization token and the server
 * address, which are loaded from disk. Editing either value resets Access to None. CheckAccess
 * sends a test certificate notification and sets Access to Success or Fail. CanConfigSave needs
 * valid text box input and Access equal to Success, so a fresh check must follow the last edit
 * before saving. ConfigSave asks for permission, writes the config, replaces its cached copy and
 * closes the view.
 */
using System;
using LazyCache;
using System.Net;
using Clients.MtsCashback.Clients;
using Clients.MtsCashback.Enums;
using Clients.MtsCashback.Interfaces;
using Clients.MtsCashback.Models;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.ValidationRules;
using Plugin.SailPlay.App.Wpf.Views.Config;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Models.Config {
    class MtsCashbackConfiguratorModel : BaseModel {
        #region Fields

        private readonly IViewManager _viewManager;
        private readonly MtsCashbackConfig _config;
        /// <summary>
        /// Result of the last CheckAccess call; it is None until a check runs after the latest
        /// edit.
        /// </summary>
        private AccessStatus _access;

        #endregion

        #region Properties

        public string AuthorizationToken {
            get => _config.AuthorizationToken;
            set {
                if (_config.AuthorizationToken != value) {
                    _config.AuthorizationToken = value;
                    // The reset stops a check made with the old token from enabling save.
                    Access = AccessStatus.None;
                    OnPropertyChanged(nameof(AuthorizationToken));
                }
            }
        }

        public string Server {
            get => _config.Server;
            set {
                if (_config.Server != value) {
                    _config.Server = value;
                    Access = AccessStatus.None;
                    OnPropertyChanged(nameof(Server));
                }
            }
        }

        public AccessStatus Access {
            get => _access;
            set {
                if (_access != value) {
                    _access = value;
                    OnPropertyChanged(nameof(Access));
                }
            }
        }

        #endregion

        #region .ctor

        public MtsCashbackConfiguratorModel() { }

        public MtsCashbackConfiguratorModel(IViewManager viewManager) {
            _config = new MtsCashbackConfigLoader().Load();
            _viewManager = viewManager;
            Access = AccessStatus.None;
        }

        #endregion

        #region Methods

        public void CheckAccess() {
            RunLoadingOperation(() => {
                try {
                    // The client is built from _config, which the property setters update
                    // directly, so the check uses the values currently entered.
                    var certClient = new CertificateClient(_config);

                    var response = certClient.PostNotify(new CertificateNotification {
                        PartnerId = "YOUR_PARTNER_ID",
                        Promocode = "TEST",
                        PromocodeStatus = PromocodeStatus.Activated,
                        Time = DateTime.Now
                    });

                    // Failure means a rejection (403 or 401), no status at all (0) or any 5xx
                    // code. Every other status, including 400 or 404, counts as success, because
                    // the server answered without rejecting the credentials.
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == 0 || (int) response.StatusCode >= 500) {
                        Access = AccessStatus.Fail;
                    } else {
                        Access = AccessStatus.Success;
                    }

                    // Apply's enabled state depends on Access through CanConfigSave, so its
                    // command is told to re-query. Dispatcher.Invoke runs that on the window's
                    // thread.
                    ViewModel.Window.Dispatcher.Invoke(() => {
                        ((RelayCommand) ((MtsCashbackConfiguratorView) ViewModel.Window).ApplyButton.Command).RaiseCanExecuteChanged();
                    });
                } catch (Exception ex) {
                    // Any exception during the check, such as a connection failure, marks access
                    // as failed.
                    Log.Error(ex, ex.Message);
                    Access = AccessStatus.Fail;
                }
            });
        }

        public bool CanCheckAccess() {
            try {
                if (_config == null) return false;
                // The text boxes are validated, not _config. If the window is not an
                // MtsCashbackConfiguratorView, the cast gives null, the next access throws, and
                // the catch returns false.
                var view = ViewModel.Window as MtsCashbackConfiguratorView;

                if (!new NotNullStringValidationRule().Validate(view.AuthorizationTokenTextBox.Text, null).IsValid) {
                    return false;
                }

                if (!new ServerAddressValidationRule().Validate(view.ServerTextBox.Text, null).IsValid) {
                    return false;
                }

                return true;
            } catch {
                return false;
            }
        }

        public void ConfigSave() {
            if (ViewModel.ShowCheckPermissionPopup(_viewManager)) {
                RunLoadingOperation(() => {
                    new MtsCashbackConfigLoader().Save(_config);

                    // Remove followed by Add replaces the cached object, so readers of the
                    // "MtsCashbackConfig" key get the saved settings; the entry expires one minute
                    // after saving.
                    PluginContext.AppCache.Remove("MtsCashbackConfig");
                    PluginContext.AppCache.Add("MtsCashbackConfig", _config, DateTimeOffset.Now.AddMinutes(1));

                    PluginContext.ViewSession.Close();
                });
            }
        }

        public bool CanConfigSave() {
            if (!CanCheckAccess()) {
                return false;
            }

            if (Access != AccessStatus.Success) {
                return false;
            }

            return true;
        }

        #endregion
    }
}
