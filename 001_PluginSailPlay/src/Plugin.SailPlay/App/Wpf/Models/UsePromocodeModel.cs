/*
 * Drives the promocode entry screen for an order. A code that is typed, entered on the on-screen
 * keyboard or scanned is checked, the result is stored on the order, and a success or error screen
 * opens. On opening, the constructor inspects the order for an MTS premium client, an already
 * stored promocode and a cashback gift, and each of these checks may navigate by itself. A typed
 * code is submitted by a newline in the text, which the Promocode setter turns into a call to
 * Activate. Scanned barcodes are classified by three validators and routed to quick check-in,
 * bonus link, cashback or plain promocode handling.
 */
using System;
using System.Threading;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Validators;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Models
{
    public class UsePromocodeModel : BaseModel
    {
        private readonly IOperationService _operationService;
        
        private readonly Guid _orderId;

        private readonly IViewManager _viewManager;

        private readonly Action<Exception> _onError;

        private string _promocode = string.Empty;

        private bool _isPromocodeActivated;

        /// <summary>
        /// Set when a newline submitted the code, so that the next text change strips the submitted
        /// code and resets activation instead of storing the value as is.
        /// </summary>
        private bool _clear;

        private PromocodeHelper.PromocodeStatus _promocodeStatus;

        public PromocodeHelper.PromocodeStatus PromocodeStatus
        {
            get => _promocodeStatus;
            set
            {
                _promocodeStatus = value;
                OnPropertyChanged(nameof(PromocodeStatus));
            }
        }

        public string Promocode
        {
            get => _promocode;
            set
            {
                // After a newline submission, the next value resets activation, which also clears
                // the order's promocode data, and keeps only the value minus the old code: with
                // _promocode "SALE10" and value "SALE10Q" the result is "Q". When _promocode is
                // empty the new value is not stored.
                if (_clear)
                {
                    IsPromocodeActivated = false;
                    if (_promocode?.Length > 0)
                        _promocode = (value ?? "").Replace(_promocode, string.Empty);
                    _clear = false;
                }
                else if ((value ?? "").Contains("\n"))
                {
                    _clear = true;
                    Activate();
                }
                else
                    _promocode = value;

                OnPropertyChanged(nameof(Promocode));
            }
        }

        public bool IsPromocodeActivated
        {
            get => _isPromocodeActivated;
            // Every set re-reads the order. Setting false clears the promocode data stored on it,
            // while setting true writes nothing, because PromocodeActivate stores the code itself
            // before setting the flag.
            set
            {
                _isPromocodeActivated = value;

                var order = PluginContext.Operations.GetOrderById(_orderId);

                if (!_isPromocodeActivated)
                {
                    order.ClearPromocodeData(_operationService);
                }

                OnPropertyChanged(nameof(IsPromocodeActivated));
            }
        }

        public UsePromocodeModel()
        {

        }
        /// <summary>
        /// The three order checks run in a fixed order inside RunLoadingOperation, and none of them
        /// stops the next, so more than one may call ShowView. Any exception they raise is logged,
        /// not thrown.
        /// </summary>
        public UsePromocodeModel(Guid orderGuid, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
        {
            _operationService = operationService;

            _orderId = orderGuid;
            _viewManager = viewManager;
            _onError = onError;

            var order = PluginContext.Operations.GetOrderById(orderGuid);
            PromocodeStatus = PromocodeHelper.PromocodeStatus.Default;

            RunLoadingOperation(() =>
            {
                try
                {
                    CheckOrderMtsPremium(order);
                    CheckOrderPromocode(order);
                    CheckOrderMtsCacheback(order);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
            });
        }

        /// <summary>
        /// The current code is kept, removed from the model and the order, and then offered as the
        /// keyboard's starting text. The keyboard result goes back through the Promocode setter and
        /// its handling.
        /// </summary>
        public void ShowPromocodeKeyboard()
        {
            try
            {
                var promocode = Promocode;
                RemovePromocode();
                Promocode = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_promo_code"), promocode, 12);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Checks the code only while it is not yet activated, passing the check-in phone, or null
        /// when that is blank. Applied stores the code on the order and sets the flag, while
        /// NotFound, NotAvailable and TimeOut store the status instead. Any other status stores
        /// nothing and leaves the flag as it was.
        /// </summary>
        void PromocodeActivate()
        {
            var order = PluginContext.Operations.GetOrderById(_orderId);

            var userPhone = order.GetCheckinData()?.UserPhone;

            userPhone = string.IsNullOrWhiteSpace(userPhone) ? null : userPhone;

            if (!IsPromocodeActivated)
            {
                PromocodeStatus = PromocodeHelper.CheckPromocode(Promocode, userPhone);
                if (PromocodeStatus == PromocodeHelper.PromocodeStatus.Applied)
                {
                    order.SetPromocodeData(Promocode, _operationService);
                    IsPromocodeActivated = true;
                }
                else if (PromocodeStatus == PromocodeHelper.PromocodeStatus.NotFound ||
                    PromocodeStatus == PromocodeHelper.PromocodeStatus.NotAvailable ||
                    PromocodeStatus == PromocodeHelper.PromocodeStatus.TimeOut)
                {
                    order.SetPromocodeStatus(PromocodeStatus, _operationService);
                    IsPromocodeActivated = false;
                }
            }
        }

        /// <summary>
        /// Checks synchronously and then waits 500 ms on the calling thread. Inside the loading
        /// operation it waits another second, then opens the success view with the Default action
        /// or the error view with the typed code.
        /// </summary>
        public void Activate()
        {
            PromocodeActivate();

            Thread.Sleep(500);
            RunLoadingOperation(() =>
            {
                Thread.Sleep(1000);
                if (IsPromocodeActivated)
                    GoToSuccessfulPromocodeView(PromocodeAction.Default);
                else
                    GoToErrorPromocodeView(Promocode);
            });
        }

        /// <summary>
        /// Passing UsePromocode as the parent makes the success screen's GoToBackPopUp reopen this
        /// view and its Next close the window.
        /// </summary>
        public void GoToSuccessfulPromocodeView(PromocodeAction promocodeAction)
        {
            PluginContext.ViewSession.ShowView(() => SuccessfulPromocodView.Generator(_orderId, _viewManager, _onError, _operationService, promocodeAction, WindowsParrent.UsePromocode));
        }

        public void GoToErrorPromocodeView(string promocode)
        {
            PluginContext.ViewSession.ShowView(() => ErrorPromocodeView.Generator(_orderId, _viewManager, _onError, _operationService, promocode, WindowsParrent.UsePromocode));
        }

        public void GoToBackPopUp()
        {
            try
            {
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId, _viewManager, _onError, _operationService));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Every validator runs on each barcode, but the first match wins, in the order quick
        /// check-in, bonus link, cashback; anything else is treated as a typed promocode. Quick
        /// check-in returns early, so only the other paths refresh the Continue button.
        /// </summary>
        public void OnBarcodeScanned(string barcode)
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    var order = PluginContext.Operations.GetOrderById(_orderId);

                    var quickCheckinValidator = new QuickCheckinValidator();
                    var bonusLinkkValidator = new BonusLinkValidator();
                    var cashbackValidator = new CashbackBarcodeValidator();

                    var quickCheckinValidationResult = quickCheckinValidator.Validate(barcode);
                    var bonusLinkValidationResult = bonusLinkkValidator.Validate(barcode);
                    var cashbackValidationResult = cashbackValidator.Validate(barcode);

                    if (quickCheckinValidationResult.IsValid)
                    {
                        QuickCheckinHelper.ScanAndNavigate(barcode, order, _operationService, _viewManager);
                        return;
                    }

                    else if (bonusLinkValidationResult.IsValid)
                    {
                        // An applied bonus link clears any typed code and disables entry before
                        // opening the MTS premium success view. Any other status is stored on the
                        // order and shown on the error view together with the barcode.
                        var promocodeStatus = BarcodeScannedHelper.OnBonusLinkScanned(barcode, order, _operationService, _viewManager);
                        if (promocodeStatus == PromocodeHelper.PromocodeStatus.Applied)
                        {
                            RemovePromocode();
                            PromocodeStatus = PromocodeHelper.PromocodeStatus.Disabled;
                            GoToSuccessfulPromocodeView(PromocodeAction.MtsPremium);
                        }
                        else
                        {
                            PromocodeStatus = promocodeStatus;
                            order.SetPromocodeStatus(promocodeStatus);
                            GoToErrorPromocodeView(barcode);
                        }
                    }
                    else if (cashbackValidationResult.IsValid)
                    {
                        // For a recognised cashback barcode, the cashback check runs again to
                        // choose the success or error view.
                        if (BarcodeScannedHelper.OnCashbackBarcodeScanned(barcode, order, _operationService, _viewManager, WindowsParrent.UsePromocode))
                        {
                            CheckOrderMtsCacheback(order);
                        }
                        else
                        {
                            PromocodeStatus = PromocodeHelper.PromocodeStatus.MtsCashBackNotFound;
                            order.SetPromocodeStatus(PromocodeStatus);
                            GoToErrorPromocodeView(barcode);
                        }
                    }
                    else
                    {
                        // Unlike Activate, this path checks and stores the code but opens no other
                        // view.
                        RemovePromocode();
                        Promocode = barcode;
                        PromocodeActivate();
                    }

                    ViewModel.Window.Dispatcher.Invoke(() => ((RelayCommand)((UsePromocodeView)ViewModel.Window).ContinueButton.Command).RaiseCanExecuteChanged());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An attempt to process the scanned value failed with an error: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Setting the flag to false already clears the order's promocode data; the last call also
        /// sets that data to null.
        /// </summary>
        public void RemovePromocode()
        {
            Promocode = string.Empty;
            IsPromocodeActivated = false;
            PromocodeStatus = PromocodeHelper.PromocodeStatus.Default;

            PluginContext.Operations.GetOrderById(_orderId).SetPromocodeData(null, _operationService);
        }

        /// <summary>
        /// Returns nothing, so the constructor goes on with its other checks even after this opens
        /// the success view.
        /// </summary>
        private void CheckOrderMtsPremium(IOrder order)
        {
            var mtsPremiumClient = order.GetPremiumClientId();
            if (mtsPremiumClient != null)
            {
                GoToSuccessfulPromocodeView(PromocodeAction.MtsPremium);
            }
        }

        /// <summary>
        /// Runs only when a cashback gift id is stored on the order. A missing or inactive gift
        /// product gives MtsCashBackNotAvailable, and a stored promocode that does not check as
        /// Applied gives MtsCashBackNotFound; both are stored on the order and shown on the error
        /// view. Otherwise the cashback success view opens. In every case the entry field is then
        /// emptied and its status set to Disabled.
        /// </summary>
        private void CheckOrderMtsCacheback(IOrder order)
        {
            var cashbackGiftId = order.GetCashbackGiftId();
            var promocodeData = order.GetPromocodeData();
            if (cashbackGiftId != null)
            {
                var product = PluginContext.Operations.TryGetProductById(cashbackGiftId.Value);
                if (product == null || product.IsActive == false)
                {
                    PromocodeStatus = PromocodeHelper.PromocodeStatus.MtsCashBackNotAvailable;
                    order.SetPromocodeStatus(PromocodeStatus);
                    GoToErrorPromocodeView(promocodeData);
                }
                else if (PromocodeHelper.CheckPromocode(promocodeData) != PromocodeHelper.PromocodeStatus.Applied)
                {
                    PromocodeStatus = PromocodeHelper.PromocodeStatus.MtsCashBackNotFound;
                    order.SetPromocodeStatus(PromocodeStatus);
                    GoToErrorPromocodeView(promocodeData);
                }
                else
                {
                    GoToSuccessfulPromocodeView(PromocodeAction.MtsCashBack);
                }

                Promocode = "";
                PromocodeStatus = PromocodeHelper.PromocodeStatus.Disabled;
            }
        }

        /// <summary>
        /// Restores a code already stored on the order into the field and marks it activated
        /// without writing to the order. It then re-checks the code's status through
        /// PromocodeHelper.CheckPromocode.
        /// </summary>
        private void CheckOrderPromocode(IOrder order)
        {
            var promocodeData = order.GetPromocodeData();
            if (!string.IsNullOrWhiteSpace(promocodeData))
            {
                Promocode = promocodeData;
                IsPromocodeActivated = !string.IsNullOrWhiteSpace(Promocode);
                PromocodeStatus = IsPromocodeActivated ? PromocodeHelper.CheckPromocode(Promocode) : PromocodeHelper.PromocodeStatus.Disabled;
            }
        }

    }
}
