// Stand-in for the maker's Clients.SailPlay (SailPlay loyalty API client): the clients, working on the in-memory server, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Clients.SailPlay.InMemory;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Models.Responses.GetPurchase;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using LazyCache;
using RestSharp;
using Serilog;
using TerminalMonitoring.Sdk.Interfaces;
using static Clients.SailPlay.Converters.ParamConverter;

namespace Clients.SailPlay.Clients
{
    /// <summary>
    /// In this stub, login is checked against the in-memory server's department id, key and PIN
    /// codes; no request reaches SailPlay.
    /// </summary>
    public sealed class LoginClient : BaseClient
    {
        readonly IRequestItemProcessingService _monitoring;
        readonly IAppCache _cache;

        public LoginClient(Func<SailPlayConfig> config, ILogger logger, IRequestItemProcessingService monitoring, IAppCache cache) : base(config, logger)
        {
            _monitoring = monitoring;
            _cache = cache;
        }

        // Success when the server knows the config's department id and key and the PIN is one of its PIN codes; cached 5 minutes.
        public RestResponse<BaseResponceContent> Login()
        {
            var c = Config();
            var key = $"SailPlayLogin_{c?.Server}_{c?.StoreDepartmentId}_{c?.StoreDepartmentKey}_{c?.PinCode}";
            var response = _cache?.Get<RestResponse<BaseResponceContent>>(key);
            if (response == null)
            {
                response = Call((s, d) => Ok(new BaseResponceContent { Message = $"Store department {d.Id}" }));
                if (response.Data?.Status == ResponceStatus.Success)
                    _cache?.Add(key, response, DateTimeOffset.Now.AddMinutes(5));
            }
            _monitoring?.Process(nameof(Login), response);
            return response;
        }
    }

    public sealed class UserClient : BaseClient, IUserClient
    {
        public UserClient(Func<SailPlayConfig> config, ILogger logger) : base(config, logger) { }

        static readonly string NotFound = "User not found";

        RestResponse<T> WithUser<T>(UserIdParam by, object id, Func<SailPlayServer, SailPlayUser, (System.Net.HttpStatusCode, T)> action) where T : BaseResponceContent, new()
            => Call((s, d) => s.FindUser(by, id) is { } u ? action(s, u) : Fail<T>(NotFound));

        public RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> user) => WithUser(user.Key, user.Value, (s, u) => Ok(u.ToData()));

        public RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> ids) => Call((s, d) =>
        {
            string phone = Digits(Value(ids, UserIdParam.Phone)), card = ToText(Value(ids, UserIdParam.Card)), key = ToText(Value(ids, UserIdParam.PartnerKey));
            if (phone == "" && card == "" && key == "")
                throw new ArgumentException("phone, card or partner key is required");
            if (phone != "" && s.FindUser(UserIdParam.Phone, phone) != null)
                return Fail<UserData>("User with this phone already exists");
            if (card != "" && (s.FindUser(UserIdParam.Card, card) ?? s.FindUser(UserIdParam.PartnerKey, card)) != null || key != "" && s.FindUser(UserIdParam.PartnerKey, key) != null)
                return Fail<UserData>("Card or partner key is already taken");
            return Ok(s.AddUser(phone, card == "" ? null : card, key == "" ? null : key).ToData());
        });

        // Moves the card user's card, points, history, tags and purchases to the phone user and removes the card user.
        public RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to) => Call((s, d) =>
        {
            SailPlayUser f = s.FindUser(UserIdParam.Card, from.Value), t = s.FindUser(UserIdParam.Phone, to.Value);
            if (f == null || t == null)
                return Fail<UserData>(NotFound);
            if (f != t)
            {
                t.CardNumber = f.CardNumber;
                t.OriginUserId = f.OriginUserId ?? t.OriginUserId;
                t.Points += f.Points;
                t.History.AddRange(f.History);
                t.Tags.AddRange(f.Tags.Where(x => !t.HasTag(x.Name)));
                s.Purchases.Where(p => p.UserId == f.Id).ToList().ForEach(p => p.UserId = t.Id);
                s.Users.Remove(f);
            }
            return Ok(t.ToData());
        });

        public RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> values) => WithUser(user.Key, user.Value, (s, u) =>
        {
            foreach (var kv in values.Where(kv => kv.Value != null))
            {
                var v = ToText(kv.Value);
                switch (kv.Key)
                {
                    case UpdateUserParam.DOB: u.BirthDate = DateTime.Parse(v, CultureInfo.InvariantCulture); break;
                    case UpdateUserParam.Lastname: u.LastName = v; break;
                    case UpdateUserParam.Name: u.FirstName = v; break;
                    case UpdateUserParam.Patronymic: u.MiddleName = v; break;
                    case UpdateUserParam.Sex: u.Sex = (Gender)Enum.Parse(typeof(Gender), v, true); break;
                }
            }
            return Ok(u.ToData());
        });

        public RestResponse<BaseResponceContent> AddUserTags(KeyValuePair<UserIdParam, object> user, AddTagsParams param, List<string> tags) => WithUser(user.Key, user.Value, (s, u) =>
        {
            if (tags == null || tags.Count == 0)
                throw new ArgumentException("tags are required");
            u.Tags.RemoveAll(t => tags.Contains(t.Name));
            u.Tags.AddRange(tags.Select(t => new SailPlayTag { Name = t, AddedBy = param?.CashierName }));
            return Ok(new BaseResponceContent());
        });

        public RestResponse<UserTagsResponceContent> GetUserTags(KeyValuePair<UserIdParam, object> user, List<string> tags) => WithUser(user.Key, user.Value,
            (s, u) => Ok(new UserTagsResponceContent { Events = u.Tags.Where(t => tags == null || tags.Contains(t.Name)).Select(t => t.ToEvent()).ToList() }));

        public RestResponse<UserTagsResponceContent> GetUserTags(string phone) => GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone), null);

        public RestResponse<BaseResponceContent> AddCustomVar(string phone, string key, string value) => WithUser(UserIdParam.Phone, phone, (s, u) =>
        {
            u.CustomVars[string.IsNullOrWhiteSpace(key) ? throw new ArgumentException("key is required") : key] = value;
            return Ok(new BaseResponceContent());
        });

        public RestResponse<MarketingActionsResponceContent> GetMarketingActions(string phone) => WithUser(UserIdParam.Phone, phone, (s, u) => Ok(new MarketingActionsResponceContent
        {
            MarketingActions = s.Actions.Where(a => a.RequiredTag == null || u.HasTag(a.RequiredTag)).Select(a => a.ToModel()).ToList()
        }));

        public RestResponse<ActionsBalanceResponceContent> GetUserActionsBalance(KeyValuePair<UserIdParam, object> user) => WithUser(user.Key, user.Value, (s, u) => Ok(new ActionsBalanceResponceContent
        {
            MarketingActionInfo = s.Actions
                .Where(a => a.HasLimits && (a.RequiredTag == null || u.HasTag(a.RequiredTag)))
                .Select(a => (a, r: s.Remaining(a, u)))
                .Select(x => new ActionBalance { Name = x.a.Name, RemainingCount = x.r.Count, RemainingDiscount = x.r.Discount, RemainingQuantity = x.r.Quantity })
                .ToList()
        }));

        public RestResponse<CategoriesResponceContent> GetCategoriesList() => Call((s, d) => Ok(new CategoriesResponceContent
        {
            Data = s.Categories.Select(c => new TagsCategory { Id = c.Id.ToString(CultureInfo.InvariantCulture), Name = c.Name }).ToList()
        }));

        // The category's tags and its sub-categories (IsCategory).
        public RestResponse<CategoryTagsResponceContent> GetCategoryTags(string categoryId) => Call((s, d) =>
        {
            var id = int.Parse(categoryId, CultureInfo.InvariantCulture);
            var c = s.Categories.FirstOrDefault(x => x.Id == id);
            return c == null ? Fail<CategoryTagsResponceContent>("Category not found") : Ok(new CategoryTagsResponceContent
            {
                Data = c.Tags.Select(t => new CategoryTag { Name = t.Name })
                    .Concat(s.Categories.Where(x => x.ParentId == id).Select(x => new CategoryTag { Name = x.Name, IsCategory = true })).ToList()
            });
        });

        public RestResponse<UserAttributesResponceContent> GetUserAttributes(string phone) => WithUser(UserIdParam.Phone, phone, (s, u) =>
        {
            List<UserAttributesResultValue> Of(string alias) => u.Attributes.TryGetValue(alias, out var v)
                ? new List<UserAttributesResultValue> { new UserAttributesResultValue { Value = v } } : new List<UserAttributesResultValue>();
            return Ok(new UserAttributesResponceContent
            {
                Result = new UserAttributesResult { FavouriteDish = Of("favourite_dish"), RecommendedDish = Of("recommended_dish"), BonusDish = Of("bonus_dish") }
            });
        });
    }

    public sealed class PurchaseClient : BaseClient, IPurchaseClient
    {
        public PurchaseClient(Func<SailPlayConfig> config, ILogger logger) : base(config, logger) { }

        internal static (System.Net.HttpStatusCode, CalcResponceContent) Calc(SailPlayServer s, Dictionary<CalcParam, object> param)
        {
            var phone = ToText(Value(param, CalcParam.Phone));
            var user = s.FindUser(UserIdParam.Phone, phone);
            if (user == null && !string.IsNullOrWhiteSpace(phone))
                return Fail<CalcResponceContent>("User not found");
            var verbose = Value(param, CalcParam.Verbose);
            return Ok(s.Calc(user, ToCart(Value(param, CalcParam.Cart)), ToStrings(Value(param, CalcParam.UsePromocodes)), verbose == null || ToInt(verbose) != 0).Content);
        }

        public RestResponse<CalcResponceContent> Calc(Dictionary<CalcParam, object> param) => Call((s, d) => Calc(s, param));

        // Accrues AccrualPercent of the paid sum (after discounts and spent points) plus the actions' bonus points, and spends
        // up to MaxPointsPayment points, as far as the calc allows; a promocode is used when its action applied.
        public RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> param, KeyValuePair<UserIdParam, object> user) => Call((s, d) =>
        {
            var order = ToText(Value(param, CreatePurchaseParam.ExtOrderId));
            if (string.IsNullOrWhiteSpace(order))
                throw new ArgumentException("ext_order_id is required");
            var u = s.FindUser(user.Key, user.Value);
            if (u == null && !string.IsNullOrWhiteSpace(ToText(user.Value)))
                return Fail<PurchaseResponceContent>("User not found");
            if (s.Purchases.Any(p => p.OrderNum == order && !p.Deleted))
                return Fail<PurchaseResponceContent>("Purchase with this order number already exists");
            var calc = s.Calc(u, ToCart(Value(param, CreatePurchaseParam.Cart)), ToStrings(Value(param, CreatePurchaseParam.PromocodeActivationsArray)));
            var total = calc.Content.Cart.Positions.Sum(p => p.NewPrice);
            var spent = Math.Max(0, Math.Min(ToInt(Value(param, CreatePurchaseParam.MaxPointsPayment)), s.MaxPointsPayment(u, total)));
            var codes = calc.Codes.Where(c => calc.Applied.Any(a => a.Id == c.ActionId)).ToList();
            var purchase = new Purchase
            {
                UserId = u?.Id, OrderNum = order, CompletedAt = DateTimeOffset.Now,
                Price = total, DebitedPoints = spent, PointsDelta = u == null ? 0 : s.Accrual(total - spent) + calc.Bonus,
                Promocodes = codes.Select(c => c.Code).ToList(), Actions = calc.Applied, Attributes = Value(param, CreatePurchaseParam.Attributes) as PurchaseAttributes
            };
            s.Purchases.Add(purchase);
            codes.ForEach(c => c.Uses++);
            if (u != null)
            {
                u.Points += purchase.PointsDelta - spent;
                u.History.Add(new HistoryRow { ActionDate = purchase.CompletedAt, Action = "purchase", Name = order, OrderNum = order, Price = total, PointsDelta = purchase.PointsDelta, DebitedPointsDelta = spent });
            }
            return Ok(new PurchaseResponceContent());
        });

        // Marks the purchase deleted, gives back the spent points, takes back the accrued ones and the promocode uses.
        public RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string extOrderId) => Call((s, d) =>
        {
            var p = s.Purchases.FirstOrDefault(x => x.OrderNum == extOrderId && !x.Deleted);
            if (p == null)
                return Fail<DeletedPurchaseResponceContent>("Purchase not found");
            p.Deleted = true;
            s.Promocodes.Where(c => p.Promocodes.Contains(c.Code)).ToList().ForEach(c => c.Uses--);
            var u = s.Users.FirstOrDefault(x => x.Id == p.UserId);
            if (u != null)
            {
                u.Points += p.DebitedPoints - p.PointsDelta;
                u.History.Add(new HistoryRow { ActionDate = DateTimeOffset.Now, Action = "purchase_return", Name = extOrderId, OrderNum = extOrderId, PointsDelta = p.DebitedPoints - p.PointsDelta });
            }
            return Ok(new DeletedPurchaseResponceContent());
        });

        public RestResponse<PurchaseAttributesResponceContent> GetPurchaseAttribute() => Call((s, d) => Ok(new PurchaseAttributesResponceContent
        {
            Attributes = s.PurchaseAttributes.Select(a => new PurchaseAttribute { Alias = a }).ToList()
        }));

        public RestResponse<CreatedResponceContent> CreatePurchaseAttribute(string alias) => Call((s, d) =>
        {
            if (string.IsNullOrWhiteSpace(alias))
                throw new ArgumentException("alias is required");
            if (s.PurchaseAttributes.Contains(alias))
                return Fail<CreatedResponceContent>("Attribute already exists");
            s.PurchaseAttributes.Add(alias);
            return Ok(new CreatedResponceContent { Id = s.PurchaseAttributes.Count });
        });
    }

    public sealed class PromocodeClient : BaseClient, IPromocodeClient
    {
        public PromocodeClient(Func<SailPlayConfig> config, ILogger logger) : base(config, logger) { }

        public RestResponse<PromocodesResponceContent> SearchPromocode(string promocode, KeyValuePair<UserIdParam, object> user) => Call((s, d) =>
        {
            if (string.IsNullOrWhiteSpace(promocode))
                throw new ArgumentException("promocode is required");
            var u = s.FindUser(user.Key, user.Value);
            var found = s.Promocodes.Where(c => string.Equals(c.Code, promocode.Trim(), StringComparison.OrdinalIgnoreCase)).Select(c => new Promocode
            {
                Number = c.Code,
                CanBeApplied = s.CanApply(c, u),
                PossibleMarketingAction = s.Actions.Where(a => a.Id == c.ActionId).Select(a => a.ToModel()).ToList()
            }).ToList();
            return found.Count == 0 ? Fail<PromocodesResponceContent>("Promocode not found") : Ok(new PromocodesResponceContent { Promocodes = found });
        });

        // A calc of the cart: PossibleMarketingActions are the actions the cart meets that still want a promocode or a tag.
        public RestResponse<CalcResponceContent> SearchPromocodeMtsPremium(Dictionary<CalcParam, object> param) => Call((s, d) => PurchaseClient.Calc(s, param));
    }

    /// <summary>
    /// In this stub no SMS is delivered: the code comes from the in-memory server and is returned
    /// in the response.
    /// </summary>
    public sealed class SenderClient : BaseClient, ISenderClient
    {
        public SenderClient(Func<SailPlayConfig> config, ILogger logger) : base(config, logger) { }

        // Generates a 4-digit code, keeps it on the server (SailPlayServer.SmsCode) and returns it.
        public RestResponse<SmsCodeResponceContent> SendSmsCode(string phone) => Call((s, d) => Digits(phone).Length < 10
            ? throw new ArgumentException("invalid phone")
            : Ok(new SmsCodeResponceContent { SmsCode = s.NewSmsCode(phone) }));
    }

    public sealed class DepartmentClient : BaseClient, IDepartmentClients
    {
        public DepartmentClient(Func<SailPlayConfig> config, ILogger logger) : base(config, logger) { }

        // All categories, each with the calling department's own tags.
        public RestResponse<DepartmentTagsCategoryResponceContent> GetDepartmentTagsCategory() => Call((s, d) => Ok(new DepartmentTagsCategoryResponceContent
        {
            Categories = s.Categories.Select(c => new DepartmentsCategory { Id = c.Id, Name = c.Name, Tags = c.Tags.Where(t => d.TagIds.Contains(t.Id)).Select(t => new DepartmentTag { Id = t.Id, Name = t.Name }).ToList() }).ToList()
        }));

        public RestResponse<CreatedResponceContent> CreateTagsCategory(string name) => Call((s, d) =>
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("name is required");
            return Ok(new CreatedResponceContent { Id = s.AddTagCategory(name).Id });
        });

        public RestResponse<CreatedResponceContent> CreateTag(string name, int categoryId) => Call((s, d) =>
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("name is required");
            return s.Categories.Any(c => c.Id == categoryId)
                ? Ok(new CreatedResponceContent { Id = s.AddTag(categoryId, name).Id })
                : Fail<CreatedResponceContent>("Category not found");
        });

        public RestResponse<BaseResponceContent> AddTagToDepartment(int tagId) => Call((s, d) =>
        {
            if (!s.Categories.Any(c => c.Tags.Any(t => t.Id == tagId)))
                return Fail<BaseResponceContent>("Tag not found");
            if (!d.TagIds.Contains(tagId))
                d.TagIds.Add(tagId);
            return Ok(new BaseResponceContent());
        });
    }
}
