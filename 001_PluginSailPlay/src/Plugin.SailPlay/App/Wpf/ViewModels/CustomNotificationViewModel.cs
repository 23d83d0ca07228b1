/*
 * Exposes a notification's title, normal description and bold description by passing each straight
 * through to a CustomNotificationModel, and closes the notification through that model.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    public class CustomNotificationViewModel : BaseViewModel
    {
        #region Properties
        public CustomNotificationModel Model => base.Model as CustomNotificationModel;

        public string TitleText
        {
            get => Model?.TitleText;
            set
            {
                Model.TitleText = value;
            }
        }
        
        public string DescriptionNormalText
        {
            get => Model?.DescriptionNormalText;
            set
            {
                Model.DescriptionNormalText = value;
            }
        }
        
        public string DescriptionBoldText
        {
            get => Model?.DescriptionBoldText;
            set
            {
                Model.DescriptionBoldText = value;
            }
        }

        #endregion Properties

        #region Commands
        /// <summary>
        /// Requires Model to be a CustomNotificationModel; unlike the getters, the setters and this
        /// command have no null guard.
        /// </summary>
        public RelayCommand CloseCommand =>
            new RelayCommand(_ =>
            {
                Model.Close();
            });

        #endregion Commands

        /// <summary>
        /// Creates a default model only when the base has none, which gives the setters and
        /// CloseCommand a target.
        /// </summary>
        public CustomNotificationViewModel()
        {
            if (base.Model == null)
                base.Model = new CustomNotificationModel();
        }
    }
}
