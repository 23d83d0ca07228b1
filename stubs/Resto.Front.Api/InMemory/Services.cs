// Stand-in for iikoFront's notifications, popups, log and edit sessions, kept in memory for the example host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class HandledSubject<T> : IHandledObservable<T>
    {
        readonly List<Func<T, bool>> _handlers = new List<Func<T, bool>>();

        public IDisposable Subscribe(Func<T, bool> handler)
        {
            lock (_handlers) _handlers.Add(handler);
            return System.Reactive.Disposables.Disposable.Create(() => { lock (_handlers) _handlers.Remove(handler); });
        }

        public bool Raise(T value)
        {
            Func<T, bool>[] handlers;
            lock (_handlers) handlers = _handlers.ToArray();
            return handlers.Any(h => h(value));
        }
    }

    public class InMemoryNotificationService : INotificationService
    {
        public Subject<EntityChangedEventArgs<IOrder>> OrderChanged { get; } = new Subject<EntityChangedEventArgs<IOrder>>();
        public Subject<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; } = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        public Subject<(IPaymentScreen screen, IViewManager viewManager)> PaymentScreenUpdated { get; } = new Subject<(IPaymentScreen, IViewManager)>();
        public Subject<(IOrder order, Guid stornoId, IUser user)> OrderStorned { get; } = new Subject<(IOrder, Guid, IUser)>();
        public Subject<(CultureInfo oldCulture, CultureInfo newCulture)> CurrentCultureChanged { get; } = new Subject<(CultureInfo, CultureInfo)>();
        public Subject<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; } = new Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        public Subject<IScreen> ScreenChanged { get; } = new Subject<IScreen>();
        public HandledSubject<(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager)> OrderEditBarcodeScanned { get; } = new HandledSubject<(string, IOrder, IOperationService, IViewManager)>();
        public Subject<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionOpening { get; } = new Subject<(IReceiptPrinter, IViewManager)>();
        public Subject<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionClosing { get; } = new Subject<(IReceiptPrinter, IViewManager)>();
        public Subject<IReadOnlyList<IUser>> UserSessionChanged { get; } = new Subject<IReadOnlyList<IUser>>();

        IObservable<EntityChangedEventArgs<IOrder>> INotificationService.OrderChanged => OrderChanged;
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> INotificationService.DeliveryOrderChanged => DeliveryOrderChanged;
        IObservable<(IPaymentScreen screen, IViewManager viewManager)> INotificationService.PaymentScreenUpdated => PaymentScreenUpdated;
        IObservable<(IOrder order, Guid stornoId, IUser user)> INotificationService.OrderStorned => OrderStorned;
        IObservable<(CultureInfo oldCulture, CultureInfo newCulture)> INotificationService.CurrentCultureChanged => CurrentCultureChanged;
        IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> INotificationService.NavigatingToPaymentScreen => NavigatingToPaymentScreen;
        IObservable<IScreen> INotificationService.ScreenChanged => ScreenChanged;
        IHandledObservable<(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager)> INotificationService.OrderEditBarcodeScanned => OrderEditBarcodeScanned;
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> INotificationService.CafeSessionOpening => CafeSessionOpening;
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> INotificationService.CafeSessionClosing => CafeSessionClosing;
        IObservable<IReadOnlyList<IUser>> INotificationService.UserSessionChanged => UserSessionChanged;
    }

    public class InMemoryViewManager : IViewManager
    {
        readonly Queue<bool> _yesNo = new Queue<bool>();
        readonly Queue<User> _users = new Queue<User>();
        readonly List<(string Kind, string Title, string Text)> _popups = new List<(string, string, string)>();

        public IReadOnlyList<(string Kind, string Title, string Text)> Popups { get { lock (_popups) return _popups.ToArray(); } }
        public void QueueYesNo(bool answer) { lock (_popups) _yesNo.Enqueue(answer); }
        public void QueueUser(User user) { lock (_popups) _users.Enqueue(user); }

        T Show<T>(string kind, string title, string text, Queue<T> answers)
        {
            lock (_popups)
            {
                _popups.Add((kind, title, text));
                return answers != null && answers.Count > 0 ? answers.Dequeue() : default;
            }
        }

        /// <summary>
        /// This stub asks nobody: it returns the next answer queued with QueueYesNo, or false when
        /// none is queued. iikoFront instead waits for the user to choose.
        /// </summary>
        public bool ShowYesNoPopup(string title, string text) => Show("YesNo", title, text, _yesNo);
        public void ShowOkPopup(string title, string text) => Show<bool>("Ok", title, text, null);
        public void ShowErrorPopup(string text) => Show<bool>("Error", null, text, null);

        // The keyboard is closed without text.
        public string ShowKeyboard(string title, string initialText, bool isMultiline, int maxLength, bool capitalize, bool isPassword)
            => Show<string>("Keyboard", title, initialText, null);

        /// <summary>
        /// alwaysAsk is ignored, and the user comes from QueueUser rather than from someone at the
        /// terminal. The stub gives null when no user is queued or when the queued user lacks the
        /// permission.
        /// </summary>
        public IUser ShowCheckPermissionPopup(string permissionCode, bool alwaysAsk, string message = null)
        {
            var user = Show("CheckPermission", permissionCode, message, _users);
            return user != null && user.HasPermission(permissionCode) ? user : null;
        }
    }

    public class InMemoryLog : ILog
    {
        readonly List<string> _lines = new List<string>();
        public IReadOnlyList<string> Lines { get { lock (_lines) return _lines.ToArray(); } }

        void Write(string line)
        {
            lock (_lines) _lines.Add(line);
        }

        public void Info(string message) => Write("INFO " + message);
        public void Error(string message, Exception exception) => Write($"ERROR {message}: {exception?.Message}");

        public void InfoFormat(string format, params object[] args)
        {
            try { Write("INFO " + string.Format(format, args)); }
            catch (FormatException) { Write("INFO " + format); }
        }
    }

    public class InMemoryEditSession : IEditSession
    {
        readonly InMemoryHost _host;
        readonly List<(Order Order, Action Apply)> _changes = new List<(Order, Action)>();

        public InMemoryEditSession(InMemoryHost host) { _host = host; }

        public bool HasChanges => _changes.Count > 0;

        Order Change(IOrderStub order, Action<Order> apply, bool allowClosed = false)
        {
            var o = (Order)order;
            if (!allowClosed && o.Status == OrderStatus.Closed)
                throw new ConstraintViolationException($"Order {o.Number} is closed");
            _changes.Add((o, () => { lock (o) apply(o); }));
            return o;
        }

        internal IReadOnlyList<Order> Apply()
        {
            foreach (var change in _changes) change.Apply();
            var orders = _changes.Where(c => c.Order != null).Select(c => c.Order).Distinct().ToList();
            _changes.Clear();
            return orders;
        }

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItem guest, IProductSize productSize)
            => AddOrderProductItem(Guid.NewGuid(), amount, product, order, guest, productSize, OrderItemCourse.Unknown, null);

        public INewOrderProductItemStub AddOrderProductItem(Guid id, decimal amount, IProduct product, IOrderStub order, IOrderGuestItem guest, IProductSize productSize, OrderItemCourse course, decimal? price)
        {
            var item = new OrderProductItem { Id = id, Product = product, Amount = amount, Price = price ?? product.Price, Guest = guest };
            Change(order, o => o.ItemList.Add(item));
            return item;
        }

        public void AddOrderModifierItem(int amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderProductItemStub productItem, IProductSize productSize, decimal? price)
            => Change(order, o => ((OrderProductItem)productItem).ModifierList.Add(new OrderModifierItem { Product = modifier, Amount = amount, Price = price ?? modifier.Price }));

        public void ChangeOrderItemComment(string comment, IOrderStub order, IOrderCookingItem item)
        {
            if (item.Status != OrderItemStatus.Added)
                throw new ConstraintViolationException("The comment of a printed item can't be changed");
            Change(order, o => ((OrderProductItem)item).CommentText = comment);
        }

        public void DeleteOrderItemComment(IOrderStub order, IOrderCookingItem item) => ChangeOrderItemComment(null, order, item);

        public void DeletePrintedOrderItemComment(IOrderStub order, IOrderCookingItem item) => Change(order, o => ((OrderProductItem)item).CommentText = null);

        public IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData, IPaymentItem replacedItem, IPaymentType paymentType, IOrderStub order, IUser cashier = null)
        {
            var item = new PaymentItem { Type = paymentType, Sum = sum, IsExternal = true, IsProcessed = isProcessed, AdditionalData = additionalData };
            Change(order, o => o.PaymentList.Add(item));
            return item;
        }

        public void ChangePaymentItemSum(decimal sum, decimal tipsSum, decimal chequeSum, IPaymentItem paymentItem, IOrderStub order)
            => Change(order, o => ((PaymentItem)paymentItem).Sum = sum);

        public void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrderStub order)
        {
            if (paymentItem is PaymentItem item && (item.IsProcessed || item.TransactionId != Guid.Empty))
                throw new ConstraintViolationException("A payment item that is processed or being processed can't be deleted");
            Change(order, o => o.PaymentList.RemoveAll(p => p.Id == paymentItem.Id));
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order)
            => Change(order, o => o.ExternalData[key] = (value, isPublic), true);

        public void CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated)
        {
            var client = new Client { Id = id, Name = name, CardNumber = cardNumber };
            client.PhoneList.AddRange(phones.Select(p => new Phone { Value = p.PhoneValue }));
            _changes.Add((null, () => { lock (_host.Clients) _host.Clients.Add(client); }));
        }
    }
}
