/*
 * Creates the window that shows point-of-sale data for one address. Generator builds the view, a
 * model from the address and a fresh view model, then returns whatever MvvmFactory.CreateWindow
 * makes of the three.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.Config;
using Plugin.SailPlay.App.Wpf.ViewModels.Config;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views.Config
{
    /// <summary>
    /// Логика взаимодействия для CheckingPointSaleDataView.xaml
    /// </summary>
    public partial class CheckingPointSaleDataView : Window
    {
        public CheckingPointSaleDataView()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the XAML content is already loaded when the
            // language dictionary is set.
            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(string address)
        {
            var view = new CheckingPointSaleDataView();

            var model = new CheckingPointSaleDataModel(address);
            var viewModel = new CheckingPointSaleDataViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
