/*
 * Shows a single notification text held in a NotificationPopupModel. The constructor creates that
 * model when the base has none, and the getter returns null without one.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    public class NotificationPopupViewModel : BaseViewModel
    {
        #region Properties
        public NotificationPopupModel Model => base.Model as NotificationPopupModel;

        public string NotificationText 
        { 
            get => Model?.NotificationText;
            set
            {
                Model.NotificationText = value;
            }
        }

        #endregion Properties

        public NotificationPopupViewModel()
        {
            base.Model = base.Model ?? new NotificationPopupModel();
        }
    }
}
