/*
 * Concrete plugin settings: SailPlay connection values, the PIN for iiko operations, the update
 * server, the country key and the feature switches.
 */
using Plugin.SailPlay.App.Interfaces;
using YandexPay.Sdk.Models;

namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Настройки плагина (sail_play_plugin_config.xml)
    /// </summary>
    public class PluginConfig : IPluginConfig
    {
        /// <summary>
        /// Builds a new instance on every access. The cheque processor is switched on, the other
        /// switches are off, Country is unset, and the Yandex Pay configuration is empty.
        /// </summary>
        public static PluginConfig Default => new PluginConfig
        {
            PinCode = "YOUR_PIN_CODE",
            SailPlayServer = "https://sailplay.ru",
            StoreDepartmentId = "YOUR_STORE_DEPARTMENT_ID",
            StoreDepartmentKey = "YOUR_STORE_DEPARTMENT_KEY",
            UpdateServer = "https://updates.example/",
            EnabledChequeProcessor = true,
            YPayConfiguration = new YPayConfiguration()
        };

        /// <summary>
        /// PIN passed to AuthenticateByPin each time credentials are resolved.
        /// </summary>
        public string PinCode { get; set; }
        public string SailPlayServer { get; set; }
        public string StoreDepartmentId { get; set; }
        public string StoreDepartmentKey { get; set; }
        public string Country { get; set; }
        public string UpdateServer { get; set; }
        public bool EnabledBonusWriteOff { get; set; }
        public bool EnabledChequeProcessor { get; set; }
        public bool EnabledMtsPremium { get; set; }
        public bool EnabledMtsCashback { get; set; }
        public YPayConfiguration YPayConfiguration { get; set; }
    }
}
