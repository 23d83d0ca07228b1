using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay;

/// <summary>
/// Методы расширения для IOrder для работы с признаком добавления скидки SailPlay.
/// </summary>
public static class SailPlayDiscountAddedDataExtensions
{
    private const string DataKey = "SailPlayDiscountAddedData";

    /// <summary>
    /// Установить признак добавления скидки SailPlay.
    /// </summary>
    public static IOrder SetSailPlayDiscountAdded(this IOrder order, IOperationService operationService)
    {
        return order.TrySetExternalData(DataKey, true, operationService);
    }

    /// <summary>
    /// Сбросить признак добавления скидки SailPlay.
    /// </summary>
    public static IOrder ClearSailPlayDiscountAdded(this IOrder order, IOperationService operationService)
    {
        // Clearing writes false rather than removing the key. An absent key and false both read as
        // not added.
        return order.TrySetExternalData(DataKey, false, operationService);
    }

    /// <summary>
    /// Проверить признак добавления скидки SailPlay.
    /// </summary>
    public static bool SailPlayDiscountAdded(this IOrder order)
    {
        // A flag that was never set reads as false.
        return order.GetExternalData<bool?>(DataKey) ?? false;
    }
}
