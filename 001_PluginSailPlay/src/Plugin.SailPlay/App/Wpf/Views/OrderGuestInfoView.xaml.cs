/*
 * Builds the window that shows guest information for an order. Generator gives a model the order
 * id, the view manager, an error callback and an operation service. A barcode scanner bound to
 * this window passes scans to the model's handler. Model, new view model and window then go to
 * MvvmFactory.CreateWindow, whose window is returned.
 */
using Awesome.Iiko.ViewSession;
using Clients.SailPlay.Base.Extensions;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Helpers;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для OrderGuestInfoView.xaml
    /// </summary>
    public partial class OrderGuestInfoView : Window
    {
        /// <summary>
        /// Set only by Generator; a window made with the bare constructor has no scanner.
        /// </summary>
        public BarcodeScanner BarcodeScanner { get; private set; }

        public OrderGuestInfoView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
        {
            var view = new OrderGuestInfoView();

            // onError is handed to the model unchanged. A null operation service is replaced with
            // PluginContext.Operations.
            var model = new OrderGuestInfoModel(orderId, viewManager, onError, operationService ?? PluginContext.Operations);
            var viewModel = new OrderGuestInfoViewModel();

            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
