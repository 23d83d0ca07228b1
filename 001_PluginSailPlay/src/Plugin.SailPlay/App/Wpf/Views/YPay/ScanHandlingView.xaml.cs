/*
 * Builds a window that takes a scanned code and passes it on for payment handling. Generator gives
 * the model an error handler and a scan handler. It binds a barcode scanner on the window to the
 * model's OnBarcodeScanned, subscribes to the view model's start-scan request, and returns the
 * window from MvvmFactory.CreateWindow.
 */
using Awesome.Iiko.ViewSession;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Helpers;
using Plugin.SailPlay.App.Wpf.Models.YPay;
using Plugin.SailPlay.App.Wpf.ViewModels.YPay;
using System;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views.YPay
{
    /// <summary>
    /// Логика взаимодействия для ScanHandlingView.xaml
    /// </summary>
    public partial class ScanHandlingView : Window
    {
        /// <summary>
        /// Assigned only in Generator, with this window and the model's scan callback.
        /// </summary>
        public BarcodeScanner BarcodeScanner { get; private set; }

        public ScanHandlingView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Action<Exception> errorHandler, Action<string> scanHandler)
        {
            var view = new ScanHandlingView();

            // Both delegates go to the model unchanged; scanHandler is the caller's hook for a
            // scanned string.
            var model = new ScanHandlingModel(errorHandler, scanHandler);
            var viewModel = new ScanHandlingViewModel();

            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            viewModel.StartScanRequested += () =>
            {
                view.Dispatcher.Invoke(() =>
                {
                });
            };

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
