/*
 * Creates a notification window with a title and two description texts, one plain and one bold.
 * Generator puts the three strings into a model, pairs it with a new view model and the window,
 * and returns the result of MvvmFactory.CreateWindow.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для CustomNotificationView.xaml
    /// </summary>
    public partial class CustomNotificationView : Window
    {
        public CustomNotificationView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(string title, string descriptionNormal, string descriptionBold)
        {
            var view = new CustomNotificationView();

            // Argument order matters: title first, then the normal description, then the bold one.
            var model = new CustomNotificationModel(title, descriptionNormal, descriptionBold);
            var viewModel = new CustomNotificationViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
