/*
 * Listens to front-end order notifications and forwards them to two places. New orders and
 * payment-screen updates push an RxOrderEvent into BravanexClientService.SendOrder. Updates to
 * Paid send the order to SailPlay, and storned orders are deleted from SailPlay, with delivery
 * orders skipped in both cases. The constructor creates all subscriptions and holds them in one
 * CompositeDisposable, which Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Models.Bravanex;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.SailPlay.App.Handlers
{
    public sealed class OrderEventsHandler : IDisposable
    {
        private CompositeDisposable _disposable;
        
        public OrderEventsHandler()
        {
            SetUp();
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }

        private void SetUp()
        {
            // This matches every OrderChanged event whose order has New status, whatever its event
            // type.
            var observer = PluginContext.Notifications.OrderChanged.Where(e => e.Entity.Status == OrderStatus.New)
                .Select(e => e.Entity);

            // If this stream faults, OnOrderChangedError rebuilds every subscription.
            var observerOrdersData = observer.Subscribe(order => { PluginContext.BravanexClientService.SendOrder.OnNext(new RxOrderEvent { OrderId = order.Id }); }, OnOrderChangedError);


            // Events are grouped by order id and each group is throttled for one second, so only
            // the last event of a burst is passed on. For example, three Paid updates 200 ms apart
            // give one call about a second after the third.
            var observerPaid = PluginContext.Notifications.OrderChanged.Where(e =>
                        e.EventType == EntityEventType.Updated && e.Entity.Status == OrderStatus.Paid)
                        .GroupBy(e => e.Entity.Id)
                        .SelectMany(orderEvents => orderEvents.Throttle(TimeSpan.FromSeconds(1)));

            var observerPaidSubscribe = observerPaid.Subscribe(PayAndCloseOrder);


            // The OnNext call is queued on a task, so the notification callback returns without
            // waiting for it.
            var paymentScreenUpdatedSubscribe = PluginContext.Notifications
                .PaymentScreenUpdated
                .Subscribe(args => { Task.Factory.StartNew(() => { PluginContext.BravanexClientService.SendOrder.OnNext(new RxOrderEvent { OrderId = args.Item1.OrderId }); }); });

            var orderStornedSubscription = PluginContext.Notifications.OrderStorned.Subscribe(DeleteOrderFromSailPlay);

            _disposable = new CompositeDisposable
            {
                observerOrdersData, observerPaidSubscribe, paymentScreenUpdatedSubscribe, orderStornedSubscription
            };
        }
        
        private void PayAndCloseOrder(Resto.Front.Api.Data.Common.EntityChangedEventArgs<IOrder> args)
        {
            // Runs on the thread pool. Nothing awaits this task, so its exceptions are caught and
            // logged inside it.
            Task.Run(() =>
            {
                try
                {
                    if (args.Entity is IDeliveryOrder)
                        return;
                    
                    args.Entity.SendToSailPlay();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Event {EventName} failed with error: {ErrorMessage}", nameof(PayAndCloseOrder),
                        e.Message);
                }
            });
        }
        
        /// <summary>
        /// Unlike PayAndCloseOrder, this runs synchronously on the notification's own thread.
        /// </summary>
        private void DeleteOrderFromSailPlay((IOrder, Guid, IUser) arg)
        {
            try
            {
                if (arg.Item1 is IDeliveryOrder)
                    return;
                    
                DeleteOrderFromSailPlay(arg.Item1);
            }
            catch (Exception e)
            {
                Log.Error(e, "Event {EventName} failed with error: {ErrorMessage}", nameof(DeleteOrderFromSailPlay),
                    e.Message);
            }
        }
        
        private void DeleteOrderFromSailPlay(IOrder order)
        {
            order.DeleteFromSailPlay();
        }
        

        /// <summary>
        /// Disposes all current subscriptions, not only the failed one, and then creates them all
        /// again. Only the new-order subscription routes its errors here.
        /// </summary>
        private void OnOrderChangedError(Exception exception)
        {
            Log.Error(exception, exception?.Message);
            _disposable?.Dispose();
            SetUp();
        }
    }
}
