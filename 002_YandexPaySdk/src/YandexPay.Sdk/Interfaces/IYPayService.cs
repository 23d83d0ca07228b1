/*
 * Contract for Yandex Pay steps on an iiko order: showing a payment confirmation view, adding the
 * payment item, and storing, reading and removing a token and an order id on the order. Most calls
 * act through the operation service they are given, and token removal also accepts a bare order
 * id.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace YandexPay.Sdk.Interfaces
{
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
}
