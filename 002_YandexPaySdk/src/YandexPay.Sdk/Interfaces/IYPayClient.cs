/*
 * Contract for three payment calls: pay, status check and refund. Each call is keyed by an order
 * Guid and can be cancelled, and each returns a Response wrapped around its own payload type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using YandexPay.Sdk.Models;

namespace YandexPay.Sdk.Interfaces
{
    public interface IYPayClient
    {
        Task<Response<PaymentResponse>> Pay(Guid orderId, decimal sum, string token, CancellationToken cancellationToken = default);
        Task<Response<StatusResponse>> CheckStatus(Guid orderId, CancellationToken cancellationToken = default);
        Task<Response<RefundResponse>> Refund(Guid orderId, decimal sum, CancellationToken cancellationToken = default);
    }
}
