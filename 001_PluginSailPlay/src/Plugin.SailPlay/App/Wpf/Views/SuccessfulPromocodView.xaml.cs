/*
 * Builds the window shown after a promo code succeeds. Generator gives the model the order id,
 * view manager, error callback and operation service, plus a promo code action and a parent-window
 * kind. It then returns the window produced by MvvmFactory.CreateWindow. No barcode scanner is
 * attached here.
 */
using Awesome.Iiko.ViewSession;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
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
    /// Логика взаимодействия для SuccessfulPromocodView.xaml
    /// </summary>
    public partial class SuccessfulPromocodView : Window
    {
        /// <summary>
        /// Generator never assigns this, so it stays null on windows it creates.
        /// </summary>
        public BarcodeScanner BarcodeScanner { get; private set; }

        public SuccessfulPromocodView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// Callers that omit the last two arguments get PromocodeAction.Default and
        /// WindowsParrent.Default.
        /// </summary>
        public static Window Generator(Guid orderGuid, IViewManager viewManager, Action<Exception> onError, IOperationService operationService,
            PromocodeAction promocodeAction = PromocodeAction.Default, WindowsParrent windowsParrent = WindowsParrent.Default)
        {
            var view = new SuccessfulPromocodView();

            // A null operation service falls back to PluginContext.Operations; both enum values
            // are passed on unchanged.
            var model = new SuccessfulPromocodModel(orderGuid, viewManager, onError, operationService ?? PluginContext.Operations, promocodeAction, windowsParrent);
            var viewModel = new SuccessfulPromocodViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
