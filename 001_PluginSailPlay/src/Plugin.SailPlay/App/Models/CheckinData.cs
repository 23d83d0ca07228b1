/*
 * Holds a loyalty guest's phone, origin id, confirmed points and names, and uses them to fetch and
 * shape more data about that guest through PluginContext.UserClient: tags, subscriptions,
 * privileges, point and order history, dish lists and personal actions. Every remote lookup
 * identifies the guest by UserPhone. Each public getter catches exceptions, logs them through
 * Serilog and falls back to an empty sequence instead of throwing. The point and order histories
 * are both built from GetHistory, which fetches the user info again on each call. The class also
 * finds or creates a matching client in the iiko front via PluginContext.Operations, keyed on
 * phone and OriginId.
 */
using Newtonsoft.Json;
using Plugin.SailPlay.App.Helpers;
using PluginContext = Plugin.SailPlay.PluginContext;

namespace Plugin.SailPlay.App.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Clients.SailPlay.Base;
    using Clients.SailPlay.Enums;
    using Clients.SailPlay.Params;
    using Clients.SailPlay.ResponceContent;
    using Extensions;
    using Resto.Front.Api.Data.Brd;
    using Serilog;

    /// <summary>
    /// Guest snapshot that is serialized with Newtonsoft.Json under the snake_case keys given on
    /// each property, and that also acts as the entry point for per-guest remote queries.
    /// </summary>
    public class CheckinData
    {
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }

        [JsonProperty("origin_user_id")]
        public string OriginId { get; set; }

        /// <summary>
        /// Confirmed points only, as Parse copies them. It is also the starting balance from which
        /// GetPointsHistory works backwards.
        /// </summary>
        [JsonProperty("total_points")]
        public int TotalPoints { get; set; }

        [JsonProperty("last_name")]
        public string FirstName { get; set; }

        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }

        /// <summary>
        /// Copies fields from a remote user record. When the record has no Points object,
        /// TotalPoints becomes 0.
        /// </summary>
        public static CheckinData Parse(Clients.SailPlay.Models.UserData userData)
        {
            return new CheckinData
            {
                UserPhone = userData.Phone,
                OriginId = userData.OriginUserId,
                TotalPoints = userData.Points?.Confirmed ?? 0,
                FirstName = userData.FirstName,
                MiddleName = userData.MiddleName
            };
        }

        /// <summary>
        /// Queries user info by phone. Returns null when the response itself is null, so callers
        /// must check the result before reading its Status.
        /// </summary>
        public Clients.SailPlay.Models.UserData GetSailPlayUserData()
        {
            return PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone))?.Data;
        }

        /// <summary>
        /// Fixed tag names added to every tag query in GetTags. They are checked for the guest even
        /// when the "Visible" category is missing or empty.
        /// </summary>
        private static readonly List<string> AllowedTagNames = new List<string>()
        {
            "New. (Cool Down)",
            "New. (Gone)",
            "New. Potential Economical",
            "New. Potential Economical (Cool Down)",
            "New. Potential VIP",
            "New. Potential VIP (Cool Down)",
            "Other",
            "Regular",
            "Regular (Go away)",
            "Regular (Gone)",
            "Regular Economical",
            "Regular Economical (Cool Down)",
            "Regular Economical (Gone)",
            "VIP",
            "VIP (Cool Down)",
            "VIP (Gone)",
            "Hot",
            "Normal",
            "Chilly",
            "Cold",
            "Very Cold",
            "Churn"
        };

        /// <summary>
        /// Returns the names of the guest's tags, restricted to the Visible category tags plus
        /// AllowedTagNames. Returns an empty sequence on a non-Ok status or on an exception.
        /// </summary>
        public IEnumerable<string> GetTags()
        {
            try
            {
                var tagNames = GetVisibleTags();
                // GetVisibleTags always returns a new list, so appending to it here does not touch
                // any shared state.
                tagNames.AddRange(AllowedTagNames);
                // Duplicates are removed because a tag can be both in the Visible category and in
                // the fixed list.
                tagNames = tagNames.Distinct().ToList();

                var responce = PluginContext.UserClient.GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone), tagNames);
                var content = responce.Data;

                if (content != null && content.Status == ResponceStatus.Ok)
                {
                    // Only events of kind "flag" that are marked as both chains and campaigns
                    // events count as assigned tags. The query is lazy and runs when the caller
                    // enumerates it.
                    var guestTags = content.Events
                                           .Where(item => item.Kind == "flag" && item.IsChainsEvent && item.IsCampaignsEvent)
                                           .Select(item => item.Name);
                    Log.Information("Number of tags in the Visible category: {Count}. Tags assigned to user {User}: {UserTags}",
                                    tagNames.Count,
                                    UserPhone,
                                    guestTags);
                    return guestTags;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get guest tags: {ErrorMessage}", ex.Message);
            }

            return new List<string>().AsEnumerable();
        }

        /// <summary>
        /// Pairs "My Subscription" marketing actions with the guest's tag events that share the
        /// action's tag_name. The pairing is an inner join, so an action with no matching tag is
        /// dropped, and an action matching two tag events yields two items.
        /// </summary>
        public IEnumerable<SubscriptionItem> GetSubscriptions()
        {
            try
            {
                var marketingActionsResponceContent = PluginContext.UserClient.GetMarketingActions(UserPhone)?.Data;
                var tagsResponceContent = PluginContext.UserClient.GetUserTags(UserPhone)?.Data;

                // Both responses must be present and Ok, because the join needs the action list
                // and the tag list together.
                if (marketingActionsResponceContent != null && marketingActionsResponceContent.Status == ResponceStatus.Ok &&
                    tagsResponceContent != null && tagsResponceContent.Status == ResponceStatus.Ok)
                {
                    // The "type" value is compared case-insensitively. Actions without a "period"
                    // or "tag_name" attribute are dropped before the join, so
                    // SubscriptionItem.Create always sees actions that have both keys.
                    return marketingActionsResponceContent.MarketingActions.Where(item => item.Attributes.ContainsKey("type"))
                                                          .Where(item => item.Attributes["type"].Equals("My Subscription", StringComparison.OrdinalIgnoreCase))
                                                          .Where(item => item.Attributes.ContainsKey("period"))
                                                          .Where(item => item.Attributes.ContainsKey("tag_name"))
                                                          .Join(tagsResponceContent.Events,
                                                                action => action.Attributes["tag_name"],
                                                                tag => tag.Name,
                                                                SubscriptionItem.Create)
                                                          .Where(item => item.DaysLeft > 0);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get guest subscriptions: {ErrorMessage}", ex.Message);
            }

            return new List<SubscriptionItem>().AsEnumerable();
        }

        /// <summary>
        /// Turns the guest's action balances into privilege items that each show a single remaining
        /// amount with a unit label.
        /// </summary>
        public IEnumerable<PrivilegeItem> GetPrivilege()
        {
            try
            {
                // There is no null-conditional here, so a null response throws. The catch below
                // logs that and the method returns an empty sequence.
                var actionsBalanceResponceContent = PluginContext.UserClient.GetUserActionsBalance(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone)).Data;

                if (actionsBalanceResponceContent != null && actionsBalanceResponceContent.Status == ResponceStatus.Ok)
                {
                    // Keeps only entries where exactly one of RemainingCount, RemainingDiscount
                    // and RemainingQuantity has a value. For example, Count=3 with the other two
                    // null is kept, while Count=3 with Discount=10 is dropped, and an entry with
                    // all three null is dropped too.
                    return actionsBalanceResponceContent.MarketingActionInfo.Where(item =>
                                                       {
                                                           if (item.RemainingCount.HasValue)
                                                           {
                                                               return !item.RemainingDiscount.HasValue && !item.RemainingQuantity.HasValue;
                                                           }
                                                           else if (item.RemainingDiscount.HasValue)
                                                           {
                                                               return !item.RemainingCount.HasValue && !item.RemainingQuantity.HasValue;
                                                           }
                                                           else if (item.RemainingQuantity.HasValue)
                                                           {
                                                               return !item.RemainingCount.HasValue && !item.RemainingDiscount.HasValue;
                                                           }

                                                           return false;
                                                       })
                                                       .Select(item =>
                                                       {
                                                           // Because of the filter above, exactly one branch
                                                           // below runs for each item. The checks are in the
                                                           // same order as in the filter.
                                                           var privilegeItem = new PrivilegeItem { Description = item.Name };

                                                           if (item.RemainingCount.HasValue)
                                                           {
                                                               // The value is converted to int by an explicit cast.
                                                               // The unit label comes from the culture resources.
                                                               privilegeItem.Count = (int)item.RemainingCount.Value;
                                                               privilegeItem.CountPrefix = CultureHelper.GetCultureString("string_pcs_checks");
                                                           }
                                                           else if (item.RemainingDiscount.HasValue)
                                                           {
                                                               privilegeItem.Count = (int)item.RemainingDiscount.Value;
                                                               // Discounts get an empty label rather than a unit.
                                                               privilegeItem.CountPrefix = "";
                                                           }
                                                           else if (item.RemainingQuantity.HasValue)
                                                           {
                                                               privilegeItem.Count = (int)item.RemainingQuantity.Value;
                                                               privilegeItem.CountPrefix = CultureHelper.GetCultureString("string_positions");
                                                           }

                                                           return privilegeItem;
                                                       });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get guest privileges: {ErrorMessage}", ex.Message);
            }

            return new List<PrivilegeItem>().AsEnumerable();
        }

        /// <summary>
        /// Returns the raw history rows from a fresh user-info request. A null or non-Ok response
        /// gives an empty sequence.
        /// </summary>
        public IEnumerable<Clients.SailPlay.Models.HistoryRow> GetHistory()
        {
            try
            {
                var sailPlayUserData = GetSailPlayUserData();

                if (sailPlayUserData != null && sailPlayUserData.Status == ResponceStatus.Ok)
                {
                    return sailPlayUserData.History;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get guest history: {ErrorMessage}", ex.Message);
            }

            return new List<Clients.SailPlay.Models.HistoryRow>().AsEnumerable();
        }

        /// <summary>
        /// Builds a point ledger, newest first, in which each row carries the guest's balance right
        /// after that event.
        /// </summary>
        public IEnumerable<PointsHistory> GetPointsHistory()
        {
            try
            {
                var history = GetHistory();

                // A row with points spent produces an extra "purchase_debited" entry with a
                // negative delta. For example, a purchase with DebitedPointsDelta 30 yields a
                // separate -30 row next to its own PointsDelta row.
                var debitedPoints = history.Where(item => item.DebitedPointsDelta > 0)
                                           .Select(item => new PointsHistory
                                            {
                                                DateTime = item.ActionDate.DateTime,
                                                OrderNum = PrettifyOrderNum(item.OrderNum),
                                                Name = item.Name,
                                                Action = "purchase_debited",
                                                DeltaPoints = item.DebitedPointsDelta * -1
                                            });
                var pointsHistory = history.Select(item => new PointsHistory
                                           {
                                               DateTime = item.ActionDate.DateTime,
                                               OrderNum = PrettifyOrderNum(item.OrderNum),
                                               Name = item.Name,
                                               Action = item.Action,
                                               DeltaPoints = item.PointsDelta
                                           }).ToList();
                // Debited rows are appended after the regular rows. Because OrderByDescending is
                // stable, a debited row with the same timestamp as its purchase comes after that
                // purchase row in the output.
                pointsHistory.AddRange(debitedPoints);

                // The running balance starts from the current confirmed total and goes back in
                // time.
                var points = (int?)TotalPoints;
                return pointsHistory.OrderByDescending(item => item.DateTime)
                                    .Select((item, index) =>
                                     {
                                         // Ids are zero-based positions in the date-sorted
                                         // sequence.
                                         item.Id = index;

                                         // Action codes map to localized titles and descriptions.
                                         // Purchase titles put the prettified order number into
                                         // the format string, and unknown actions get an empty
                                         // title with the row name as the description.
                                         switch (item.Action)
                                         {
                                             case "gift_purchase":
                                                 item.Title = CultureHelper.GetCultureString("string_gift_purchase_history_title");
                                                 item.Description = CultureHelper.GetCultureString("string_gift_purchase_history_description");
                                                 break;

                                             case "purchase_debited":
                                                 item.Title = string.Format(CultureHelper.GetCultureString("string_purchase_history_title"), item.OrderNum);
                                                 item.Description = CultureHelper.GetCultureString("string_purchase_debited_history_description");
                                                 break;

                                             case "purchase":
                                                 item.Title = string.Format(CultureHelper.GetCultureString("string_purchase_history_title"), item.OrderNum);
                                                 item.Description = CultureHelper.GetCultureString("string_purchase_history_description");
                                                 break;

                                             case "extra":
                                                 item.Title = CultureHelper.GetCultureString("string_extra_history_title");
                                                 item.Description = item.Name;
                                                 break;

                                             case "registration":
                                                 item.Title = CultureHelper.GetCultureString("string_registration_history_title");
                                                 item.Description = item.Name;
                                                 break;

                                             default:
                                                 item.Title = string.Empty;
                                                 item.Description = item.Name;
                                                 break;
                                         }

                                         // The balance is recorded before this row's delta is
                                         // undone. For example, with TotalPoints 100, a newest row
                                         // of +20 shows 100, and the next older row shows 80. If
                                         // that older row is -30, the one after it shows 110.
                                         item.CurrentPointBalance = points;
                                         points -= item.DeltaPoints;

                                         return item;
                                     });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get guest history: {ErrorMessage}", ex.Message);
            }

            return new List<PointsHistory>().AsEnumerable();
        }

        /// <summary>
        /// Lists only "purchase" rows, newest first, with Ids starting at 1. Date, time and price
        /// are formatted as strings, and the price uses two decimals in the current culture.
        /// </summary>
        public IEnumerable<OrderHistory> GetOrdersHistory()
        {
            try
            {
                return GetHistory().Where(item => item.Action == "purchase")
                                   .OrderByDescending(item => item.ActionDate)
                                   .Select((item, index) => new OrderHistory()
                                    {
                                        Id = index + 1,
                                        Date = item.ActionDate.ToString("dd.MM.yyyy"),
                                        Time = item.ActionDate.ToString("HH:mm"),
                                        OrderNum = PrettifyOrderNum(item.OrderNum),
                                        OrderPrice = item.Price.ToString("F2")
                                    });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get guest history: {ErrorMessage}", ex.Message);
            }

            return new List<OrderHistory>().AsEnumerable();
        }

        /// <summary>
        /// Returns at most six favourite dishes taken from the guest's attributes.
        /// </summary>
        public IEnumerable<Product> GetFavoriteProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.FavouriteDish).Take(6);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get list of guest's favorite dishes: {ErrorMessage}", ex.Message);
            }

            return new List<Product>().AsEnumerable();
        }

        /// <summary>
        /// Returns at most six recommended dishes, read the same way as the favourites but from a
        /// different attribute list.
        /// </summary>
        public IEnumerable<Product> GetRecommendationProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.RecommendedDish).Take(6);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get list of guest's recommended dishes: {ErrorMessage}", ex.Message);
            }

            return new List<Product>().AsEnumerable();
        }

        /// <summary>
        /// Returns at most six bonus dishes, read the same way as the favourites but from a
        /// different attribute list.
        /// </summary>
        public IEnumerable<Product> GetBonusProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.BonusDish).Take(6);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get list of guest gift dishes: {ErrorMessage}", ex.Message);
            }

            return new List<Product>().AsEnumerable();
        }

        /// <summary>
        /// Returns up to three active personal offers as display descriptions.
        /// </summary>
        public IEnumerable<MarketingAction> GetPersonalActions()
        {
            try
            {
                var marketingActionsResponceContent = PluginContext.UserClient.GetMarketingActions(UserPhone).Data;

                if (marketingActionsResponceContent != null && marketingActionsResponceContent.Status == ResponceStatus.Ok)
                {
                    // An action is kept when its Status is 2, its Name is not blank, and it has
                    // either a "type" attribute equal to "coupon" or a "Personal" attribute equal
                    // to "1". Keys and values are both compared case-insensitively.
                    return marketingActionsResponceContent.MarketingActions.Where(item => item != null)
                                                          .Where(item => item.Status == 2)
                                                          .Where(item => !string.IsNullOrWhiteSpace(item.Name))
                                                          .Where(item => item.Attributes.Any(attribute => attribute.Key.Equals("type", StringComparison.OrdinalIgnoreCase) &&
                                                                                             attribute.Value.Equals("coupon", StringComparison.OrdinalIgnoreCase)) ||
                                                                         item.Attributes.Any(attribute => attribute.Key.Equals("Personal", StringComparison.OrdinalIgnoreCase) &&
                                                                                             attribute.Value.Equals("1", StringComparison.OrdinalIgnoreCase)))
                                                          .Select(item => new MarketingAction
                                                            {
                                                                Description = item?.Name?.Replace("\\n","\n") ?? CultureHelper.GetCultureString("string_no_description")
                                                            })
                                                          .Take(3);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get list of guest's personal shares: {ErrorMessage}", ex.Message);
            }

            return new List<MarketingAction>().AsEnumerable();
        }

        /// <summary>
        /// Returns a front client that matches this guest, creating one if needed. Returns null
        /// when FirstName or UserPhone is blank, or when creation or lookup fails.
        /// </summary>
        public IClient TryGetOrCreateIikoGuestFromThis(Resto.Front.Api.IOperationService operationService)
        {
            IClient guest = null;

            try
            {
                if (string.IsNullOrWhiteSpace(FirstName))
                {
                    return guest;
                }

                if (string.IsNullOrWhiteSpace(UserPhone))
                {
                    return guest;
                }

                guest = CreateIikoGuestFromThis(operationService);
            }
            catch (Resto.Front.Api.Exceptions.EntityAlreadyInUseException)
            {
                PluginContext.Operations.TryEditCurrentOrder(arg =>
                {
                    guest = CreateIikoGuestFromThis(arg.Item2);
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to link promo code as iikoCard coupon: {ErrorMessage}", ex.Message);
            }

            return guest;
        }

        /// <summary>
        /// Collects the names of the tags in the category named exactly "Visible", matched
        /// case-sensitively. Nested entries that are themselves categories are left out.
        /// </summary>
        private List<string> GetVisibleTags()
        {
            var visibleTags = new List<string>();
            var responce = PluginContext.UserClient.GetCategoriesList();
            var content = responce.Data;

            if (content != null && content.Status == ResponceStatus.Ok)
            {
                var visibleCategoryId = content.Data.FirstOrDefault(x => x.Name == "Visible")?.Id;

                // A missing category gives an empty list. GetTags then relies only on
                // AllowedTagNames.
                if (string.IsNullOrEmpty(visibleCategoryId))
                {
                    Log.Information("Category Visible is not found");
                    return new List<string>();
                }

                var tagsResponce = PluginContext.UserClient.GetCategoryTags(visibleCategoryId);
                var tagsContent = tagsResponce.Data;

                if (tagsContent != null && tagsContent.Status == ResponceStatus.Ok)
                {
                    visibleTags = tagsContent.Data
                                           .Where(x => !x.IsCategory)
                                           .Select(x => x.Name)
                                           .ToList();
                }
            }

            // This log line also runs when either response was null or not Ok, since visibleTags
            // stays empty in those cases.
            if (!visibleTags.Any())
            {
                Log.Information("No tags found in category Visible");
            }

            return visibleTags;
        }

        /// <summary>
        /// Keeps only the text before the first " / " and prefixes it with "№". For example, "1234
        /// / 56" becomes "№1234". A null orderNum becomes just "№".
        /// </summary>
        private string PrettifyOrderNum(string orderNum)
        {
            try
            {
                return "№" + orderNum?.Split(new[] { " / " }, 2, StringSplitOptions.None)[0];
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to get order number: {ErrorMessage}", ex.Message);
                return CultureHelper.GetCultureString("string_failed_to_get_order_number");
            }
        }

        /// <summary>
        /// Reads one attribute list, chosen by listGenerator, from the guest's attributes. It takes
        /// the first value in that list, extracts its SKUs and parses each SKU into a Product. Any
        /// null or non-Ok step gives an empty sequence.
        /// </summary>
        private IEnumerable<Product> GetProductListFromUserAttr(Func<UserAttributesResult, List<UserAttributesResultValue>> listGenerator)
        {
            try
            {
                var userAttrResponce = PluginContext.UserClient.GetUserAttributes(UserPhone)?.Data;

                if (userAttrResponce == null || userAttrResponce.Status != ResponceStatus.Ok)
                {
                    return Enumerable.Empty<Product>();
                }

                if (userAttrResponce.Result == null)
                {
                    return Enumerable.Empty<Product>();
                }

                var userAttrResultValue = listGenerator.Invoke(userAttrResponce.Result).FirstOrDefault();

                if (userAttrResultValue == null)
                {
                    return Enumerable.Empty<Product>();
                }

                var valueData = userAttrResultValue.Value;

                if (valueData == null)
                {
                    return Enumerable.Empty<Product>();
                }

                // A SKU that fails to parse becomes null and is filtered out, so one bad entry
                // does not drop the whole list.
                return valueData.GetSkus().Select(item =>
                                {
                                    try
                                    {
                                        return Product.Parse(item);
                                    }
                                    catch (Exception)
                                    {
                                        return null;
                                    }
                                })
                                .Where(item => item != null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get dishes from guest attributes: {ErrorMessage}", ex.Message);
                return Enumerable.Empty<Product>();
            }
        }

        /// <summary>
        /// Searches front clients whose phone starts with UserPhone and picks the first whose
        /// CardNumber equals OriginId. A search error is logged and gives null.
        /// </summary>
        private IClient TryFindIikoGuestFromThis()
        {
            try
            {
                return PluginContext.Operations.SearchClients(UserPhone,
                                                              PluginContext.Credentials,
                                                              Resto.Front.Api.Data.Search.SearchType.StartsWith,
                                                              Resto.Front.Api.Data.Search.ClientFields.Phone)
                                    .FirstOrDefault(item => item.CardNumber == OriginId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get guest information: {ErrorMessage}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates the client only when the lookup finds none, so repeated calls do not add
        /// duplicates for a client that can be found. It then looks the client up again, so the
        /// returned value is whatever the search finds and can be null.
        /// </summary>
        private IClient CreateIikoGuestFromThis(Resto.Front.Api.IOperationService operationService)
        {
            if (TryFindIikoGuestFromThis() == null)
            {
                // Uses the supplied operation service when there is one, and otherwise the
                // plugin's default operations.
                var guestEditSession = (operationService ?? PluginContext.Operations).CreateEditSession();
                // The client gets a new id, FirstName, UserPhone as its main phone, and OriginId,
                // which is the same value the lookup matches against CardNumber.
                guestEditSession.CreateClient(
                    Guid.NewGuid(),
                    FirstName,
                    new List<PhoneDto> { new PhoneDto { IsMain = true, PhoneValue = UserPhone } },
                    OriginId,
                    DateTime.Now
                );
                guestEditSession.SubmitChanges(operationService);
            }
            return TryFindIikoGuestFromThis();
        }
    }
}
