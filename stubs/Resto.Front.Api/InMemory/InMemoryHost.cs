// Stand-in for iikoFront itself: an in-memory host that implements the operation service and plays host events for the example host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class InMemoryHost : IOperationService, IPluginIntegrationService
    {
        readonly string _configsDirectoryPath;
        readonly Dictionary<string, IPaymentProcessor> _paymentProcessors = new Dictionary<string, IPaymentProcessor>();
        readonly List<IChequeTaskProcessor> _chequeTaskProcessors = new List<IChequeTaskProcessor>();
        readonly List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> _menuButtons = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();
        readonly List<(string Caption, Action<(IOrder, IOperationService, IViewManager)> Callback)> _orderButtons = new List<(string, Action<(IOrder, IOperationService, IViewManager)>)>();
        readonly List<(string Kind, string Source, string Text)> _messages = new List<(string, string, string)>();
        readonly IReceiptPrinter _printer = new ReceiptPrinter();
        readonly IPointOfSale _pointOfSale = new PointOfSale();
        int _lastOrderNumber;

        public InMemoryHost(string configsDirectoryPath)
        {
            _configsDirectoryPath = Directory.CreateDirectory(configsDirectoryPath).FullName;
            PluginContext.Operations = this;
            PluginContext.Notifications = Notifications;
            PluginContext.Log = Log;
            PluginContext.Integration = this;
            PluginContext.Licensing = new LicensingService();
        }

        public InMemoryNotificationService Notifications { get; } = new InMemoryNotificationService();
        public InMemoryViewManager ViewManager { get; } = new InMemoryViewManager();
        public InMemoryLog Log { get; } = new InMemoryLog();
        public Restaurant Restaurant { get; } = new Restaurant { Name = "Restaurant", Address = "1 Main Street" };
        public Terminal Terminal { get; } = new Terminal { Name = "Terminal" };
        public TerminalsGroup TerminalsGroup { get; } = new TerminalsGroup { Name = "Terminals group" };
        public HostTerminalSettings Settings { get; } = new HostTerminalSettings { UICulture = CultureInfo.CurrentUICulture };
        public string ApplicationVersion { get; set; } = typeof(InMemoryHost).Assembly.GetName().Version.ToString();
        public List<User> Users { get; } = new List<User>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<ProductGroup> ProductGroups { get; } = new List<ProductGroup>();
        public List<Product> Products { get; } = new List<Product>();
        public List<Client> Clients { get; } = new List<Client>();
        public List<Order> Orders { get; } = new List<Order>();
        public User CurrentUser { get; set; }
        public IScreen CurrentScreen { get; private set; } = new UnknownScreen();
        public bool IsCafeSessionOpen { get; private set; }
        public IReadOnlyList<(string Kind, string Source, string Text)> Messages { get { lock (_messages) return _messages.ToArray(); } }
        public IReadOnlyList<string> PaymentSystemKeys { get { lock (_paymentProcessors) return _paymentProcessors.Keys.ToArray(); } }
        public IReadOnlyList<IChequeTaskProcessor> ChequeTaskProcessors { get { lock (_chequeTaskProcessors) return _chequeTaskProcessors.ToArray(); } }
        public IReadOnlyList<string> PluginsMenuButtons { get { lock (_menuButtons) return _menuButtons.Select(b => b.Caption).ToArray(); } }
        public IReadOnlyList<string> OrderEditScreenButtons { get { lock (_orderButtons) return _orderButtons.Select(b => b.Caption).ToArray(); } }

        // Catalogue set-up.
        public Role AddRole(string name, params string[] permissions)
        {
            var role = new Role { Name = name };
            role.Permissions.AddRange(permissions);
            return role;
        }

        public User AddUser(string name, string pin, string code = null, params Role[] roles)
        {
            var user = new User { Name = name, Pin = pin, Code = code };
            user.Roles.AddRange(roles);
            Users.Add(user);
            CurrentUser ??= user;
            return user;
        }

        public PaymentType AddPaymentType(string name, PaymentTypeKind kind, string paymentSystemKey = null)
        {
            var type = new PaymentType { Name = name, Kind = kind, PaymentSystemKey = paymentSystemKey };
            PaymentTypes.Add(type);
            return type;
        }

        public Product AddProduct(string name, string number, decimal price)
        {
            var product = new Product { Name = name, Number = number, Price = price };
            Products.Add(product);
            return product;
        }

        public Client AddClient(string name, string cardNumber, params string[] phones)
        {
            var client = new Client { Name = name, CardNumber = cardNumber };
            client.PhoneList.AddRange(phones.Select(p => new Phone { Value = p }));
            lock (Clients) Clients.Add(client);
            return client;
        }

        // Orders.
        public Order CreateOrder(User waiter = null) => NewOrder(new Order(), waiter, OrderServiceType.Common);

        public DeliveryOrder CreateDeliveryOrder(string originName, Client client, OrderServiceType type = OrderServiceType.DeliveryByCourier)
            => NewOrder(new DeliveryOrder { OriginName = originName, Client = client }, null, type);

        T NewOrder<T>(T order, User waiter, OrderServiceType type) where T : Order
        {
            lock (Orders)
            {
                order.Number = ++_lastOrderNumber;
                Orders.Add(order);
            }
            order.Waiter = waiter ?? CurrentUser;
            ((OrderType)order.OrderType).OrderServiceType = type;
            order.GuestList.Add(new Guest { Name = "Guest 1" });
            Changed(order, EntityEventType.Created);
            return order;
        }

        public OrderProductItem AddItem(Order order, Product product, decimal amount = 1, string comment = null)
        {
            var item = new OrderProductItem { Product = product, Amount = amount, Price = product.Price, CommentText = comment, Guest = order.GuestList.FirstOrDefault() };
            lock (order) order.ItemList.Add(item);
            Changed(order);
            return item;
        }

        public PaymentItem AddPayment(Order order, PaymentType type, decimal sum, string customData = null)
        {
            var item = new PaymentItem { Type = type, Sum = sum, IsExternal = ProcessorOf(type) != null, IsProcessed = true, AdditionalData = new ExternalPaymentItemAdditionalData { CustomData = customData } };
            lock (order) order.PaymentList.Add(item);
            Changed(order);
            return item;
        }

        public void Changed(Order order, EntityEventType eventType = EntityEventType.Updated)
        {
            Notifications.OrderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order, eventType));
            if (order is DeliveryOrder delivery)
                Notifications.DeliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(delivery, eventType));
        }

        // Host events.
        public bool PressPluginsMenuButton(string caption)
        {
            Action<(IViewManager, IReceiptPrinter)> callback;
            lock (_menuButtons) callback = _menuButtons.FirstOrDefault(b => b.Caption == caption).Callback;
            callback?.Invoke((ViewManager, _printer));
            return callback != null;
        }

        public bool PressOrderEditScreenButton(string caption, Order order)
        {
            Action<(IOrder, IOperationService, IViewManager)> callback;
            lock (_orderButtons) callback = _orderButtons.FirstOrDefault(b => b.Caption == caption).Callback;
            callback?.Invoke((order, this, ViewManager));
            return callback != null;
        }

        public void ChangeScreen(IScreen screen)
        {
            CurrentScreen = screen;
            Notifications.ScreenChanged.OnNext(screen);
        }

        public void OpenOrderEditScreen(Order order) => ChangeScreen(new OrderEditScreen(order));

        public bool NavigateToPaymentScreen(Order order)
        {
            try
            {
                Notifications.NavigatingToPaymentScreen.OnNext((order, _pointOfSale, this, ViewManager, new NavigatingToPaymentScreenContext()));
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            var screen = new PaymentScreen(order.Id);
            ChangeScreen(screen);
            Notifications.PaymentScreenUpdated.OnNext((screen, ViewManager));
            return true;
        }

        public bool ScanBarcode(string barcode, Order order) => Notifications.OrderEditBarcodeScanned.Raise((barcode, order, this, ViewManager));

        // A failed pay leaves the order as it was: the item it added is deleted.
        public bool Pay(Order order, PaymentType type, decimal sum)
        {
            var processor = type == null ? null : ProcessorOf(type);
            PaymentItem added = null;
            try
            {
                processor?.CollectData(order.Id, type.Id, CurrentUser, _printer, ViewManager, new PaymentDataContext(null));
                if (order.PaidSum + sum < order.ResultSum)
                    throw new PaymentActionFailedException($"Not enough to pay order {order.Number}: {order.PaidSum + sum} of {order.ResultSum}");
                if (type != null)
                {
                    added = new PaymentItem { Type = type, Sum = sum, IsExternal = processor != null, IsProcessed = processor == null };
                    lock (order) order.PaymentList.Add(added);
                    processor?.OnPaymentAdded(order, added, CurrentUser, this, _printer, ViewManager, new PaymentDataContext(null));
                }
                PaymentItem[] payments;
                lock (order) payments = order.PaymentList.Where(p => !p.IsProcessed).ToArray();
                foreach (var item in payments)
                {
                    item.TransactionId = Guid.NewGuid();
                    ProcessorOf(item.Type)?.Pay(item.Sum, order, item, item.TransactionId, _pointOfSale, CurrentUser, this, _printer, ViewManager, new PaymentDataContext(item.CustomData));
                    item.IsProcessed = true;
                }
            }
            catch (Exception e)
            {
                if (added != null)
                {
                    processor?.OnPaymentDeleting(order, added, CurrentUser, this, _printer, ViewManager, new PaymentDataContext(added.CustomData));
                    lock (order) order.PaymentList.Remove(added);
                }
                ViewManager.ShowErrorPopup(e.Message);
                return false;
            }
            order.Cashier = CurrentUser;
            order.Status = OrderStatus.Paid;
            Changed(order);
            order.Status = OrderStatus.Closed;
            order.CloseTime = DateTime.Now;
            Changed(order);
            return true;
        }

        public bool Storno(Order order)
        {
            try
            {
                PaymentItem[] payments;
                lock (order) payments = order.PaymentList.Where(p => p.IsExternal && p.IsProcessed).ToArray();
                foreach (var item in payments)
                    ProcessorOf(item.Type)?.ReturnPayment(item.Sum, order.Id, item.Type.Id, item.TransactionId, _pointOfSale, CurrentUser, _printer, ViewManager, new PaymentDataContext(item.CustomData));
            }
            catch (Exception e)
            {
                ViewManager.ShowErrorPopup(e.Message);
                return false;
            }
            Notifications.OrderStorned.OnNext((order, Guid.NewGuid(), CurrentUser));
            return true;
        }

        public void OpenCafeSession()
        {
            IsCafeSessionOpen = true;
            Notifications.CafeSessionOpening.OnNext((_printer, ViewManager));
        }

        public void CloseCafeSession()
        {
            Notifications.CafeSessionClosing.OnNext((_printer, ViewManager));
            IsCafeSessionOpen = false;
        }

        public void OpenPersonalSession(User user) => SetPersonalSession(user, true);
        public void ClosePersonalSession(User user) => SetPersonalSession(user, false);

        void SetPersonalSession(IUser user, bool open)
        {
            ((User)user).IsSessionOpen = open;
            Notifications.UserSessionChanged.OnNext(new[] { user });
        }

        public void ChangeCulture(CultureInfo culture)
        {
            var old = Settings.UICulture;
            Settings.UICulture = culture;
            Notifications.CurrentCultureChanged.OnNext((old, culture));
        }

        public IReadOnlyList<BeforeDoCheckActionResult> RunChequeTaskProcessors(Order order)
            => ChequeTaskProcessors.Select(p => p.BeforeDoCheckAction(new ChequeTask { OrderId = order.Id }, new CashRegister(), new CashRegisterChequeExtensions(), ViewManager)).ToArray();

        IPaymentProcessor ProcessorOf(IPaymentType type)
        {
            var key = (type as PaymentType)?.PaymentSystemKey;
            lock (_paymentProcessors) return key != null && _paymentProcessors.TryGetValue(key, out var processor) ? processor : null;
        }

        IDisposable Register<T>(List<T> list, T value)
        {
            lock (list) list.Add(value);
            return Disposable.Create(() => { lock (list) list.Remove(value); });
        }

        // IOperationService.
        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentOperations = true)
        {
            var key = paymentProcessor.PaymentSystemKey;
            lock (_paymentProcessors) _paymentProcessors.Add(key, paymentProcessor);
            return Disposable.Create(() => { lock (_paymentProcessors) _paymentProcessors.Remove(key); });
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => Register(_chequeTaskProcessors, chequeTaskProcessor);

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback)
            => Register(_menuButtons, (caption, (Action<(IViewManager, IReceiptPrinter)>)callback));

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback)
            => Register(_orderButtons, (caption, (Action<(IOrder, IOperationService, IViewManager)>)callback));

        void AddMessage(string kind, string message, string source) { lock (_messages) _messages.Add((kind, source, message)); }
        /// <summary>
        /// The message is only added to Messages, and the timeout is ignored; iikoFront itself
        /// shows error, notification and warning messages on the terminal screen.
        /// </summary>
        public void AddErrorMessage(string message, string source, TimeSpan? timeout) => AddMessage("Error", message, source);
        public void AddNotificationMessage(string message, string source, TimeSpan? timeout) => AddMessage("Notification", message, source);
        public void AddWarningMessage(string message, string source, TimeSpan? timeout) => AddMessage("Warning", message, source);

        public ICredentials AuthenticateByPin(string pinCode)
        {
            var user = Users.FirstOrDefault(u => u.Pin == pinCode);
            return user == null ? null : new Credentials(user);
        }

        public IUser GetCurrentUser() => CurrentUser;
        /// <summary>
        /// This stub ignores includeDeleted and returns every user in Users, whereas iikoFront
        /// leaves deleted users out unless includeDeleted is true.
        /// </summary>
        public IReadOnlyList<IUser> GetUsers(bool includeDeleted = false) => Users.ToArray();
        public IReadOnlyList<IRole> GetUserRoles(IUser user) => ((User)user).Roles.ToArray();
        public void OpenPersonalSession(ICredentials credentials, IRole role, IUser user) => SetPersonalSession(user, true);
        public bool IsAllCafeSessionsClosed() => !IsCafeSessionOpen;
        public IRestaurant GetHostRestaurant() => Restaurant;
        public ITerminal GetHostTerminal() => Terminal;
        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;
        public IHostTerminalSettings GetHostTerminalSettings() => Settings;

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeClosed = false)
        {
            lock (Orders)
                return Orders.Where(o => (includeDeleted || o.Status != OrderStatus.Deleted) && (includeClosed || o.Status != OrderStatus.Closed)).ToArray();
        }

        public IOrder TryGetOrderById(Guid orderId) { lock (Orders) return Orders.FirstOrDefault(o => o.Id == orderId); }
        public IOrder GetOrderById(Guid orderId) => TryGetOrderById(orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found");
        public IDeliveryOrder GetDeliveryOrderById(Guid orderId) => TryGetOrderById(orderId) as IDeliveryOrder ?? throw new EntityNotFoundException($"Delivery order {orderId} not found");

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            var o = (Order)order;
            lock (o) return o.ExternalData.TryGetValue(key, out var data) ? data.Value : null;
        }

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> action)
        {
            if (!(CurrentScreen is IOrderEditScreen screen))
                throw new NotSupportedException("No order is being edited now");
            action((screen.Order, this, ViewManager));
        }

        public IEditSession CreateEditSession() => new InMemoryEditSession(this);

        /// <summary>
        /// The credentials are ignored here, so any edit session is applied; iikoFront checks that
        /// the user behind the credentials has the permissions the changes need.
        /// </summary>
        public ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            foreach (var order in ((InMemoryEditSession)editSession).Apply())
                Changed(order);
            return new SubmittedEntities();
        }

        public void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            var session = CreateEditSession();
            session.DeleteExternalPaymentItem(paymentItem, order);
            SubmitChanges(session, credentials);
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes.ToArray();
        public IPaymentType GetPaymentTypeById(Guid paymentTypeId) => PaymentTypes.FirstOrDefault(t => t.Id == paymentTypeId) ?? throw new EntityNotFoundException($"Payment type {paymentTypeId} not found");
        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).PaymentSystemKey ?? string.Empty;
        public IReadOnlyList<IProduct> GetAllProducts() => Products.ToArray();
        public IProduct TryGetProductById(Guid productId) => Products.FirstOrDefault(p => p.Id == productId);
        public IProduct GetProductById(Guid productId) => TryGetProductById(productId) ?? throw new EntityNotFoundException($"Product {productId} not found");
        public IProductGroup GetProductGroupById(Guid productGroupId) => ProductGroups.FirstOrDefault(g => g.Id == productGroupId) ?? throw new EntityNotFoundException($"Product group {productGroupId} not found");
        public IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product) => ((Product)product).GroupModifiers.ToArray();
        public bool IsStopListProductSellingRestricted(IProduct product, IProductSize productSize) => ((Product)product).InStopList;
        public IClient TryGetClientById(Guid clientId) { lock (Clients) return Clients.FirstOrDefault(c => c.Id == clientId); }

        /// <summary>
        /// The searchType and fields arguments are ignored in this stub, which matches only clients
        /// with a phone number starting with the text; iikoFront searches the client fields and
        /// match type that are asked for.
        /// </summary>
        public IReadOnlyList<IClient> SearchClients(string text, ICredentials credentials, SearchType searchType, ClientFields fields)
        {
            lock (Clients) return Clients.Where(c => c.PhoneList.Any(p => p.Value?.StartsWith(text) == true)).ToArray();
        }

        public void RemoveOrderClient(IOrder order, IClient client, ICredentials credentials)
        {
            var o = (Order)order;
            lock (o) o.CustomerIdList.Remove(client.Id);
            Changed(o);
        }

        // IPluginIntegrationService.
        public string GetConfigsDirectoryPath() => _configsDirectoryPath;
        public string GetApplicationVersion() => ApplicationVersion;
    }
}
