/*
 * Keeps a flag in the order's external data that tells whether the order has been reported to the
 * premium history service. IsSendedToMts treats a null value as false, and AsSendedToMts writes
 * true after a successful report. AsUnsendedToMts writes false, so the next SendToMts call reports
 * the order again.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.Mts
{
    public static class OrderSendedToMtsDataExtensions
    {
        const string SendedToMtsKey = "SendedToMtsData";

        public static bool IsSendedToMts(this IOrder order)
        {
            return order.GetExternalData<bool?>(SendedToMtsKey) ?? default;
        }

        public static IOrder AsSendedToMts(this IOrder order, IOperationService operationService = null)
        {
            return order.TrySetExternalData(SendedToMtsKey, true, operationService);
        }

        public static IOrder AsUnsendedToMts(this IOrder order, IOperationService operationService = null)
        {
            return order.TrySetExternalData(SendedToMtsKey, false, operationService);
        }
    }
}
