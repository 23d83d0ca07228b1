/*
 * Code-behind for the new-card window. Generator creates NewCardModel for an optional order id,
 * using PluginContext.Operations when no operation service is passed. It returns the window that
 * MvvmFactory builds from that model, a new view model and the view.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Views
{
	#pragma warning disable 1066

	public partial class NewCardView
	{
		public NewCardView()
		{
			InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
		}
		
		public static Window Generator(Guid? orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
		{
			var view = new NewCardView();
			var model = new NewCardModel(orderId, viewManager, onError, operationService ?? PluginContext.Operations);
			var viewModel = new NewCardViewModel();
			return MvvmFactory.CreateWindow(model, viewModel, view);
		}
	}
}
