/*
 * Takes Yandex Pay payments and refunds for the point-of-sale front as a registered payment
 * system. Pay reads a sale token stored on the order or asks the cashier to scan one. It then
 * stores a fresh Yandex order id on the order, submits the payment through Payment, and polls
 * CheckStatus until the order is captured or confirmed. ReturnPayment uses the stored id to
 * request a refund and polls until it is refunded. Errors leave Pay and ReturnPayment as
 * PaymentActionFailedException, and Pay clears the stored token afterwards whether it succeeded or
 * not. Register must be called to plug the instance into the front.
 */
namespace YandexPay.Sdk.Processors
{
    using System;
    using System.Linq;
    using System.Threading;
    using YandexPay.Sdk.Interfaces;
    using YandexPay.Sdk.Services;
    using Plugin.Sdk.Attributes;
    using Plugin.Sdk.Extensions;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.UI;
    using YandexPay.Sdk.Models;
    using Serilog;
    using YandexPay.Sdk.Enums;
    using YandexPay.Sdk.Models.YandexModels;

    /// <summary>
    /// Implements the front's payment processor contract, but only interactive Pay and
    /// ReturnPayment do any work; every silent, cancel and editing hook is empty or answers false.
    /// </summary>
    [Precreation]
    public class YPayPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        private readonly ILogger _logger;
        private readonly IYPayClient _yPayClient;
        private readonly IYPayService _yPayService;
        private readonly IYPayViewService _viewService;
        private readonly TransformerProcessor _transformerProcessor;
        /// <summary>
        /// Serves as both the payment system key and its display name; YPayService finds the
        /// matching payment type by comparing against this same literal.
        /// </summary>
        public const string Key = "YandexQuickPay";
        /// <summary>
        /// A single source shared by Pay and ReturnPayment. Its token is linked into every client
        /// call and status poll, so cancelling it would stop all of them at once.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Substrings of a payment response's reason that mean the scanned token cannot be used.
        /// Payment matches them case-insensitively and asks the cashier for a new scan instead of
        /// failing.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _reasonPatterns =
            new System.Collections.Generic.List<string>()
                { "INVALID_BST", "DPOP_KEY_NOT_FOUND", "Quickpay payment already exists" };
        
        /// <summary>
        /// Substrings of a pending order's reason that CheckStatus reports to the cashier as the
        /// buyer lacking funds.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _insufficientFundsPatterns =
            new System.Collections.Generic.List<string>()
                { "insufficient_funds",  "NOT_ENOUGH_FUNDS" };

        public YPayPaymentProcessor(ILogger logger, IYPayClient client, IYPayViewService yPayViewService,
            TransformerProcessor transformerProcessor,
            IYPayService yPayService)
        {
            _logger = logger;
            _yPayClient = client;
            _viewService = yPayViewService;
            _transformerProcessor = transformerProcessor;
            _yPayService = yPayService;
        }
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                _logger.Information("[{0}] - {1}", nameof(Pay), transactionId);
                //Попробуем получить заранее внесенный токен
                var token = _yPayService.GetToken(order, operationService);
                // A missing, empty or whitespace token means the cashier scans one now; the scan
                // result goes through the transformer before it is used.
                if (string.IsNullOrWhiteSpace(token))
                {
                    token = _transformerProcessor.Process(_viewService.ShowScanRequestHandlingView());
                    // Only the last ten characters are logged. Math.Max keeps Substring in range
                    // for shorter tokens, so a 6-character token is logged whole, and a null token
                    // logs nothing after the mask.
                    _logger.Information("[{0}] Scan new token - ****{1}", nameof(Pay),
                        token?.Substring(Math.Max(0, token.Length - 10)));
                }

                //Получаем id транзакции
                var orderId = _yPayService.AddYOrderId(order, operationService) ?? transactionId;

                // Payment either returns true or throws, so control reaches either CheckStatus or
                // the catch below; either of the two final states is accepted.
                if (Payment(orderId, sum, token, paymentItem.Type.Name, _tokenSource.Token))
                {
                    CheckStatus(orderId, paymentItem.Type.Name, _tokenSource.Token,
                        PaymentStatus.CAPTURED, PaymentStatus.CONFIRMED);
                }
                else
                {
                    throw new PaymentActionFailedException($"Ошибка при оплате {paymentItem.Type.Name}");
                }
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Processed payment {0} is failed", paymentItem.Type.Name);
                // Exceptions already of the front's payment type keep their message. Anything else
                // is replaced by a generic message naming the payment type, and the original
                // survives only in the log.
                throw e as PaymentActionFailedException ?? new PaymentActionFailedException($"Ошибка при оплате {paymentItem.Type.Name}");
            }
            finally
            {
                // Runs after success and failure alike, so a stored token serves one attempt at
                // most. RemoveYToken also tries to delete Yandex payment items, and it logs its
                // own errors rather than throwing them.
                _yPayService.RemoveYToken(order, PluginContext.Operations);
            }
        }

        private bool Payment(Guid transactionId, decimal sum, string token, string paymentName,
            CancellationToken ct = default)
        {
            Response<PaymentResponse> payment = null;
            var attempt = 0;

            // Loops only while responses ask for a rescan, so at most five calls are made.
            // Example: five responses whose reason contains INVALID_BST end in the final throw
            // with attempt equal to 5.
            while (attempt < 5) //только несколько попыток перепроверки переключения с NFC на QR
            {
                attempt++;

                // Blocks on the async client call; a null response is reported as lost connection
                // rather than retried.
                payment = _yPayClient.Pay(transactionId, sum, token, ct).ConfigureAwait(false).GetAwaiter().GetResult();
                if (payment == null)
                    throw new PaymentActionFailedException("Ошибка \"504\". Нет связи с Yandex.Pay\r\nПроверьте интернет-соединение");

                // The reason is checked before the status code, so a rescan pattern wins even over
                // a 200. The new token goes into the next pass with the same transaction id.
                if (_reasonPatterns.Any(pattern => payment?.Reason?.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    token = _transformerProcessor.Process(_viewService.ShowScanRequestHandlingView());
                }
                else if (payment.StatusCode == 200)
                {
                    return true;
                }
                else
                {
                    // Any other non-200 response ends the attempt at once, without a retry.
                    throw new PaymentActionFailedException($"Ошибка при оплате {paymentName}");
                }
            }

            throw new PaymentActionFailedException($"Ошибка при оплате {paymentName} после {attempt} попыток");
        }

        /// <summary>
        /// Polls the order status until it reaches one of statuses, then returns true; otherwise it
        /// throws, and it never returns false.
        /// </summary>
        private bool CheckStatus(Guid transactionId, string paymentName,
            CancellationToken ct = default,
            params PaymentStatus[] statuses)
        {
            Response<StatusResponse> status = null;

            // The one-minute timeout is linked with ct, so either one ends the loop. With a
            // 2-second pause between polls, that allows roughly thirty polls, and fewer if the
            // calls are slow.
            using (var cancelTokenByTimeout = new CancellationTokenSource(1.Minutes()))
            using (var combinedCancelToken = CancellationTokenSource.CreateLinkedTokenSource(ct, cancelTokenByTimeout.Token))
            {
                try
                {
                    do
                    {
                        status = _yPayClient.CheckStatus(transactionId, combinedCancelToken.Token)
                            .ConfigureAwait(false).GetAwaiter().GetResult();
                        if (status == null)
                            throw new PaymentActionFailedException("Ошибка \"504\". Нет связи с Yandex.Pay\r\nПроверьте интернет-соединение");

                        // A missing Data or Order gives a null status, which is neither accepted
                        // nor checked further; the loop simply polls again.
                        var orderPaymentStatus = status.Data?.Order?.PaymentStatus;
                        if (orderPaymentStatus != null && statuses.Contains(orderPaymentStatus.Value))
                            return true;
                        
                        // While the order is pending, two signals end the wait early: a
                        // lack-of-funds reason, or any PAYMENT operation marked FAIL, whose reason
                        // is then shown to the cashier.
                        if (orderPaymentStatus != null && orderPaymentStatus.Value == PaymentStatus.PENDING)
                        {
                            if (_insufficientFundsPatterns.Any(pattern => status?.Data?.Order?.Reason?.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0))
                                throw new PaymentActionFailedException($"Недостаточно средств у покупателя\r\n(на выбраном методе оплаты в акаунте Yandex.Pay)");
                            
                            if (status.Data.Operations.Any(s => s.OperationType == Operations.PAYMENT && s.Status == Enums.Status.FAIL))
                                throw new PaymentActionFailedException(
                                    $"Ошибка при оплате {paymentName}\r\n{status?.Data?.Order?.Reason}");
                        }

                        System.Threading.Thread.Sleep(2.Seconds());
                    } while (!combinedCancelToken.IsCancellationRequested);

                    // Reached when the linked token fires between polls, and handled the same way
                    // as an OperationCanceledException thrown by the client call.
                    throw new OperationCanceledException();
                }
                catch (OperationCanceledException)
                {
                    // A timeout ends as a generic payment failure. A PaymentActionFailedException
                    // raised inside the loop is not caught here and keeps its specific message.
                    throw new PaymentActionFailedException($"Ошибка при оплате {paymentName}");
                }
            }
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            IPaymentType paymentType = null;
            try
            {
                // Without an order id, nothing is refunded and the method returns as if it
                // succeeded.
                if (orderId == null)
                    return;

                // Uses the Yandex order id that Pay stored on the order, falling back to
                // transactionId when none is stored or it does not parse.
                var id = _yPayService.GetOrderId(PluginContext.Operations.GetOrderById((Guid)orderId),
                    PluginContext.Operations) ?? transactionId;

                paymentType = PluginContext.Operations.GetPaymentTypeById(paymentTypeId);
                var result = _yPayClient.Refund(id, sum, _tokenSource.Token)
                    .ConfigureAwait(false)
                    .GetAwaiter().GetResult();

                if (result.StatusCode == 200)
                {
                    // A 200 only means the refund request was accepted; the method still waits up
                    // to a minute for REFUNDED before returning.
                    CheckStatus(id, paymentType.Name, _tokenSource.Token, PaymentStatus.REFUNDED);
                }
                else
                {
                    throw new PaymentActionFailedException(
                        $"Не удалось выполнить возврат для оплаты {paymentType.Name}\r\n{result.Reason}");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Run {nameof(ReturnPayment)} is failed");
                // paymentType is still null if the failure happened before the lookup, which is
                // why a fixed fallback name is used.
                throw e as PaymentActionFailedException ?? new PaymentActionFailedException($"Ошибка при оплате {paymentType?.Name ?? "Yandex quick pay"}");
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context) { }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) => false;

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager) { }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) { }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) { }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) { }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) =>
            false;

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public string PaymentSystemKey => Key;
        public string PaymentSystemName => Key;

        /// <summary>
        /// Registers this instance with the front and returns its handle. On a license restriction
        /// or any other error it logs and returns null, so callers must handle a null handle.
        /// </summary>
        public System.IDisposable Register()
        {
            System.IDisposable yandexPaymentProcessorHandler = null;
            try
            {
                yandexPaymentProcessorHandler =
                    PluginContext.Operations.RegisterPaymentSystem(this, false);

                Log.Information("{ProcessorName} was registered.", nameof(YPayPaymentProcessor));
            }
            catch (LicenseRestrictionException e)
            {
                Log.Error(e, "{ProcessorName} was not registered.", nameof(YPayPaymentProcessor));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }

            return yandexPaymentProcessorHandler;
        }
    }
} 
