/*
 * Binds a configuration window whose server, authorization token and access status are read from
 * and written to a MtsCashbackConfiguratorModel, which the constructor creates. Its commands call
 * the model's access check and save methods, each paired with the model's own can-execute
 * predicate.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.Models.Config;

namespace Plugin.SailPlay.App.Wpf.ViewModels.Config
{
    internal sealed class MtsCashbackConfiguratorViewModel : BaseViewModel
    {
        public MtsCashbackConfiguratorModel Model => base.Model as MtsCashbackConfiguratorModel;

        public string Server
        {
            get => Model?.Server;
            set => Model.Server = value;
        }

        public string AuthorizationToken
        {
            get => Model?.AuthorizationToken;
            set => Model.AuthorizationToken = value;
        }

        /// <summary>
        /// The new modifier hides the base Access member; reads fall back to AccessStatus.None when
        /// no model of this type is present.
        /// </summary>
        public new AccessStatus Access 
        { 
            get => Model?.Access ?? AccessStatus.None; 
            set => Model.Access = value; 
        }

        #region Commands

        /// <summary>
        /// Each read of a command property builds a fresh command bound to the model's methods, so
        /// Model must already be set when the view binds it.
        /// </summary>
        public RelayCommand CheckAccessCommand => 
            new RelayCommand(Model.CheckAccess, Model.CanCheckAccess);
        
        public RelayCommand ApplyCommand => 
            new RelayCommand(Model.ConfigSave, Model.CanConfigSave);

        public RelayCommand CloseCommand => 
            new RelayCommand(Window.Close);

        #endregion


        public MtsCashbackConfiguratorViewModel()
        {
            base.Model = new MtsCashbackConfiguratorModel();
        }
    }
}
