// Stand-in for the maker's Clients.SailPlay (SailPlay loyalty API client): response contents, written from this project's callers.
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;
using Clients.SailPlay.Models.Responses.GetPurchase;

namespace Clients.SailPlay.Base
{
    public class BaseResponceContent
    {
        public Enums.ResponceStatus Status { get; set; }
        public string Message { get; set; }
    }
}

namespace Clients.SailPlay.ResponceContent
{
    public class CalcResponceContent : BaseResponceContent
    {
        public CalcCart Cart { get; set; }
        public List<MarketingAction> MarketingActionsApplied { get; set; }
        public List<MarketingAction> PossibleMarketingActions { get; set; }
    }

    public class PurchaseResponceContent : BaseResponceContent { }

    public class DeletedPurchaseResponceContent : PurchaseResponceContent { }

    public class SmsCodeResponceContent : BaseResponceContent
    {
        public string SmsCode { get; set; }
    }

    public class PromocodesResponceContent : BaseResponceContent
    {
        public List<Promocode> Promocodes { get; set; }
    }

    public class UserTagsResponceContent : BaseResponceContent
    {
        public List<TagEvent> Events { get; set; }
    }

    public class MarketingActionsResponceContent : BaseResponceContent
    {
        public List<MarketingAction> MarketingActions { get; set; }
    }

    public class ActionsBalanceResponceContent : BaseResponceContent
    {
        public List<ActionBalance> MarketingActionInfo { get; set; }
    }

    public class CategoriesResponceContent : BaseResponceContent
    {
        public List<TagsCategory> Data { get; set; }
    }

    public class CategoryTagsResponceContent : BaseResponceContent
    {
        public List<CategoryTag> Data { get; set; }
    }

    public class UserAttributesResponceContent : BaseResponceContent
    {
        public UserAttributesResult Result { get; set; }
    }

    public class UserAttributesResult
    {
        public List<UserAttributesResultValue> FavouriteDish { get; set; }
        public List<UserAttributesResultValue> RecommendedDish { get; set; }
        public List<UserAttributesResultValue> BonusDish { get; set; }
    }

    public class UserAttributesResultValue
    {
        public string Value { get; set; }
    }

    public class DepartmentTagsCategoryResponceContent : BaseResponceContent
    {
        public List<DepartmentsCategory> Categories { get; set; }
    }

    public class CreatedResponceContent : BaseResponceContent
    {
        public int Id { get; set; }
    }

    public class PurchaseAttributesResponceContent : BaseResponceContent
    {
        public List<PurchaseAttribute> Attributes { get; set; }
    }
}
