// Stand-in for iikoFront's Resto.Front.Api edit session and entity stubs, written from this project's callers.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Editors.Stubs
{
    public interface IOrderStub { }
    public interface IOrderProductItemStub { }
    public interface INewOrderProductItemStub : IOrderProductItemStub { }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        bool HasChanges { get; }
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItem guest, IProductSize productSize);
        INewOrderProductItemStub AddOrderProductItem(Guid id, decimal amount, IProduct product, IOrderStub order, IOrderGuestItem guest, IProductSize productSize, OrderItemCourse course, decimal? price);
        void AddOrderModifierItem(int amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderProductItemStub productItem, IProductSize productSize, decimal? price);
        void ChangeOrderItemComment(string comment, IOrderStub order, IOrderCookingItem item);
        void DeleteOrderItemComment(IOrderStub order, IOrderCookingItem item);
        void DeletePrintedOrderItemComment(IOrderStub order, IOrderCookingItem item);
        IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData, IPaymentItem replacedItem, IPaymentType paymentType, IOrderStub order, IUser cashier = null);
        void ChangePaymentItemSum(decimal sum, decimal tipsSum, decimal chequeSum, IPaymentItem paymentItem, IOrderStub order);
        void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrderStub order);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order);
        void CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated);
    }
}
