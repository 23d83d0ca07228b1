/*
 * Code-behind for the guest profile window. Generator creates GuestProfileModel from a phone
 * number and an optional order id, and pairs it with a new view model and view. It then returns
 * the window built by MvvmFactory, with PluginContext.Operations standing in for a null operation
 * service.
 */
using System;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Helpers;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;

using System.Windows;
using System.Windows.Threading;
using Resto.Front.Api.UI;

#pragma warning disable 1066

namespace Plugin.SailPlay.App.Wpf.Views
{
    public partial class GuestProfileView
    {
        public GuestProfileView()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }
        /// <summary>
        /// orderId is nullable, so the profile can be opened without an order.
        /// </summary>
        public static Window Generator(string phone, Guid? orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
        {
            var view = new GuestProfileView();
            var model = new GuestProfileModel(phone, orderId, viewManager, onError, operationService ?? PluginContext.Operations);
            var viewModel = new GuestProfileViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
