/*
 * Keeps an order's promo code string and its status under two separate external-data keys. Every
 * setter also resets the cashback gift id to null, so changing either the code or the status drops
 * any gift chosen earlier. Clearing writes an empty string or the Default status instead of
 * removing the value.
 */
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    public static class OrderPromocodesExtensions
    {
        /// <summary>Ключ с данными</summary>
        private const string PromocodesDataKey = "PromocodesData";

        /// <summary>Ключ со статусом</summary>
        private const string PromocodeStatusKey = "PromocodeStatusKey";

        /// <summary>
        /// Установка промокода для заказа со сбросом идентификатора подарка-кэшбэка
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="promocode">Промокод</param>
        /// <param name="operationService">Операционный сервис</param>
        /// <returns>Заказ iiko</returns>
        public static IOrder SetPromocodeData(this IOrder order, string promocode, IOperationService operationService = null)
        {
            // SetCashbackGiftId is called on the order returned by the first write, so the two
            // writes happen in order.
            return order.TrySetExternalData(PromocodesDataKey, promocode, operationService)
                .SetCashbackGiftId(null, operationService);
        }

        public static IOrder ClearPromocodeData(this IOrder order, IOperationService operationService = null)
        {
            // After a clear, the promo code reads back as an empty string, and the gift id is
            // reset as well.
            return order.SetPromocodeData(string.Empty, operationService);
        }

        public static string GetPromocodeData(this IOrder order)
        {
            return order.GetExternalData<string>(PromocodesDataKey);
        }

        public static IOrder SetPromocodeStatus(this IOrder order, PromocodeHelper.PromocodeStatus promocodeStatus, IOperationService operationService = null)
        {
            // Setting any status, including Default through ClearPromocodeStatus, also resets the
            // cashback gift id.
            return order.TrySetExternalData(PromocodeStatusKey, promocodeStatus, operationService)
                .SetCashbackGiftId(null, operationService);
        }

        public static IOrder ClearPromocodeStatus(this IOrder order, IOperationService operationService = null)
        {
            return order.SetPromocodeStatus(PromocodeHelper.PromocodeStatus.Default, operationService);
        }

        public static PromocodeHelper.PromocodeStatus GetPromocodeStatus(this IOrder order)
        {
            return order.GetExternalData<PromocodeHelper.PromocodeStatus>(PromocodeStatusKey);
        }
    }
}
