/*
 * Reacts to delivery order changes once each order's events settle. A new delivery gets SailPlay
 * loyalty attributes and, when the client's first name can be found by phone, that name is
 * appended to the comment of its last uncommented cooking item. A closed delivery only gets its
 * attributes rewritten. Each order Id has its own one-second throttle, so a burst of changes to
 * one order yields one call with its latest state. The set of already commented item Ids lasts for
 * the handler's lifetime and is shared by all background runs.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Clients.SailPlay.Params;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.SailPlay.App.Handlers
{
    /// <summary>
    /// Обработчик событий создания и обновления заказа с доставкой.
    /// </summary>
    public sealed class DeliveryOrderHandler : IDisposable
    {
        private readonly IDisposable _subscription;

        /// <summary>
        /// Список идентификаторов позиций, к которым уже добавлен комментарий.
        /// </summary>
        private readonly ConcurrentBag<Guid> _commentedItems = new ConcurrentBag<Guid>();

        /// <summary>
        /// Конструктор события.
        /// </summary>
        internal DeliveryOrderHandler()
        {
            // Both streams group by order Id and throttle each group. For example, three
            // New-status events for one order arriving 0.3 s apart give one call about 1 s after
            // the third, and other orders are not delayed. The closed stream passes null as the
            // operation service.
            _subscription = new CompositeDisposable
            {
                PluginContext
                    .Notifications
                    .DeliveryOrderChanged
                    .Select(item => item.Entity)
                    .Where(item => item.Status == OrderStatus.New)
                    .GroupBy(item => item.Id)
                    .SelectMany(orderEvents => orderEvents.Throttle(TimeSpan.FromSeconds(1)))
                    .Subscribe(OnDeliveryCreated),
                PluginContext
                    .Notifications
                    .DeliveryOrderChanged
                    .Select(item => item.Entity)
                    .Where(item => item.Status == OrderStatus.Closed)
                    .GroupBy(item => item.Id)
                    .SelectMany(orderEvents => orderEvents.Throttle(TimeSpan.FromSeconds(1)))
                    .Subscribe((item) => item.SetSailPlayAttributes(item.GetOrderAttributes(), null))
            };
        }

        /// <summary>
        /// Событие добавления доставки.
        /// </summary>
        /// <param name="deliveryOrder">Элемент заказа.</param>
        private void OnDeliveryCreated(IDeliveryOrder deliveryOrder)
        {
            // The work runs on the thread pool and is not awaited, so the notification stream is
            // not blocked, and every exception is caught inside.
            _ = Task.Run(() =>
            {
                try
                {
                    // Получение телефона клиента.
                    var phone = deliveryOrder?.Client?.Phones
                        ?.FirstOrDefault()?.Value?.Replace("+", "");
                    // A missing phone list, or a blank first number, ends the run before any
                    // server call or edit.
                    if (string.IsNullOrWhiteSpace(phone))
                        return;

                    // Получение информации о клиенте.
                    var firstName = PluginContext.UserClient.GetUserInfo(phone.AsUserId())
                        .Data.FirstName;

                    // Обновление заказа по доставке.
                    deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);

                    // Запись в заказ атрибутов лояльности.
                    _ = Observable.Start(() => deliveryOrder.SetSailPlayAttributes(deliveryOrder.GetOrderAttributes(), null));

                    // Создание запроса комментария.
                    var items = deliveryOrder
                        .Items
                        .Where(item => !_commentedItems.Contains(item.Id))
                        .Where(item => item is IOrderCookingItem)
                        .Cast<IOrderCookingItem>();

                    // The order was re-read above, so the item list reflects its current contents.
                    // The run stops when every cooking item was commented earlier or no first name
                    // came back.
                    if (!items.Any() || string.IsNullOrEmpty(firstName))
                        return;

                    // Получение комментария последнего блюда из заказа.
                    var editSession = PluginContext.Operations.CreateEditSession();
                    var lastItem = items.Last();
                    // Only the last remaining cooking item gets the name, and a missing comment
                    // counts as empty.
                    var comment = lastItem.Comment?.Comment ?? string.Empty;

                    // Проверка на наличие в комментарии уже добавленного имени.
                    if (comment.Contains(firstName))
                        return;

                    // For comment "no onions" and name X the result is "no onions X". For an empty
                    // comment the leading space is trimmed, giving "X".
                    var trimmedComment = $"{comment} {firstName}".Trim();

                    editSession.ChangeOrderItemComment(
                        trimmedComment,
                        deliveryOrder,
                        lastItem);

                    // After a successful submit, every Id in the filtered list is remembered, not
                    // just the commented one, so later events for this order skip those items. A
                    // failed submit records nothing.
                    editSession.SubmitChanges(null);

                    // Сохранение идентификаторов комментируемых элементов.
                    items.ToList().ForEach(item => _commentedItems.Add(item.Id));
                }
                catch (EntityAlreadyInUseException er)
                {
                    // Edit conflicts are logged at information level, and the comment is not
                    // retried.
                    Log.Information("Unable to edit delivery order comment: {ErMsg}", er.Message);
                }
                catch (EntityModifiedException er)
                {
                    Log.Information("Unable to edit delivery order comment: {ErMsg}", er.Message);
                }
                catch (NullReferenceException ex)
                {
                    Log.Information(ex, ex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
            });
        }

        public void Dispose()
        {
            _subscription.Dispose();

            GC.SuppressFinalize(this);
        }
    }
}
