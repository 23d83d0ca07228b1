using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions;

public static class DeliveryOrderExtensions
{
    public static bool IsCofixDelivery(this IDeliveryOrder? deliveryOrder)
    {
        return deliveryOrder?.OriginName?.ToUpper() == "EVO"; 
    }
}
