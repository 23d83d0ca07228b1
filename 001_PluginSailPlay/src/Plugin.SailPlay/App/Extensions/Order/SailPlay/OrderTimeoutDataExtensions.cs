using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay;

/// <summary>
/// Методы расширения для IOrder для работы с данными о таймауте заказа.
/// </summary>
public static class OrderTimeoutDataExtensions
{
    private const string TimeoutDataKey = "TimeoutData";

    /// <summary>
    /// A null value can be stored. GetTimeoutValue then reports no Timeout attribute.
    /// </summary>
    public static IOrder SetTimeoutData(this IOrder order, bool? value, IOperationService operationService = null)
    {
        return order.TrySetExternalData(TimeoutDataKey, value, operationService);
    }

    public static bool? GetTimeoutData(this IOrder order)
    {
        // Returns null when the key was never set, which keeps "unset" distinct from false.
        return order.GetExternalData<bool?>(TimeoutDataKey);
    }
}
