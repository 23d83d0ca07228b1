/*
 * Edits the MTS Premium authorization token and location id, and verifies them before saving.
 * Apply queries the location with the entered values and shows its address for confirmation. It
 * then asks for the B_ADM permission, and only after that updates the shared
 * PluginContext.MtsConfig and writes the file. The outcome is shown through SuccessStage and
 * FailStage, plus DefaultStage, which is true when neither is set. Editing a field or declining
 * the address returns to the default stage, and a successful save closes the window.
 */
using Clients.MtsPremium.Clients;
using Clients.MtsPremium.Models;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Views.Config;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Windows;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.Models.Config {
    public class MtsPremiumConfiguratorModel : BaseModel {
        private readonly IViewManager _viewManager;
        /// <summary>
        /// The Set...Stage helpers change both flags together, so through them at most one is true.
        /// </summary>
        private bool _successStage;
        private bool _failStage;
        private string _authorizationToken;
        private string _locationId;

        public bool SuccessStage {
            get { return _successStage; }
            set {
                if (!_successStage.Equals(value)) {
                    _successStage = value;
                    // DefaultStage is derived from both flags, so its change is raised here as
                    // well.
                    OnPropertyChanged(nameof(DefaultStage));
                    OnPropertyChanged(nameof(SuccessStage));
                }
            }
        }

        public bool FailStage {
            get { return _failStage; }
            set {
                if (!_failStage.Equals(value)) {
                    _failStage = value;
                    OnPropertyChanged(nameof(DefaultStage));
                    OnPropertyChanged(nameof(FailStage));
                }
            }
        }

        public bool DefaultStage {
            get { return !SuccessStage && !FailStage; }
        }

        public string AuthorizationToken {
            get { return _authorizationToken; }
            set {
                if (_authorizationToken != value) {
                    _authorizationToken = value;
                    OnPropertyChanged(nameof(AuthorizationToken));
                }
            }
        }

        public string LocationId {
            get { return _locationId; }
            set {
                if (_locationId != value) {
                    _locationId = value;
                    OnPropertyChanged(nameof(LocationId));
                }
            }
        }

        public MtsPremiumConfiguratorModel(IViewManager viewManager) {
            _viewManager = viewManager;
            // Fields start from the in-memory shared config, not from the file.
            RunLoadingOperation(() => {
                SetDefaultStage();
                AuthorizationToken = PluginContext.MtsConfig.AuthorizationToken;
                LocationId = PluginContext.MtsConfig.LocationId;
            });
        }

        public void ShowAuthorizationTokenKeyboard() {
            try {
                // The edited text replaces the token, and any earlier check result is cleared back
                // to the default stage.
                AuthorizationToken = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, string.Empty, AuthorizationToken, 128);
                SetDefaultStage();
            } catch (Exception ex) {
                Log.Error(ex, ex.Message);
            }
        }

        public void ShowLocationIdKeyboard() {
            try {
                LocationId = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, string.Empty, LocationId, 128);
                SetDefaultStage();
            } catch (Exception ex) {
                Log.Error(ex, ex.Message);
            }
        }

        public void Cancel() {
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }

        public void Apply() {
            RunLoadingOperation(() => {
                try {
                    // Server is copied from the shared config; only the token and the location id
                    // come from the form.
                    var newConfig = new MtsConfig {
                        Server = PluginContext.MtsConfig.Server,
                        AuthorizationToken = AuthorizationToken,
                        LocationId = LocationId
                    };
                    var client = new PremiumClient(newConfig, null);
                    var response = client.GetLocationData(LocationId);

                    // Result handling runs on the window's thread because it opens a modal dialog.
                    ViewModel.Window.Dispatcher.Invoke(() => {
                        // A request that did not complete, such as on a network error or timeout,
                        // shows the fail stage without saving. A completed request with no data
                        // does the same.
                        if (response.ResponseStatus != RestSharp.ResponseStatus.Completed) {
                            SetFailStage();
                            return;
                        }
                        
                        if (response.Data == null) {
                            SetFailStage();
                            return;
                        }

                        // The address dialog yields true only through its Apply; false or null
                        // falls through to the default stage below.
                        if (CheckingPointSaleDataView.Generator(response.Data.Address).ShowDialog() ?? false) {
                            // Invoke runs inline here because this code is already on the
                            // dispatcher thread. The window stays minimized while the permission
                            // popup shows and is maximized again in finally.
                            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.WindowState = WindowState.Minimized);
                            var rightsCheck = _viewManager.ShowCheckPermissionPopup("B_ADM", true, null);
                            // A null permission result returns without saving and leaves the stage
                            // unchanged.
                            if (rightsCheck == null) {
                                return;
                            }

                            // The shared config is updated in memory before the file is written,
                            // so code reading PluginContext.MtsConfig sees the new values at once.
                            PluginContext.MtsConfig.AuthorizationToken = AuthorizationToken;
                            PluginContext.MtsConfig.LocationId = LocationId;

                            new MtsConfigLoader().Save(newConfig);
                            SetSuccessStage();
                            return;
                        } 
                        
                        SetDefaultStage();
                    });

                } finally {
                    // This runs however the try ends: it restores the window and clears the
                    // loading message. Cancel then closes the window, but only after a successful
                    // save.
                    ViewModel.Window.Dispatcher.Invoke(
                        () => ViewModel.Window.WindowState = WindowState.Maximized);
                    ClearLoadingMessage();

                    if (SuccessStage) {
                        Cancel();
                    }
                }
            });
        }

        public void ClearingInput() {
            try {
                // Only the fields are cleared; the stage is left as it was.
                AuthorizationToken = string.Empty;
                LocationId = string.Empty;
            } catch (Exception ex) {
                Log.Error(ex, ex.Message);
            }
        }

        private void SetSuccessStage() {
            FailStage = false;
            SuccessStage = true;
        }

        private void SetFailStage() {
            FailStage = true;
            SuccessStage = false;
        }

        private void SetDefaultStage() {
            FailStage = false;
            SuccessStage = false;
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }
    }
}
