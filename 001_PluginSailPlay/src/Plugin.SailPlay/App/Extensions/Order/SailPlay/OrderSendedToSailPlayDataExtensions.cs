/*
 * Stores in the order's external data, under a fixed key, whether the order was sent to SailPlay;
 * an unset value counts as not sent. The setters pass an optional operation service to
 * TrySetExternalData and return its result.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay;

public static class OrderSendedToSailPlayDataExtensions
{
    private const string SendedToSailPlayKey = "SendedToSailPlayData";

    public static bool IsSendedToSailPlay(this IOrder order)
    {
        return order.GetExternalData<bool?>(SendedToSailPlayKey) ?? false;
    }

    public static IOrder AsSendedToSailPlay(this IOrder order, IOperationService operationService = null)
    {
        return order.TrySetExternalData(SendedToSailPlayKey, true, operationService);
    }

    public static IOrder AsUnsendedToSailPlay(this IOrder order, IOperationService operationService = null)
    {
        return order.TrySetExternalData(SendedToSailPlayKey, false, operationService);
    }
}
