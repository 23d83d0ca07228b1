// Stand-in for the SailPlay loyalty server (not reachable here): in-memory state and calc, used by this project's Clients.SailPlay replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Converters;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Models.Responses.GetPurchase;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;

namespace Clients.SailPlay.InMemory
{
    public sealed class SailPlayDepartment
    {
        public string Id, Key;
        public List<string> PinCodes = new List<string>();
        public List<int> TagIds = new List<int>();
    }

    public sealed class SailPlayUser
    {
        public int Id, Points;
        public string Phone, CardNumber, OriginUserId, FirstName, LastName, MiddleName;
        public DateTime? BirthDate;
        public Gender Sex;
        public List<SailPlayTag> Tags = new List<SailPlayTag>();
        public Dictionary<string, string> CustomVars = new Dictionary<string, string>();
        // Aliases read by GetUserAttributes: favourite_dish, recommended_dish, bonus_dish.
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public List<HistoryRow> History = new List<HistoryRow>();

        public bool HasTag(string name) => Tags.Any(t => t.Name == name);

        public UserData ToData() => new UserData
        {
            Phone = Phone, OriginUserId = OriginUserId, FirstName = FirstName, LastName = LastName, MiddleName = MiddleName,
            Sex = Sex, BirthDate = BirthDate, Points = new UserPoints { Confirmed = Points }, History = History.ToList()
        };
    }

    public sealed class SailPlayTag
    {
        public string Name, AddedBy;
        public DateTimeOffset AddedAt = DateTimeOffset.Now;
        public bool ByChain, ByCampaign;

        public TagEvent ToEvent() => new TagEvent { Kind = "flag", Name = Name, ActionDate = AddedAt, IsChainsEvent = ByChain, IsCampaignsEvent = ByCampaign };
    }

    // A marketing action and its rule. Active when Status == 2. Applies when the cart sum reaches MinCartSum, the cart holds Sku
    // (null: any position) and GiftSku, the user has RequiredTag, a promocode of the action was given (if it has any) and the
    // per-user limits are not used up; then DiscountPercent off the Sku positions, one GiftSku unit free, BonusPoints accrued.
    public sealed class SailPlayAction
    {
        public int Id, Status = 2, BonusPoints;
        public string Name, ServiceMsg, RequiredTag, Sku, GiftSku;
        public decimal MinCartSum, DiscountPercent;
        public int? MaxUsesPerUser;
        public decimal? MaxDiscountPerUser, MaxQuantityPerUser;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();

        public bool HasLimits => MaxUsesPerUser != null || MaxDiscountPerUser != null || MaxQuantityPerUser != null;

        public MarketingAction ToModel() => new MarketingAction
        {
            Name = Name, Status = Status, ServiceMsg = ServiceMsg, Attributes = new Dictionary<string, string>(Attributes)
        };
    }

    public sealed class SailPlayPromocode
    {
        public string Code, Phone;
        public int ActionId, Uses, MaxUses = int.MaxValue;
        public bool Active = true;
    }

    public sealed class TagCategory
    {
        public int Id;
        public int? ParentId;
        public string Name;
        public List<DepartmentTag> Tags = new List<DepartmentTag>();
    }

    // One server per Config.Server address; Create gives a fresh one (tests), Reset forgets all. A missing or Offline server
    // answers like an unreachable host (StatusCode 0). Clients lock the server while they work; so do the methods below.
    public sealed class SailPlayServer
    {
        static readonly Dictionary<string, SailPlayServer> All = new Dictionary<string, SailPlayServer>(StringComparer.OrdinalIgnoreCase);
        static string Key(string server) => (server ?? "").Trim().TrimEnd('/');
        int _ids;
        readonly Random _random = new Random();

        public static SailPlayServer Create(string server)
        {
            var s = new SailPlayServer { Name = Key(server) };
            lock (All) All[s.Name] = s;
            return s;
        }

        public static SailPlayServer Find(string server)
        {
            lock (All) return All.TryGetValue(Key(server), out var s) ? s : null;
        }

        // Whether a server knows the store department with that key.
        public static bool KnowsDepartment(string id, string key)
        {
            lock (All) return All.Values.Any(s => { lock (s) return s.Departments.Any(d => d.Id == id && d.Key == key); });
        }

        public static void Reset()
        {
            lock (All) All.Clear();
        }

        public string Name { get; private set; }
        public bool Offline { get; set; }
        public decimal AccrualPercent { get; set; } = 5;
        public decimal MaxPointsPaymentPercent { get; set; } = 50;
        public List<SailPlayDepartment> Departments { get; } = new List<SailPlayDepartment>();
        public List<SailPlayUser> Users { get; } = new List<SailPlayUser>();
        public List<SailPlayAction> Actions { get; } = new List<SailPlayAction>();
        public List<SailPlayPromocode> Promocodes { get; } = new List<SailPlayPromocode>();
        public List<TagCategory> Categories { get; } = new List<TagCategory>();
        public List<string> PurchaseAttributes { get; } = new List<string>();
        public List<Purchase> Purchases { get; } = new List<Purchase>();
        public Dictionary<string, string> SmsCodes { get; } = new Dictionary<string, string>();

        internal int NextId() => ++_ids;

        public SailPlayDepartment AddDepartment(string id, string key, params string[] pinCodes)
        {
            var d = new SailPlayDepartment { Id = id, Key = key };
            d.PinCodes.AddRange(pinCodes);
            lock (this) Departments.Add(d);
            return d;
        }

        public SailPlayUser AddUser(string phone, string card = null, string originUserId = null)
        {
            lock (this)
            {
                var digits = ParamConverter.Digits(phone);
                var u = new SailPlayUser { Id = NextId(), Phone = digits == "" ? null : digits, CardNumber = card, OriginUserId = originUserId ?? card };
                u.History.Add(new HistoryRow { ActionDate = DateTimeOffset.Now, Action = "registration", Name = "registration" });
                Users.Add(u);
                return u;
            }
        }

        public void AddPoints(string phone, int points, string name = "extra")
        {
            lock (this)
            {
                var u = User(phone);
                u.Points += points;
                u.History.Add(new HistoryRow { ActionDate = DateTimeOffset.Now, Action = "extra", Name = name, PointsDelta = points });
            }
        }

        public SailPlayAction AddAction(SailPlayAction action)
        {
            lock (this)
            {
                action.Id = NextId();
                Actions.Add(action);
                return action;
            }
        }

        public SailPlayPromocode AddPromocode(string code, int actionId, int maxUses = int.MaxValue, string phone = null)
        {
            var p = new SailPlayPromocode { Code = code, ActionId = actionId, MaxUses = maxUses, Phone = phone == null ? null : ParamConverter.Digits(phone) };
            lock (this) Promocodes.Add(p);
            return p;
        }

        public TagCategory AddTagCategory(string name, int? parentId = null)
        {
            lock (this)
            {
                var c = new TagCategory { Id = NextId(), Name = name, ParentId = parentId };
                Categories.Add(c);
                return c;
            }
        }

        public DepartmentTag AddTag(int categoryId, string name)
        {
            lock (this)
            {
                var t = new DepartmentTag { Id = NextId(), Name = name };
                Categories.Single(c => c.Id == categoryId).Tags.Add(t);
                return t;
            }
        }

        public SailPlayUser User(string phone) => FindUser(UserIdParam.Phone, phone);

        public int Balance(string phone) => User(phone)?.Points ?? 0;

        public Purchase FindPurchase(string orderNum)
        {
            lock (this) return Purchases.LastOrDefault(p => p.OrderNum == orderNum);
        }

        public string SmsCode(string phone)
        {
            lock (this) return SmsCodes.TryGetValue(ParamConverter.Digits(phone), out var c) ? c : null;
        }

        public SailPlayUser FindUser(UserIdParam by, object id)
        {
            var v = ParamConverter.ToText(id);
            if (string.IsNullOrWhiteSpace(v)) return null;
            lock (this)
                return by == UserIdParam.Card ? Users.FirstOrDefault(u => u.CardNumber == v)
                    : by == UserIdParam.PartnerKey ? Users.FirstOrDefault(u => u.OriginUserId == v)
                    : Users.FirstOrDefault(u => u.Phone == ParamConverter.Digits(v));
        }

        public SailPlayDepartment Department(SailPlayConfig c)
        {
            lock (this) return Departments.FirstOrDefault(d => d.Id == c.StoreDepartmentId && d.Key == c.StoreDepartmentKey && d.PinCodes.Contains(c.PinCode));
        }

        public bool CanApply(SailPlayPromocode c, SailPlayUser user) =>
            c.Active && c.Uses < c.MaxUses && (c.Phone == null || c.Phone == user?.Phone) && Actions.Any(a => a.Id == c.ActionId && a.Status == 2);

        // Points the user may pay with: up to MaxPointsPaymentPercent of the sum, no more than the balance.
        public int MaxPointsPayment(SailPlayUser user, decimal sum) => user == null ? 0 : Math.Max(0, Math.Min(user.Points, (int)Math.Floor(sum * MaxPointsPaymentPercent / 100)));

        public int Accrual(decimal sum) => (int)Math.Floor(Math.Max(sum, 0) * AccrualPercent / 100);

        // What the user has left of each per-user limit of the action (null: no such limit), from the user's purchases.
        public (decimal? Count, decimal? Discount, decimal? Quantity) Remaining(SailPlayAction a, SailPlayUser user)
        {
            var used = Purchases.Where(p => !p.Deleted && p.UserId == user?.Id).SelectMany(p => p.Actions).Where(x => x.Id == a.Id).ToList();
            return (a.MaxUsesPerUser - used.Count, a.MaxDiscountPerUser - used.Sum(x => x.Discount), a.MaxQuantityPerUser - used.Sum(x => x.Quantity));
        }

        public (CalcResponceContent Content, List<AppliedAction> Applied, List<SailPlayPromocode> Codes, int Bonus) Calc(
            SailPlayUser user, IDictionary<int, Product> cart, ICollection<string> promocodes, bool verbose = true)
        {
            lock (this)
            {
                bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
                var positions = cart.OrderBy(p => p.Key).Select(p => new CalcPosition
                {
                    Product = new Product { Id = p.Key, Sku = p.Value.Sku, Name = p.Value.Name, Quantity = p.Value.Quantity },
                    Price = p.Value.Price, NewPrice = p.Value.Price
                }).ToList();
                var codes = Promocodes.Where(c => promocodes.Any(x => Same(x, c.Code)) && CanApply(c, user)).ToList();
                var sum = positions.Sum(p => p.Price);
                var applied = new List<AppliedAction>();
                var possible = new List<MarketingAction>();
                var bonus = 0;
                foreach (var a in Actions.Where(a => a.Status == 2).OrderBy(a => a.Id))
                {
                    var targets = positions.Where(p => p.Product.Quantity > 0 && (a.Sku == null || Same(p.Product.Sku, a.Sku))).ToList();
                    if (sum < a.MinCartSum || targets.Count == 0 || a.GiftSku != null && !positions.Any(p => Same(p.Product.Sku, a.GiftSku)))
                        continue;
                    if (a.RequiredTag != null && user?.HasTag(a.RequiredTag) != true || Promocodes.Any(c => c.ActionId == a.Id) && !codes.Any(c => c.ActionId == a.Id))
                    {
                        possible.Add(a.ToModel());
                        continue;
                    }
                    var left = Remaining(a, user);
                    if (a.HasLimits && (user == null || left.Count <= 0 || left.Discount <= 0 || left.Quantity <= 0))
                        continue;
                    var use = new AppliedAction { Id = a.Id };
                    decimal discountLeft = left.Discount ?? decimal.MaxValue, quantityLeft = left.Quantity ?? decimal.MaxValue;
                    void Give(CalcPosition p, decimal units, decimal percent)
                    {
                        units = Math.Min(units, quantityLeft);
                        var d = Math.Min(Math.Round(p.NewPrice / p.Product.Quantity * units * percent / 100, 2), discountLeft);
                        if (units <= 0 || d <= 0) return;
                        p.NewPrice -= d;
                        use.Discount += d;
                        use.Quantity += units;
                        discountLeft -= d;
                        quantityLeft -= units;
                    }
                    if (a.DiscountPercent > 0)
                        targets.ForEach(p => Give(p, p.Product.Quantity, a.DiscountPercent));
                    var gift = a.GiftSku == null ? null : positions.FirstOrDefault(p => p.Product.Quantity > 0 && p.NewPrice > 0 && Same(p.Product.Sku, a.GiftSku));
                    if (gift != null)
                        Give(gift, 1, 100);
                    if (use.Discount == 0 && a.BonusPoints == 0)
                        continue;
                    applied.Add(use);
                    bonus += a.BonusPoints;
                }
                var total = positions.Sum(p => p.NewPrice);
                var actions = applied.Select(u => Actions.First(a => a.Id == u.Id)).ToList();
                var content = new CalcResponceContent
                {
                    Cart = new CalcCart
                    {
                        Positions = verbose ? positions : null,
                        TotalPoints = user == null ? 0 : Accrual(total) + bonus,
                        TotalDiscountPointsMaxForUser = MaxPointsPayment(user, total),
                        TextBlocks = actions.Select(a => new CalcTextBlock { Value = a.Name }).ToList()
                    },
                    MarketingActionsApplied = actions.Select(a => a.ToModel()).ToList(),
                    PossibleMarketingActions = possible
                };
                return (content, applied, codes, bonus);
            }
        }

        internal string NewSmsCode(string phone)
        {
            lock (this) return SmsCodes[ParamConverter.Digits(phone)] = _random.Next(10000).ToString("D4");
        }
    }
}
