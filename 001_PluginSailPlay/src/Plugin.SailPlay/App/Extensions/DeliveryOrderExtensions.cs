/*
 * Tells whether a delivery order's origin name upper-cases to "EVO"; a null order or origin gives
 * false.
 */
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions;

public static class DeliveryOrderExtensions
{
    public static bool IsCofixDelivery(this IDeliveryOrder? deliveryOrder)
    {
        return deliveryOrder?.OriginName?.ToUpper() == "EVO"; 
    }
}
