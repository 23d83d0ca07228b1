using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.Models.Config;

namespace Plugin.SailPlay.App.Wpf.ViewModels.Config
{
    /// <summary>
    /// Edits SailPlay connection settings and checks access. Each property forwards to the model,
    /// and without one the getters yield null or AccessStatus.None.
    /// </summary>
    internal sealed class SailPlayConfiguratorViewModel : BaseViewModel
    {
        /// <summary>
        /// Модель для взаимодействия с окном конфигурирования SailPlayEmenu
        /// </summary>
        public SailPlayConfiguratorModel Model => base.Model as SailPlayConfiguratorModel; 

        /// <summary>
        /// Соковй портал SailPlay
        /// </summary>
        public string Server
        {
            get { return Model?.Server; }
            set { Model.Server = value; }
        }

        /// <summary>
        /// ПИН-Код SailPlay из соколового портала
        /// </summary>
        public string PinCode
        {
            get { return Model?.PinCode; }
            set { Model.PinCode = value; }
        }

        /// <summary>
        /// Идентификатор подразделения SailPlay из соколового портала
        /// </summary>
        public string StoreDepartmentId
        {
            get { return Model?.StoreDepartmentId; }
            set { Model.StoreDepartmentId = value; }
        }

        /// <summary>
        /// Секретный ключ подразделения SailPlay из соколового портала
        /// </summary>
        public string StoreDepartmentKey
        {
            get { return Model?.StoreDepartmentKey; }
            set { Model.StoreDepartmentKey = value; }
        }

        /// <summary>
        /// Статус доступа
        /// </summary>
        public AccessStatus Access
        {
            // With no model the status reads None, so the view starts in the unchecked state.
            get { return Model?.Access ?? AccessStatus.None; }
            set { Model.Access = value; }
        }

        /// <summary>
        /// Команда - Открыть окно конфигурирования SailPlayEmenu
        /// </summary>
        public RelayCommand OpenKioskConfiguratorCommand =>
            new RelayCommand(Model.OpenKioskConfigurator, Model.CanOpenKioskConfigurator);

        /// <summary>
        /// Команда - Проверить доступ по токенам
        /// </summary>
        public RelayCommand CheckAccessCommand => new RelayCommand(Model.CheckAccess, Model.CanCheckAccess);

        /// <summary>
        /// Команда - Подтвердить
        /// </summary>
        public RelayCommand ApplyCommand => new RelayCommand(Model.ConfigSave, Model.CanConfigSave);

        /// <summary>
        /// Команда - Закрыть окно конфигурирования
        /// </summary>
        public RelayCommand CloseCommand => new RelayCommand(Window.Close);

        /// <summary>
        /// Every command property binds a method group when read, including CloseCommand, which
        /// binds Window.Close. Reading CloseCommand with no window attached therefore throws
        /// instead of doing nothing.
        /// </summary>
        public SailPlayConfiguratorViewModel()
        {
            // Assigned first so that command properties read afterwards can bind the model's
            // methods.
            base.Model = new SailPlayConfiguratorModel();
        }
    }
}
