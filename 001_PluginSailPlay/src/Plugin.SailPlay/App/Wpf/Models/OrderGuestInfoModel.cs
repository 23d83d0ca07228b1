/*
 * Holds the state behind the guest-info screen for one order. The constructor runs inside a
 * loading operation. It reads the check-in data stored on the order, fills the guest fields,
 * restores the promocode state and, if bonus write-off is enabled, fetches the maximum points the
 * guest can redeem. It then starts a chain of background loaders for tags, product lists, personal
 * actions, privileges, subscriptions and the two histories. Four visibility properties act as
 * tabs: making one Visible collapses the other three. Points, promocodes and scanned barcodes are
 * written back to the order through extension methods that take the shared operation service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Validators;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Enums;
using Plugin.SailPlay.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Models
{
    public class OrderGuestInfoModel : BaseModel
    {
        #region Fields

        /// <summary>
        /// Set inside the constructor's loading lambda. It is handed to the keyboard helper and to
        /// every view this model navigates to, and it stays null when the parameterless constructor
        /// is used.
        /// </summary>
        private IViewManager _viewManager;

        /// <summary>
        /// Not invoked here; it is only passed on to the views created by GoToBack and the
        /// promocode result views.
        /// </summary>
        private Action<Exception> _onError;

        /// <summary>
        /// Starts as an empty string rather than null, so the Promocode setter's length check and
        /// Replace have a defined starting value.
        /// </summary>
        private string _promocode = string.Empty;

        /// <summary>
        /// This field and the three other tab visibility fields are kept mutually exclusive by
        /// their setters: setting any one to Visible collapses the rest.
        /// </summary>
        private Visibility _guestInfoVisibility;

        /// <summary>
        /// Zero-based page number into _ordersHistoryList. Each page holds 7 entries, so page 2
        /// starts at item 14.
        /// </summary>
        private int _ordersHistoryIndexView;

        private Visibility _ordersHistoryVisibility;

        /// <summary>
        /// Full order history. While loading it holds a single "loading" placeholder;
        /// OrdersHistoryIndexView slices it into the bound page.
        /// </summary>
        private List<OrderHistory> _ordersHistoryList;

        private ObservableCollection<OrderHistory> _ordersHistoryView;

        private int _pointsHistoryIndexView;

        private Visibility _pointsHistoryVisibility;

        /// <summary>
        /// Full points history, paged by 7 in the same way as the order history.
        /// </summary>
        private List<PointsHistory> _pointsHistoryList;

        private ObservableCollection<PointsHistory> _pointsHistoryView;

        private Visibility _privilegeVisibility;

        private ObservableCollection<PrivilegeItem> _privilegeItemCollection;

        private ObservableCollection<SubscriptionItem> _subscriptionItemCollection;

        private string _phone;

        private string _name;

        private string _tags;

        private int _points;

        /// <summary>
        /// Upper bound for redeemable points, taken from the order's marketing-action calculation.
        /// It stays 0 unless LoadPointsMax ran, which happens only when bonus write-off is enabled
        /// in the config.
        /// </summary>
        private int _pointsMax;

        private int _balance;

        private bool _isPointsActivated;

        private bool _isPromocodeActivated;

        private Visibility _enabledBonusWriteOff;

        /// <summary>
        /// Set when a newline reaches the Promocode setter. On the next assignment the setter then
        /// strips the old code out of the new text instead of storing the text as given.
        /// </summary>
        private bool _clear;

        private string _promocodeTitle;

        private PromocodeHelper.PromocodeStatus _promocodeStatus;

        private ObservableCollection<Product> _favoriteProductCollection;

        private ObservableCollection<Product> _recommendationProductCollection;

        private ObservableCollection<Product> _bonusProductCollection;

        private ObservableCollection<MarketingAction> _personalActionCollection;

        /// <summary>
        /// Readonly, so it is assigned in the constructor body itself. It is passed to every order
        /// extension call that changes the order.
        /// </summary>
        private readonly IOperationService _operationService;

        #endregion

        #region Properties

        /// <summary>
        /// Read from the order once in the constructor. Every background loader reads from it. The
        /// product and action loaders return early when it is null; the others rely on their catch
        /// blocks.
        /// </summary>
        public CheckinData CheckinData { get; private set; }

        public PromocodeHelper.PromocodeStatus PromocodeStatus
        {
            get => _promocodeStatus;
            // No equality check here, so every assignment raises a change notification, even with
            // the same status.
            set
            {
                _promocodeStatus = value;
                OnPropertyChanged();
            }
        }

        public string PromocodeTitle
        {
            get => _promocodeTitle;
            set
            {
                _promocodeTitle = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Product> FavoriteProductCollection
        {
            get => _favoriteProductCollection;
            // GetValideCollection returns a new instance on every path, so this reference
            // comparison never blocks the update. Each assignment replaces the list with a padded
            // or trimmed 3-item copy and raises both notifications.
            set
            {
                var valideFavoriteProductCollection = GetValideFavoriteProductCollection(value);
                if (valideFavoriteProductCollection != _favoriteProductCollection)
                {
                    _favoriteProductCollection = valideFavoriteProductCollection;
                    OnPropertyChanged();
                    OnPropertyChanged("IsFavoriteProductCollectionEmpty");
                }
            }
        }

        public ObservableCollection<Product> RecommendationProductCollection
        {
            get => _recommendationProductCollection;
            set
            {
                var valideRecommendationProductCollection = GetValideRecommendationProductCollection(value);
                if (valideRecommendationProductCollection != _recommendationProductCollection)
                {
                    _recommendationProductCollection = valideRecommendationProductCollection;
                    OnPropertyChanged();
                    OnPropertyChanged("IsRecommendationProductCollectionEmpty");
                }
            }
        }

        public ObservableCollection<Product> BonusProductCollection
        {
            get => _bonusProductCollection;
            set
            {
                // Goes through the recommendation validator, which applies the same 3-item rule
                // with null-named placeholders as the favorites validator.
                var valideBonusProductCollection = GetValideRecommendationProductCollection(value);
                if (valideBonusProductCollection != _bonusProductCollection)
                {
                    _bonusProductCollection = valideBonusProductCollection;
                    OnPropertyChanged();
                    OnPropertyChanged("IsBonusProductCollectionEmpty");
                }
            }
        }

        public ObservableCollection<MarketingAction> PersonalActionCollection
        {
            get => _personalActionCollection;
            set
            {
                // Pads or trims the actions to 3, using placeholders with a null Description.
                var valideMarketingActionCollection = GetValidePersonalActionCollection(value);
                if (valideMarketingActionCollection != _personalActionCollection)
                {
                    _personalActionCollection = valideMarketingActionCollection;
                    OnPropertyChanged();
                    OnPropertyChanged("IsPersonalActionCollectionEmpty");
                }
            }
        }

        /// <summary>
        /// True whenever the current page is past the first one.
        /// </summary>
        public bool IsFirstOrdersHistoryView
        {
            get
            {
                try
                {
                    return OrdersHistoryIndexView > 0;
                }
                catch (Exception e)
                {
                    Log.Information(e, e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Despite its name, this returns true while a later page exists. With 15 items, (15-1)/7 =
        /// 2 gives pages 0–2, so it is true on pages 0 and 1 and false on page 2. An empty list
        /// gives (0-1)/7 = 0 under integer division, so it is false.
        /// </summary>
        public bool IsLastOrdersHistoryView
        {
            get
            {
                try
                {
                    var count = _ordersHistoryList?.Count ?? 0;
                    return OrdersHistoryIndexView < (count - 1) / 7;
                }
                catch (Exception e)
                {
                    Log.Information(e, e.Message);
                    return false;
                }
            }
        }

        public bool IsFirstPointsHistoryView
        {
            get
            {
                try
                {
                    return PointsHistoryIndexView > 0;
                }
                catch (Exception e)
                {
                    Log.Information(e, e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Same page arithmetic as the order history, applied to _pointsHistoryList.
        /// </summary>
        public bool IsLastPointsHistoryView
        {
            get
            {
                try
                {
                    var count = _pointsHistoryList?.Count ?? 0;
                    return PointsHistoryIndexView < (count - 1) / 7;
                }
                catch (Exception e)
                {
                    Log.Information(e, e.Message);
                    return false;
                }
            }
        }

        public string Phone
        {
            get => _phone;
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Tags
        {
            get => _tags;
            set
            {
                if (_tags != value)
                {
                    _tags = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Promocode
        {
            get => _promocode;
            set
            {
                // Second assignment after a newline was seen. Deactivating clears the promocode
                // data on the order. The old code is then removed from the incoming text: with
                // stored "ABC" and incoming "ABCD", the result is "D".
                if (_clear)
                {
                    IsPromocodeActivated = false;
                    // When the stored code is empty, the incoming value is dropped and _promocode
                    // keeps its current value.
                    if ((_promocode?.Length ?? 0) > 0)
                    {
                        _promocode = (value ?? "").Replace(_promocode, string.Empty);
                    }

                    _clear = false;
                }
                else if ((value ?? "").Contains("\n"))
                {
                    _clear = true;
                    PromocodeActivate();
                }
                else
                {
                    _promocode = value;
                }

                OnPropertyChanged();
            }
        }

        public int Points
        {
            get => _points;
            // Any assignment, even one with the same number, resets IsPointsActivated to false.
            // Callers that want points active must therefore set Points before setting the flag.
            set
            {
                if (_points != value)
                {
                    _points = value;
                    OnPropertyChanged();
                }

                IsPointsActivated = false;
            }
        }

        public int Balance
        {
            get => _balance;
            set
            {
                if (_balance != value)
                {
                    _balance = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsPointsActivated
        {
            get => _isPointsActivated;
            set
            {
                if (_isPointsActivated != value)
                {
                    _isPointsActivated = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsPromocodeActivated
        {
            get => _isPromocodeActivated;
            // The order lookup and the clearing below run on every assignment, even when the value
            // did not change. So setting false always removes the promocode data from the order.
            set
            {
                if (_isPromocodeActivated != value)
                {
                    _isPromocodeActivated = value;
                    OnPropertyChanged();
                }

                var order = PluginContext.Operations.GetOrderById(OrderId);
                if (!_isPromocodeActivated)
                {
                    order.ClearPromocodeData(_operationService);
                }
            }
        }

        public Visibility EnabledBonusWriteOff
        {
            get => _enabledBonusWriteOff;
            set
            {
                if (_enabledBonusWriteOff != value)
                {
                    _enabledBonusWriteOff = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Setting this Visible collapses the other tabs. Their setters act only on Visible, so the
        /// collapsing does not recurse back here.
        /// </summary>
        public Visibility GuestInfoVisibility
        {
            get => _guestInfoVisibility;
            set
            {
                if (_guestInfoVisibility != value)
                {
                    _guestInfoVisibility = value;
                    OnPropertyChanged();
                }

                if (_guestInfoVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Private setter that also rebuilds the visible page. It does so even when the index is
        /// unchanged, which the loaders depend on when they swap in a new list and set page 0
        /// again.
        /// </summary>
        public int OrdersHistoryIndexView
        {
            get => _ordersHistoryIndexView;
            private set
            {
                try
                {
                    if (_ordersHistoryIndexView != value)
                    {
                        _ordersHistoryIndexView = value;
                        OnPropertyChanged();
                    }

                    // Slice arithmetic: with 15 items and page 2, index = 14 and countTake =
                    // min(7, 15-14) = 1. With a null list, count is 0, GetRange is skipped and an
                    // empty page results.
                    var index = value * 7;
                    var count = _ordersHistoryList?.Count ?? 0;
                    var countTake = count - index > 7 ? 7 : count - index;

                    var historyList
                        = _ordersHistoryList?.GetRange(index, countTake) ?? Enumerable.Empty<OrderHistory>().ToList();

                    OrdersHistoryView = new ObservableCollection<OrderHistory>(historyList);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
        }

        public Visibility OrdersHistoryVisibility
        {
            get => _ordersHistoryVisibility;
            set
            {
                if (_ordersHistoryVisibility != value)
                {
                    _ordersHistoryVisibility = value;
                    OnPropertyChanged();
                }

                // Same rule as the other tabs: making this one visible collapses the other three.
                if (_ordersHistoryVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        public ObservableCollection<OrderHistory> OrdersHistoryView
        {
            get => _ordersHistoryView;
            // Private, so the page can only change through OrdersHistoryIndexView.
            private set
            {
                if (_ordersHistoryView != value)
                {
                    _ordersHistoryView = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Pages the points history exactly like OrdersHistoryIndexView: 7 items per page, and any
        /// range exception is swallowed with the previous page kept.
        /// </summary>
        public int PointsHistoryIndexView
        {
            get => _pointsHistoryIndexView;
            private set
            {
                try
                {
                    if (_pointsHistoryIndexView != value)
                    {
                        _pointsHistoryIndexView = value;
                        OnPropertyChanged();
                    }

                    var index = value * 7;
                    var count = _pointsHistoryList?.Count ?? 0;
                    var countTake = count - index > 7 ? 7 : count - index;

                    var historyList
                        = _pointsHistoryList?.GetRange(index, countTake)
                          ?? Enumerable.Empty<PointsHistory>().ToList();

                    PointsHistoryView = new ObservableCollection<PointsHistory>(historyList);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
        }

        public Visibility PointsHistoryVisibility
        {
            get => _pointsHistoryVisibility;
            set
            {
                if (_pointsHistoryVisibility != value)
                {
                    _pointsHistoryVisibility = value;
                    OnPropertyChanged();
                }

                if (_pointsHistoryVisibility == Visibility.Visible)
                {
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        public ObservableCollection<PointsHistory> PointsHistoryView
        {
            get => _pointsHistoryView;
            private set
            {
                if (_pointsHistoryView != value)
                {
                    _pointsHistoryView = value;
                    OnPropertyChanged();
                }
            }
        }

        public Visibility PrivilegeVisibility
        {
            get => _privilegeVisibility;
            set
            {
                if (_privilegeVisibility != value)
                {
                    _privilegeVisibility = value;
                    OnPropertyChanged();
                }

                if (_privilegeVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                }
            }
        }

        public ObservableCollection<PrivilegeItem> PrivilegeItemCollection
        {
            get => _privilegeItemCollection;
            private set
            {
                if (_privilegeItemCollection != value)
                {
                    _privilegeItemCollection = value;
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<SubscriptionItem> SubscriptionItemCollection
        {
            get => _subscriptionItemCollection;
            private set
            {
                if (_subscriptionItemCollection != value)
                {
                    _subscriptionItemCollection = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The key for every GetOrderById call and every view navigation in this model.
        /// </summary>
        public Guid OrderId { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves OrderId empty and the view manager, error callback and operation service unset.
        /// </summary>
        public OrderGuestInfoModel()
        {
        }
        
        public OrderGuestInfoModel(
            Guid orderId,
            IViewManager viewManager,
            Action<Exception> onError,
            IOperationService operationService)
        {
            // Assigned outside the lambda because C# forbids assigning a readonly field inside a
            // lambda, even one declared in a constructor.
            _operationService = operationService;
            RunLoadingOperation(() =>
            {
                try
                {
                    OrderId = orderId;
                    _viewManager = viewManager;
                    _onError = onError;
                    PromocodeTitle = CultureHelper.GetCultureString("string_promocode");

                    // Opens the screen on the guest tab; the setter collapses the other three
                    // tabs.
                    GuestInfoVisibility = Visibility.Visible;

                    SetLoadingMessage(CultureHelper.GetCultureString("string_get_guest_data"));

                    var order = PluginContext.Operations.GetOrderById(orderId);

                    // Must come before LoadUserInfo and before the background chain below, since
                    // both read CheckinData.
                    CheckinData = order.GetCheckinData();

                    LoadUserInfo();

                    // Restores a code already stored on the order. If it is blank, setting
                    // IsPromocodeActivated to false also clears the order's promocode data. If a
                    // code is present, its status is checked again without the guest phone.
                    Promocode = order.GetPromocodeData();
                    IsPromocodeActivated = !string.IsNullOrWhiteSpace(Promocode);
                    PromocodeStatus = IsPromocodeActivated
                        ? PromocodeHelper.CheckPromocode(Promocode, null)
                        : PromocodeHelper.PromocodeStatus.Disabled;

                    // Points always start inactive. LoadPointsMax may still set Points to the
                    // maximum, but that does not activate them.
                    IsPointsActivated = false;

                    if (PluginContext.Config.EnabledBonusWriteOff)
                    {
                        SetLoadingMessage(CultureHelper.GetCultureString("string_get_redeemed_points"));
                        // Only this branch computes _pointsMax. With write-off disabled it stays
                        // 0, so PointsActivate would clamp any entry down to 0.
                        LoadPointsMax();
                        EnabledBonusWriteOff = Visibility.Visible;
                    }
                    else
                    {
                        EnabledBonusWriteOff = Visibility.Collapsed;
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the main load returns the user to the action selector view
                    // for the same order. The finally block still clears the loading message.
                    Log.Error(e, e.Message);
                    GoToBack();
                }
                finally
                {
                    ClearLoadingMessage();
                }

                try
                {
                    // Task.Run unwraps LoadUserTags, so favorites start only after the tags
                    // finish. Each later ContinueWith fires when the previous delegate returns its
                    // Task, which for these async loaders happens at their first await. So the
                    // remaining loaders start in this order but their bodies can overlap. Each
                    // loader catches its own errors, and this try only covers starting the chain.
                    Task.Run(LoadUserTags)
                        .ContinueWith(LoadFavoriteProductCollection)
                        .ContinueWith(LoadRecommendationProductCollection)
                        .ContinueWith(LoadBonusProductCollection)
                        .ContinueWith(LoadPersonalActionCollection)
                        .ContinueWith(PrivilegeLoad)
                        .ContinueWith(SubscriptionsLoad)
                        .ContinueWith(LoadOrderHistory)
                        .ContinueWith(LoadPointsHistory);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Loading secondary data failed: {ErrorMessage}", e.Message);
                }
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a preference product to the order. Nothing is added when there is no id or when the
        /// product is restricted by the stop list at its scale's default size. A null product fails
        /// on product.Scale and is only logged.
        /// </summary>
        public void AddProduct(Guid? productId)
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    if (!productId.HasValue)
                        return;

                    var product = PluginContext.Operations.TryGetProductById(productId.Value);
                    if (PluginContext.Operations.IsStopListProductSellingRestricted(product,
                        product.Scale?.DefaultSize))
                    {
                        return;
                    }

                    var order = PluginContext.Operations.GetOrderById(OrderId);
                    order.AddSailPlayPreferenceProduct(productId.Value, _operationService);
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }
            });
        }

        /// <summary>
        /// Returns true only for a product that exists and is active. A missing id, a missing
        /// product or any exception yields false.
        /// </summary>
        public bool CanAddProduct(Guid? productId)
        {
            try
            {
                if (!productId.HasValue)
                    return false;

                var product = PluginContext.Operations.TryGetProductById(productId.Value);
                if (product == null)
                    return false;

                return product.IsActive;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void GoToBack()
        {
            try
            {
                // Rebuilds the action selector with the same order, callbacks and service, so the
                // flow can carry on from there.
                PluginContext.ViewSession.ShowView(() =>
                    ActionSelectorView.Generator(OrderId, _viewManager, _onError, _operationService));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void ToOrder()
        {
            // Invoke runs the close on the window's dispatcher thread; WPF requires this when the
            // call comes from another thread.
            ViewModel.Window.Dispatcher.Invoke(() => { ViewModel.Window.Close(); });
        }

        public void ShowPointsKeyboard()
        {
            try
            {
                // The keyboard is limited to 6 characters and prefilled with the current points.
                // The result goes through the Points setter, so any new entry leaves points
                // deactivated.
                Points = int.Parse(KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_number_of_points_to_be_redeemed"),
                    Points.ToString(),
                    6));
            }
            catch (FormatException)
            {
                // Non-numeric or empty input resets to 0. A null result raises a different
                // exception, which is logged below and also resets to 0.
                Points = 0;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                Points = 0;
            }
        }

        public void ShowPromocodeKeyboard()
        {
            try
            {
                // The keyboard is limited to 12 characters. Its result passes through the
                // Promocode setter, so the newline and clear handling applies to it.
                Promocode = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_promo_code"),
                    Promocode,
                    12);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void PointsActivate()
        {
            RunLoadingOperation(() =>
            {
                // Captured before Points changes, because the Points setter resets
                // IsPointsActivated to false.
                var isPointsActivated = IsPointsActivated;
                if (isPointsActivated)
                {
                    // Deactivating: Points becomes 0, and that 0 is written to the order below.
                    Points = 0;
                }
                else if (Points > _pointsMax)
                {
                    // Activating over the limit shows an error and clamps the value. For example,
                    // with a maximum of 150 and an entry of 200, the order receives 150.
                    PluginContext.Operations.AddErrorMessage(
                        string.Format(
                            CultureHelper.GetCultureString(
                                "string_it_is_not_possible_to_write_off_more_points_for_order"),
                            _pointsMax));

                    Points = _pointsMax;
                }

                // Must come after every Points assignment above; otherwise the Points setter would
                // flip the flag back to false.
                IsPointsActivated = !isPointsActivated;

                var order = PluginContext.Operations.GetOrderById(OrderId);
                order.SetPointsData(Points, _operationService);
            });
        }

        /// <summary>
        /// Resets only the local values. Unlike PointsActivate, it does not write to the order.
        /// </summary>
        public void ClearPoints()
        {
            Points = 0;
            IsPointsActivated = false;
        }

        public void PromocodeActivate()
        {
            RunLoadingOperation(() =>
            {
                var order = PluginContext.Operations.GetOrderById(OrderId);
                if (!IsPromocodeActivated)
                {
                    // Whitespace-only phone values become null before the check, as with the
                    // phoneless check in the constructor.
                    var phoneUser = order.GetCheckinData()?.UserPhone;
                    phoneUser = string.IsNullOrWhiteSpace(phoneUser) ? null : phoneUser;

                    SetLoadingMessage(CultureHelper.GetCultureString("string_request_for_information_by_promo_code"));
                    PromocodeStatus = PromocodeHelper.CheckPromocode(Promocode, phoneUser);
                    // Applied stores the code on the order and opens the success view. Execution
                    // then falls through to set the flag true.
                    if (PromocodeStatus == PromocodeHelper.PromocodeStatus.Applied)
                    {
                        order.SetPromocodeData(Promocode, _operationService);
                        GoToSuccessfulPromocodeView(PromocodeAction.Default);
                    }
                    else if (PromocodeStatus == PromocodeHelper.PromocodeStatus.NotFound ||
                             PromocodeStatus == PromocodeHelper.PromocodeStatus.NotAvailable ||
                             PromocodeStatus == PromocodeHelper.PromocodeStatus.TimeOut)
                    {
                        // NotFound, NotAvailable and TimeOut store the status on the order and
                        // open the error view. The return skips the toggle, so the code stays
                        // inactive. Other statuses fall through to the toggle.
                        order.SetPromocodeStatus(PromocodeStatus, _operationService);
                        GoToErrorPromocodeView(Promocode);
                        return;
                    }
                }

                // When the code was already active, this sets the flag to false, and that setter
                // clears the promocode data on the order.
                IsPromocodeActivated = !IsPromocodeActivated;
            });
        }

        public void GoToSuccessfulPromocodeView(PromocodeAction promocodeAction)
        {
            // Passes OrderGuestInfo as the origin window together with the action that describes
            // what was applied.
            PluginContext.ViewSession.ShowView(() => SuccessfulPromocodView.Generator(
                OrderId, _viewManager,
                _onError, _operationService,
                promocodeAction,
                WindowsParrent.OrderGuestInfo));
        }

        public void GoToErrorPromocodeView(string promocode)
        {
            // Opens the error view for the given code, which may be a raw barcode, with this
            // screen as the origin.
            PluginContext.ViewSession.ShowView(() => ErrorPromocodeView.Generator(
                OrderId, _viewManager,
                _onError, _operationService,
                promocode,
                WindowsParrent.OrderGuestInfo));
        }

        public void RemovePromocode()
        {
            // Deactivating also clears the promocode data on the order.
            if (IsPromocodeActivated)
            {
                IsPromocodeActivated = false;
            }

            PromocodeStatus = PromocodeHelper.PromocodeStatus.Default;
            // Goes through the setter. With _clear unset, an empty string is stored directly. With
            // _clear set, "".Replace(...) also yields "". Either way the stored code ends up
            // empty.
            Promocode = string.Empty;
        }

        public void GuestInfoSelect()
        {
            GuestInfoVisibility = Visibility.Visible;
        }

        /// <summary>
        /// No bounds check here. An out-of-range page is swallowed by the index setter, and the
        /// view keeps its previous page.
        /// </summary>
        public void UpOrdersHistoryIndexView()
        {
            OrdersHistoryIndexView += 1;
        }

        public void DownOrdersHistoryIndexView()
        {
            OrdersHistoryIndexView -= 1;
        }

        public void OrdersHistorySelect()
        {
            OrdersHistoryVisibility = Visibility.Visible;
        }

        public void UpPointsHistoryIndexView()
        {
            PointsHistoryIndexView += 1;
        }

        public void DownPointsHistoryIndexView()
        {
            PointsHistoryIndexView -= 1;
        }

        public void PointsHistorySelect()
        {
            PointsHistoryVisibility = Visibility.Visible;
        }

        public void PrivilegeSelect()
        {
            PrivilegeVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows a single "loading" entry until the real privileges arrive. The unused Task
        /// parameter matches the ContinueWith delegate shape.
        /// </summary>
        private async Task PrivilegeLoad(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    PrivilegeItemCollection = new ObservableCollection<PrivilegeItem>(
                        new List<PrivilegeItem>()
                        {
                            new PrivilegeItem()
                            {
                                Description = CultureHelper.GetCultureString("string_loading")
                            }
                        });

                    // If this throws, the loading placeholder stays visible and the error is only
                    // logged.
                    PrivilegeItemCollection = new ObservableCollection<PrivilegeItem>(CheckinData.GetPrivilege());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load privileges: {ErrorMessage}", e.Message);
                }
            });
        }

        /// <summary>
        /// Same placeholder-then-replace pattern as PrivilegeLoad, applied to subscriptions.
        /// </summary>
        private async Task SubscriptionsLoad(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    SubscriptionItemCollection = new ObservableCollection<SubscriptionItem>(
                        new List<SubscriptionItem>()
                        {
                            new SubscriptionItem()
                            {
                                Description = CultureHelper.GetCultureString("string_loading")
                            }
                        });

                    SubscriptionItemCollection = new ObservableCollection<SubscriptionItem>(CheckinData
                        .GetSubscriptions());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load subscriptions: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadPointsHistory(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // A one-item placeholder list. Setting the index to 0 afterwards renders it as
                    // the first page while the real history loads.
                    _pointsHistoryList = new List<PointsHistory>()
                        {
                            new PointsHistory()
                            {
                                Description = $"                        {CultureHelper.GetCultureString("string_loading")}"
                            }
                        };

                    PointsHistoryIndexView = 0;

                    _pointsHistoryList = CheckinData
                        .GetPointsHistory()
                        .ToList();

                    // Set to 0 again even though the index is already 0. The setter rebuilds the
                    // page on every assignment, so this shows the loaded data and resets paging.
                    PointsHistoryIndexView = 0;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load bonus history: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadOrderHistory(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Same placeholder-then-reload sequence as the points history. On failure, the
                    // placeholder page stays visible.
                    _ordersHistoryList = new List<OrderHistory>()
                        {
                            new OrderHistory()
                            {
                                OrderNum = CultureHelper.GetCultureString("string_loading")
                            }
                        };

                    OrdersHistoryIndexView = 0;

                    _ordersHistoryList = CheckinData
                        .GetOrdersHistory()
                        .ToList();

                    OrdersHistoryIndexView = 0;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load operation history: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadUserTags()
        {
            await Task.Run(() =>
            {
                try
                {
                    Tags = CultureHelper.GetCultureString("string_loading");
                    // Tags are shown one per line. On failure, the "no tags" text replaces the
                    // loading text.
                    Tags = string.Join("\n", CheckinData.GetTags());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get user tags: {ErrorMessage}", e.Message);
                    Tags = CultureHelper.GetCultureString("string_no_tags");
                }
            });
        }

        private void LoadUserInfo()
        {
            try
            {
                Phone = CheckinData.UserPhone;
                // Builds the display name from first and middle name separated by a space. If
                // CheckinData is null, the exception is only logged and the fields stay unset.
                Name = $"{CheckinData.FirstName} {CheckinData.MiddleName}";
                Balance = CheckinData.TotalPoints;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get user information: {ErrorMessage}", e.Message);
            }
        }

        private void LoadPointsMax()
        {
            var order = PluginContext.Operations.GetOrderById(OrderId);
            var calcResponse = order.MarketingActionCalc(_operationService).GetMarketingActionCalcData();

            // A null response, cart or value at any step gives a maximum of 0.
            _pointsMax = calcResponse?.Cart?.TotalDiscountPointsMaxForUser ?? 0;

            // Prefills Points with the maximum when the current value is outside (0, max]. With a
            // maximum of 300, Points 0 becomes 300 while Points 100 stays. The setter leaves
            // points deactivated.
            if (Points > _pointsMax || Points <= 0)
            {
                Points = _pointsMax;
            }
        }

        private async Task LoadFavoriteProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                        return;

                    FavoriteProductCollection = new ObservableCollection<Product>(CheckinData.GetFavoriteProducts());
                }
                catch (InvalidOperationException)
                {
                    // InvalidOperationException gives an empty list, which the setter pads to 3
                    // placeholders. Other exceptions leave the previous collection in place.
                    FavoriteProductCollection = new ObservableCollection<Product>();
                    Log.Information("Failed to get favorite dish collection. Value will be set to empty.");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get favorite dish collection: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadRecommendationProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                        return;

                    RecommendationProductCollection =
                        new ObservableCollection<Product>(CheckinData.GetRecommendationProducts());
                }
                catch (InvalidOperationException)
                {
                    // Same fallback as favorites: InvalidOperationException means 3 placeholders;
                    // any other error keeps the old value.
                    RecommendationProductCollection = new ObservableCollection<Product>();
                    Log.Information("Failed to get recommendation dish collection. Value will be set to empty.");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get recommendation dish collection: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadBonusProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                        return;

                    BonusProductCollection = new ObservableCollection<Product>(CheckinData.GetBonusProducts());
                }
                catch (InvalidOperationException)
                {
                    BonusProductCollection = new ObservableCollection<Product>();
                    Log.Information("Failed to get bonus dish collection. Value will be set to empty.");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get bonus dish collection: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadPersonalActionCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // This loader has no InvalidOperationException branch, so every failure leaves
                    // the previous actions unchanged.
                    if (CheckinData == null)
                        return;

                    PersonalActionCollection = new ObservableCollection<MarketingAction>(CheckinData
                        .GetPersonalActions());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get PersonalAction dish collection: {ErrorMessage}", e.Message);
                }
            });
        }

        private ObservableCollection<Product> GetValideFavoriteProductCollection(
            ObservableCollection<Product> collection)
        {
            // Fixes the favorites at exactly 3 entries, using products with a null Name as filler.
            return GetValideCollection(collection, 3, () => new Product
            {
                Name = null
            });
        }

        private ObservableCollection<Product> GetValideRecommendationProductCollection(
            ObservableCollection<Product> collection)
        {
            return GetValideCollection(collection, 3, () => new Product
            {
                Name = null
            });
        }

        private ObservableCollection<MarketingAction> GetValidePersonalActionCollection(
            ObservableCollection<MarketingAction> collection)
        {
            return GetValideCollection(collection, 3,
                () => new MarketingAction
                {
                    Description = null
                });
        }

        /// <summary>
        /// Returns a new collection of exactly maxCount items. With maxCount 3: null gives 3
        /// fillers, 1 item gives that item plus 2 fillers, and 5 items give the first 3. If
        /// building fails, the result is an empty collection.
        /// </summary>
        private ObservableCollection<T> GetValideCollection<T>(
            ObservableCollection<T> collection,
            int maxCount,
            Func<T> emtpyItemGenerator)
        {
            try
            {
                collection = collection ?? new ObservableCollection<T>();
                if (collection.Count < maxCount)
                {
                    var collectionList = new ObservableCollection<T>(collection);

                    // The bound uses the source count, which does not change, rather than
                    // collectionList.Count, which grows. So exactly maxCount minus the source
                    // count fillers are added.
                    for (var i = 0; i < maxCount - collection.Count; i++)
                    {
                        collectionList.Add(emtpyItemGenerator());
                    }

                    return collectionList;
                }

                return new ObservableCollection<T>(collection.Take(maxCount));
            }
            catch (Exception e)
            {
                Log.Error(
                    e,
                    "An error occurred while generating the correct collection for preferences: {Error Message}",
                    e.Message);

                return new ObservableCollection<T>();
            }
        }

        private void CheckOrderMtsCacheback(Resto.Front.Api.Data.Orders.IOrder order)
        {
            // Reads the cashback gift and the code that the cashback barcode handler stored on the
            // order.
            var giftId = order.GetCashbackGiftId();
            var promocode = order.GetPromocodeData();

            // Three outcomes: a missing or inactive gift product gives MtsCashBackNotAvailable; a
            // code that does not check as Applied gives MtsCashBackNotFound; otherwise the success
            // view opens with the cashback action.
            if (giftId.HasValue)
            {
                var product = PluginContext.Operations.TryGetProductById(giftId.Value);
                if (product == null || !product.IsActive)
                {
                    PromocodeStatus = PromocodeHelper.PromocodeStatus.MtsCashBackNotAvailable;
                    order.SetPromocodeStatus(PromocodeStatus, null);
                    GoToErrorPromocodeView(promocode);
                }
                else if (PromocodeHelper.CheckPromocode(promocode, null) != PromocodeHelper.PromocodeStatus.Applied)
                {
                    PromocodeStatus = PromocodeHelper.PromocodeStatus.MtsCashBackNotFound;
                    order.SetPromocodeStatus(PromocodeStatus, null);
                    GoToErrorPromocodeView(promocode);
                }
                else
                {
                    GoToSuccessfulPromocodeView(PromocodeAction.MtsCashBack);
                }

                // Runs after every branch, so the local code is cleared and the status shows
                // Disabled whatever the outcome.
                Promocode = "";
                PromocodeStatus = PromocodeHelper.PromocodeStatus.Disabled;
            }
        }

        public void OnBarcodeScanned(string barcode)
        {
            RunLoadingOperation(() =>
            {
                try
                {
                    var order = PluginContext.Operations.GetOrderById(OrderId);
                    // Validators are tried in order: quick check-in, bonus link, cashback barcode.
                    // Anything else is treated as a plain promocode.
                    if (new QuickCheckinValidator().Validate(barcode).IsValid)
                    {
                        var quickCheckin = QuickCheckinHelper.ConvertFromBarcode(barcode);
                        // A quick check-in that carries a promocode but no guest is handled like
                        // typed input: the old code is removed, then the new one is checked.
                        if (QuickCheckinHelper.HasPromocode(quickCheckin) &&
                            !QuickCheckinHelper.HasGuest(quickCheckin))
                        {
                            // Deactivating first makes PromocodeActivate run the check instead of
                            // toggling an active code off.
                            RemovePromocode();
                            Promocode = quickCheckin.Promocode;
                            PromocodeActivate();
                            return;
                        }

                        // Other quick check-ins are handed to the helper, and this returns early,
                        // skipping the command refresh at the end.
                        QuickCheckinHelper.ScanAndNavigate(barcode, order, _operationService, _viewManager);
                        return;
                    }
                    else if (new BonusLinkValidator().Validate(barcode).IsValid)
                    {
                        var promocodeStatus =
                            BarcodeScannedHelper.OnBonusLinkScanned(barcode, order, _operationService, _viewManager);

                        // On success, the local code is cleared and shown as Disabled, and the
                        // premium success view opens. Any other status is stored on the order and
                        // shown with the raw barcode.
                        if (promocodeStatus == PromocodeHelper.PromocodeStatus.Applied)
                        {
                            RemovePromocode();
                            PromocodeStatus = PromocodeHelper.PromocodeStatus.Disabled;
                            GoToSuccessfulPromocodeView(PromocodeAction.MtsPremium);
                        }
                        else
                        {
                            PromocodeStatus = promocodeStatus;
                            order.SetPromocodeStatus(PromocodeStatus, null);
                            GoToErrorPromocodeView(barcode);
                        }
                    }
                    else if (new CashbackBarcodeValidator().Validate(barcode).IsValid)
                    {
                        // When the handler accepts the barcode, the gift and code it stored on the
                        // order are checked. A rejection is reported as cashback not found.
                        if (BarcodeScannedHelper.OnCashbackBarcodeScanned(barcode, order, _operationService,
                            _viewManager, WindowsParrent.OrderGuestInfo))
                        {
                            CheckOrderMtsCacheback(order);
                        }
                        else
                        {
                            PromocodeStatus = PromocodeHelper.PromocodeStatus.MtsCashBackNotFound;
                            order.SetPromocodeStatus(PromocodeStatus, null);
                            GoToErrorPromocodeView(barcode);
                        }
                    }
                    else
                    {
                        // Fallback path: the scanned text is treated as a promocode. Removing the
                        // old code first makes activation run the check rather than deactivate.
                        RemovePromocode();
                        Promocode = barcode;
                        PromocodeActivate();
                    }

                    // Refreshes the continue button's enabled state on the window's thread. The
                    // cast assumes the current window is a UsePromocodeView; any other window
                    // makes the cast throw, and the catch below logs it.
                    ViewModel.Window.Dispatcher.Invoke(() =>
                    {
                        ((RelayCommand) ((UsePromocodeView) ViewModel.Window).ContinueButton.Command)
                            .RaiseCanExecuteChanged();
                    });
                }
                catch (Exception e)
                {
                    Log.Error(e, "An attempt to process the scanned value failed with an error: {ErrorMessage}",
                        e.Message);
                }
            });
        }
        #endregion
    }
}
