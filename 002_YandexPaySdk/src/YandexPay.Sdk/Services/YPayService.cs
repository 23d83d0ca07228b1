/*
 * Keeps Yandex Pay state on front orders as external data and manages the matching payment item. A
 * sale token with its flags is stored as serialized YPayData under one key. The Yandex order id is
 * stored as Guid text under a second key, and a third key marks orders confirmed for Yandex Pay.
 * AddYPaymentItem reads the stored data, removes older Yandex items and adds one external item for
 * the unpaid rest, retrying while the order is modified elsewhere. RemoveYToken clears the token
 * and removes those items again. The Yandex payment type is found by its payment system key and
 * cached.
 */
namespace YandexPay.Sdk.Services
{
    using System;
    using System.Linq;
    using LazyCache;
    using YandexPay.Sdk.Interfaces;
    using YandexPay.Sdk.Models;
    using Newtonsoft.Json;
    using Serilog;
    using Plugin.Sdk.Extensions;
    using Plugin.Sdk.Interfaces;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.Extensions;
    using Resto.Front.Api.UI;
    using Polly;
    using Microsoft.Extensions.Caching.Memory;

    public class YPayService : IYPayService
    {
        public const string YPayDataKey = "YPayData";
        public const string YPayOrderIdKey = "YPayOrderId";
        public const string UseYPayAttributeKey = "UseYPayAttribute";

        private readonly ILogger _logger;
        private readonly IExternalDataService _externalDataService;
        private readonly IOperationService _operationService;
        private readonly IAppCache _appCache;
        private readonly ICredentials _credentials;
        private readonly IYPayViewService _viewService;

        public YPayService(
            ILogger logger,
            IExternalDataService externalDataService,
            IOperationService operationService,
            IAppCache appCache,
            IYPayViewService yPayViewService,
            ICredentials credentials)
        {
            _logger = logger;
            _externalDataService = externalDataService;
            _operationService = operationService;
            _appCache = appCache;
            _viewService = yPayViewService;
            _credentials = credentials;
        }

        /// <summary>
        /// Sets the flag only if the view returns without throwing; the value stored is the text
        /// True, and any error yields false.
        /// </summary>
        public bool ShowPaymentConfirmView(IOrder order)
        {
            try
            {
                _viewService.ShowPaymentConfirmView();
                _externalDataService.SetOrderExternalData(UseYPayAttributeKey, true.ToString(),
                    order);
                return true;
            }
            catch (Exception ex)
            {
                _logger.WithoutSentry().Error(ex, "Error while showing payment confirm view");
                return false;
            }
        }

        public string GetToken(IOrder order, IOperationService operationService)
        {
            try
            {
                // The order is fetched again by id so the external data is read from its current
                // state.
                order = operationService.TryGetOrderById(order.Id);
                var data = _externalDataService.TryGetOrderExternalData(YPayDataKey, order);
                // Missing data gives null. Any failure while reading or deserializing is caught
                // and also gives null, so callers see either a token or null.
                return data == null
                    ? null
                    : JsonConvert.DeserializeObject<YPayData>(data).SaleToken;
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Error while getting YPayData");
                return null;
            }
        }

        public void AddYToken(IOrder order, string token, IOperationService operationService)
        {
            // Both flags are set to true, so AddYPaymentItem will act on a token stored this way.
            AddYToken(new YPayData()
            {
                OrderId = order.Id,
                IsAddPaymentAutomatically = true,
                IsShowNotificationBeforeAddPayment = true,
                SaleToken = token
            }, operationService);
        }

        public void RemoveYToken(IOrder order, IOperationService operationService)
        {
            try
            {
                // The token is cleared by writing empty text, which AddYPaymentItem treats as no
                // data. A later failure deleting items is logged here and leaves the data already
                // cleared.
                _externalDataService.SetOrderExternalData(YPayDataKey, "", order);
                var paymentId = GetPaymentId(operationService);
                if (paymentId != null)
                    RemoveYandexQuicPayment((Guid)paymentId, order, operationService);

                _logger.Information($"Remove YPayData for order {order.Number}.");
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Error while removing YPayData for order {orderNum}", order.Number);
            }
        }

        public void RemoveYToken(Guid orderId, IOperationService operationService)
        {
            // The order is looked up with the injected operation service, while the service passed
            // in is used for the removal itself.
            var order = _operationService.TryGetOrderById(orderId);
            RemoveYToken(order, operationService);
        }

        public void AddYToken(YPayData data, IOperationService operationService)
        {
            try
            {
                // A blank token stores nothing and leaves any earlier data in place.
                if (string.IsNullOrWhiteSpace(data.SaleToken))
                    return;

                var order = _operationService.TryGetOrderById(data.OrderId);
                // Whatever YPayData.ToString returns is stored, and GetToken and AddYPaymentItem
                // read it back as JSON, so the two must stay compatible.
                _externalDataService.SetOrderExternalData(YPayDataKey, data.ToString(), order);
                _logger.Information(
                    $"Adding YPayData for order {order.Number}. set payment token - [****{data.SaleToken.Substring(Math.Max(0, data.SaleToken.Length - 10))}]");
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Error while adding YPayData");
            }
        }

        private Guid? GetPaymentId(IOperationService operationService)
        {
            // Falls back to the injected operation service when none is given; the method returns
            // null if no cache is present.
            operationService = operationService ?? _operationService;

            // Cached under a fixed key. A found id is kept for a day, while a miss or an error is
            // kept for only one second, so a payment type set up later is picked up quickly.
            return _appCache?.GetOrAdd("YPayPaymentId", entry =>
            {
                try
                {
                    IPaymentType payment = null;
                    var payments = operationService.GetPaymentTypes();
                    if (payments.Any())
                        payment = payments.FirstOrDefault(q =>
                            operationService.GetPaymentSystemKey(q) == "YandexQuickPay");

                    //Если тип оплаты не определен, то подождем 1 секунду дальше спросим
                    entry.AbsoluteExpirationRelativeToNow = payment == null ? 1.Seconds() : 1.Days();

                    return payment?.Id;
                }
                catch (Exception e)
                {
                    _logger?.WithoutSentry().Error(e, "Error while getting payment id");
                    entry.AbsoluteExpirationRelativeToNow = 1.Seconds();
                    return null;
                }
            });
        }

        public bool AddYPaymentItem(IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            IPaymentType payment = null;
            try
            {
                var paymentId = GetPaymentId(operationService);
                if (paymentId == null)
                    throw new Exception("Не настроен тип оплаты для быстрой оплаты Yandex.pay");

                order = operationService.TryGetOrderById(order.Id);
                var data = _externalDataService.TryGetOrderExternalData(YPayDataKey, order);
                if (string.IsNullOrWhiteSpace(data))
                {
                    _logger.Information(
                        "Adding YPayData is skipped. not fount payment data");
                    return false;
                }

                var yPayData = JsonConvert.DeserializeObject<YPayData>(data);
                if (string.IsNullOrWhiteSpace(yPayData.SaleToken))
                    return false;

                if (!yPayData.IsAddPaymentAutomatically)
                {
                    _logger.Information(
                        "Adding automatically yandex payment item is ignore");
                    return false;
                }

                // The amount is what other payment types leave unpaid; existing Yandex items are
                // left out because they are deleted below. Example: ResultSum 1000, cash 300 and
                // an old Yandex item of 700 give 700.
                var yPaymentSum = order.ResultSum - order.Payments
                    .Where(q => !q.Type.Id.Equals(paymentId))
                    .Sum(s => s.Sum);

                // Zero means there is nothing to add. A negative amount passes this check, adds no
                // item below, and the method still returns true.
                if (yPaymentSum == 0)
                    return false;

                payment = operationService.GetPaymentTypeById((Guid)paymentId);
                // Old Yandex items are deleted first so only one remains; a failure here aborts
                // the method and reaches the generic catch.
                RemoveYandexQuicPayment(payment.Id, order, operationService);

                // EntityModifiedException is retried up to ten times, 500 ms apart, giving up to
                // eleven runs over about five seconds; the last failure escapes to the generic
                // catch.
                var policy = Policy
                    .Handle<EntityModifiedException>()
                    .WaitAndRetry(10, _ => TimeSpan.FromMilliseconds(500),
                        (ex, _) =>
                        {
                            _logger.WithoutSentry().Error(ex, "Error while adding YPayData, waiting for retry");
                        });

                policy.Execute(() =>
                {
                    // The order is fetched again on every run so the edit starts from its current
                    // state.
                    order = operationService.TryGetOrderById(order.Id);
                    if (yPaymentSum > 0)
                    {
                        var session = operationService.CreateEditSession();

                        var newItemPayment = session.AddExternalPaymentItem(yPaymentSum, false,
                            new ExternalPaymentItemAdditionalData(),
                            null, payment, order);

                        // Adding the item and setting its sum go into one session, which is
                        // submitted as a single change.
                        session.ChangePaymentItemSum(yPaymentSum, 0, yPaymentSum, newItemPayment, order);
                        operationService.SubmitChanges(session, _credentials);

                        _logger.Information($"Payment {payment.Name} with sum {yPaymentSum} is added");
                    }
                });

                return true;
            }
            catch (ConstraintViolationException e)
            {
                _logger.WithoutSentry().Error(e, "Error while adding YPayData");
                return false;
            }
            catch (Exception e)
            {
                viewManager.ShowOkPopup("Добавление оплаты Yandex.Pay",
                    $"При добавлении {payment?.Name ?? "YandexQuickPay"} произошла ошибка:\r\n{e.Message}");
                _logger.WithoutSentry().Error(e, "Error while adding YPayData");
                return false;
            }
        }

        private void RemoveYandexQuicPayment(Guid paymentId, IOrder order,
            IOperationService operationService)
        {
            // Walks the payments of the order as passed in, while each delete uses a freshly
            // fetched order; the first failure is rethrown and stops the remaining deletes.
            var orderPayments = order.Payments.Where(q => q.Type.Id.Equals(paymentId));
            foreach (var p in orderPayments)
            {
                try
                {
                    order = operationService.TryGetOrderById(order.Id);
                    operationService.DeleteExternalPaymentItem(p, order, _credentials);
                    _logger.Information("Remove old payment {name} item", p.Type.Name);
                }
                catch (Exception e)
                {
                    _logger.WithoutSentry().Error(e, "Error while removing old payment item");
                    throw;
                }
            }
        }

        public Guid? AddYOrderId(IOrder order, IOperationService operationService)
        {
            try
            {
                // A new Guid on every call overwrites any earlier one, so only the id from the
                // last Pay attempt is kept for refunds; on error null is returned and callers use
                // their own id.
                var value = Guid.NewGuid();
                order = _operationService.TryGetOrderById(order.Id);
                _logger.Information(
                    $"Adding YPayOrderIdKey for order {order.Number}. set yandex transaction order id - [{value}]");
                _externalDataService.SetOrderExternalData(YPayOrderIdKey, value.ToString(), order);
                return value;
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Error while adding YPayOrderIdKey");
                return null;
            }
        }

        public Guid? GetOrderId(IOrder order, IOperationService operationService)
        {
            try
            {
                order = operationService.TryGetOrderById(order.Id);
                // Missing or unparseable text yields null, which ReturnPayment replaces with its
                // transactionId.
                if (Guid.TryParse(_externalDataService.TryGetOrderExternalData(YPayOrderIdKey, order), out var data))
                    return data;

                return null;
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Error while getting YPayOrderIdKey");
                return null;
            }
        }
    }
}
