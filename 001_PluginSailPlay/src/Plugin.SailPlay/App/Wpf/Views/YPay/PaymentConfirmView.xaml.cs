/*
 * Creates the payment confirmation window. Generator gives its model only an error handler, pairs
 * it with a new view model, and returns the window produced by MvvmFactory.CreateWindow.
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
    /// Логика взаимодействия для PaymentConfirmView.xaml
    /// </summary>
    public partial class PaymentConfirmView : Window
    {
        public PaymentConfirmView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Action<Exception> errorHandler)
        {
            var view = new PaymentConfirmView();

            // The error handler is the model's only input; no order or service is passed in.
            var model = new PaymentConfirmModel(errorHandler);
            var viewModel = new PaymentConfirmViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
