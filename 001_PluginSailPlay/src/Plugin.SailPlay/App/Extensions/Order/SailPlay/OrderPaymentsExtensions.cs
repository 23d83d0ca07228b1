/*
 * Reads the SailPlay points and discount payments already in an order, and turns a stored SailPlay
 * cart calculation into payment items on the order. AddSailPlayDiscount takes the saved
 * calculation and the saved point count. It derives the discount as the old cart total minus the
 * new cart total. It then queues a points payment and a discount payment in one edit session,
 * submits them, and records whether a discount was added. Failures are logged and clear that
 * discount-added flag instead of being thrown.
 */
using System;
using System.Linq;
using Serilog;
using Resto.Front.Api;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using System.Runtime.Remoting;
using RestSharp;
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Plugin.SailPlay.App.Helpers;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using Plugin.SailPlay.App.Models;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    /// <summary>
    /// Методы расширения для работы с оплатами системы лояльности SailPlay
    /// </summary>
    public static class OrderPaymentsExtensions
    {
        /// <summary>
        /// Получение суммы по оплате баллами в системе лояльности, добавленной в данный заказ
        /// </summary>
        public static int GetSailPlayPointsCount(this IOrder order)
        {
            // The current version is read so that payments added after the caller's snapshot are
            // counted; a null order yields 0.
            order = order?.GetCurrentVersion();
            if (order is null)
            {
                return 0;
            }

            var loyaltyPaymentType = PluginContext.Operations.GetSailPlayPaymentType();
            // If no SailPlay points payment type is found, no payment can match, so the result is
            // 0.
            if (loyaltyPaymentType == null)
            {
                return 0;
            }

            // Sums every payment whose type id matches. The cast to int drops any fraction, so
            // payments totalling 150.75 give 150.
            return (int)order.Payments.Where(item => item.Type.Id == loyaltyPaymentType.Id).Sum(item => item.Sum);
        }

        /// <summary>
        /// Получение суммы по оплате скидкой в системе лояльности, добавленной в данный заказ
        /// </summary>
        public static decimal GetSailPlayDiscountPointsCount(this IOrder order)
        {
            order = order?.GetCurrentVersion();
            if (order is null)
            {
                return 0;
            }

            var loyaltyPaymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();
            if (loyaltyPaymentType == null)
            {
                return 0;
            }

            // Unlike the points total, this sum stays decimal, so 150.75 is returned as is.
            return order.Payments.Where(item => item.Type.Id == loyaltyPaymentType.Id).Sum(item => item.Sum);
        }

        public static IOrder AddSailPlayDiscount(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            order = order?.GetCurrentVersion();
            if (order is null)
            {
                // A null order is returned as null without touching any service.
                return order;
            }

            try
            {
                var sailPlayCalcData = order.GetMarketingActionCalcData();
                operationService ??= PluginContext.Operations;

                // The calculation is applied only when it exists and its status is Default;
                // otherwise the order comes back unchanged.
                if (sailPlayCalcData != null && sailPlayCalcData.Status == ResponceStatus.Default)
                {
                    if (sailPlayCalcData.Cart is null)
                    {
                        return order;
                    }

                    if (sailPlayCalcData.Cart.Positions is null)
                    {
                        return order;
                    }

                    // Example: two positions priced 300 and 200 with new prices 250 and 200 give
                    // oldPrice 500, newPrice 450 and a discount of 50.
                    decimal discount, oldPrice = sailPlayCalcData.Cart.Positions.Sum(i => i.Price),
                        newPrice = sailPlayCalcData.Cart.Positions.Sum(i => i.NewPrice);

                    // Полный расчет в накладной, определяем сумму скидки
                    discount = (oldPrice - newPrice);

                    // Получаем сохраненную в заказе сумму бонусных баллов
                    int points = order.GetPointsData();

                    Log.Information("Old SailPlay cart price: {OldPrice}", oldPrice);
                    Log.Information("New cart price from SailPlay: {NewPrice}", newPrice);
                    Log.Information("Sum of points for substitution in receipt: {Points}", points);
                    Log.Information("Estimated discount amount for substitution in receipt: {Discount}", discount);

                    Resto.Front.Api.Editors.IEditSession editSession;
                    // If the given service throws RemotingException while creating a session, the
                    // plugin's own operations service creates it instead.
                    try
                    {
                        editSession = operationService.CreateEditSession();
                    }
                    catch (RemotingException) // старый iikoFront
                    {
                        editSession = PluginContext.Operations.CreateEditSession();
                    }

                    // Добавляем сумму бонусов по заказу для вычета из стоимости оплаты
                    order = order.GetCurrentVersion()
                        .AddPoints(points, editSession)
                        .GetCurrentVersion()
                        .AddDiscount(discount, editSession);

                    // Both payment items were queued in the same session, so one submit applies
                    // them together. Each helper skips amounts of zero or less. The flag is set
                    // only for a positive discount, so a zero or negative result clears it.
                    try
                    {
                        editSession.SubmitChanges(operationService);

                        if (discount > 0)
                        {
                            order.SetSailPlayDiscountAdded(operationService);
                        }
                        else
                        {
                            order.ClearSailPlayDiscountAdded(operationService);
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // A submit that throws InvalidOperationException is logged at information
                        // level only, and the flag is cleared.
                        Log.Information(ex.Message);
                        order.ClearSailPlayDiscountAdded(operationService);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including from reading the calculation or creating the
                // session, is logged and clears the flag; the order is still returned.
                Log.Error(ex, ex.Message);
                order.ClearSailPlayDiscountAdded(operationService);
            }

            return order;
        }

        /// <summary>
        /// Добавление в накладную оплаты скидкой
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="discount">Сумма скидки</param>
        /// <param name="editSession">Сессия редактирования заказа</param>
        private static IOrder AddDiscount(this IOrder order, decimal discount, Resto.Front.Api.Editors.IEditSession editSession)
        {
            // A discount of zero or less adds nothing; for example, a cart whose new total exceeds
            // its old one gives a negative value and is skipped.
            if (discount > 0)
            {
                try
                {
                    var bonusType = PluginContext.Operations.GetSailPlayDiscountPaymentType();
                    // Each item gets a fresh GUID as its custom data. An error here is logged and
                    // swallowed, so the caller still submits whatever else the session holds.
                    editSession.AddExternalPaymentItem(
                        discount,
                        false,
                        new ExternalPaymentItemAdditionalData { CustomData = Guid.NewGuid().ToString() },
                        null,
                        bonusType,
                        order,
                        null);

                    Log.Information("A discount was added to the order in the amount of: {Discount}", discount);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to add discount: {ErrorMessage}", ex.Message);
                }
            }

            return order;
        }

        /// <summary>
        /// Добавление в накладную оплаты баллами
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="points">Количество бонусных баллов</param>
        /// <param name="editSession">Сессия редактирования заказа</param>
        private static IOrder AddPoints(this IOrder order, decimal points, Resto.Front.Api.Editors.IEditSession editSession)
        {
            // Zero or negative points add no item, so an order with no saved points gets only the
            // discount payment.
            if (points > 0)
            {
                try
                {
                    var bonusType = PluginContext.Operations.GetSailPlayPaymentType();
                    editSession.AddExternalPaymentItem(
                        points,
                        false,
                        new ExternalPaymentItemAdditionalData { CustomData = Guid.NewGuid().ToString() },
                        null,
                        bonusType,
                        order,
                        null);

                    Log.Information("A bonus type has been added to the order in the amount of: {Points}", points);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to add bonus points: {ErrorMessage}", ex.Message);
                }
            }

            return order;
        }
    }
}
