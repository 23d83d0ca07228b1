/*
 * Code-behind of a configuration window. The constructor loads the XAML and applies the language
 * dictionary. Generator pairs a new view with a new model built on the view manager and a new view
 * model, through MvvmFactory, and returns the window that results.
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
    /// Логика взаимодействия для MtsCashbackConfiguratorView.xaml
    /// </summary>
    public partial class MtsCashbackConfiguratorView : Window
    {
        public MtsCashbackConfiguratorView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(IViewManager viewManager)
        {
            var view = new MtsCashbackConfiguratorView();

            var model = new MtsCashbackConfiguratorModel(viewManager);
            var viewModel = new MtsCashbackConfiguratorViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
