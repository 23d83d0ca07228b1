using System;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    /// <summary>
    /// Методы расширения для чекина
    /// </summary>
    public static class OrderCheckinDataExtensions
    {
        /// <summary>Ключ для данных о чекине</summary>
        private const string CheckinDataKey = "CheckinData";

        /// <summary>
        /// Установка данных для заказа
        /// <param name="order">Заказ</param>
        /// </summary>
        /// <param name="checkinData">Данные по чекину</param>
        public static IOrder SetCheckinData(this IOrder order, CheckinData checkinData, IOperationService operationService = null)
        {
            return order.TrySetExternalData(CheckinDataKey, checkinData, operationService);
        }

        /// <summary>
        /// Удаление данных по чекину для заказа
        /// </summary>
        public static IOrder ClearCheckinData(this IOrder order, IOperationService operationService = null)
        {
            return order.SetCheckinData(null, operationService);
        }

        /// <summary>
        /// Получение данных заказа по чекину
        /// </summary>
        public static CheckinData GetCheckinData(this IOrder order)
        {
            try
            {
                return order.GetExternalData<CheckinData>(CheckinDataKey);
            }
            catch (Exception ex)
            {
                Log.Information(ex, ex.Message);

                return null;
            }
        }
    }
}
