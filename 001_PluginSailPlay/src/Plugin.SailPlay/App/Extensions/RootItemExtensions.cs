/*
 * Turns the front-end order's root items into SailPlay Product records for a cart. GetProducts
 * walks each item by its concrete kind and produces one flat sequence: a row for each product,
 * service or compound component, plus one row for each modifier. Modifier and component rows get
 * Ids and ParentPositionNum values derived from their parents' Ids, so the links between rows
 * survive the flattening. GetCart drops deleted items, calls GetProducts and keys the result by
 * Id. It also marks whether each row's Sku matches the order's cashback gift id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Models;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions
{
    public static class RootItemExtensions
    {
        #region Корзина

        /// <summary>
        /// Keys each row by its derived Id, and the Product values themselves carry no Id.
        /// ToDictionary throws if two rows end up with the same Id, for example a product with Id 5
        /// and a modifier whose summed Id is also 5.
        /// </summary>
        public static Dictionary<int, Product> GetCart(this IEnumerable<IOrderRootItem> orderRootItems, IOrder order)
        {
            // Read once per cart, so every row is compared against the same gift id.
            var giftId = order.GetCashbackGiftId();

            return GetProducts(orderRootItems.Where(item => !item.Deleted))
                .ToDictionary(item => item.Id, item =>
                    new Product
                    {
                        Sku = item.Sku,
                        Quantity = item.Quantity,
                        Price = item.Price,
                        IsModifer = item.IsModifer,
                        ParentPositionNum = item.ParentPositionNum,
                        MtsCashback = GetMtsCashbackAttrValue(item, giftId)
                    }
                );
        }

        /// <summary>
        /// Returns three states: null when the order has no gift id, otherwise true or false
        /// depending on whether the Sku equals the gift Guid in its default hyphenated text form,
        /// ignoring case.
        /// </summary>
        private static bool? GetMtsCashbackAttrValue(this Product product, Guid? giftId)
        {
            if (giftId == null) return null;
            return product.Sku.Equals(giftId.Value.ToString(), StringComparison.OrdinalIgnoreCase);
        }


        #endregion

        #region Order Items

        /// <summary>
        /// Flattens root items eagerly through ToArray, so the order is read only once. A root item
        /// that is not a product, service or compound item produces no rows.
        /// </summary>
        public static IEnumerable<Product> GetProducts(this IEnumerable<IOrderRootItem> orderRootItems)
        {
            return orderRootItems
                .SelectMany(item =>
                {
                    var result = new List<Product>();

                    // A plain product gives its own row, followed by one row for each assigned
                    // modifier.
                    if (item is IOrderProductItem productItem)
                    {
                        result.Add(new Product
                        {
                            Id = productItem.Id.ToInt32(),
                            Sku = productItem.Product?.Number,
                            Quantity = productItem.Amount,
                            Price = productItem.ResultSum
                        });

                        // A modifier's Id is the absolute value of the parent Id plus the modifier
                        // Id, and its ParentPositionNum is the parent's Id. For example, parent 10
                        // and modifier -3 give Id 7 with parent 10. An int sum past the range
                        // wraps around, and Math.Abs of int.MinValue throws.
                        productItem.AssignedModifiers?.ToList()
                            .ForEach(modifier => result.Add(
                                new Product
                                {
                                    Id = Math.Abs(productItem.Id.ToInt32() + modifier.Id.ToInt32()),
                                    Sku = modifier.Product?.Number,
                                    Quantity = modifier.Amount,
                                    Price = modifier.ResultSum,
                                    IsModifer = true,
                                    ParentPositionNum = productItem.Id.ToInt32()
                                }));
                    }
                    else if (item is IOrderServiceItem serviceItem)
                    {
                        // Services have no amount here, so Quantity is fixed at 1.
                        result.Add(
                            new Product
                            {
                                Id = serviceItem.Id.ToInt32(),
                                Sku = serviceItem.Service?.Number,
                                Quantity = 1,
                                Price = serviceItem.ResultSum
                            });
                    }
                    else if (item is IOrderCompoundItem compoundItem)
                    {
                        // No row is emitted for the compound item itself. Each component gets a
                        // row with Id |compound + component| and ParentPositionNum |compound|, and
                        // uses the compound's Amount as its quantity.
                        if (compoundItem.PrimaryComponent != null)
                        {
                            result.Add(new Product
                            {
                                Id = Math.Abs(compoundItem.Id.ToInt32() + compoundItem.PrimaryComponent.Id.ToInt32()),
                                Sku = compoundItem.PrimaryComponent.Product?.Number,
                                Quantity = compoundItem.Amount,
                                Price = compoundItem.PrimaryComponent.ResultSum,
                                IsModifer = false,
                                ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32())
                            });

                            // Component modifiers point at the component row's derived Id and not
                            // at the compound Id. This gives a three-level chain: compound, then
                            // component, then modifier.
                            compoundItem.PrimaryComponent.Modifiers?.ToList()
                                .ForEach(modifier => result.Add(
                                    new Product
                                    {
                                        Id = Math.Abs(compoundItem.Id.ToInt32() + modifier.Id.ToInt32()),
                                        Sku = modifier.Product?.Number,
                                        Quantity = modifier.Amount,
                                        Price = modifier.ResultSum,
                                        IsModifer = true,
                                        ParentPositionNum =
                                            Math.Abs(compoundItem.Id.ToInt32() +
                                                     compoundItem.PrimaryComponent.Id.ToInt32())
                                    }));
                        }

                        if (compoundItem.SecondaryComponent != null)
                        {
                            result.Add(new Product
                            {
                                Id = Math.Abs(compoundItem.Id.ToInt32() +
                                              compoundItem.SecondaryComponent.Id.ToInt32()),
                                Sku = compoundItem.SecondaryComponent.Product?.Number,
                                Quantity = compoundItem.Amount,
                                Price = compoundItem.SecondaryComponent.ResultSum,
                                IsModifer = false,
                                ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32())
                            });

                            compoundItem.SecondaryComponent.Modifiers?.ToList()
                                .ForEach(modifier => result.Add(
                                    new Product
                                    {
                                        Id = Math.Abs(compoundItem.Id.ToInt32() + modifier.Id.ToInt32()),
                                        Sku = modifier.Product?.Number,
                                        Quantity = modifier.Amount,
                                        Price = modifier.ResultSum,
                                        IsModifer = true,
                                        ParentPositionNum =
                                            Math.Abs(compoundItem.Id.ToInt32() +
                                                     compoundItem.SecondaryComponent.Id.ToInt32())
                                    }));
                        }

                        // Common modifiers belong to the whole compound, so their
                        // ParentPositionNum is |compound Id|.
                        compoundItem.CommonModifiers?.ToList()
                            .ForEach(modifier => result.Add(new Product
                            {
                                Id = Math.Abs(compoundItem.Id.ToInt32() + modifier.Id.ToInt32()),
                                Sku = modifier.Product?.Number,
                                Quantity = modifier.Amount,
                                Price = modifier.ResultSum,
                                IsModifer = true,
                                ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32())
                            }));
                    }

                    // Empty for item kinds not matched above, so SelectMany simply skips them.
                    return result;
                }).ToArray();
        }

        #endregion
    }
}
