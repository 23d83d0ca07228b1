/*
 * Stores an order's "check-in by hand" flag as external data and reads it back, where an absent or
 * unreadable value gives a null bool? that maps to false.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    public static class OrderCheckInByHandExtensions
    {
        private const string CheckinByHandKey = "CheckinByHandKey";

        public static IOrder SetCheckInByHand(this IOrder order, bool checkInByHand, IOperationService operationService = null)
            => order.TrySetExternalData(CheckinByHandKey, checkInByHand, operationService);

        public static bool GetCheckInByHand(this IOrder order)
            => order.GetExternalData<bool?>(CheckinByHandKey) ?? false;
    }
}
