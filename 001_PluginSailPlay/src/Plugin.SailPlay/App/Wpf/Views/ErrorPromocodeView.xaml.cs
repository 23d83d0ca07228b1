/*
 * Code-behind for the window shown for a promocode error. Generator passes the order, view
 * manager, error callback, operation service and promocode into ErrorPromocodeModel, pairs it with
 * a fresh view model and view, and returns the window MvvmFactory creates. The constructor applies
 * the language dictionary only after InitializeComponent has loaded the XAML.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Windows;
using System.Windows.Controls;

#pragma warning disable 1066

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ErrorPromocodeView.xaml
    /// </summary>
    public partial class ErrorPromocodeView
    {
        public ErrorPromocodeView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }
        public static Window Generator(Guid orderGuid, IViewManager viewManager, Action<Exception> onError, IOperationService operationService, string promocode, WindowsParrent windowsParrent = WindowsParrent.Default)
        {
            var view = new ErrorPromocodeView();
            // windowsParrent defaults to WindowsParrent.Default when the caller omits it, and a
            // null operationService is replaced by PluginContext.Operations.
            var model = new ErrorPromocodeModel(orderGuid, viewManager, onError, operationService ?? PluginContext.Operations, promocode, windowsParrent);
            var viewModel = new ErrorPromocodeViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
