using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.Config;

namespace Plugin.SailPlay.App.Wpf.ViewModels.Config
{
    internal sealed class PluginConfiguratorViewModel : BaseViewModel
    {
        /// <summary>
        /// Модель для взаимодействия с окном конфигурирования Плагина
        /// </summary>
        public PluginConfiguratorModel Model => base.Model as PluginConfiguratorModel;
        
        /// <summary>
        /// Включение списания баллов скидкой
        /// </summary>
        public bool EnabledBonusWriteOff
        {
            get { return Model?.EnabledBonusWriteOff ?? false; }
            set { Model.EnabledBonusWriteOff = value; }
        }

        /// <summary>
        /// Обработка чеков. Нужна для обнаружения пропущенных чеков
        /// </summary>
        public bool EnabledChequeProcessor
        {
            get { return Model?.EnabledChequeProcessor ?? false; }
            set { Model.EnabledChequeProcessor = value; }
        }

        /// <summary>
        /// Включение функционала МТС Кэшбек
        /// </summary>
        public bool EnabledMtsCashback
        {
            get { return Model?.EnabledMtsCashback ?? false; }
            set { Model.EnabledMtsCashback = value; }
        }

        /// <summary>
        /// Включение функционала МТС-Premium
        /// </summary>
        public bool EnabledMtsPremium
        {
            get { return Model?.EnabledMtsPremium ?? false; }
            set { Model.EnabledMtsPremium = value; }
        }

        /// <summary>
        /// Model's methods are bound when this property is read, which relies on the constructor
        /// having assigned the model.
        /// </summary>
        public RelayCommand ApplyCommand => new RelayCommand(Model.ConfigSave, Model.CanConfigSave);

        /// <summary>
        /// Window is checked at execution, so closing does nothing when no window is attached.
        /// </summary>
        public RelayCommand CloseCommand => new RelayCommand(_ => Window?.Close());

        public PluginConfiguratorViewModel()
        {
            // This must precede any binding to the commands; the bool getters would silently show
            // false without it.
            base.Model = new PluginConfiguratorModel();
        }
    }
}
