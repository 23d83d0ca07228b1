/*
 * Records SailPlay purchase attributes on a non-delivery order as one JSON object under the key
 * "ExternalData_json". Delivery orders are returned unchanged and nothing is written for them.
 */
using Clients.SailPlay.Models;
using Clients.SailPlay.Converters;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    public static class OrderAttributeAddedDataExtensions
    {
        public static IOrder SetSailPlayAttributes(this IOrder order, PurchaseAttributes attributes, IOperationService operationService = null)
        {
            if (order is IDeliveryOrder)
                return order;

            operationService ??= PluginContext.Operations;

            // A missing CashierId falls back to the current user's id. The other missing fields
            // become empty strings, so all four keys are always present in the stored JSON.
            var externalData =
                new
                {
                    cashierId = attributes.CashierId?.ToString() ?? operationService.GetCurrentUser().Id.ToString() ?? string.Empty,
                    waiterId = attributes.WaiterId?.ToString() ?? string.Empty,
                    employeeWithOpenshift = attributes.EmployeeWithOpenshift ?? string.Empty,
                    deliveryType = attributes.DeliveryType ?? string.Empty
                };

            return order.TrySetExternalData("ExternalData_json", externalData, operationService);
        }
    }
}
