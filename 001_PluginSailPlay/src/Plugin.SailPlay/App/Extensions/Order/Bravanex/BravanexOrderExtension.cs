/*
 * Builds a BravanexOrderHandler from a front-office order. The checkin result and the calculation
 * response are both optional and only add detail. GetOrderForBravanex fills in totals, bonuses,
 * discounts and up to two recommended dishes, then turns the order's product and compound items
 * into Item records through GetProducts. Each item conversion looks in calcData's cart for a
 * position with the same SKU and prefers that position's values. It falls back to the order's own
 * values when there is no calcData, no cart or no match. Recommendation filtering goes through a
 * shared cache, so host restaurant assortment lookups are not repeated on every call.
 */
using Clients.SailPlay.ResponceContent;
using LazyCache;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Models.Bravanex;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Plugin.SailPlay.App.Extensions.Order.Bravanex
{
    public static class BravanexOrderExtension
    {
        /// <summary>
        /// The culture is read once, when the class is first used, so later changes to the host
        /// terminal's UI culture are not seen here; its two-letter code fills Lang.
        /// </summary>
        private static readonly CultureInfo _culture = PluginContext.Operations.GetHostTerminalSettings().UICulture;

        public static BravanexOrderHandler GetOrderForBravanex(this IOrder order, CheckinData data = null, CalcResponceContent calcData = null)
        {
            // Written-off points count toward the discount only when bonus write-off is enabled in
            // config; otherwise they count as 0. Example: FullSum 1000, 150 points and 50 discount
            // points give DiscountAmount 200 and TotalToPay 800.
            int bonusWriteOff = PluginContext.Config.EnabledBonusWriteOff ? order.GetSailPlayPointsCount() : 0;
            decimal discountSailPlayProductCount = order.GetSailPlayDiscountPointsCount();

            // Recommendations keep only products with a blank Prefix that the host restaurant
            // sells, take the first two and keep only their SKU; with no checkin data the list is
            // empty. Without calcData the bonus balance is "0" and the campaign count is 0.
            var bravanexOrder = new BravanexOrderHandler
            {
                OrderId = order.Id,
                Order = new Models.Bravanex.Order
                {
                    Bonuses = new Bonuses { BonusBalance = calcData?.Cart.TotalPoints.ToString() ?? "0" },
                    Discounts = new Discounts
                    {
                        CampaignDiscount = calcData?.MarketingActionsApplied.Count ?? 0,
                        DiscountAmount = bonusWriteOff + discountSailPlayProductCount
                    },
                    Summary = new Summary
                    {
                        Subtotal = order.FullSum,
                        TotalToPay = order.FullSum - (bonusWriteOff + discountSailPlayProductCount)
                    },
                    Title = "Заказ",
                    Lang = _culture.TwoLetterISOLanguageName,
                    OrderNumber = order.Number.ToString(),
                    RecommendedDishCampaign = data?.GetRecommendationProducts().Where(q => string.IsNullOrWhiteSpace(q.Prefix)).Where(CanRestaurantPosition).Take(2).Select<Product, RecommendedDishCampaign>(GetRecommendedDishCampaign)?.ToList() ?? new List<RecommendedDishCampaign>()
                }
            };

            bravanexOrder.Order.Items = order.Items.GetProducts(calcData);

            bravanexOrder.Order.GuestInfo = new GuestInfo();
            if (data != null)
            {
                bravanexOrder.Order.GuestInfo.Name = data.FirstName;
                // OriginId is the guest identifier when present, otherwise the user's phone;
                // without checkin data GuestInfo stays an empty object rather than null.
                bravanexOrder.Order.GuestInfo.Guid = data.OriginId ?? data.UserPhone;
            }

            return bravanexOrder;
        }

        /// <summary>
        /// Checks whether the product's Id is among the host restaurant's product ids. The answer
        /// is cached for two hours under a key built from SKU and Id, so assortment changes within
        /// that window are not seen.
        /// </summary>
        private static bool CanRestaurantPosition(Product product)
        {
            return PluginContext.AppCache.GetOrAdd($"{product.Sku}_{product.Id}", entity =>
            {
                entity.AbsoluteExpiration = DateTime.Now.AddHours(2);

                return PluginContext.AssortmentService.GetProductIdsByHostRestraunt().Any(q => product.Id.Equals(q));
            });
        }

        private static RecommendedDishCampaign GetRecommendedDishCampaign(Product product)
        {
            return new RecommendedDishCampaign
            {
                Sku = product.Sku
            };
        }

        /// <summary>
        /// Product items come first and compound items after them, each group in order-item order;
        /// root items of neither kind are left out.
        /// </summary>
        private static ICollection<Item> GetProducts(this IEnumerable<IOrderRootItem> orderRootItems, CalcResponceContent calcData)
        {
            var res = new List<Item>();

            res.AddRange(orderRootItems.OfType<IOrderProductItem>().Select(entity => entity.GetOrderProductItem(calcData)));
            res.AddRange(orderRootItems.OfType<IOrderCompoundItem>().ToList().GetOrderCompoundItems(calcData));

            return res;
        }

        /// <summary>
        /// A compound item yields up to two Items, one for each component that is present, and both
        /// carry the compound's Amount. Common modifiers are appended to each component's own
        /// modifiers, so when both halves are present those modifiers appear under both.
        /// </summary>
        private static ICollection<Item> GetOrderCompoundItems(this IReadOnlyCollection<IOrderCompoundItem> positions, CalcResponceContent calcData)
        {
            var res = new List<Item>();

            foreach (var item in positions)
            {
                if (item.PrimaryComponent != null)
                {
                    var primaryItem = item.PrimaryComponent.GetOrderCompoundItem(item.Amount, calcData);
                    primaryItem.Modifiers = primaryItem.Modifiers.Concat(item.CommonModifiers?.Select(s => s.GetModifierProductItem(calcData)) ?? Enumerable.Empty<Item>()).ToList();
                    res.Add(primaryItem);
                }

                if (item.SecondaryComponent != null)
                {
                    var secondaryItem = item.SecondaryComponent.GetOrderCompoundItem(item.Amount, calcData);
                    secondaryItem.Modifiers = secondaryItem.Modifiers.Concat(item.CommonModifiers?.Select(s => s.GetModifierProductItem(calcData)) ?? Enumerable.Empty<Item>()).ToList();
                    res.Add(secondaryItem);
                }
            }

            return res;
        }

        private static Item GetOrderCompoundItem(this IOrderCompoundItemComponent position, decimal quantity, CalcResponceContent calcData)
        {
            // The first cart position whose SKU equals the product number is taken; order lines
            // sharing a product all match that same position and get its prices.
            var calcPosition = calcData?.Cart?.Positions?.FirstOrDefault(q => q.Product.Sku.Equals(position?.Product.Number));

            return new Item
            {
                ItemId = position.Id,
                Name = calcPosition?.Product?.Name ?? position.Product?.Name,
                Sku = calcPosition?.Product?.Sku ?? position.Product?.Number,
                Quantity = quantity,
                DiscountedPrice = calcPosition?.NewPrice ?? position.ResultSum,
                OriginalPrice = calcPosition?.Price ?? position.Cost,
                Modifiers = position.Modifiers.Select(s => s.GetModifierProductItem(calcData)).ToList()
            };
        }

        private static Item GetOrderProductItem(this IOrderProductItem position, CalcResponceContent calcData)
        {
            var calcPosition = calcData?.Cart?.Positions?.FirstOrDefault(q => q.Product.Sku.Equals(position?.Product.Number));

            return new Item
            {
                ItemId = position.Id,
                Name = calcPosition?.Product?.Name ?? position.Product?.Name,
                Sku = calcPosition?.Product?.Sku ?? position.Product?.Number,
                Quantity = position.Amount,
                DiscountedPrice = calcPosition?.NewPrice ?? position.ResultSum,
                OriginalPrice = calcPosition?.Price ?? position.Cost,
                Modifiers = position.AssignedModifiers.Select(s => s.GetModifierProductItem(calcData)).ToList()
            };
        }

        /// <summary>
        /// Modifiers take their name and SKU from the order only; only the prices come from a
        /// matching cart position.
        /// </summary>
        private static Item GetModifierProductItem(this IOrderModifierItem position, CalcResponceContent calcData)
        {
            var calcPosition = calcData?.Cart?.Positions?.FirstOrDefault(q => q.Product.Sku.Equals(position?.Product.Number));

            return new Item
            {
                ItemId = position.Id,
                Name = position.Product?.Name,
                Sku = position.Product?.Number,
                Quantity = position.Amount,
                DiscountedPrice = calcPosition?.NewPrice ?? position.ResultSum,
                OriginalPrice = calcPosition?.Price ?? position.Cost
            };
        }
    }
}
