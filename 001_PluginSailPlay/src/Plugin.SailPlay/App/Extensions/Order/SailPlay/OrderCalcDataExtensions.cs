using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using Newtonsoft.Json;
using Plugin.SailPlay.App.Helpers;
using RestSharp;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    public static class OrderCalcDataExtensions
    {
        private const int VerboseDefaultValue = 1;

        /// <summary>Ключ с кешом</summary>
        private const string MarketingActionCalcDataKey = "MarketingActionCalcData";

        /// <summary>
        /// Установка кэш метода Акция - маркетинговый расчет
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">Операционный сервис</param>
        public static IOrder MarketingActionCalc(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            try
            {
                // Work on the latest version of the order, since the passed instance may be stale.
                // A null order short-circuits to null without calling the service.
                order = order?.GetCurrentVersion();
                if (order is null)
                {
                    return null;
                }

                // Получение атрибутов
                PurchaseAttributes attributes = order.GetOrderAttributes();

                // Получение данных чекина
                var checkinData = order.GetCheckinData();

                // Получение номера телефона
                var phoneNumber = !string.IsNullOrWhiteSpace(checkinData?.UserPhone) ? checkinData?.UserPhone : null;

                // Получение перечня промокодов
                var promocodeList = new List<string> { order.GetPromocodeData() ?? string.Empty }.Where(item => !string.IsNullOrWhiteSpace(item)).ToList();

                // The phone is sent as null when blank, and promocodes as an empty array when the
                // order has none.
                var result = PluginContext.PurchaseClient.Calc(
                    new Dictionary<CalcParam, object>
                    {
                        { CalcParam.Phone , phoneNumber },
                        { CalcParam.UsePromocodes , promocodeList.ToArray() },
                        { CalcParam.Cart , order.Items.GetCart(order) },
                        { CalcParam.Verbose ,  VerboseDefaultValue },
                        { CalcParam.Attributes , attributes }
                    });

                // A status code of 0 means no HTTP response came back, so the timeout flag is set
                // to true; any received response resets it to null. The order is reassigned
                // because SetTimeoutData returns the version to keep working with.
                if (result.StatusCode == 0)
                {
                    order = order.SetTimeoutData(true, operationService);
                }
                else
                {
                    order = order.SetTimeoutData(null, operationService);
                }

                CalcResponceContent content = result.Data;
                // Only a response with Default status is cached. A missing body or any other
                // status clears the entry, so a previous calculation is never reused for this
                // order.
                if (content != null && content.Status == ResponceStatus.Default)
                {
                    order.SetMarketingActionCalcData(content);
                }
                else
                {
                    order.SetMarketingActionCalcData(null);
                }

                return order;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, so callers still see the
                // failure.
                Log.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Установка кэша по методу Акция - маркетинговый расчет
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="calcData">Данные для кеша Акция - Отдает планируемую начисление баллов по корзине, с более развернутой информацией, чем процессинг.
        /// Работает по указанному идентификатору установки POS, итогом расчета отдает id. 
        /// Дальнейший чек без согласия клиента не возможен. <see cref="CalcResponceContent"/></param>
        public static void SetMarketingActionCalcData(this IOrder order, CalcResponceContent calcData)
        {
            // One entry per order id. GetMarketingActionCalcData must build the same key.
            string key = $"{MarketingActionCalcDataKey}-{order.Id.ToString()}";

            if (calcData is null)
            {
                PluginContext.AppCache.Remove(key);
                Log.Information("Cache cleared for key {Key}: calcData is null", key);

                return;
            }

            // Each read of the entry restarts the 4-hour window.
            PluginContext.AppCache.Add(key, calcData, new Microsoft.Extensions.Caching.Memory.MemoryCacheEntryOptions
            {
                // Данные считаются устаревшими, если они не просматриваются 4 часа
                SlidingExpiration = TimeSpan.FromHours(4)
            });

            Log.Information("By key {Key} the value was written: {Data}", $"{MarketingActionCalcDataKey}-{order.Id.ToString()}", JsonConvert.SerializeObject(calcData));
        }

        /// <summary>
        /// Получение кеша по методу Акция - маркетинговый расчет
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Данные для кеша Акция - Отдает планируемую начисление баллов по корзине, с более развернутой информацией, чем процессинг.
        /// Работает по указанному идентификатору установки POS, итогом расчета отдает id. 
        /// Дальнейший чек без согласия клиента не возможен. <see cref="CalcResponceContent"/></returns>
        public static CalcResponceContent GetMarketingActionCalcData(this IOrder order)
        {
            return PluginContext.AppCache.Get<CalcResponceContent>($"{MarketingActionCalcDataKey}-{order.Id.ToString()}");
        }
    }
}
