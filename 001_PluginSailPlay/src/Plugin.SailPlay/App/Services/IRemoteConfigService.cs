namespace Plugin.SailPlay.App.Services
{
    /// <summary>
    /// Сервис работы с внешним конфигом
    /// </summary>
    public interface IRemoteConfigService
    {
        /// <summary>
        /// Fetches the remote configs and saves them. Nothing is returned.
        /// </summary>
        void GetAndSaveRemoteConfigs();
    }
}
