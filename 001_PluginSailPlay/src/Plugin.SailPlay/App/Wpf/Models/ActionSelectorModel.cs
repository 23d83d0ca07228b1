/*
 * Backs the action-selection window for one order: it keeps the order id, view manager, error
 * callback and operation service, and passes all four to every view it opens, so each following
 * window works on the same order. Navigation and barcode handling run inside RunLoadingOperation
 * and replace the current view through PluginContext.ViewSession. OnBarcodeScanned tries its
 * validators in a fixed order, and the first match picks the handler, so a value that would pass
 * two validators goes to the earlier one. ToOrder removes check-in, promocode and Y-token data
 * from the order before closing the window, while Close only closes it.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Validators;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Plugin.SailPlay.App.Wpf.Views;
using System;
using System.Windows;
using Resto.Front.Api;
using static Plugin.SailPlay.App.Helpers.BarcodeScannedHelper;
using static Plugin.SailPlay.App.Helpers.PromocodeHelper;
using static Plugin.SailPlay.App.Helpers.QuickCheckinHelper;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Extensions;

namespace Plugin.SailPlay.App.Wpf.Models
{
    public class ActionSelectorModel : BaseModel
    {
        private Guid _orderId;
        private Action<Exception> _onError;
        private readonly IOperationService _operationService;
        /// <summary>
        /// Cache for the text that OrderPromocode shows. Once it holds non-blank text, the getter
        /// returns it without reading the order again.
        /// </summary>
        private string _orderPromocode;

        /// <summary>
        /// Getter: Информация зарегистрированного пользователя
        /// </summary>
        public CheckinData OrderCheckinData => PluginContext.Operations.GetOrderById(_orderId).GetCheckinData();

        /// <summary>
        /// Builds the label in priority order. A premium client id on the order wins. Next comes a
        /// cashback gift id, which gives "???" when the product is missing or inactive or the
        /// promocode check is not Applied, and otherwise a gift-added or add-the-gift message.
        /// Failing both, the order's own promocode is shown.
        /// </summary>
        public string OrderPromocode
        {
            get
            {
                if(!string.IsNullOrWhiteSpace(_orderPromocode)) return _orderPromocode;

                var order = PluginContext.Operations.GetOrderById(_orderId);
                var promocode = order.GetPromocodeData();
                var mtsPass = order.GetPremiumClientId();
                // Checked before the cashback gift, so an order with both shows only the
                // premium-pass message.
                if (mtsPass != null) 
                    return _orderPromocode = CultureHelper.GetCultureString("string_mts_pass_applied_successfully");

                var mtsCashback = order.GetCashbackGiftId();
                if (mtsCashback != null)
                {
                    var product = PluginContext.Operations.TryGetProductById((Guid)order.GetCashbackGiftId());
                    if (product == null) return _orderPromocode = "???";
                    if (product.IsActive == false) return _orderPromocode = "???";
                    // Even with a valid, active gift product, the label is "???" unless the
                    // order's promocode currently checks as Applied.
                    if (PromocodeHelper.CheckPromocode(promocode, null) != PromocodeStatus.Applied)
                        return _orderPromocode = "???";


                    if (order.CashbackGiftAdded() == true)
                        return _orderPromocode = CultureHelper.GetCultureString("string_mts_cashback_applied_successfully");
                    return _orderPromocode =
                        CultureHelper.GetCultureString("string_add_mts_cashback_gift_platter_to_your_order");
                }

                // A null or blank promocode is stored but fails the IsNullOrWhiteSpace test above,
                // so later reads compute the label again instead of using the cache.
                return _orderPromocode = promocode;
            }
        }

        public Guid OrderId => _orderId;

        public IViewManager ViewManager { get; private set; }

        /// <summary>
        /// Leaves every field at its default, so ViewManager, the callback and the operation
        /// service stay null.
        /// </summary>
        public ActionSelectorModel()
        {
        }

        public ActionSelectorModel(Guid orderId, IViewManager viewManager, Action<Exception> onError,
            IOperationService operationService)
        {
            ViewManager = viewManager;
            _operationService = operationService;

            _orderId = orderId;
            _onError = onError;
        }

        /// <summary>
        /// Метод перехода к окну регистрации гостя
        /// </summary>
        public void GoToRegistrationPopUp()
        {
            // Each GoTo method has the same shape: the order id, view manager, callback and
            // operation service are handed to the target view's Generator, and ShowView replaces
            // the current view.
            RunLoadingOperation(() =>
            {
                PluginContext.ViewSession.ShowView(() => GuestRegistrationView.Generator(_orderId, ViewManager, _onError, _operationService));
            });
        }

        /// <summary>
        /// Метод перехода к окну выдачи карты
        /// </summary>
        public void GoToNewCardPopUp()
        {
            RunLoadingOperation(() =>
            {
                PluginContext.ViewSession.ShowView(() => NewCardView.Generator(_orderId, ViewManager, _onError, _operationService));

            });
        }

        /// <summary>
        /// Метод перехода к окну регистрации гостя по телефону или карте
        /// </summary>
        public void GoToCheckInPopUp()
        {
            RunLoadingOperation(() =>
            {
                PluginContext.ViewSession.ShowView(() => GuestCheckinView.Generator(_orderId, ViewManager, _onError, _operationService));
            });
        }

        /// <summary>
        /// Метод перехода к окну применения промокода скидки или бонуса
        /// </summary>
        public void GoToPromocodePopUp()
        {
            RunLoadingOperation(() =>
            {
                PluginContext.ViewSession.ShowView(() => UsePromocodeView.Generator(_orderId, ViewManager, _onError, _operationService));
            });
        }

        /// <summary>Метод обработки кодов сканера</summary>
        /// <param name="value">Считанное значение кода</param>
        public void OnBarcodeScanned(string value)
        {
            RunLoadingOperation(() =>
            {
                var order = PluginContext.Operations.GetOrderById(_orderId);
                var quickCheckinValidator = new QuickCheckinValidator();
                var bonusLinkValidator = new BonusLinkValidator();
                var cashBackBarcodeValidator = new CashbackBarcodeValidator();
                var checkinValidator = new PhoneValidator();
                var cardNumberValidator = new CardNumberValidator();
                var actionSelectPromocodeValidator = new ActionSelectPromocodeValidator();

                // Quick check-in is tried first and returns at once. It skips both the
                // last-pressed-button update and the refresh check at the end.
                if (quickCheckinValidator.Validate(value).IsValid)
                {
                    ScanAndNavigate(value, order, _operationService, ViewManager);
                    return;
                }
                else if (bonusLinkValidator.Validate(value).IsValid)
                {
                    // On any status other than Applied, the status is saved on the order before
                    // the error view opens. ErrorPromocodeModel reads it back with
                    // GetPromocodeStatus to choose its message.
                    var promocodeStatus = OnBonusLinkScanned(value, order, _operationService, ViewManager);
                    if (promocodeStatus == PromocodeStatus.Applied)
                    {
                        PluginContext.ViewSession.ShowView(() =>
                            SuccessfulPromocodView.Generator(OrderId, ViewManager, _onError, _operationService, PromocodeAction.MtsPremium));
                    }
                    else
                    {
                        order.SetPromocodeStatus(promocodeStatus);
                        PluginContext.ViewSession.ShowView(() =>
                            ErrorPromocodeView.Generator(OrderId, ViewManager, _onError, _operationService, value));
                    }

                    ((ActionSelectorViewModel)ViewModel).SetLastPressedButton(ActionSelectorViewModel.ActionSelectorButton.Promocode);
                }

                else if (cashBackBarcodeValidator.Validate(value).IsValid)
                {
                    // Cashback, phone and card handlers open their own views. Here only the button
                    // to highlight is recorded: Promocode for cashback and Checkin for phone or
                    // card.
                    OnCashbackBarcodeScanned(value, order, _operationService, ViewManager);
                    ((ActionSelectorViewModel)ViewModel).SetLastPressedButton(ActionSelectorViewModel.ActionSelectorButton.Promocode);
                }

                else if (checkinValidator.Validate(value).IsValid)
                {
                    OnPhoneCheckInScanned(value, order, _operationService, ViewManager);
                    ((ActionSelectorViewModel)ViewModel).SetLastPressedButton(ActionSelectorViewModel.ActionSelectorButton.Checkin);
                }
                else if (cardNumberValidator.Validate(value).IsValid)
                {
                    OnCardCheckInScanned(value, order, _operationService, ViewManager);
                    ((ActionSelectorViewModel)ViewModel).SetLastPressedButton(ActionSelectorViewModel.ActionSelectorButton.Checkin);
                }
                else if (actionSelectPromocodeValidator.Validate(value).IsValid)
                {
                    // A null service message means nothing is applied. An empty one applies the
                    // promocode without a success view. Any other text applies it and then shows
                    // the success view.
                    var serviceMessage = TryGetServiceMessage(value, order.GetCheckinData()?.UserPhone);
                    if (serviceMessage != null)
                    {
                        OnPromocodeScanned(value, order, _operationService, ViewManager);
                        if (serviceMessage != string.Empty)
                        {
                            PluginContext.ViewSession.ShowView(() =>
                                SuccessfulPromocodView.Generator(OrderId, ViewManager, _onError, _operationService));
                        }
                    }

                    ((ActionSelectorViewModel)ViewModel).SetLastPressedButton(ActionSelectorViewModel.ActionSelectorButton.Promocode);
                }
                else
                {
                    // A value that no validator accepts just shows the action selector again.
                    PluginContext.ViewSession.ShowView(() =>
                        ActionSelectorView.Generator(_orderId, ViewManager, _onError, _operationService));
                    ((ActionSelectorViewModel)ViewModel).SetLastPressedButton(ActionSelectorViewModel.ActionSelectorButton.Promocode);
                }

                // If the handler left the action selector as the current view, it is built again
                // through its Generator. In the no-match branch this means it is shown twice.
                if (PluginContext.ViewSession.CurrentView is ActionSelectorView)
                {
                    PluginContext.ViewSession.ShowView(() =>
                        ActionSelectorView.Generator(_orderId, ViewManager, _onError, _operationService));
                }
            });
        }

        /// <summary>
        /// Метод перехода к окну заказа
        /// </summary>
        public void ToOrder()
        {
            RunLoadingOperation(() =>
            {
                // Order data is cleared first, so the order is left without loyalty state when the
                // window closes.
                ClearOrderData();
                // Dispatcher.Invoke runs Close on the thread that owns the window.
                ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
            });
        }
        
        /// <summary>
        /// Метод очистки данных карты из заказа
        /// </summary>
        private void ClearOrderData()
        {
            // Each read of OrderCheckinData fetches the order again. Check-in is stopped on the
            // user client only when check-in data exists.
            if (OrderCheckinData != null)
            {
                PluginContext.UserClient.CheckinStop(OrderCheckinData?.UserPhone);
            }
            // Promocode data is cleared first and then check-in data, both through the stored
            // operation service.
            PluginContext.Operations.GetOrderById(_orderId)
                .ClearPromocodeData(_operationService)
                .ClearCheckinData(_operationService);

            PluginContext.YPayService.RemoveYToken(_orderId, _operationService);
        }

        /// <summary>
        /// Метод закрытия окна
        /// </summary>
        public void Close()
        {
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }

        /// <summary>
        /// Drops the view manager and the error callback. The readonly operation service and the
        /// order id stay set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ViewManager = null;
                _onError = null;
            }
            base.Dispose(disposing);
        }
    }
}
