/*
 * Code-behind for the guest registration window. The constructor loads the XAML and then applies
 * the language dictionary. Generator builds GuestRegistrationModel for an optional order and lets
 * MvvmFactory join it to a new view model and this view. A null operationService is swapped for
 * PluginContext.Operations.
 */
using System;
using System.Windows;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.UI;

#pragma warning disable 1066

namespace Plugin.SailPlay.App.Wpf.Views
{
    public partial class GuestRegistrationView
    {
        public GuestRegistrationView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }
        public static Window Generator(Guid? orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
        {
            var view = new GuestRegistrationView();
            var model = new GuestRegistrationModel(orderId, viewManager, onError, operationService ?? PluginContext.Operations);
            var viewModel = new GuestRegistrationViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
