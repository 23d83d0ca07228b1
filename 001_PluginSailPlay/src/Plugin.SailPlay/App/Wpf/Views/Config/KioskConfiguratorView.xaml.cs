/*
 * Creates the kiosk configuration window for a given SailPlay configuration. Generator pairs a
 * model built from the view manager and the config with a new view model, then returns the window
 * produced by MvvmFactory.CreateWindow.
 */
using Clients.SailPlay.Models;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.Config;
using Plugin.SailPlay.App.Wpf.ViewModels.Config;
using Resto.Front.Api.UI;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views.Config
{
    /// <summary>
    /// Логика взаимодействия для KioskConfiguratorView.xaml
    /// </summary>
    public partial class KioskConfiguratorView : Window
    {
        public KioskConfiguratorView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(IViewManager viewManager, SailPlayConfig config)
        {
            var view = new KioskConfiguratorView();

            // The view manager and config reach the model as passed; this method neither checks
            // nor copies them.
            var model = new KioskConfiguratorModel(viewManager, config);
            var viewModel = new KioskConfiguratorViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
