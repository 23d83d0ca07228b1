/*
 * Saves and reads an order's bonus point count under one external-data key. AddSailPlayDiscount
 * reads it back to size the points payment.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    public static class OrderPointsDataExtensions
    {
        /// <summary>Ключ для данных накопленных бонусных баллов</summary>
        private const string PointsDataKey = "PointsData";

        public static IOrder SetPointsData(this IOrder order, int points, IOperationService operationService = null)
        {
            return order.TrySetExternalData(PointsDataKey, points, operationService);
        }

        public static int GetPointsData(this IOrder order)
        {
            // A missing value reads as 0.
            return order.GetExternalData<int?>(PointsDataKey) ?? 0;
        }
    }
}
