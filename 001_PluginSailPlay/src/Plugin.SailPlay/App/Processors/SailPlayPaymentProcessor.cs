using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Services;
using Plugin.SailPlay.App.Workers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using System;


namespace Plugin.SailPlay.App.Processors
{

    /// <summary>
    /// Payment type that carries no payment logic. Manual entry is refused in CollectData, all
    /// payment, return and cancel callbacks are empty, and silent payment is always allowed. The
    /// attribute makes it available for all customer categories.
    /// </summary>
    [UsedImplicitly]
    [PaymentSystemRestrictions(
        iikoClientCategoryRestrictionType: PaymentSystemRestrictions.iikoClientCategoryRestriction.AllCustomers)]
    public sealed class SailPlayPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// Differs from the "sailplay discount" key of SailPlayDiscountPaymentProcessor, so each
        /// registers as its own payment system.
        /// </summary>
        public string PaymentSystemKey => "sailplaypay";

        public string PaymentSystemName => "SailPlay Pay";

        public override object InitializeLifetimeService()
        {
            // Поддерживает бесконечное время жизни
            return null;
        }

        /// <summary>
        /// Регистрация обработчика на события процессора: оплата, возврат, опроса.
        /// </summary>
        public static IDisposable Register()
        {
            // Remains null when registration is refused by the license or fails for another
            // reason. Callers get null, never an exception.
            IDisposable subscriptions = null;
            
            try
            {
                subscriptions = PluginContext.Operations.RegisterPaymentSystem(new SailPlayPaymentProcessor());
                Log.Information("{ProcessorName} was registered.", nameof(SailPlayPaymentProcessor));
            }
            catch (LicenseRestrictionException ex)
            {
                // A license refusal gets a named log entry, and any other failure is logged with
                // its message. Both are swallowed.
                Log.Error(ex, "{ProcessorName} was not registered.", nameof(SailPlayPaymentProcessor));
            }
            catch (Exception ex) 
            {
                Log.Error(ex, ex.Message);
            }

            return subscriptions;
        }

        /// <summary>
        /// Вызывается после нажатия кнопки типа оплаты, но до непосредственно оплаты. В случае плохого результата можно кинуть исключение и оплата не пройдет.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, 
            IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Data is attached only when the payment is added programmatically. Whitespace or
                // empty data means a manual selection by the cashier.
                var currentData = context.GetCustomData();
                
                if (string.IsNullOrWhiteSpace(currentData))
                {
                    // Throwing here aborts the payment and shows the localized text, so manual use
                    // of this type is blocked.
                    throw new PaymentActionFailedException(
                        CultureHelper.GetCultureString("string_payment_type_is_not_available_for_manual_input"),
                        false);
                }
            }
            catch (PaymentActionFailedException)
            {
                // Rethrown so the host sees the refusal. Any other exception is only logged and
                // does not block the payment.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }


        ///<summary>
        /// Вызывается после добавления платежа в заказ.
        ///</summary>
        ///<param name="order">Содержит информацию о заказе.</param>
        ///<param name="paymentItem">Содержит информацию о типе оплаты.</param>
        ///<param name="cashier">Пользователь.</param>
        ///<param name="operationService">Позволяет сохранить заказ.</param>
        ///<param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, 
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Вызывается при попытке редактирования или удаления ранее внесенного платежа (без добавления чека в «отчет об отмененных чеках»).
        /// </summary>
        /// <param name="order">Содержит информацию о заказе.</param>
        /// <param name="paymentItem">Содержит информацию о типе оплаты.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="operationService">Позволяет сохранить заказ.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Always false for any payment being edited or deleted.
            return false;
        }

        /// <summary>
        /// Позволяет экстренно отменить оплату, в случае возникновения какого-либо события на сервере.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="transactionId">Идентификатор операции в процессоре.</param>
        /// <param name="pointOfSale">Содержит информацию о точке продаж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, 
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            
        }

        /// <summary>
        /// Позволяет экстренно отменить оплату, в случае возникновения какого-либо события на сервере, без вывода окон на экран.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="transactionId">Идентификатор операции в процессоре.</param>
        /// <param name="pointOfSale">Содержит информацию о точке продаж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Вызывается при возврате платежа.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="transactionId">Идентификатор операции в процессоре.</param>
        /// <param name="pointOfSale">Содержит информацию о точке продаж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Применяется, когда система поддерживает работу через Пинпад и возможность осуществлять платежи без вывода окон на экран.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        /// <returns>True, если возможно провести оплату без окон.</returns>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Always true, so the host may use PaySilently and the other silent callbacks, none of
            // which do anything here.
            return true;
        }

        /// <summary>
        /// Вызывается при оплате заказа.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="order">Содержит информацию о заказе.</param>
        /// <param name="paymentItem">Содержит информацию о типе оплаты.</param>
        /// <param name="transactionId">Идентификатор операции в процессоре.</param>
        /// <param name="pointOfSale">Содержит информацию о точке продаж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="operationService">Позволяет сохранить заказ.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Вызывается при возврате платежа, принятого без привязки к заказу.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="pointOfSale">Содержит информацию о точке продаж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {

        }

        /// <summary>
        /// Платеж без вывода окон.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="order">Содержит информацию о заказе.</param>
        /// <param name="paymentItem">Содержит информацию о типе оплаты.</param>
        /// <param name="transactionId">Идентификатор операции в процессоре.</param>
        /// <param name="pointOfSale">Содержит информацию о точке продаж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Вызывается при возврате платежа без вывода окон.
        /// </summary>
        /// <param name="sum">Сумма транзакции.</param>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="transactionId">Идентификатор операции в процессоре.</param>
        /// <param name="pointOfSale">Содержит информацию о точке продаж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, 
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Вызывается при окончательной оплате заказа очисткой столика и при fastCash. Также вызывается при попытке редактирования или удаления ранее внесенного платежа с добавлением чека в «отчет об отмененных чеках».
        /// </summary>
        /// <param name="order">Содержит информацию о заказе.</param>
        /// <param name="paymentItem">Содержит информацию о типе оплаты.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="operationService">Позволяет сохранить заказ.</param>
        /// <param name="printer">Интерфейс обеспечивающий взаимодействие с печатью чеков.</param>
        /// <param name="viewManager">Интерфейс обеспечивающий взаимодействие с UI.</param>
        /// <param name="context">Обеспечивает сбор и хранение данных оплаты.</param>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, 
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }
    }
}
