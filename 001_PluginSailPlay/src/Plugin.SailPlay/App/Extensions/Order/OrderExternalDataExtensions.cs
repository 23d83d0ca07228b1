/*
 * Stores and reads typed values as JSON external data on orders, keyed by string and wrapped in
 * OrderExternalData<T>. TrySetExternalData first refreshes the order and writes through a new edit
 * session. If the write fails with a remoting, in-use or modified error, it retries with the Polly
 * policy below. If remoting or in-use errors remain, it falls back to a background edit of the
 * current order. GetExternalData reads a key back and treats a missing value or a failed read as
 * "{}", so its Data is default(T).
 */
using System;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.SailPlay.App.Models;
using Polly;
using Polly.Retry;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Serilog;

using IOrder = Resto.Front.Api.Data.Orders.IOrder;

namespace Plugin.SailPlay.App.Extensions.Order
{
    public static class OrderExternalDataExtensions
    {
        /// <summary>
        /// Allows up to 5 retries after the first try, each after a fixed 500 ms wait and each
        /// logged. That makes at most 6 attempts and about 2.5 s of waiting.
        /// </summary>
        private static readonly RetryPolicy _retryPolicy = Policy
            .Handle<EntityAlreadyInUseException>()
            .Or<EntityModifiedException>()
            .Or<RemotingException>()
            .Or<AggregateException>()
            .WaitAndRetry(5, item => TimeSpan.FromMilliseconds(500), (ex, timeSpan, retryNumber, context) =>
            {
                Log.Information("Set external data failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.", ex.GetType(), ex.Message, timeSpan, retryNumber);
            });

        /// <summary>
        /// Returns null for a null order, otherwise the order as last re-read. A write made by the
        /// background fallback is not reflected in the returned order.
        /// </summary>
        public static IOrder TrySetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService = null)
        {
            if (order == null) return null;
            
            var _operationService = operationService ?? PluginContext.Operations;
            Plugin.SailPlay.App.Models.OrderExternalData<T> externalData = null;
            try
            {
                // The order is refreshed first so that the edit session targets its latest
                // revision.
                order = order.GetCurrentVersion();
                externalData = order.SetExternalData(key, data, _operationService);
            }
            catch (RemotingException)
            {
                try
                {
                    // Each retry re-reads the order. An EntityModifiedException or
                    // AggregateException still thrown after the last retry is not caught by the
                    // inner catches, and it propagates to the caller.
                    _retryPolicy.Execute(() =>
                    {
                        order = order.GetCurrentVersion();
                        externalData = order.SetExternalData(key, data, _operationService);
                    });
                }
                catch (RemotingException)
                {
                    RepeatInEditSession();
                }
                catch (EntityAlreadyInUseException)
                {
                    RepeatInEditSession();
                }

            }
            catch (EntityAlreadyInUseException)
            {
                // An in-use error on the first attempt skips the retries and goes straight to the
                // edit-session fallback.
                RepeatInEditSession();
            }
            catch (EntityModifiedException)
            {
                // A modified entity is retried with a freshly read version on every attempt.
                try
                {
                    _retryPolicy.Execute(() =>
                    {
                        order = order.GetCurrentVersion();
                        externalData = order.SetExternalData(key, data, _operationService);
                    });
                }
                catch (RemotingException)
                {
                    RepeatInEditSession();
                }
                catch (EntityAlreadyInUseException)
                {
                    RepeatInEditSession();
                }
            }
            catch (Exception e)
            {
                // Any other first-attempt failure is logged and rethrown. At this point
                // externalData is still null, so the logged Data is empty.
                Serilog.Log.Error(e, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
                    order.Number, order.Id, key, externalData, e.Message);
                throw;
            }

            // This local function captures order, key, data and externalData and runs the edit on
            // a background task that is not awaited. A rethrow in its general catch only faults
            // that task.
            void RepeatInEditSession()
            {
                Task.Run(() =>
                {
                    try
                    {
                        // The tuple's first item is passed as the order and its second as the
                        // operation service, and the write is done through SetExternalData.
                        _operationService.TryEditCurrentOrder(editData => externalData = SetExternalData(editData.Item1, key, data, editData.Item2));
                    }
                    catch (NotSupportedException e)
                    {
                        // не сообщаем об ошибке, если операция выполнена не в тот момент, когда это требуется
                        Serilog.Log.Information("External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
                            order.Number, order.Id, key, externalData, e.Message);
                    }
                    catch (Exception e)
                    {
                        Serilog.Log.Error(e, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
                            order.Number, order.Id, key, externalData, e.Message);
                        throw;
                    }
                });
            }

            return order;
        }

        /// <summary>
        /// Wraps and serializes the data compactly and re-reads the order, returning null if it can
        /// no longer be found. It then adds the data in a new edit session and submits it.
        /// </summary>
        private static Plugin.SailPlay.App.Models.OrderExternalData<T> SetExternalData<T>(this Resto.Front.Api.Data.Orders.IOrder order, string key, T data, IOperationService operationService = null)
        {
            if (operationService == null)
                operationService = PluginContext.Operations;

            var externalData = new Plugin.SailPlay.App.Models.OrderExternalData<T> { Data = data };
            var jsonData = externalData.ToJson(Formatting.None);

            order = order.GetCurrentVersion();
            if (order == null)
                return null;

            // The value is marked public unless the order is closed, so an open order gives true
            // and a closed one gives false.
            var isOrderPublic = order.Status != OrderStatus.Closed;

            IEditSession session = operationService.CreateEditSession();
            session.AddOrderExternalData(key, jsonData, isOrderPublic, order);
            session.SubmitChanges(operationService);
            
            Serilog.Log.Information("Set external data to order {OrderNum}:{OrderId} public:{IsPublic} key:{Key} data:{@Data}",
                order.Number, order.Id, isOrderPublic, key, externalData);

            return externalData;
        }

        /// <summary>
        /// Example: for a key that was never set, "{}" deserializes to a wrapper whose Data is
        /// default(T), which is null for bool?.
        /// </summary>
        public static T GetExternalData<T>(this Resto.Front.Api.Data.Orders.IOrder order, string key)
        {
            var jsonData = "{}";
            try
            {
                jsonData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, key) ?? "{}";
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "Get external data with key {Key} failed, return default value - {Value}", key, jsonData);
            }

            return jsonData
                .FromJson<Plugin.SailPlay.App.Models.OrderExternalData<T>>().Data;
        }
    }
}
