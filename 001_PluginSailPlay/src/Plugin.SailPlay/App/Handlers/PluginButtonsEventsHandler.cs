/*
 * Adds the plugin's configuration buttons to the front's plugins menu and keeps their captions in
 * the current language. SetUp registers a culture-change subscription and two fixed buttons, plus
 * up to two more depending on config flags read at that moment, all held in one composite
 * disposable. When the culture changes, that whole set, including the subscription itself, is
 * disposed and SetUp runs again, so captions are fetched anew and flag changes take effect. Each
 * button handler asks for the B_ADM permission and shows an error popup if it is refused.
 * Otherwise it opens its view through the shared view session, and it closes that session
 * afterwards.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Views.Config;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.SailPlay.App.Handlers
{
    /// <summary>
    /// кнопки появляющиеся в плагине
    /// </summary>
    public sealed class PluginButtonsEventsHandler : IDisposable
    {
        /// <summary>
        /// This is replaced on every culture change, and Dispose removes whichever set is current.
        /// </summary>
        private CompositeDisposable _disposable;
        
        public PluginButtonsEventsHandler()
        {
            SetUp();
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
        
        /// <summary>
        /// The culture pair is not used; the event only triggers a rebuild.
        /// </summary>
        private void OnCurrentCultureChanged((CultureInfo oldCulture, CultureInfo newCulture) obj)
        {
            /* Не менять, подпесчика нужно удалить и добавить хак, для того что бы преведению работало */
            try
            {
                // Disposing before SetUp removes the old buttons, so they are not listed twice
                // with stale captions next to the new ones.
                _disposable?.Dispose();
                SetUp();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so a failed rebuild does not propagate out of
                // the notification subscription.
                Serilog.Log.Error(e, e.Message);
            }
        }

        private void SetUp()
        {
            try
            {
                // Captions are resolved here once per setup, which is why a language change needs
                // a full re-registration.
                _disposable = new CompositeDisposable
                {
                    PluginContext.Notifications.CurrentCultureChanged.Subscribe(OnCurrentCultureChanged),
                    
                    PluginContext.Operations.AddButtonToPluginsMenu(
                        CultureHelper.GetCultureString("string_sailplay_configuration"), OpenSailPlayConfigurator),
                    
                    PluginContext.Operations.AddButtonToPluginsMenu(
                        CultureHelper.GetCultureString("string_sailplay_plugin_configuration"), OpenPluginConfigurator),
                };

                // Optional buttons appear only if their flag is set when SetUp runs. A later flag
                // change shows only after the next culture change or with a new handler.
                if (PluginContext.Config.EnabledMtsPremium)
                {
                    _disposable.Add(PluginContext.Operations.AddButtonToPluginsMenu(
                        CultureHelper.GetCultureString("string_mts_pass_configuration"),
                        OpenMtsPremiumConfigurator));
                }

                if (PluginContext.Config.EnabledMtsCashback)
                {
                    _disposable.Add(PluginContext.Operations.AddButtonToPluginsMenu(
                        CultureHelper.GetCultureString("string_mts_cashback_configuration"),
                        OpenMtsCashbackConfigurator));
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// открывает настройки
        /// </summary>
        private void OpenPluginConfigurator((IViewManager viewManager, IReceiptPrinter receiptPrinter) arg)
        {
            try
            {
                // проверка прав
                var user = arg.viewManager.ShowCheckPermissionPopup("B_ADM", true);
                // A null user means the permission check failed. The method returns, but the
                // finally block still closes the view session.
                if (user == null)
                {
                    arg.viewManager.ShowErrorPopup(
                        CultureHelper.GetCultureString(
                            "string_to_access_configuration_you_must_have_administrator_rights"));
                    return;
                }

                // The view is built through the generator delegate, which receives the same view
                // manager that ran the permission check.
                PluginContext.ViewSession.ShowView(() => PluginConfiguratorView.Generator(arg.viewManager));
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
            }
            finally
            {
                // This runs on every path out of the try, including a refused permission and any
                // exception.
                PluginContext.ViewSession.Close();
            }
        }
        /// <summary>
        /// открывает настройки
        /// </summary>
        private void OpenSailPlayConfigurator((IViewManager viewManager, IReceiptPrinter receiptPrinter) arg)
        {
            try
            {
                // проверка прав
                var user = arg.viewManager.ShowCheckPermissionPopup("B_ADM", true);
                if (user == null)
                {
                    arg.viewManager.ShowErrorPopup(
                        CultureHelper.GetCultureString(
                            "string_to_access_configuration_you_must_have_administrator_rights"));
                    return;
                }

                PluginContext.ViewSession.ShowView(() => SailPlayConfiguratorView.Generator(arg.viewManager));
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }
        
        private void OpenMtsCashbackConfigurator((IViewManager viewManager, IReceiptPrinter receiptPrinter) arg)
        {
            try
            {
                var user = arg.viewManager.ShowCheckPermissionPopup("B_ADM", true);
                if (user == null)
                {
                    arg.viewManager.ShowErrorPopup(CultureHelper.GetCultureString("string_to_access_configuration_you_must_have_administrator_rights"));
                    return;
                }

                PluginContext.ViewSession.ShowView(() => MtsCashbackConfiguratorView.Generator(arg.viewManager));
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// открывает настройки
        /// </summary>
        private void OpenMtsPremiumConfigurator((IViewManager viewManager, IReceiptPrinter receiptPrinter) arg)
        {
            try
            {
                var viewManager = arg.viewManager;
                    
                // проверка прав
                var user = viewManager.ShowCheckPermissionPopup("B_ADM", true);
                if (user == null)
                {
                    viewManager.ShowErrorPopup(
                        CultureHelper.GetCultureString(
                            "string_to_access_configuration_you_must_have_administrator_rights"));
                    return;
                }

                PluginContext.ViewSession.ShowView(() => MtsPremiumConfiguratorView.Generator(viewManager));
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }
    }
}
