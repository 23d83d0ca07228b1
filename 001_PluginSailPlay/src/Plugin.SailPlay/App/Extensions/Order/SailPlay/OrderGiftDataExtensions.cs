using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    /// <summary>
    /// Методы расширения для подарочных позиций
    /// </summary>
    public static class OrderGiftDataExtensions
    {
        private const string PositionAsGiftKey = "PositionAsGift:{0}";

        /// <summary>
        /// Проверка позиции заказа, что она является подарком
        /// </summary>
        public static bool PositionIsGift(this IOrder order, Guid positionId)
        {
            return order.GetExternalData<bool?>(string.Format(PositionAsGiftKey, positionId)) ?? false;
        }

        /// <summary>
        /// Установить признак, что позиция заказа является подарком
        /// </summary>
        public static IOrder SetPositionAsGift(this IOrder order, Guid positionId, IOperationService operationService = null)
        {
            return order.TrySetExternalData(string.Format(PositionAsGiftKey, positionId), true, operationService);
        }
    }
}
