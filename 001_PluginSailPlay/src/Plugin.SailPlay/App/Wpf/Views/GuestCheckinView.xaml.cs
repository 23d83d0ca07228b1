/*
 * Code-behind for the guest check-in window. Generator wires GuestCheckinModel, its view model and
 * the view together through MvvmFactory, and attaches a BarcodeScanner whose scans go to the
 * model's OnBarcodeScanned. The scanner lives as long as the window and is disposed in the closing
 * handler.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Helpers;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.UI;

#pragma warning disable 1066

// ReSharper disable once CheckNamespace
namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for GuestCheckinView.xaml
    /// </summary>
    public partial class GuestCheckinView
    {
        public BarcodeScanner BarcodeScanner { get; private set; }

        public GuestCheckinView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// Disposes the scanner created in Generator. BarcodeScanner is set only there, so this
        /// handler expects the view to have been built by Generator.
        /// </summary>
        private void OnClosingHandle(object sender, CancelEventArgs e)
        {
            BarcodeScanner.Dispose();
        }

        public static Window Generator(Guid orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
        {
            var view = new GuestCheckinView();
            var model = new GuestCheckinModel(orderId, viewManager, onError, operationService ?? PluginContext.Operations);
            var viewModel = new GuestCheckinViewModel();
            // The scanner is created before the window exists and receives the view plus the model
            // callback.
            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
