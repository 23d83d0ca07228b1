// Stand-in for iikoFront's Resto.Front.Api data types (orders, payments, assortment, users, clients), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType { Created, Updated }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity, EntityEventType eventType) { Entity = entity; EventType = eventType; }
        public T Entity { get; }
        public EntityEventType EventType { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }
    public interface IRole { string Name { get; } }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        string Code { get; }
        bool IsSessionOpen { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale { }
    public interface IRestaurant { string Name { get; } string Address { get; } }
    public interface ITerminal { Guid Id { get; } string Name { get; } }
    public interface ITerminalsGroup { Guid Id { get; } string Name { get; } }
    public interface IHostTerminalSettings { CultureInfo UICulture { get; } }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProductSize { }
    public interface IProductScale { IProductSize DefaultSize { get; } }
    public interface IProductGroup { Guid Id { get; } string Name { get; } }

    public interface IProduct
    {
        Guid Id { get; }
        string Number { get; }
        string Name { get; }
        decimal Price { get; }
        bool IsActive { get; }
        IProductScale Scale { get; }
    }

    public interface IGroupModifierItem
    {
        IProduct Product { get; }
        int DefaultAmount { get; }
        int MaximumAmount { get; }
    }

    public interface IGroupModifier
    {
        IProductGroup ProductGroup { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        IReadOnlyList<IGroupModifierItem> Items { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IPhone { string Value { get; } }
    public interface IClient { Guid Id { get; } string Name { get; } string CardNumber { get; } IReadOnlyList<IPhone> Phones { get; } }
    public class PhoneDto { public string PhoneValue { get; set; } public bool IsMain { get; set; } }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType { StartsWith }
    public enum ClientFields { Phone }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind { Cash, Card, External }

    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
        bool IsCombinable { get; }
        bool IsEnabled { get; }
        bool IsHidden { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
        bool IsExternal { get; }
        object AdditionalData { get; }
    }

    public class ExternalPaymentItemAdditionalData { public string CustomData { get; set; } }
    public interface IPaymentDataContext { string GetCustomData(); }
}

namespace Resto.Front.Api.Data.View
{
    public sealed class PaymentSystemRestrictions : Attribute
    {
        public enum iikoClientCategoryRestriction { AllCustomers }
        public PaymentSystemRestrictions(iikoClientCategoryRestriction iikoClientCategoryRestrictionType) { }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen { }
    public interface IUnknownScreen : IScreen { }
    public interface IOrderEditScreen : IScreen { Orders.IOrder Order { get; } }
    public interface IPaymentScreen : IScreen { Guid OrderId { get; } }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus { New, Paid, Closed, Deleted }
    public enum OrderItemStatus { Added, Printed }
    public enum OrderItemCourse { Unknown }
    public enum OrderServiceType { Common, DeliveryByCourier, DeliveryPickUp }

    public interface IOrderType { OrderServiceType OrderServiceType { get; } }
    public interface IOrderItemComment { string Comment { get; } }
    public interface IOrderGuestItem { Guid Id { get; } string Name { get; } }

    public interface IOrder : IOrderStub
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        DateTime OpenTime { get; }
        DateTime? CloseTime { get; }
        IUser Waiter { get; }
        IUser Cashier { get; }
        IOrderType OrderType { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        string OriginName { get; }
        IClient Client { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderRootItem { Guid Id { get; } bool Deleted { get; } }

    public interface IOrderCookingItem : IOrderRootItem
    {
        OrderItemStatus Status { get; }
        IOrderItemComment Comment { get; }
    }

    public interface IOrderProductItem : IOrderCookingItem, IOrderProductItemStub
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IProduct Service { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderCookingItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }
}

namespace Resto.Front.Api.Data.Device
{
    public class CashRegisterChequeExtensions { }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask { public Guid? OrderId { get; set; } }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class PostResult { }
    public class BeforeDoCheckActionResult { public List<Print.Document> AfterCheque { get; set; } }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document { public XElement Markup { get; set; } }
}
