/*
 * Holds the text of a notification popup and raises a change notification when it changes. The
 * constructor sets it through the property, so the first value notifies as well.
 */
using Plugin.SailPlay.App.Wpf.Base;

namespace Plugin.SailPlay.App.Wpf.Models
{
    public class NotificationPopupModel : BaseModel
    {
        private string _notificationText;

        /// <summary>
        /// Getter-Setter: Текст оповещения
        /// </summary>
        public string NotificationText
        {
            get { return _notificationText; }
            set
            {
                if (_notificationText != value)
                {
                    _notificationText = value;
                    OnPropertyChanged(nameof(NotificationText));
                }
            }
        }

        public NotificationPopupModel() { }

        public NotificationPopupModel(string notificationText)
        {
            NotificationText = notificationText;
        }
    }
}
