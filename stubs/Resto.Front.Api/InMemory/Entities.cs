// Stand-in for iikoFront's host data (users, catalogue, orders, screens) kept in memory for the example host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.OperationContexts;

namespace Resto.Front.Api.InMemory
{
    public class Role : IRole
    {
        public string Name { get; set; }
        public List<string> Permissions { get; } = new List<string>();
    }

    public class User : IUser
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Code { get; set; }
        public string Pin { get; set; }
        public bool IsSessionOpen { get; set; }
        public List<Role> Roles { get; } = new List<Role>();
        public bool HasPermission(string code) => Roles.Any(r => r.Permissions.Contains(code));
    }

    public class Credentials : ICredentials
    {
        public Credentials(User user) { User = user; }
        public User User { get; }
    }

    public class Restaurant : IRestaurant { public string Name { get; set; } public string Address { get; set; } }
    public class Terminal : ITerminal { public Guid Id { get; set; } = Guid.NewGuid(); public string Name { get; set; } }
    public class TerminalsGroup : ITerminalsGroup { public Guid Id { get; set; } = Guid.NewGuid(); public string Name { get; set; } }
    public class HostTerminalSettings : IHostTerminalSettings { public CultureInfo UICulture { get; set; } }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
        public string PaymentSystemKey { get; set; }
        public bool IsCombinable { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public bool IsHidden { get; set; }
    }

    public class ProductGroup : IProductGroup { public Guid Id { get; set; } = Guid.NewGuid(); public string Name { get; set; } }

    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Number { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public bool IsActive { get; set; } = true;
        public bool InStopList { get; set; }
        public IProductScale Scale { get; set; }
        public List<GroupModifier> GroupModifiers { get; } = new List<GroupModifier>();
    }

    public class GroupModifierItem : IGroupModifierItem
    {
        public IProduct Product { get; set; }
        public int DefaultAmount { get; set; }
        public int MaximumAmount { get; set; } = 1;
    }

    public class GroupModifier : IGroupModifier
    {
        public IProductGroup ProductGroup { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
        public List<GroupModifierItem> ItemList { get; } = new List<GroupModifierItem>();
        IReadOnlyList<IGroupModifierItem> IGroupModifier.Items => ItemList.ToArray();
    }

    public class Phone : IPhone { public string Value { get; set; } }

    public class Client : IClient
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string CardNumber { get; set; }
        public List<Phone> PhoneList { get; } = new List<Phone>();
        IReadOnlyList<IPhone> IClient.Phones => PhoneList.ToArray();
    }

    public class Guest : IOrderGuestItem { public Guid Id { get; set; } = Guid.NewGuid(); public string Name { get; set; } }
    public class OrderType : IOrderType { public OrderServiceType OrderServiceType { get; set; } }
    public class ItemComment : IOrderItemComment { public string Comment { get; set; } }

    public class OrderModifierItem : IOrderModifierItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IProduct Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal Price { get; set; }
        public decimal Cost => Price * Amount;
        public decimal ResultSum => Cost;
    }

    public class OrderProductItem : IOrderProductItem, INewOrderProductItemStub
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IProduct Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal Price { get; set; }
        public decimal Cost => Price * Amount;
        public decimal ResultSum => Cost;
        public bool Deleted { get; set; }
        public OrderItemStatus Status { get; set; }
        public string CommentText { get; set; }
        public IOrderGuestItem Guest { get; set; }
        public List<OrderModifierItem> ModifierList { get; } = new List<OrderModifierItem>();
        IOrderItemComment IOrderCookingItem.Comment => CommentText == null ? null : new ItemComment { Comment = CommentText };
        IReadOnlyList<IOrderModifierItem> IOrderProductItem.AssignedModifiers => ModifierList.ToArray();
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public bool IsExternal { get; set; }
        public bool IsProcessed { get; set; }
        public Guid TransactionId { get; set; }
        public object AdditionalData { get; set; }
        public string CustomData => (AdditionalData as ExternalPaymentItemAdditionalData)?.CustomData;
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public DateTime? CloseTime { get; set; }
        public IUser Waiter { get; set; }
        public IUser Cashier { get; set; }
        public IOrderType OrderType { get; set; } = new OrderType();
        public List<OrderProductItem> ItemList { get; } = new List<OrderProductItem>();
        public List<PaymentItem> PaymentList { get; } = new List<PaymentItem>();
        public List<Guest> GuestList { get; } = new List<Guest>();
        public List<Guid> CustomerIdList { get; } = new List<Guid>();
        public Dictionary<string, (string Value, bool IsPublic)> ExternalData { get; } = new Dictionary<string, (string, bool)>();
        public decimal FullSum { get { lock (this) return ItemList.Where(i => !i.Deleted).Sum(i => i.Cost + i.ModifierList.Sum(m => m.Cost)); } }
        /// <summary>
        /// ResultSum adds up the same costs as FullSum, so discounts and surcharges never change it
        /// in this stub, unlike iikoFront, where ResultSum is the order sum after them.
        /// </summary>
        public decimal ResultSum { get { lock (this) return ItemList.Where(i => !i.Deleted).Sum(i => i.ResultSum + i.ModifierList.Sum(m => m.ResultSum)); } }
        public decimal PaidSum { get { lock (this) return PaymentList.Sum(p => p.Sum); } }
        IReadOnlyList<IOrderGuestItem> IOrder.Guests { get { lock (this) return GuestList.ToArray(); } }
        IReadOnlyList<IOrderRootItem> IOrder.Items { get { lock (this) return ItemList.ToArray(); } }
        IReadOnlyList<IPaymentItem> IOrder.Payments { get { lock (this) return PaymentList.ToArray(); } }
        IReadOnlyList<Guid> IOrder.CustomerIds { get { lock (this) return CustomerIdList.ToArray(); } }
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public string OriginName { get; set; }
        public IClient Client { get; set; }
    }

    public class OrderEditScreen : IOrderEditScreen { public OrderEditScreen(IOrder order) { Order = order; } public IOrder Order { get; } }
    public class PaymentScreen : IPaymentScreen { public PaymentScreen(Guid orderId) { OrderId = orderId; } public Guid OrderId { get; } }
    public class UnknownScreen : IUnknownScreen { }

    public class PaymentDataContext : IPaymentDataContext
    {
        public PaymentDataContext(string customData) { CustomData = customData; }
        public string CustomData { get; }
        public string GetCustomData() => CustomData;
    }

    public class ReceiptPrinter : IReceiptPrinter { }
    public class PointOfSale : IPointOfSale { }
    public class CashRegister : ICashRegisterInfo { }
    public class NavigatingToPaymentScreenContext : INavigatingToPaymentScreenOperationContext { }
    public class SubmittedEntities : ISubmittedEntities { }
    public class LicensingService : ILicensingService { }
}
