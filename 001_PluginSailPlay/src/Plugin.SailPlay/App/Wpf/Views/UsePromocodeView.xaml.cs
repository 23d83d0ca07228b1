/*
 * Builds the window for applying a promo code to an order. Generator creates a model from the
 * order id, view manager, error callback and operation service. It attaches a barcode scanner
 * whose scans go to the model's OnBarcodeScanned, then returns the window from
 * MvvmFactory.CreateWindow.
 */
using Awesome.Iiko.ViewSession;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Helpers;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для UsePromocodeView.xaml
    /// </summary>
    public partial class UsePromocodeView : Window
    {
        public BarcodeScanner BarcodeScanner { get; private set; }

        public UsePromocodeView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid orderGuid, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
        {
            var view = new UsePromocodeView();

            // A null operation service is replaced with PluginContext.Operations before the model
            // sees it.
            var model = new UsePromocodeModel(orderGuid, viewManager, onError, operationService ?? PluginContext.Operations);
            var viewModel = new UsePromocodeViewModel();

            // The scanner is created before CreateWindow and bound to this window instance with
            // the model's handler as its callback.
            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
