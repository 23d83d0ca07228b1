/*
 * Sends closed orders to SailPlay as purchases and removes them again. SendToSailPlay acts only on
 * a non-null, closed order that is not yet marked as sent. It builds the attributes and purchase
 * parameters, posts them through PurchaseClient (keyed by the check-in phone when there is one),
 * stores the attributes on the order, marks the order as sent only on HTTP 200, and then forwards
 * the attributes to further senders. Both the create and delete calls use the same "Number / Id"
 * external id.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Clients.SailPlay.Models;
using Clients.SailPlay.Models.Responses.GetPurchase;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using Serilog;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay;

/// <summary>
/// Методы расширения для IOrder для работы с SailPlay.
/// </summary>
public static class OrderSailPlayExtensions
{
    public static string GetSailPlayOrderNum(this IOrder order)
    {
        if (order == null)
        {
            throw new ArgumentNullException(nameof(order));
        }

        // For order number 125 this gives "125 / " followed by the order Id. Purchases are created
        // and deleted by this id, so changing the format stops earlier purchases from being
        // deleted.
        return $"{order.Number} / {order.Id}";
    }

    public static IOrder SendToSailPlay(this IOrder order)
    {
        if (order is null)
        {
            return order;
        }

        if (!order.CloseTime.HasValue)
        {
            return order;
        }

        // The sent flag stops the same order from being submitted twice.
        if (order.IsSendedToSailPlay())
        {
            return order;
        }

        try
        {
            var orderAttributes = order.GetOrderAttributes();
            var checkinData = order.GetCheckinData();

            var createPurchaseParams  = new Dictionary<CreatePurchaseParam, object>()
            {
                { CreatePurchaseParam.ExtOrderId, order.GetSailPlayOrderNum() },
                { CreatePurchaseParam.PromocodeActivationsArray, new [] { order.GetPromocodeData() ?? string.Empty } },
                { CreatePurchaseParam.MaxPointsPayment, checkinData == null ? 0 : order.GetSailPlayPointsCount() },
                { CreatePurchaseParam.Cart, order.Items.GetCart(order) },
                { CreatePurchaseParam.DeliveryType, 1 },
                { CreatePurchaseParam.Attributes, orderAttributes }
            };

            var response = PluginContext.PurchaseClient.CreatePurchase(createPurchaseParams,
                checkinData != null ? new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, checkinData.UserPhone) : default);

            // From here on the method uses the order returned by SetSailPlayAttributes.
            order = order.SetSailPlayAttributes(orderAttributes);

            // A null or non-OK response leaves the order unmarked, so a later call sends it again.
            if (response?.StatusCode == HttpStatusCode.OK)
            {
                order.AsSendedToSailPlay();
            }

            // The further senders run whatever the SailPlay response was.
            order.SendToMts(orderAttributes).SendToMtsCashback(orderAttributes);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while creating order {OrderNum}:{OrderId} in SailPlay: {ErrorMessage}", order.Number, order.Id, ex.Message);
        }

        return order;
    }

    public static RestResponse<DeletedPurchaseResponceContent> DeleteFromSailPlay(this IOrder order)
    {
        if (order is null)
        {
            throw new ArgumentNullException(nameof(order));
        }

        try
        {
            var extOrderId = order.GetSailPlayOrderNum();
            return PluginContext.PurchaseClient.DeletePurchase(extOrderId);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while deleting order {OrderNum}:{OrderId} from SailPlay: {ErrorMessage}", order.Number, order.Id, ex.Message);
        }

        // Returns null after an exception, so callers must handle a null response.
        return null;
    }
}
