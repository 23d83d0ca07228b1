using YandexPay.Sdk.Models;

namespace Plugin.SailPlay.App.Interfaces
{
    /// <summary>
    /// Настройки плагина
    /// </summary>
    public interface IPluginConfig
    {
        string PinCode { get; }
        string SailPlayServer { get; }
        string StoreDepartmentId { get; }
        string StoreDepartmentKey { get; }
        string Country { get; }
        string UpdateServer { get; }
        bool EnabledBonusWriteOff { get; }
        bool EnabledChequeProcessor { get; }
        bool EnabledMtsPremium { get; }
        bool EnabledMtsCashback { get; }
        YPayConfiguration YPayConfiguration { get; }
    }
}
