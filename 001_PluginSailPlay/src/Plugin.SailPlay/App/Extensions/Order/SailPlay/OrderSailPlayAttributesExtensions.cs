/*
 * Builds the PurchaseAttributes object that goes with an order to SailPlay. GetOrderAttributes
 * fills it from the order, its cashier and waiter, the check-in data, and the host restaurant,
 * terminal group and terminal, and hands each derived flag to a private helper. Most helpers catch
 * exceptions and fall back to a default, so one failing attribute does not stop the rest. The
 * NotDiscount result feeds both Premium and DiscountDeleted. Flags are text: "true" or null rather
 * than booleans.
 */
using System;
using System.Linq;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using Ninject;
using Plugin.SailPlay.App.Extensions.Order.Mts;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Serilog;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay;

/// <summary>
/// Методы расширения для IOrder для работы с атрибутами покупки SailPlay.
/// </summary>
public static class OrderSailPlayAttributesExtensions
{
    /// <summary>
    /// Получить данные об атрибутах покупки.
    /// </summary>
    public static PurchaseAttributes GetOrderAttributes(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        // A null order gives null attributes instead of throwing.
        if (order == null)
        {
            return null;
        }

        // Check-in data may be null, in which case BeforeTotalPoints stays null.
        var checkinData = order.GetCheckinData();

        var purchaseAttributes = new PurchaseAttributes
        {
            PaymentType = order.GetPaymentType(),
            DeliveryType = order.GetDeliveryType(),
            OpenDateTime = order.OpenTime,
            CloseDateTime = order.CloseTime
        };
        purchaseAttributes.CashierId = order.Cashier?.Id;
        purchaseAttributes.CashierName = order.Cashier?.Name;
        // Only the first role's name is kept; it is null when there is no cashier or no roles.
        purchaseAttributes.CashierRole = order.Cashier?.GetUserRoles()?.FirstOrDefault()?.Name;
        purchaseAttributes.WaiterId = order.Waiter?.Id;
        purchaseAttributes.BeforeTotalPoints = checkinData?.TotalPoints;
        purchaseAttributes.NotDiscount = order.GetNotDiscountValue();
        purchaseAttributes.Timeout = order.GetTimeoutValue();
        purchaseAttributes.Premium = order.GetPremiumValue();
        purchaseAttributes.Source = order.GetSourceValue();
        purchaseAttributes.DiscountDeleted = order.GetDiscountDeletedValue();
        purchaseAttributes.CheckInByHand = order.GetCheckInByHand();
        // Restaurant, terminal group and terminal values come from the plugin context, not the
        // order, so they describe the terminal doing the work.
        purchaseAttributes.IikoRestaurantName = PluginContext.Operations.GetHostRestaurant().Name;
        purchaseAttributes.IikoRestaurantAddress = PluginContext.Operations.GetHostRestaurant().Address;
        purchaseAttributes.IikoTerminalsGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id;
        purchaseAttributes.IikoTerminalsGroupName = PluginContext.Operations.GetHostTerminalsGroup().Name;
        purchaseAttributes.IikoTerminalId = PluginContext.Operations.GetHostTerminal().Id;
        purchaseAttributes.IikoTerminalName = PluginContext.Operations.GetHostTerminal().Name;
        purchaseAttributes.EmployeeWithOpenshift = PluginContext.Operations.GetEmployeeIdsWithOpenShift();
        purchaseAttributes.PaymentBin = order.GetBinNumber();
        purchaseAttributes.ReadyToYA = order.GetUseYPay();


        return purchaseAttributes;
    }

    private static string GetUseYPay(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        // Reads the value stored under "UseYPayAttribute" against the order's current version.
        var value = PluginContext.Kernel.Get<Plugin.Sdk.Interfaces.IExternalDataService>().TryGetOrderExternalData(
            "UseYPayAttribute",
            order.GetCurrentVersion()
        );
        
        // Empty or whitespace values become null, so the attribute is absent rather than blank.
        if (string.IsNullOrWhiteSpace(value))
            return null;
        else
            return value; 
    }
    
    

    /// <summary>
    /// Получить значение атрибута DiscountDeleted заказа.
    /// </summary>
    private static string GetDiscountDeletedValue(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        try
        {
            var notDiscountValue = order.GetNotDiscountValue();
            var sailPlayDiscountAdded = order.SailPlayDiscountAdded();
            
            // DiscountDeleted is "true" only when all three hold: premium status is Active,
            // NotDiscount is "true" (a non-delivery order with payments and no SailPlay discount
            // points), and the SailPlay discount flag is set. For example, with status Active, 0
            // discount points and the flag set, the result is "true"; with 5 points, NotDiscount
            // is null and so is this.
            var premiumStatus = order.GetPremiumStatus();
            //работа алгоритма MTS_DELETE_DISCOUNT - проставление атрибута DiscountDelete
            if (premiumStatus == Clients.MtsPremium.Enum.PremiumStatus.Active && notDiscountValue == "true" && sailPlayDiscountAdded)
            {
                return "true";
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while attempting to determine the value of the Premium attribute: {ErrorMessage}", ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Получить значение атрибута Premium заказа.
    /// </summary>
    private static string GetPremiumValue(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        try
        {
            var premiumStatus = order.GetPremiumStatus();

            // Premium needs NotDiscount not to be "true", while DiscountDeleted needs it to be
            // "true", so the two are never both "true" for one order.
            if (premiumStatus == Clients.MtsPremium.Enum.PremiumStatus.Active && order.GetNotDiscountValue() != "true")
            {
                return "true";
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while attempting to determine the value of the Premium attribute: {ErrorMessage}", ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Получить значение атрибута Source заказа.
    /// </summary>
    private static string GetSourceValue(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        try
        {
            // Only delivery orders have a Source: the origin name in upper case. Other orders, and
            // an unset origin, give null.
            if (order is Resto.Front.Api.Data.Orders.IDeliveryOrder deliveryOrder)
            {
                return deliveryOrder?.OriginName?.ToUpper();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while attempting to determine the value of the Premium attribute: {ErrorMessage}", ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Получить значение атрибута Timeout заказа.
    /// </summary>
    private static string GetTimeoutValue(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        // Delivery orders never carry a Timeout attribute.
        if (order is Resto.Front.Api.Data.Orders.IDeliveryOrder)
        {
            return null;
        }

        try
        {
            // The stored flag becomes "true" or "false"; an unset flag gives null.
            return order.GetTimeoutData()?.ToString().ToLower();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while attempting to determine the value of the Timeout attribute: {ErrorMessage}", ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Получить значение атрибута NotDiscount заказа.
    /// </summary>
    private static string GetNotDiscountValue(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        string notDiscountValue = null;

        // NotDiscount is null for delivery orders and for orders with no payments. It is "true"
        // when the SailPlay discount points count is zero or below, and null otherwise. Because
        // the value is assigned only as the last step, an exception also leaves it null.
        if (order is Resto.Front.Api.Data.Orders.IDeliveryOrder)
        {
            return null;
        }

        try
        {
            if (!order.Payments.Any())
            {
                return null;
            }

            if (order.GetSailPlayDiscountPointsCount() <= 0)
            {
                notDiscountValue = "true";
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while attempting to determine the value of the NotDiscount attribute: {ErrorMessage}", ex.Message);
        }

        return notDiscountValue;
    }

    /// <summary>
    /// Получить тип доставки заказа.
    /// </summary>
    private static string GetDeliveryType(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        if (order is Resto.Front.Api.Data.Orders.IDeliveryOrder)
        {
            try
            {
                // Gives the name of the service type. Any exception, such as one thrown when
                // OrderType is null, falls back to "Delivery".
                return order.OrderType.OrderServiceType.ToString();
            }
            catch (Exception)
            { 
                return "Delivery";
            }
        }
        else
        {
            // Every non-delivery order is "Common".
            return "Common";
        }
    }

    /// <summary>
    /// Получить тип оплаты заказа.
    /// </summary>
    private static string GetPaymentType(this Resto.Front.Api.Data.Orders.IOrder order)
    {
        try
        {
            var discountPaymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();
            var pointsPaymentType = PluginContext.Operations.GetSailPlayPaymentType();
            var yandexQuickPayPaymentType = PluginContext.Operations.GetYandexQuickPayPaymentType();
            
            // A quick-pay payment anywhere in the order takes precedence over all other payments.
            if (order.Payments.Any(p => p.Type.Id == yandexQuickPayPaymentType.Id))
            {
                return "YandexQuickPay";
            }
            
            // SailPlay discount and points payments are left out, and the rest are reduced to
            // their distinct kinds. One kind gives that kind's name and several give "Combined".
            // For example, two card payments plus a points payment give the card kind's name,
            // while cash plus card gives "Combined". With nothing left, the result is "None".
            var payments = order.Payments
                                .Where(item => item.Type.Id != discountPaymentType.Id)
                                .Where(item => item.Type.Id != pointsPaymentType.Id)
                                .GroupBy(item => item.Type.Kind)
                                .Select(item => item.Key);

            int paymentsCount = payments != null ? payments.Count() : 0;

            if (paymentsCount == 1)
            {
                return payments.First().ToString();
            }
            else if (paymentsCount > 1)
            {
                return "Combined";
            }

            return "None";
        }
        catch (Exception)
        {
            // Any exception while resolving the payment types or reading the payments gives
            // "None".
            return "None";
        }
    }
}
