/*
 * Holds the title and two description strings that a notification window binds to, and closes that
 * window on request. Each setter raises a change notification only when the new value differs, so
 * assigning the same text twice does nothing; the three-argument constructor goes through those
 * setters.
 */
using Plugin.SailPlay.App.Wpf.Base;

namespace Plugin.SailPlay.App.Wpf.Models
{
    public class CustomNotificationModel : BaseModel
    {
        string _titleText;

        public string TitleText
        {
            get => _titleText;
            set
            {
                if (_titleText != value)
                {
                    _titleText = value;
                    OnPropertyChanged(nameof(TitleText));
                }
            }
        }

        string _descriptionNormalText;

        public string DescriptionNormalText
        {
            get => _descriptionNormalText;
            set
            {
                if (_descriptionNormalText != value)
                {
                    _descriptionNormalText = value;
                    OnPropertyChanged(nameof(DescriptionNormalText));
                }
            }
        }

        string _descriptionBoldText;

        public string DescriptionBoldText
        {
            get => _descriptionBoldText;
            set
            {
                if (_descriptionBoldText != value)
                {
                    _descriptionBoldText = value;
                    OnPropertyChanged(nameof(DescriptionBoldText));
                }
            }
        }

        public CustomNotificationModel()
        {

        }

        public CustomNotificationModel(string title, string descriptionNormal, string descriptionBold)
        {
            TitleText = title;
            DescriptionNormalText = descriptionNormal;
            DescriptionBoldText = descriptionBold;
            
        }

        /// <summary>
        /// Marshals the close onto the window's dispatcher thread, so this can be called from code
        /// not running on the UI thread; it needs ViewModel.Window to be set before the call.
        /// </summary>
        public void Close() => ViewModel.Window.Dispatcher.Invoke(() =>
        {
            ViewModel.Window.Close();
        });
    }
}
