/*
 * Stores and reads the premium client id as a nullable Guid in the order's external data under a
 * fixed key. SendToMts reads it to decide whether to record history, and for which client.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;

namespace Plugin.SailPlay.App.Extensions.Order.Mts
{
    public static class OrderMtsPremiumClientIdExtensions
    {
        const string PremiumClientIdKey = "PremiumClientIdData";

        public static IOrder SetPremiumClientId(this IOrder order, Guid? clientId, IOperationService operationService = null)
        {
            return order.TrySetExternalData(PremiumClientIdKey, clientId, operationService);
        }

        public static Guid? GetPremiumClientId(this IOrder order)
        {
            return order.GetExternalData<Guid?>(PremiumClientIdKey);
        }
    }
}
