/*
 * Code-behind of the plugin configuration window. The constructor loads the XAML and applies the
 * language dictionary. Generator creates the view, a model over the view manager and a view model,
 * and returns the window that MvvmFactory assembles from them.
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
    /// Логика взаимодействия для PluginConfiguratorView.xaml
    /// </summary>
    public partial class PluginConfiguratorView : Window
    {
        public PluginConfiguratorView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(IViewManager viewManager)
        {
            var view = new PluginConfiguratorView();

            var model = new PluginConfiguratorModel(viewManager);
            var viewModel = new PluginConfiguratorViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
