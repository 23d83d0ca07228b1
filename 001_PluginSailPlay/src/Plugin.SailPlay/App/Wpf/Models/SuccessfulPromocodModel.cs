/*
 * Builds the confirmation screen shown after a promotion is accepted for an order, and decides
 * when the user may continue. The constructor reads the order once and, depending on the promotion
 * kind, fills Message and up to six product slots with the products the promotion expects in the
 * order. The view calls AddProduct to put one of those products into the order and CanContinue to
 * check that a listed product is now present. It then calls Next or GoToBackPopUp, whose target
 * depends on which window opened this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Models
{
    internal class SuccessfulPromocodModel : BaseModel
    {
        private readonly IOperationService _operationService;

        private readonly Guid _orderId;

        private readonly IViewManager _viewManager;

        private readonly Action<Exception> _onError;

        /// <summary>
        /// Records which window opened this screen; Next and GoToBackPopUp use it to choose where
        /// to go.
        /// </summary>
        private readonly WindowsParrent _windowsParrent;

        /// <summary>
        /// Six slots, one per button, padded with Guid.Empty where no product was found or no
        /// button exists. Only assigning a whole array raises PropertyChanged; writing a single
        /// slot, as the loops below do, does not.
        /// </summary>
        public Guid[] Products 
        { 
            get => _products;
            set
            {
                _products = value;
                OnPropertyChanged(nameof(Products));
            }
        }
        private Guid[] _products = Enumerable.Repeat(Guid.Empty, 6).ToArray(); // 6 Promo Codes

        private Visibility _productsVisible;

        public Visibility ProductsVisible
        {
            get => _productsVisible;
            set
            {
                _productsVisible = value;
                OnPropertyChanged(nameof(ProductsVisible));
            }
        }

        string _message;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        Guid? _cashbackGiftProductId;

        public Guid? CashbackGiftProductId
        {
            get => _cashbackGiftProductId;
            set
            {
                _cashbackGiftProductId = value;
                OnPropertyChanged(nameof(CashbackGiftProductId));
            }
        }

        List<string> _buttons;

        public SuccessfulPromocodModel()
        {

        }
        /// <summary>
        /// A kind not listed in the switch leaves Message null and ProductsVisible at its default,
        /// Visibility.Visible, the enum's zero value.
        /// </summary>
        public SuccessfulPromocodModel(Guid orderGuid, IViewManager viewManager, Action<Exception> onError, IOperationService operationService, PromocodeAction promocodeAction, WindowsParrent windowsParrent)
        {
            _operationService = operationService;
            _orderId = orderGuid;
            _viewManager = viewManager;
            _onError = onError;
            _windowsParrent = windowsParrent;

            var order = PluginContext.Operations.GetOrderById(orderGuid);
            switch (promocodeAction)
            {
                case PromocodeAction.Default:
                    DefaultPromocode(order);
                    break;
                case PromocodeAction.MtsPremium:
                    MtsPremium(order);
                    break;
                case PromocodeAction.MtsCashBack:
                    MtsCashBack(order);
                    break;
            }
        }

        /// <summary>
        /// Message and buttons come from the promocode stored on the order, and products show only
        /// when at least one button exists. Only the first six numbers are resolved, so a seventh
        /// button gets no slot. The fallback message is set whenever the helper gave none, whatever
        /// happened with the buttons.
        /// </summary>
        private void DefaultPromocode(IOrder order)
        {
            var promocodeData = order.GetPromocodeData();

            Message = PromocodeHelper.GetPromoCodeServiceMessage(promocodeData);
            _buttons = PromocodeHelper.GetPromoCodeButtons(promocodeData);
            ProductsVisible = (_buttons != null && _buttons.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

            if (_buttons != null)
                for (int i = 0; i < Math.Min(_buttons.Count, 6); i++)// 6 Promo Codes
                    Products[i] = GetProduct(_buttons[i]);

                if (string.IsNullOrEmpty(Message))
                    Message = "Акция добавлена в данный заказ, нажмите кнопку 'Продолжить'";
        }

        /// <summary>
        /// With no text from the MTS premium check the default message is shown, and since _buttons
        /// is still null from construction the products are collapsed. Otherwise the message and up
        /// to six buttons are parsed out of the returned text.
        /// </summary>
        private void MtsPremium(IOrder order)
        {
            var promocodeMessage = PromocodeHelper.CheckPromocodeMtsPremium(order);

            if (string.IsNullOrEmpty(promocodeMessage))
            {
                Message = "Акция добавлена в данный заказ, нажмите кнопку 'Продолжить'";
            }
            else
            {
                Message = PromocodeHelper.GetMessage(promocodeMessage);
                _buttons = PromocodeHelper.GetButtons(promocodeMessage);
                for (int i = 0; i < Math.Min(_buttons.Count, 6); i++)// 6 Promo Codes
                    Products[i] = GetProduct(_buttons[i]);
            }
            ProductsVisible = (_buttons != null && _buttons.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When the gift is already in the order only the message shows. Otherwise the gift fills
        /// the first slot and ProductsVisible keeps its default Visible, so CanContinue waits until
        /// that gift is added.
        /// </summary>
        private void MtsCashBack(IOrder order)
        {
            var productId = order.GetCashbackGiftId();
            if(order.CashbackGiftAdded())
            {
                Message = "Акция добавлена в данный заказ, нажмите кнопку 'Продолжить'";
                ProductsVisible = Visibility.Collapsed;
            }
            else
            {
                Message = "Чтобы акция сработала, нужно добавить в заказ позицию:";
                Products[0] = productId!.Value;
            }
        }

        /// <summary>
        /// Clears the MTS premium client id on the order before going back, so the link is undone
        /// even if navigation then fails. An OrderGuestInfo parent reopens the guest info view, and
        /// Default or UsePromocode reopen the promocode entry view; any other value shows nothing.
        /// </summary>
        public void GoToBackPopUp()
        {
            var order = PluginContext.Operations.GetOrderById(_orderId);
            
            order.SetPremiumClientId(null, _operationService);

            try
            {
                if (_windowsParrent == WindowsParrent.OrderGuestInfo)
                {
                    PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId, _viewManager, _onError, _operationService));
                }
                else if (_windowsParrent == WindowsParrent.Default || _windowsParrent == WindowsParrent.UsePromocode)
                {
                    PluginContext.ViewSession.ShowView(() => UsePromocodeView.Generator(_orderId, _viewManager, _onError, _operationService));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Returns to the guest info view when that view opened this screen; for every other parent
        /// the window is closed on its dispatcher thread.
        /// </summary>
        public void Next()
        {
            if (_windowsParrent == WindowsParrent.OrderGuestInfo)
            {
                PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId, _viewManager, _onError, _operationService));
            }
            else
            {
                ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
            }
        }

        /// <summary>
        /// With products visible, this is true once any slot's product is in the order; with
        /// products hidden the user may always continue.
        /// </summary>
        public bool CanContinue()
        {
            try
            {
                var order = PluginContext.Operations.GetOrderById(_orderId);

                if (ProductsVisible == Visibility.Visible)
                {
                    return Products.Any(productId => order.CheckProductAdded(productId));
                }
                else
                {
                    return true;
                }

            }
            catch (EntityNotFoundException) // Нет id заказа (при закрытии формы без выполнения действий)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the chosen product to the order, then re-raises CanExecuteChanged on the Continue
        /// command so CanContinue runs again and can see the new line. A null id does nothing. Any
        /// error, including a window that is not a SuccessfulPromocodView, is logged and swallowed.
        /// </summary>
        public void AddProduct(Guid? productId) // Promo Code or Cashback Gift Product
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    if (productId == null)
                        return;

                    var order = PluginContext.Operations.GetOrderById(_orderId);
                    order.AddSailPlayPreferenceProduct((Guid)productId, _operationService);

                    ViewModel.Window.Dispatcher.Invoke(() => ((RelayCommand)((SuccessfulPromocodView)ViewModel.Window).ContinueButton.Command).RaiseCanExecuteChanged());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
            });
        }

        /// <summary>
        /// A button is enabled only for a non-null id whose product exists and is active.
        /// </summary>
        public bool CanAddProduct(Guid? productId)
        {
            try
            {
                if (productId == null) return false;

                var product = PluginContext.Operations.TryGetProductById((Guid)productId);

                if (product == null)
                    return false;
                else
                    return product.IsActive;
            }
            catch (Exception) // Продукт не найден
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves a product number to its id, giving Guid.Empty when no product matches or the
        /// lookup throws, so every slot always holds a value.
        /// </summary>
        static Guid GetProduct(string number)
        {
            try
            {
                return ProductHelpers.GetProductByNumber(number)?.Id ?? Guid.Empty;
            }
            catch { return Guid.Empty; }
        }
    }
}
