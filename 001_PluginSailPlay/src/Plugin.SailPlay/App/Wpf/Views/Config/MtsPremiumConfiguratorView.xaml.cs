/*
 * Code-behind of a configuration window. The constructor loads the XAML and then applies the
 * language dictionary. Generator builds a fresh view, a model on the given view manager and a view
 * model, and lets MvvmFactory join them into the returned window.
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
    /// Логика взаимодействия для MtsPremiumConfiguratorView.xaml
    /// </summary>
    public partial class MtsPremiumConfiguratorView : Window
    {
        public MtsPremiumConfiguratorView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(IViewManager viewManager)
        {
            var view = new MtsPremiumConfiguratorView();

            var model = new MtsPremiumConfiguratorModel(viewManager);
            var viewModel = new MtsPremiumConfiguratorViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
