/*
 * Read-only view of the plugin settings: the country key used for phone codes, plus feature
 * switches.
 */
namespace Plugin.SailPlay.App.Interfaces
{
    /// <summary>
    /// Настройки плагина
    /// </summary>
    public interface IPluginConfig
    {
        string Country { get; }
        bool EnabledBonusWriteOff { get; }
        bool EnabledChequeProcessor { get; }
        bool EnabledMtsPremium { get; }
        bool EnabledMtsCashback { get; }
    }
}
