/*
 * Code-behind of a configuration window holding two PasswordBox fields, the PIN code and the store
 * department id. Generator assembles view, model and view model through MvvmFactory. It then
 * copies both values from the model into the boxes, because they are not bound. Two change
 * handlers push every edit back into the view model by casting DataContext.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.Config;
using Plugin.SailPlay.App.Wpf.ViewModels.Config;
using Resto.Front.Api.UI;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views.Config
{
    /// <summary>
    /// Логика взаимодействия для SailPlayConfiguratorView.xaml
    /// </summary>
    public partial class SailPlayConfiguratorView : Window
    {
        public SailPlayConfiguratorView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(IViewManager viewManager)
        {
            var view = new SailPlayConfiguratorView();

            var model = new SailPlayConfiguratorModel(viewManager);
            var viewModel = new SailPlayConfiguratorViewModel();

            // The window is assembled first, so the view is already paired with its view model
            // when the boxes are filled and the handlers cast DataContext.
            var window = MvvmFactory.CreateWindow(model, viewModel, view);
            // ?? string.Empty leaves a box empty when the model holds no value yet.
            view.PinCodeTextBox.Password = model.PinCode ?? string.Empty;
            view.StoreDepartmentIdTextBox.Password = model.StoreDepartmentId ?? string.Empty;
            return window;
        }

        /// <summary>
        /// PasswordBox не привязывается: передаём ПИН-код во view модель
        /// </summary>
        private void PinCodeChanged(object sender, RoutedEventArgs e)
        {
            ((SailPlayConfiguratorViewModel)DataContext).PinCode = PinCodeTextBox.Password;
        }

        /// <summary>
        /// PasswordBox не привязывается: передаём код кассы во view модель
        /// </summary>
        private void StoreDepartmentIdChanged(object sender, RoutedEventArgs e)
        {
            ((SailPlayConfiguratorViewModel)DataContext).StoreDepartmentId = StoreDepartmentIdTextBox.Password;
        }
    }
}
