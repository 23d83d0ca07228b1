/*
 * Keeps an order's premium status in its external data under a fixed key. Reads go through a
 * nullable PremiumStatus and fall back to the enum's default when the stored value reads back as
 * null, so callers always get a value.
 */
using Clients.MtsPremium.Enum;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.Mts
{
    public static class OrderMtsPremiumStatusExtensions
    {
        const string PremiumStatusKey = "PremiumStatusData";

        public static IOrder SetPremiumStatus(this IOrder order, PremiumStatus status, IOperationService operationService = null)
        {
            return order.TrySetExternalData(PremiumStatusKey, status, operationService);
        }

        public static PremiumStatus GetPremiumStatus(this IOrder order)
        {
            return order.GetExternalData<PremiumStatus?>(PremiumStatusKey) ?? default;
        }
    }
}
