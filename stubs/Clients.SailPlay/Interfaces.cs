// Stand-in for the maker's Clients.SailPlay (SailPlay loyalty API client): client interfaces, written from this project's callers.
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using RestSharp;

namespace Clients.SailPlay.Interfaces
{
    public interface IUserClient
    {
        RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> user);
        RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> ids);
        RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to);
        RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> values);
        RestResponse<BaseResponceContent> AddUserTags(KeyValuePair<UserIdParam, object> user, AddTagsParams param, List<string> tags);
        RestResponse<UserTagsResponceContent> GetUserTags(KeyValuePair<UserIdParam, object> user, List<string> tags);
        RestResponse<UserTagsResponceContent> GetUserTags(string phone);
        RestResponse<BaseResponceContent> AddCustomVar(string phone, string key, string value);
        RestResponse<MarketingActionsResponceContent> GetMarketingActions(string phone);
        RestResponse<ActionsBalanceResponceContent> GetUserActionsBalance(KeyValuePair<UserIdParam, object> user);
        RestResponse<CategoriesResponceContent> GetCategoriesList();
        RestResponse<CategoryTagsResponceContent> GetCategoryTags(string categoryId);
        RestResponse<UserAttributesResponceContent> GetUserAttributes(string phone);
    }

    public interface IPurchaseClient
    {
        RestResponse<CalcResponceContent> Calc(Dictionary<CalcParam, object> param);
        RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> param, KeyValuePair<UserIdParam, object> user);
        RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string extOrderId);
        RestResponse<PurchaseAttributesResponceContent> GetPurchaseAttribute();
        RestResponse<CreatedResponceContent> CreatePurchaseAttribute(string alias);
    }

    public interface IPromocodeClient
    {
        RestResponse<PromocodesResponceContent> SearchPromocode(string promocode, KeyValuePair<UserIdParam, object> user);
        RestResponse<CalcResponceContent> SearchPromocodeMtsPremium(Dictionary<CalcParam, object> param);
    }

    public interface ISenderClient
    {
        RestResponse<SmsCodeResponceContent> SendSmsCode(string phone);
    }

    public interface IDepartmentClients
    {
        RestResponse<DepartmentTagsCategoryResponceContent> GetDepartmentTagsCategory();
        RestResponse<CreatedResponceContent> CreateTagsCategory(string name);
        RestResponse<CreatedResponceContent> CreateTag(string name, int categoryId);
        RestResponse<BaseResponceContent> AddTagToDepartment(int tagId);
    }
}
