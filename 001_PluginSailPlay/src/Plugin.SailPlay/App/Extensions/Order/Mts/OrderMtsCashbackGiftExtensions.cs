/*
 * Stores a cash-back gift product id in the order's external data under one fixed key, reads it
 * back, and checks whether that product is among the order's non-deleted items.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using System.Linq;

namespace Plugin.SailPlay.App.Extensions.Order.Mts
{
    public static class OrderMtsCashbackGiftExtensions
    {
        const string CashbackGiftKey = "CashbackGiftData";

        public static IOrder SetCashbackGiftId(this IOrder order, Guid? productId, IOperationService operationService = null)
        {
            return order.TrySetExternalData(CashbackGiftKey, productId, operationService);
        }

        public static Guid? GetCashbackGiftId(this IOrder order)
        {
            return order.GetExternalData<Guid?>(CashbackGiftKey);
        }

        public static bool CashbackGiftAdded(this IOrder order)
        {
            var product = order.GetCashbackGiftId();
            return CheckProductAdded(order, product);
        }

        /// <summary>
        /// Returns false when no id is given. Otherwise a non-deleted item matches when it is a
        /// product item for that product, a compound item whose primary or secondary component has
        /// it, or a service item whose service Id equals it. Any other item kind does not match.
        /// </summary>
        public static bool CheckProductAdded(this IOrder order, Guid? product)
        {
            if (product == null)
                return false;

            return order.Items.Where(item => !item.Deleted).Any(item =>
            {
                if (item is IOrderProductItem productItem)
                    return productItem.Product.Id == product;
                else if (item is IOrderCompoundItem compoundProductItem)
                {
                    if (compoundProductItem.PrimaryComponent.Product.Id == product)
                        return true;
                    else if (compoundProductItem.SecondaryComponent?.Product.Id == product)
                        return true;
                    else
                        return false;
                }
                else if (item is IOrderServiceItem serviceProductItem)
                    return serviceProductItem.Service.Id == product;
                return false;
            });
        }
    }
}
