/*
 * Creates a popup that shows a single notification text. Generator wires the model and view model
 * to the window through MvvmFactory.CreateWindow. The window's button closes it directly from
 * code-behind.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для NotificationPopupView.xaml
    /// </summary>
    public partial class NotificationPopupView : Window
    {
        public NotificationPopupView()
        {
            // Unlike the neighbouring windows, no language dictionary is applied after
            // InitializeComponent.
            InitializeComponent();
        }

        public static Window Generator(string notificationText)
        {
            var view = new NotificationPopupView();

            var model = new NotificationPopupModel(notificationText);
            var viewModel = new NotificationPopupViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through the dispatcher, so it runs on the window's own thread.
            Dispatcher.Invoke(Close);
        }
    }
}
