/*
 * Adds helpers on the front API's operation service: finding the payment types the plugin relies
 * on, listing employees with open shifts, detaching an order's guest, and showing on-screen
 * messages. Payment types are found by payment system key or by name, and one of these lookups is
 * cached in the shared app cache. The three message helpers share one pattern. Each fills in a
 * default timeout, returns quietly when the service is null or the text is blank, forwards the
 * message with a fixed sender label, logs it, and swallows any exception so a display failure
 * never reaches the caller.
 */
using System;
using System.Linq;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;

namespace Plugin.SailPlay.App.Extensions
{
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Получить employeeIds
        /// </summary>
        /// <param name="operationService"></param>
        /// <returns></returns>
        public static string GetEmployeeIdsWithOpenShift(this IOperationService operationService)
        {
            // Comma-joins the IDs of users whose session is open. For example, two such users give
            // "id1,id2", and with none the result is an empty string.
            return string.Join(",",
                operationService.GetUsers(false)
                    .Where(entity => entity.IsSessionOpen)
                    .Select(entity => entity.Id)
            );
        }

        /// <summary>
        /// Получения для QuickPay
        /// </summary>
        /// <param name="operationService"></param>
        /// <returns></returns>
        public static IPaymentType? GetYandexQuickPayPaymentType(this IOperationService operationService)
        {
            if (operationService is null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            /*
             * https://developer.iiko.ru/resto_front_api/R8/type_Resto_Front_Api_Data_Payments_IPaymentType.html
             * https://github.com/iiko/front.api.sdk/blob/master/ru/front.api/RegisteringPlugins.md#Providing_Payment_Types
             */

            try
            {
                // The lookup runs only when the cache has no entry under this method's name, so
                // all callers share one cached result whichever service instance they pass.
                return PluginContext.AppCache.GetOrAdd(nameof(GetYandexQuickPayPaymentType), cxt =>
                {
                    var result = operationService.GetPaymentTypes().FirstOrDefault(i =>
                        operationService.GetPaymentSystemKey(i).Equals("YandexQuickPay",
                            StringComparison.OrdinalIgnoreCase));
                
                    // A type that is found stays cached as long as it is read again within an
                    // hour. A missing one expires after one second, so a type configured later is
                    // picked up almost at once rather than a cached null lingering.
                    cxt.SlidingExpiration = result != null ? 1.Hours() : 1.Seconds();
                
                    return result;
                });
            }
            catch (Exception exception)
            {
                // Any failure, including one inside the cache, is logged at information level and
                // returned as null, so callers must treat null as "not configured".
                Log.Information(exception, "[ERROR] [{0}] Не удалось получить тип оплаты для {1}, проверьте что" +
                                           " данный тип оплаты настроен в Iiko Office",
                    nameof(GetYandexQuickPayPaymentType), "YPayPaymentProcessor");
                return null;
            }
        }

        public static IPaymentType? GetSailPlayPaymentType(this IOperationService operationService)
        {
            if (operationService is null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            // The name match comes first, compared case-insensitively. The payment system key is
            // checked only when no type has this name.
            var bonusPaymentType = operationService.GetPaymentTypes().FirstOrDefault(i =>
                i.Name.Equals("SailPlay", StringComparison.OrdinalIgnoreCase));

            if (bonusPaymentType is null)
            {
                try
                {
                    // SingleOrDefault throws when two or more types carry the key, and the catch
                    // turns that into null; zero matches give null directly. The key is compared
                    // case-sensitively here, unlike the name match above.
                    bonusPaymentType = operationService.GetPaymentTypes().SingleOrDefault(item =>
                        PluginContext.Operations.GetPaymentSystemKey(item) == "sailplaypay");
                }
                catch (InvalidOperationException exception)
                {
                    bonusPaymentType = null;
                    Log.Information(
                        "Ошибка получения бонусного типа оплаты." +
                        " По ключу бонусного типа оплаты настроено более одного платежа в iikoOffice: {ErMsg}",
                        exception.Message);
                }
            }

            return bonusPaymentType;
        }

        public static IPaymentType? GetSailPlayDiscountPaymentType(this IOperationService operationService)
        {
            if (operationService is null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            // The order is the reverse of GetSailPlayPaymentType: the key first, then any of three
            // fixed names compared case-insensitively. If several types match, the first one wins.
            var paymentTypeSailPlay = operationService.GetPaymentTypes().FirstOrDefault(item =>
                PluginContext.Operations.GetPaymentSystemKey(item) == "sailplay discount");

            if (paymentTypeSailPlay is null)
            {
                paymentTypeSailPlay = operationService.GetPaymentTypes().FirstOrDefault(i =>
                    i.Name.Equals("SailPlayDiscount", StringComparison.OrdinalIgnoreCase) ||
                    i.Name.Equals("Скидка Norvimex Club", StringComparison.OrdinalIgnoreCase) ||
                    i.Name.Equals("Discount Norvimex Club", StringComparison.OrdinalIgnoreCase));
            }

            return paymentTypeSailPlay;
        }

        public static void RemoveOrderClient(this IOperationService operationService, IOrder order)
        {
            // Only the first customer on the order is considered. A null list, no customers or an
            // empty Guid make the method do nothing.
            var clientId = order.CustomerIds
                ?.AsEnumerable()
                .FirstOrDefault();
            
            if (clientId.HasValue && clientId != Guid.Empty)
            {
                var client = operationService.TryGetClientById(clientId.Value);
                if (client == null)
                {
                    Log.Information(
                        "The guest added to the order was not found in the iiko database.");
                    return;
                }
            
                // This three-argument call resolves to the service's own method, not back to this
                // extension, and it commits the removal with the plugin credentials.
                operationService.RemoveOrderClient(order, client, PluginContext.Credentials);
            }
            
        }

        /// <summary>
        /// Отобразить ошибку на экране
        /// </summary>
        /// <param name="operationService"></param>
        /// <param name="message"></param>
        /// <param name="timeout"></param>
        public static void AddErrorMessage(this IOperationService operationService, string message,
            TimeSpan? timeout = null)
        {
            try
            {
                // Error messages default to 8 seconds on screen, against 4 seconds for warnings
                // and 2 for notifications.
                timeout ??= TimeSpan.FromSeconds(8);

                if (operationService is null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                operationService.AddErrorMessage(message, "SailPlay", timeout);
                Log.Information("Notification [ERROR] {Sender} {Timeout}: {Message}",
                    "SailPlay", timeout, message);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to display message {Message} on screen due to error: {ErrorMessage}",
                    message, exception.Message);
            }
        }

        /// <summary>
        /// Отобразить уведомление на экране
        /// </summary>
        /// <param name="operationService"></param>
        /// <param name="message"></param>
        /// <param name="timeout"></param>
        public static void AddNotificationMessage(this IOperationService operationService, string message,
            TimeSpan? timeout = null)
        {
            try
            {
                timeout ??= TimeSpan.FromSeconds(2);

                if (operationService is null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                // The log line is written only after the display call returns, so a failed display
                // is logged once, as an error, by the catch below.
                operationService.AddNotificationMessage(message, "SailPlay", timeout);
                Log.Information("Notification [INFO] {Sender} {Timeout}: {Message}", "SailPlay",
                    timeout, message);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to display message {Message} on screen due to error: {ErrorMessage}",
                    message, exception.Message);
            }
        }


        /// <summary>
        /// отобразить предупреждение на экране
        /// </summary>
        /// <param name="operationService"></param>
        /// <param name="message"></param>
        /// <param name="timeout"></param>
        public static void AddWarningMessage(this IOperationService operationService, string message,
            TimeSpan? timeout = null)
        {
            try
            {
                timeout ??= TimeSpan.FromSeconds(4);

                if (operationService is null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                // Warnings follow the same route as errors and notifications, with their own front
                // API call and the same sender label.
                operationService.AddWarningMessage(message, "SailPlay", timeout);
                Log.Information("Notification [WARN] {Sender} {Timeout}: {Message}", "SailPlay",
                    timeout, message);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to display message {Message} on screen due to error: {ErrorMessage}",
                    message, exception.Message);
            }
        }
    }
}
