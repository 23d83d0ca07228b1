// Stand-in for the maker's Clients.SailPlay (SailPlay loyalty API client): models, written from this project's callers.
using System;
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;

namespace Clients.SailPlay.Models
{
    // Server names the in-memory SailPlay server to use (see InMemory.SailPlayServer).
    public class SailPlayConfig
    {
        public string Server { get; set; }
        public string PinCode { get; set; }
        public string StoreDepartmentId { get; set; }
        public string StoreDepartmentKey { get; set; }
    }

    // A cart position (Price is the line total) and, in calc results, the product of a position.
    public class Product
    {
        public int Id { get; set; }
        public string Sku { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public bool IsModifer { get; set; }
        public int ParentPositionNum { get; set; }
        public bool? MtsCashback { get; set; }
    }

    public class PurchaseAttributes
    {
        public string PaymentType { get; set; }
        public string DeliveryType { get; set; }
        public DateTime OpenDateTime { get; set; }
        public DateTime? CloseDateTime { get; set; }
        public Guid? CashierId { get; set; }
        public string CashierName { get; set; }
        public string CashierRole { get; set; }
        public Guid? WaiterId { get; set; }
        public int? BeforeTotalPoints { get; set; }
        public string NotDiscount { get; set; }
        public string Timeout { get; set; }
        public string Premium { get; set; }
        public string Source { get; set; }
        public string DiscountDeleted { get; set; }
        public bool CheckInByHand { get; set; }
        public string IikoRestaurantName { get; set; }
        public string IikoRestaurantAddress { get; set; }
        public Guid IikoTerminalsGroupId { get; set; }
        public string IikoTerminalsGroupName { get; set; }
        public Guid IikoTerminalId { get; set; }
        public string IikoTerminalName { get; set; }
        public string EmployeeWithOpenshift { get; set; }
        public string PaymentBin { get; set; }
        public string ReadyToYA { get; set; }
    }

    public class UserData : BaseResponceContent
    {
        public string Phone { get; set; }
        public string OriginUserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public Gender Sex { get; set; }
        public DateTime? BirthDate { get; set; }
        public UserPoints Points { get; set; }
        public List<HistoryRow> History { get; set; }
    }

    public class UserPoints
    {
        public int Confirmed { get; set; }
    }

    public class HistoryRow
    {
        public DateTimeOffset ActionDate { get; set; }
        public string Action { get; set; }
        public string Name { get; set; }
        public string OrderNum { get; set; }
        public decimal Price { get; set; }
        public int PointsDelta { get; set; }
        public int DebitedPointsDelta { get; set; }
    }

    // A user's tag as an event (Kind "flag"); IsCampaignsEvent: put by a campaign, not by a cashier.
    public class TagEvent
    {
        public string Kind { get; set; }
        public string Name { get; set; }
        public DateTimeOffset ActionDate { get; set; }
        public bool IsChainsEvent { get; set; }
        public bool IsCampaignsEvent { get; set; }
    }

    public class MarketingAction
    {
        public string Name { get; set; }
        public int Status { get; set; }
        public string ServiceMsg { get; set; }
        public Dictionary<string, string> Attributes { get; set; }
    }

    public class ActionBalance
    {
        public string Name { get; set; }
        public decimal? RemainingCount { get; set; }
        public decimal? RemainingDiscount { get; set; }
        public decimal? RemainingQuantity { get; set; }
    }

    public class Promocode
    {
        public string Number { get; set; }
        public bool CanBeApplied { get; set; }
        public List<MarketingAction> PossibleMarketingAction { get; set; }
    }

    public class TagsCategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class CategoryTag
    {
        public string Name { get; set; }
        public bool IsCategory { get; set; }
    }

    public class DepartmentsCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<DepartmentTag> Tags { get; set; }
    }

    public class DepartmentTag
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class PurchaseAttribute
    {
        public string Alias { get; set; }
    }

    public class CalcCart
    {
        public List<CalcPosition> Positions { get; set; }
        public int TotalPoints { get; set; }
        public int TotalDiscountPointsMaxForUser { get; set; }
        public List<CalcTextBlock> TextBlocks { get; set; }
    }

    public class CalcPosition
    {
        public Product Product { get; set; }
        public decimal Price { get; set; }
        public decimal NewPrice { get; set; }
    }

    public class CalcTextBlock
    {
        public string Value { get; set; }
    }

    // What one marketing action gave in a calc or a purchase.
    public class AppliedAction
    {
        public int Id { get; set; }
        public decimal Discount { get; set; }
        public decimal Quantity { get; set; }
    }
}

namespace Clients.SailPlay.Models.Responses.GetPurchase
{
    public class Purchase
    {
        public int? UserId { get; set; }
        public string OrderNum { get; set; }
        public DateTimeOffset CompletedAt { get; set; }
        public decimal Price { get; set; }
        public int PointsDelta { get; set; }
        public int DebitedPoints { get; set; }
        public bool Deleted { get; set; }
        public List<string> Promocodes { get; set; }
        public List<AppliedAction> Actions { get; set; }
        public PurchaseAttributes Attributes { get; set; }
    }
}
