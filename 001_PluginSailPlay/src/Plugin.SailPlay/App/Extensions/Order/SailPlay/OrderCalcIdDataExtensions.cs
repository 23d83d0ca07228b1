/*
 * Writes and reads an order's calculation id string through the order's external-data helpers.
 * Both methods use one fixed key, so a value set here is what a later get call reads back.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    public static class OrderCalcIdDataExtensions
    {
        /// <summary>Ключ для данных об идентификаторе расчета</summary>
        private const string CalcIdDataKey = "CalcIdData";

        public static IOrder SetCalcIdData(this IOrder order, string calcId, IOperationService operationService = null)
        {
            return order.TrySetExternalData(CalcIdDataKey, calcId, operationService);
        }

        public static string GetCalcIdData(this IOrder order)
        {
            return order.GetExternalData<string>(CalcIdDataKey);
        }
    }
}
