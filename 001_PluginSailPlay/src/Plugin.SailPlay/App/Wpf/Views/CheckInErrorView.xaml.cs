/*
 * Builds the check-in error window and connects it to its model and view model. Generator creates
 * the window, then a model holding the order id, view manager, error text and operation service,
 * then a new view model. It attaches a barcode scanner that feeds the model, and subscribes to two
 * view-model requests that switch between the error panel and the scan panel. All of these are
 * handed to MvvmFactory.CreateWindow, and its window is what the caller gets back.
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
using System.Windows.Controls;

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для CheckInErrorView.xaml
    /// </summary>
    public partial class CheckInErrorView : Window
    {
        /// <summary>
        /// Assigned only inside Generator, where it gets the window and the model's
        /// OnBarcodeScanned method as its callback.
        /// </summary>
        public BarcodeScanner BarcodeScanner { get; private set; }

        public CheckInErrorView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid orderId, IViewManager viewManager, string errorMessage, IOperationService operationService)
        {
            var view = new CheckInErrorView();

            // A null operation service falls back to the plugin-wide PluginContext.Operations.
            var model = new CheckInErrorModel(orderId, viewManager, errorMessage, operationService ?? PluginContext.Operations);
            var viewModel = new CheckInErrorViewModel();

            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            // Dispatcher.Invoke runs the panel swap on the window's UI thread, whichever thread
            // raises the request. Hidden rather than Collapsed keeps each panel's layout space
            // reserved, so the window does not resize when the state flips.
            viewModel.StartScanRequested += () =>
            {
                view.Dispatcher.Invoke(() =>
                {
                    view.ErrorViewStackPanel.Visibility = System.Windows.Visibility.Hidden;
                    view.ScanStateGrid.Visibility = System.Windows.Visibility.Visible;
                });
            };

            // Reverse of the scan request: the scan grid is hidden and the error panel is shown
            // again.
            viewModel.ShowErrorViewRequested += () =>
            {
                view.Dispatcher.Invoke(() =>
                {
                    view.ScanStateGrid.Visibility = System.Windows.Visibility.Hidden;
                    view.ErrorViewStackPanel.Visibility = System.Windows.Visibility.Visible;
                });
            };

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
