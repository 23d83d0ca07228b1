// YandexPay.Sdk's own interfaces (missing from the source), written from their callers and implementers.
using System;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using YandexPay.Sdk.Models;

namespace YandexPay.Sdk.Interfaces
{
    public interface IYPayClient
    {
        Task<Response<PaymentResponse>> Pay(Guid orderId, decimal sum, string token, CancellationToken cancellationToken = default);
        Task<Response<StatusResponse>> CheckStatus(Guid orderId, CancellationToken cancellationToken = default);
        Task<Response<RefundResponse>> Refund(Guid orderId, decimal sum, CancellationToken cancellationToken = default);
    }

    public interface IYPayService
    {
        bool ShowPaymentConfirmView(IOrder order);
        bool AddYPaymentItem(IOrder order, IOperationService operationService, IViewManager viewManager);
        string GetToken(IOrder order, IOperationService operationService);
        void AddYToken(IOrder order, string token, IOperationService operationService);
        void RemoveYToken(IOrder order, IOperationService operationService);
        void RemoveYToken(Guid orderId, IOperationService operationService);
        Guid? AddYOrderId(IOrder order, IOperationService operationService);
        Guid? GetOrderId(IOrder order, IOperationService operationService);
    }

    public interface IStringTransformer
    {
        bool CanProcess(string input);
        object Convert(string input);
        string Revert(object value);
        Type TargetType { get; }
    }
}

namespace YandexPay.Sdk.Services
{
    public interface IYPayViewService : IDisposable
    {
        void ShowPaymentConfirmView();
        string ShowScanRequestHandlingView();
    }
}
