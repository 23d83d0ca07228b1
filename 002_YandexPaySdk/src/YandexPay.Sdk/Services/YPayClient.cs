/*
 * Wraps three merchant calls to the Yandex Pay HTTP API: creating a QR quick-pay order, reading an
 * order's status and refunding an order. All three share one generic HTTP client, built in the
 * constructor with the configured server as base URL and a 20-second timeout. Each call names the
 * order as the configured prefix, a hyphen and the Guid, and sends the configured key in an
 * "Api-Key" Authorization header. A successful response returns its parsed body. On any failure
 * the error is logged and the raw body, if a response was received, is converted into the same
 * result type; the result is null if no response was assigned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Clients.General.HttpClient;
using Clients.General.HttpClient.Extensions;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models.Configurations;
using Plugin.Sdk.Extensions;
using Serilog;
using YandexPay.Sdk.Interfaces;
using YandexPay.Sdk.Models;

namespace YandexPay.Sdk.Services
{
    public class YPayClient : IYPayClient
    {
        private const string PaymentPath = "/api/merchant/v1/orders/quickpay/cpqr";
        /// <summary>
        /// The {0} placeholder is filled with the prefixed order id, the same form used when the
        /// order was created in Pay.
        /// </summary>
        private const string StatusPath = "/api/merchant/v1/orders/{0}";
        private const string RefundPath = "/api/merchant/v2/orders/{0}/refund";

        private readonly ILogger _logger;
        private readonly IGenericHttpClient _httpClient;
        
        /// <summary>
        /// The configuration is kept after construction because every request reads OrderPrefix and
        /// AuthorizationToken when it is built.
        /// </summary>
        private readonly YPayConfiguration _configuration;
        
        public YPayClient(ILogger logger, IGenericHttpClient.Factory factory, YPayConfiguration configuration)
        {
            _configuration = configuration;
            var options = new HttpClientOptions
            {
                BaseUrl = _configuration.Server,
                Timeout = 20.Seconds()
            };
            
            _logger = logger;
            _httpClient = factory.Invoke(options);
        }

        public async Task<Response<Models.PaymentResponse>> Pay(Guid orderId, decimal sum, string token, CancellationToken cancellationToken = default)
        {
            // This is declared outside the try so the catch can read a failed response's raw body.
            // It stays null if ExecuteAsync itself throws.
            Clients.General.HttpClient.Models.Response<Response<Models.PaymentResponse>> httpResponse = null;
            try
            {
                // With prefix "shop", the order id becomes "shop-" followed by the Guid.
                // CheckStatus and Refund must rebuild exactly this string to address the order.
                var payModel = new Models.YandexModels.Order($"{_configuration.OrderPrefix}-{orderId}", sum, 1, token);
                httpResponse = await _httpClient
                    .ExecuteAsync<Response<Models.PaymentResponse>>(r =>
                    {
                        r.Body = payModel;
                        r.ContentType = ContentType.Json;
                        r.Method = HttpMethod.Post;
                        r.Path = PaymentPath;
                        r.Headers = new Dictionary<string, object>
                        {
                            { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" }
                        };
                    }, cancellationToken);

                // Throwing the failed response's exception sends control to the catch below. There
                // it is logged and BodyRaw is parsed, so the API's error payload can still reach
                // the caller.
                return httpResponse.IsSuccess ? httpResponse.Body : throw httpResponse.Exception;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Pay Error");
                return httpResponse?.BodyRaw.ConvertTo<Response<Models.PaymentResponse>>();
            }
        }

        public async Task<Response<Models.StatusResponse>> CheckStatus(Guid orderId, CancellationToken cancellationToken = default)
        {
            Clients.General.HttpClient.Models.Response<Response<StatusResponse>> httpResponse = null;
            try
            {
                httpResponse = await _httpClient
                    .ExecuteAsync<Response<StatusResponse>>(r =>
                    {
                        r.Method = HttpMethod.Get;
                        // This is a GET with no body or content type; only the path and the auth
                        // header vary.
                        r.Path = String.Format(StatusPath, $"{_configuration.OrderPrefix}-{orderId}");
                        r.Headers = new Dictionary<string, object>
                        {
                            { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" }
                        };
                    }, cancellationToken);

                return httpResponse.IsSuccess ? httpResponse.Body : throw httpResponse.Exception;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Check status Error");
                return httpResponse?.BodyRaw.ConvertTo<Response<StatusResponse>>();
            }
        }

        public async Task<Response<RefundResponse>> Refund(Guid orderId, decimal sum, CancellationToken cancellationToken = default)
        {
            Clients.General.HttpClient.Models.Response<Response<RefundResponse>> httpResponse = null;
            try
            {
                httpResponse = await _httpClient
                    .ExecuteAsync<Response<RefundResponse>>(r =>
                    {
                        // ExternalOperationId is a new Guid on every call, so a repeated Refund
                        // call sends a different operation id. The amount uses invariant culture,
                        // so 12.5m is sent as "12.5" even where the current culture writes "12,5".
                        r.Body = new RefundRequest
                        {
                            BranchId = _configuration.BranchId,
                            ExternalOperationId = Guid.NewGuid().ToString(),
                            RefundAmount = sum.ToString(CultureInfo.InvariantCulture)
                        };
                        r.Method = HttpMethod.Post;
                        r.Path = String.Format(RefundPath, $"{_configuration.OrderPrefix}-{orderId}");
                        r.ContentType = ContentType.Json;
                        r.Headers = new Dictionary<string, object>
                        {
                            { "Authorization", $"Api-Key {_configuration.AuthorizationToken}" }
                        };
                    }, cancellationToken);

                return httpResponse.IsSuccess ? httpResponse.Body : throw httpResponse.Exception;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Refund Error");
                // This is the same fallback as in Pay. The API's error body, converted to the
                // result type, is returned instead of throwing.
                return httpResponse?.BodyRaw.ConvertTo<Response<RefundResponse>>();
            }
        }
    }
}
