/*
 * Backs the SailPlay connection settings screen. Its editable properties write straight into
 * _config, which is loaded at construction. Each change resets Access to None, so an earlier check
 * no longer counts. CheckAccess tries a login with the current values and sets Access to Success
 * or Fail. Saving is allowed only after a successful check with valid fields; after saving,
 * _initConfig takes the new department ID and key, which unlocks the kiosk configurator.
 */
using System;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using LazyCache;
using Ninject;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.ValidationRules;
using Plugin.SailPlay.App.Wpf.Views.Config;
using Serilog;
using Plugin.SailPlay.App.Wpf.Enums;
using Resto.Front.Api.UI;
using TerminalMonitoring.Sdk.Interfaces;

namespace Plugin.SailPlay.App.Wpf.Models.Config
{
    internal class SailPlayConfiguratorModel : BaseModel
    {
        private readonly IViewManager _viewManager;

        private readonly SailPlayConfig _config;
        /// <summary>
        /// Department ID and key as last loaded or saved; compared with _config to tell whether the
        /// credentials on screen are already persisted.
        /// </summary>
        private SailPlayConfig _initConfig;
        
        /// <summary>
        /// Result of the last connection check; None until a check runs and again after any edit.
        /// </summary>
        private AccessStatus _access;
        
        /// <summary>Код кассы</summary>
        public string StoreDepartmentId
        {
            get => _config.StoreDepartmentId;
            set
            {
                // Assigning the same value does nothing, so Access is kept and no change
                // notification fires.
                if (_config.StoreDepartmentId != value)
                {
                    _config.StoreDepartmentId = value;
                    Access = AccessStatus.None;
                    OnPropertyChanged(nameof(StoreDepartmentId));
                }
            }
        }

        /// <summary>Ключ кассы</summary>
        public string StoreDepartmentKey
        {
            get => _config.StoreDepartmentKey;
            set
            {
                if (_config.StoreDepartmentKey != value)
                {
                    _config.StoreDepartmentKey = value;
                    Access = AccessStatus.None;
                    OnPropertyChanged(nameof(StoreDepartmentKey));
                }
            }
        }

        public string PinCode
        {
            get => _config.PinCode;
            set
            {
                if (_config.PinCode != value)
                {
                    _config.PinCode = value;
                    Access = AccessStatus.None;
                    OnPropertyChanged(nameof(PinCode));
                }
            }
        }

        public string Server
        {
            get => _config.Server;
            set
            {
                if (_config.Server != value)
                {
                    _config.Server = value;
                    Access = AccessStatus.None;
                    OnPropertyChanged(nameof(Server));
                }
            }
        }

        public AccessStatus Access
        {
            get => _access;
            set
            {
                if (_access != value)
                {
                    _access = value;
                    OnPropertyChanged(nameof(Access));
                }
            }
        }
        
        /// <summary>
        /// Leaves _config null, and CanCheckAccess then returns false.
        /// </summary>
        public SailPlayConfiguratorModel()
        { }
        
        public SailPlayConfiguratorModel(IViewManager viewManager)
        {
            _config = new SailPlayConfigLoader().Load(false);
            // Only the two credential fields are kept, which is all CanOpenKioskConfigurator
            // needs.
            _initConfig = new SailPlayConfig { StoreDepartmentId = _config?.StoreDepartmentId, StoreDepartmentKey = _config?.StoreDepartmentKey };
            _viewManager = viewManager;
            Access = AccessStatus.None;
        }

        public void OpenKioskConfigurator()
        {
            PluginContext.ViewSession.ShowView(() => KioskConfiguratorView.Generator(_viewManager, _config));
        }

        public bool CanOpenKioskConfigurator()
        {
            // Example: after loading ID "A" and key "K", editing the key to "K2" disables the
            // kiosk configurator until the change is saved or reverted. Blank saved values keep it
            // disabled.
            return
                !string.IsNullOrWhiteSpace(_initConfig.StoreDepartmentKey) &&
                !string.IsNullOrWhiteSpace(_initConfig.StoreDepartmentId) &&
                _initConfig.StoreDepartmentKey == _config.StoreDepartmentKey &&
                _initConfig.StoreDepartmentId == _config.StoreDepartmentId;
        }

        /// <summary>Проверка работоспособности конфигурации</summary>
        public void CheckAccess()
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    // попытка залогиниться по параметрам конфигурации
                    var login = new LoginClient(
                            () => _config,
                            Log.Logger,
                            PluginContext.Kernel.Get<IRequestItemProcessingService>(),
                            new CachingService()
                        ).Login();

                    // A missing response, missing data or any status other than Success counts as
                    // a failed check.
                    if (login == null)
                    {
                        Access = AccessStatus.Fail;
                        return;
                    }

                    var responceContent = login.Data;
                    
                    if (responceContent == null)
                    {
                        Access = AccessStatus.Fail;
                    }
                    else if (responceContent.Status == ResponceStatus.Success)
                    {
                        Access = AccessStatus.Success;
                    }
                    else
                    {
                        Access = AccessStatus.Fail;
                    }
                    
                    // The Apply button's enabled state depends on Access through CanConfigSave, so
                    // its command is told to re-query. Dispatcher.Invoke runs that call on the
                    // window's thread.
                    ViewModel.Window.Dispatcher.Invoke(() => ((RelayCommand)(ViewModel.Window as SailPlayConfiguratorView).ApplyButton.Command).RaiseCanExecuteChanged());
                }
                catch (Exception e)
                {
                    // Any exception is logged and treated as a failed check.
                    Log.Error(e, e.Message);
                    Access = AccessStatus.Fail;
                }
            });
        }
        
        public bool CanCheckAccess()
        {
            try
            {
                if (_config == null) return false;
                
                // Values are read from the view's controls, not from _config. If the window is not
                // a SailPlayConfiguratorView, view is null and the catch below returns false.
                var view = ViewModel.Window as SailPlayConfiguratorView;

                // проверка заполненности StoreDepartmentId
                if (!new NotNullStringValidationRule().Validate(view.StoreDepartmentIdTextBox.Password, null).IsValid) return false;

                // проверка заполненности StoreDepartmentKey
                if (!new NotNullStringValidationRule().Validate(view.StoreDepartmentKeyTextBox.Text, null).IsValid) return false;

                // проверка заполненности PinCode
                if (!new NotNullStringValidationRule().Validate(view.PinCodeTextBox.Password, null).IsValid) return false;

                // проверка корректности сервера
                if (!new ServerAddressValidationRule().Validate(view.ServerTextBox.Text, null).IsValid) return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Сохранение конфигурации</summary>
        public void ConfigSave()
        {
            // проверить права 
            if (ViewModel.ShowCheckPermissionPopup(_viewManager))
            {
                // Runs only when the permission popup returns true; otherwise nothing is saved.
                RunLoadingOperation(() =>
                {
                    // сохранить конфиг
                    new SailPlayConfigLoader().Save(_config);

                    // и почистить на него кеш
                    PluginContext.AppCache.Remove(nameof(SailPlayConfig));
                    // The cached config is replaced and expires after one minute.
                    PluginContext.AppCache.Add(nameof(SailPlayConfig), _config, DateTimeOffset.Now.AddMinutes(1));

                    // Refreshing the snapshot makes the saved credentials count as persisted,
                    // which enables the kiosk configurator.
                    _initConfig = new SailPlayConfig { StoreDepartmentId = _config.StoreDepartmentId, StoreDepartmentKey = _config.StoreDepartmentKey };
                });
            }
        }

        public bool CanConfigSave()
        {
            // Example: with valid fields but Access back to None after an edit, saving stays
            // disabled until CheckAccess succeeds again.
            if (!CanCheckAccess())
            {
                return false;
            }

            if (Access != AccessStatus.Success)
            {
                return false;
            }

            return true;
        }
    }
}
