/*
 * Supplies the two XML file names and the fallback settings that the shared base loader uses for
 * barcode scanner configuration.
 */
namespace Plugin.SailPlay.App.Helpers.Config
{
    /// <summary>
    /// Загрузчик конфигурации сканера штрих-кодов
    /// </summary>
    internal sealed class BarcodeScannerConfigLoader : BaseConfigLoader<BarcodeScannerConfig>
    {
        protected override string BaseConfigFileName => "base.barcode_scanner_config.xml";

        protected override string ConfigFileName => "barcode_scanner_config.xml";

        protected override BarcodeScannerConfig GetDefaultConfig()
        {
            return BarcodeScannerConfig.Default;
        }
    }
}
