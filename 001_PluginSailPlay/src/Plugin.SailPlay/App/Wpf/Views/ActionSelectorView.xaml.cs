/*
 * Code-behind for the action-selector window. The constructor loads the XAML and then applies the
 * language dictionary. Generator builds the model, the view model and the view, attaches a barcode
 * scanner that reports to the model, and returns the window MvvmFactory assembles from the three.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Interfaces;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Helpers;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Windows;

#pragma warning disable 1066

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ActionSelectorView.xaml
    /// </summary>
    public partial class ActionSelectorView
    {
        public BarcodeScanner BarcodeScanner { get; private set; }

        public ActionSelectorView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }
        public static Window Generator(Guid orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
        {
            var view = new ActionSelectorView();
            // A null operationService falls back to the IOperationService currently resolved from
            // PluginContext's kernel.
            var model = new ActionSelectorModel(orderId, viewManager, onError, operationService ?? PluginContext.Operations);
            var viewModel = new ActionSelectorViewModel();
            // BarcodeScanner is assigned only here, so a view made with the bare constructor has
            // it null.
            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
