/*
 * Exposes a kiosk setup screen: its QR code, kiosk code and success flag, a retry command and a
 * close command. All of these are forwarded to a KioskConfiguratorModel that the constructor
 * creates. Without a model, the getters return null, an empty string or false.
 */
using System.Windows.Media.Imaging;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.Config;

namespace Plugin.SailPlay.App.Wpf.ViewModels.Config
{
    internal sealed class KioskConfiguratorViewModel : BaseViewModel
    {
        /// <summary>
        /// Модель для взаимодействия с окном конфигурирования SailPlayEmenu
        /// </summary>
        public KioskConfiguratorModel Model => base.Model as KioskConfiguratorModel;

        /// <summary>
        /// QRCode для активации стенда Sail Store
        /// </summary>
        public BitmapImage QRCode
        {
            get { return Model?.QRCode; }
            set { Model.QRCode = value; }
        }

        public string KioskCode
        {
            // Falls back to an empty string instead of null.
            get => Model?.KioskCode ?? string.Empty;
            set => Model.KioskCode = value;
        }

        public bool IsSuccess 
        {
            get { return Model?.IsSuccess ?? false; }
            set { Model.IsSuccess = value; }
        }

        /// <summary>
        /// Built from the model's methods on each read. Retry runs CreateCode and is enabled by
        /// CanRetry, and Close opens the SailPlay configuration.
        /// </summary>
        public RelayCommand RetryCommand => new RelayCommand(Model.CreateCode, Model.CanRetry);
        public RelayCommand CloseCommand => new RelayCommand(Model.OpenSailPlayConfiguration);

        public KioskConfiguratorViewModel()
        {
            // The model is created here, so the commands and setters have a model right after
            // construction.
            base.Model = new KioskConfiguratorModel();
        }
    }
}
