/*
 * Builds the window for choosing a modifier product within a group modifier for an order item.
 * Generator passes the group modifier, the new product stub, the order, an error callback, the
 * edit session and the operation service to the model. It then returns the window that
 * MvvmFactory.CreateWindow builds from the model, a new view model and the view.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.SailPlay.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для SelectModifierProductView.xaml
    /// </summary>
    public partial class SelectModifierProductView : Window
    {
        public SelectModifierProductView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(IGroupModifier groupModifier, INewOrderProductItemStub product, IOrder order, Action<Exception> onError, IEditSession session, IOperationService operationService)
        {
            var view = new SelectModifierProductView();

            // Unlike the other generators, operationService gets no PluginContext.Operations
            // fallback, so a null value reaches the model as null. The edit session is passed
            // through for the model to use.
            var model = new SelectModifierProductModel(groupModifier, product, order, onError, session, operationService);
            var viewModel = new SelectModifierProductViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
