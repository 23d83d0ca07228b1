// Stand-in for iikoFront's Resto.Front.Api (the POS host's API), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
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
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
        public static ILicensingService Licensing { get; set; }
    }

    public interface IFrontPlugin : IDisposable { }
    public interface ILicensingService { }
    public interface IReceiptPrinter { }
    public interface ISubmittedEntities { }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Error(string message, Exception exception);
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetApplicationVersion();
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
        IObservable<(IPaymentScreen screen, IViewManager viewManager)> PaymentScreenUpdated { get; }
        IObservable<(IOrder order, Guid stornoId, IUser user)> OrderStorned { get; }
        IObservable<(CultureInfo oldCulture, CultureInfo newCulture)> CurrentCultureChanged { get; }
        IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }
        IObservable<IScreen> ScreenChanged { get; }
        IHandledObservable<(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager)> OrderEditBarcodeScanned { get; }
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionOpening { get; }
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionClosing { get; }
        IObservable<IReadOnlyList<IUser>> UserSessionChanged { get; }
    }

    public interface IOperationService
    {
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentOperations = true);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback);
        void AddErrorMessage(string message, string source, TimeSpan? timeout);
        void AddNotificationMessage(string message, string source, TimeSpan? timeout);
        void AddWarningMessage(string message, string source, TimeSpan? timeout);
        ICredentials AuthenticateByPin(string pinCode);
        IUser GetCurrentUser();
        IReadOnlyList<IUser> GetUsers(bool includeDeleted = false);
        IReadOnlyList<IRole> GetUserRoles(IUser user);
        void OpenPersonalSession(ICredentials credentials, IRole role, IUser user);
        bool IsAllCafeSessionsClosed();
        IRestaurant GetHostRestaurant();
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IHostTerminalSettings GetHostTerminalSettings();
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeClosed = false);
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IDeliveryOrder GetDeliveryOrderById(Guid orderId);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> action);
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials);
        void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IPaymentType GetPaymentTypeById(Guid paymentTypeId);
        string GetPaymentSystemKey(IPaymentType paymentType);
        IReadOnlyList<IProduct> GetAllProducts();
        IProduct GetProductById(Guid productId);
        IProduct TryGetProductById(Guid productId);
        IProductGroup GetProductGroupById(Guid productGroupId);
        IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product);
        bool IsStopListProductSellingRestricted(IProduct product, IProductSize productSize);
        IClient TryGetClientById(Guid clientId);
        IReadOnlyList<IClient> SearchClients(string text, ICredentials credentials, SearchType searchType, ClientFields fields);
        void RemoveOrderClient(IOrder order, IClient client, ICredentials credentials);
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        bool ShowYesNoPopup(string title, string text);
        void ShowOkPopup(string title, string text);
        void ShowErrorPopup(string text);
        string ShowKeyboard(string title, string initialText, bool isMultiline, int maxLength, bool capitalize, bool isPassword);
        IUser ShowCheckPermissionPopup(string permissionCode, bool alwaysAsk, string message = null);
    }
}

namespace Resto.Front.Api.Extensions
{
    public interface IHandledObservable<T>
    {
        IDisposable Subscribe(Func<T, bool> handler);
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext { }
}

namespace Resto.Front.Api.Devices
{
    public interface ICashRegisterInfo { }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class UsedImplicitlyAttribute : Attribute { }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception { public LicenseRestrictionException(string message) : base(message) { } }
    public class AuthenticationException : Exception { public AuthenticationException(string message) : base(message) { } }
    public class EntityModifiedException : Exception { public EntityModifiedException(string message) : base(message) { } }
    public class EntityAlreadyInUseException : Exception { public EntityAlreadyInUseException(string message) : base(message) { } }
    public class EntityNotFoundException : Exception { public EntityNotFoundException(string message) : base(message) { } }
    public class ConstraintViolationException : Exception { public ConstraintViolationException(string message) : base(message) { } }
    public class PaymentActionFailedException : Exception { public PaymentActionFailedException(string message, bool canRetry = true) : base(message) { } }
}
