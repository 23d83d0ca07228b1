/*
 * Creates the window used while a scan request is being handled. Generator gives the model only
 * the error handler, pairs it with a new view model, and returns the window from
 * MvvmFactory.CreateWindow.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.YPay;
using Plugin.SailPlay.App.Wpf.ViewModels.YPay;
using System;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views.YPay
{
    /// <summary>
    /// Логика взаимодействия для ScanRequestHandlingView.xaml
    /// </summary>
    public partial class ScanRequestHandlingView : Window
    {
        public ScanRequestHandlingView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Action<Exception> errorHandler)
        {
            var view = new ScanRequestHandlingView();

            var model = new ScanRequestHandlingModel(errorHandler);
            var viewModel = new ScanRequestHandlingViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
