/*
 * Exposes the MTS Premium setup screen: token, location id and stage flags, plus commands for
 * on-screen keyboards, apply, cancel and clearing input. All of these are forwarded to a
 * MtsPremiumConfiguratorModel that is set on the base class from outside, since the constructor
 * does not create one. Without a model the getters fall back to null values, with the success and
 * fail stages false and the default stage true.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.Config;

namespace Plugin.SailPlay.App.Wpf.ViewModels.Config
{
    public class MtsPremiumConfiguratorViewModel : BaseViewModel
    {
        /// <summary>
        /// Модель для взаимодействий с окном конфигурирования МТС Premium
        /// </summary>
        public MtsPremiumConfiguratorModel Model => base.Model as MtsPremiumConfiguratorModel;

        /// <summary>
        /// Токен авторизации МТС.
        /// </summary>
        public string AuthorizationToken
        {
            get { return Model?.AuthorizationToken; }
            set { Model.AuthorizationToken = value; }
        }

        /// <summary>
        /// Идентификатор ресторана в МТС.
        /// </summary>
        public string LocationId
        {
            get { return Model?.LocationId; }
            set { Model.LocationId = value; }
        }

        /// <summary>
        /// Шаг успешного выполнения
        /// </summary>
        public bool SuccessStage
        {
            get { return Model?.SuccessStage ?? false; }
            set { Model.SuccessStage = value; }
        }

        /// <summary>
        /// Шаг неудачного выполнения
        /// </summary>
        public bool FailStage
        {
            get { return Model?.FailStage ?? false; }
            set { Model.FailStage = value; }
        }

        /// <summary>
        /// Шаг стандартного выполнения
        /// </summary>
        public bool DefaultStage
        {
            // Read-only and true without a model, so only the default stage counts as active until
            // a model is set.
            get { return Model?.DefaultStage ?? true; }
        }

        /// <summary>
        /// Each command is built again on every read, and its model call is bound only when it
        /// runs, so a command run before a model is set has no model to call.
        /// </summary>
        public RelayCommand ShowAuthorizationTokenKeyboardCommand =>
            new RelayCommand((_) => Model.ShowAuthorizationTokenKeyboard());

        public RelayCommand ShowLocationIdKeyboardCommand =>
            new RelayCommand((_) => Model.ShowLocationIdKeyboard());

        public RelayCommand ApplyCommand => new RelayCommand((_) => Model.Apply());
        public RelayCommand CancelCommand => new RelayCommand((_) => Model.Cancel());

        public RelayCommand ClearingInputCommand => new RelayCommand((_) => Model.ClearingInput());

    }
}
