/*
 * Reports closed-order data to two outside services. SendToMts records one history item for the
 * order's premium client and marks the order as sent. SendToMtsCashback posts a certificate
 * notification. Both skip their work when attrs.NotDiscount has text, log any exception instead of
 * throwing, and return the same order so calls can be chained.
 */
using Clients.MtsCashback.Models;
using Clients.MtsPremium.Models;
using Clients.SailPlay.Models;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using RestSharp;
using Serilog;
using System;
using Resto.Front.Api.Data.Orders;

namespace Plugin.SailPlay.App.Extensions.Order.Mts
{
    public static class OrderMtsExtensions
    {
        public static Resto.Front.Api.Data.Orders.IOrder SendToMts(this IOrder order, PurchaseAttributes attrs)
        {
            if (order == null)
                return order;

            // Only closed orders are reported, since the history item needs CloseTime.
            if (!order.CloseTime.HasValue)
                return order;

            try
            {
                if (string.IsNullOrWhiteSpace(attrs.NotDiscount))
                {
                    var premiumId = order.GetPremiumClientId();
                    if (premiumId.HasValue)
                    {
                        // The sent flag in external data stops a second history item from being
                        // recorded when this runs again for the same order.
                        if (order.IsSendedToMts()) return order;

                        var setHistoryItminsResponse = PluginContext.PremiumClient.SetHistoryItem(
                            premiumId.Value,
                            PluginContext.MtsConfig.LocationId,
                            order.Id,
                            order.CloseTime.Value,
                            new Preference[0]
                        );

                        // The flag is set only on HTTP 200, so any other status leaves the order
                        // unsent and a later call tries again.
                        if (setHistoryItminsResponse.StatusCode == System.Net.HttpStatusCode.OK)
                            order.AsSendedToMts();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, 
                    "An error occurred while creating order {OrderNum}:{OrderId} in MTS: {ErrorMessage}",
                    order.Number, order.Id, ex.Message);
            }

            return order;
        }

        public static Resto.Front.Api.Data.Orders.IOrder SendToMtsCashback(this IOrder order, PurchaseAttributes attrs)
        {
            if (order == null)
                return order;

            try
            {
                if (string.IsNullOrWhiteSpace(attrs.NotDiscount))
                {
                    var promocode = order.GetPromocodeData();
                    var gitfProduct = order.GetCashbackGiftId();

                    // The promocode joins the gift product id and the stored promocode as
                    // "{gift}&{promo}@"; a null gift id leaves the part before & empty. Nothing is
                    // posted when CertificateClient is null.
                    PluginContext.CertificateClient?.PostNotify(new CertificateNotification()
                    {
                        PartnerId = "Norvimex_new",
                        Promocode = $"{gitfProduct}&{promocode}@",
                        PromocodeStatus = Clients.MtsCashback.Enums.PromocodeStatus.SENT_TO_CASHIER,
                        Time = order.OpenTime
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex,
                    "An error occurred while sending certificate {OrderNum}:{OrderId} in MTS Cashback: {ErrorMessage}",
                    order.Number, order.Id, ex.Message);
            }

            return order;
        }
    }
}
