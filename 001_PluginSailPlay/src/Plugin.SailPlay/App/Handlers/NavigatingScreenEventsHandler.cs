/*
 * Ties plugin behaviour to front screens through three subscriptions that share one disposable.
 * Going to payment can first show a payment confirmation, then write SailPlay attributes, send the
 * order to Bravanex, start a check-in session and apply the SailPlay discount. It then appends the
 * guest's first name to cooking item comments and hands the event to the loyalty service.
 * Returning to the order edit screen undoes much of this: preferences and name comments are
 * cleared, and a partner selector or guest info view opens depending on check-in data. A loyalty
 * program button on the edit screen opens the partner selector on demand.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using Clients.SailPlay.Params;
using Ninject;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Interfaces;
using Plugin.SailPlay.App.Models.Bravanex;
using Plugin.SailPlay.App.Wpf.Views;
using Plugin.Sdk.Extensions;
using Polly;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.SailPlay.App.Handlers
{
    public sealed class NavigatingScreenEventsHandler : IDisposable
    {
        /// <summary>
        /// Holds both notification subscriptions and the handle of the added button, so one dispose
        /// ends all three.
        /// </summary>
        private readonly CompositeDisposable _disposable;

        private readonly IBravanexClientService _bravanexService;

        public NavigatingScreenEventsHandler()
        {
            // Captured once here and used by OnScreenChanged. The payment path reads the same
            // service from PluginContext directly.
            _bravanexService = PluginContext.BravanexClientService;

            _disposable = new CompositeDisposable
            {
                PluginContext
                    .Notifications
                    .NavigatingToPaymentScreen
                    .Subscribe(OnNavigatingToPaymentScreen),
                PluginContext
                    .Notifications
                    .ScreenChanged
                    .Subscribe(OnScreenChanged),
                PluginContext
                    .Operations
                    .AddButtonToOrderEditScreen(CultureHelper.GetCultureString("string_loyalty_program"), OnOrderScreenButton)
            };
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }

        /// <summary>
        /// Выполнение метода с замером его выполнения.
        /// </summary>
        /// <param name="orderInfo">Информация к логу, относящаяся к заказу.</param>
        /// <param name="funcInfo">Информация о выполняемой функции.</param>
        /// <param name="action">Выполняемое действие.</param>
        private void ExecuteMethodWithStopwatch(string orderInfo, string funcInfo, Action action)
        {
            // Elapsed time is logged only when the action returns. An exception skips the log line
            // and propagates to the caller.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            action.Invoke();
            stopwatch.Stop();
            Log.Information(
                "[{order}] - executing method\r\nExecute: {info}\r\nElapsed: {elapsed}",
                orderInfo,
                funcInfo,
                stopwatch.Elapsed);
        }

        /// <summary>
        /// Открытия окна действий программы лояльности.
        /// </summary>
        /// <param name="arg">Заказ, сервис операций и сервис информации о представлении окна.</param>
        private void OnOrderScreenButton((Resto.Front.Api.Data.Orders.IOrder, Resto.Front.Api.IOperationService, Resto.Front.Api.UI.IViewManager) arg)
        {
            try
            {
                // Если заказ доставки, то не открываем выбор партнера.
                if (arg.Item1 is IDeliveryOrder)
                    return;

                try
                {
                    // Preference clearing is done in its own edit session. An
                    // InvalidOperationException is ignored silently and other failures are only
                    // logged. The inner finally opens the selector whether or not clearing worked.
                    arg
                       .Item2
                       .CreateEditSession()
                       .ClearSailPlayPrefers(arg.Item1)
                       .SubmitChanges(arg.Item2);
                }
                catch (InvalidOperationException) { }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                }
                finally
                {
                    // The view is passed as a factory, and its error callback does nothing.
                    PluginContext.ViewSession.ShowView(// Вызов окна выбора партнера.
                        () => ActionSelectorView.Generator(
                            arg.Item1.Id,
                            arg.Item3,
                            (ex) =>
                            {
                            },
                            arg.Item2)
                       );
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while processing a button click on the order editor screen: {ErrorMessage}", ex.Message);
            }
            finally
            {
                // Runs on every exit from this handler, including the early return for delivery
                // orders.
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Событие перехода на экран оплаты.
        /// </summary>
        /// <param name="arg">Заказ, точка продаж, сервис операций, сервис представлений и контекст операции.</param>
        private void OnNavigatingToPaymentScreen((Resto.Front.Api.Data.Orders.IOrder, Resto.Front.Api.Data.Organization.IPointOfSale, Resto.Front.Api.IOperationService, Resto.Front.Api.UI.IViewManager, Resto.Front.Api.OperationContexts.INavigatingToPaymentScreenOperationContext) arg)
        {
            try
            {
                // The confirmation is asked before any other step, and its answer decides at the
                // end whether the YPay item is added.
                var isYPaymentConfirmed = PluginContext.YPayService.ShowPaymentConfirmView(arg.Item1);

                // Действия при навигации на экран оплаты.
                OnNavigatingToPaymentScreen(arg.Item1, arg.Item3, arg.Item4);

                // Runs after the discount step and before the loyalty service, so names are
                // written into the order the discount step left.
                AddCommentAboutGuestToPosition(arg.Item1, arg.Item3);

                PluginContext.Kernel.Get<Oem.Core.Interfaces.ILoyaltyService>().NavigatingOnPaymentScreenAction(arg);

                if (isYPaymentConfirmed)
                {
                    PluginContext.YPayService.AddYPaymentItem(arg.Item1, arg.Item3, arg.Item4);
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while executing the transition to payment screen script: {ErrorMessage}", ex.Message);
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Событие перехода на экран оплаты.
        /// </summary>
        /// <param name="order">Заказ, открывающийся на экран оплаты.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="viewManager">Сервис доступа к представлениям.</param>
        private void OnNavigatingToPaymentScreen(IOrder order, Resto.Front.Api.IOperationService operationService, Resto.Front.Api.UI.IViewManager viewManager)
        {
            var orderNum = order.Number.ToString();

            ExecuteMethodWithStopwatch(
                orderNum,
                "Navigating To Payment Screen",
                () =>
                {
                    try
                    {
                        try
                        {
                            // The current version of the order is read so attributes are written
                            // against its latest state. A failure here is logged, and the
                            // remaining steps still run.
                            var orderVersion = order.GetCurrentVersion();

                            orderVersion.SetSailPlayAttributes(orderVersion.GetOrderAttributes(), operationService);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Add Sail Play attribute to order [{orderNum}|{orderId}] is failed: {ex.Message}", order.Number, order.Id, ex.Message);
                        }

                        // Проверка на нулевую сумму. Препятствует блокированию бонусов при полной оплате бонусами.
                        if (order.ResultSum <= decimal.Zero)
                            return;

                        // Если заказ доставки, то не перебиваем бонусы.
                        if (order is IDeliveryOrder)
                            return;

                        Log.Information("Proceed to the payment screen.");
                        // Bravanex is told about the order only for non-delivery orders with a
                        // positive sum.
                        PluginContext.BravanexClientService.SendOrder.OnNext(
                            new RxOrderEvent(order.Id));

                        try
                        {
                            // Активация сессии.
                            try
                            {
                                // A check-in session is started only when the order has check-in
                                // data with a phone. A failure here is logged, and the discount
                                // steps still run.
                                var checkinData = order.GetCheckinData();
                                if (!string.IsNullOrWhiteSpace(checkinData?.UserPhone))
                                {
                                    PluginContext.UserClient.CheckinStart(checkinData.UserPhone);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, ex.Message);
                            }

                            // The retry prompt is shown before AddSailPlayDiscount on the same
                            // order and operation service.
                            viewManager.ShowRetryCalcIfError(operationService, order);

                            order.AddSailPlayDiscount(operationService);
                        }
                        catch (InvalidOperationException ex)
                        {
                            // InvalidOperationException from these steps is logged at information
                            // level, and other exceptions are logged as errors.
                            Log.Information(ex.Message);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, ex.Message);
                        }
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        Log.Error(ex, ex.Message);
                    }
                });
        }

        /// <summary>
        /// Событие смены текущего экрана.
        /// </summary>
        /// <param name="screen">Текущий экран.</param>
        private void OnScreenChanged(IScreen screen)
        {
            // Runs off the UI thread and is not awaited, so all UI work below goes through the
            // view session or a dispatcher.
            _ = Task.Run(() =>
            {
                try
                {
                    if (screen is IOrderEditScreen orderEditScreen)
                    {
                        // Bravanex gets the order Id on every entry to the edit screen, before any
                        // edit is tried.
                        _bravanexService.SendOrder.OnNext(new RxOrderEvent
                        {
                            OrderId = orderEditScreen.Order.Id
                        });

                        PluginContext.Operations.TryEditCurrentOrder(
                         args =>
                         {
                             // For an order marked as sent to SailPlay, the callback only resets
                             // that mark and returns. Nothing is cleared and no view opens on that
                             // pass.
                             if (args.Item1.IsSendedToSailPlay())
                             {
                                 args.Item1.AsUnsendedToSailPlay(args.Item2);
                                 return;
                             }

                             // Очистка SailPlay предпочтений перед переходом на окно редактирования заказа.
                             try
                             {
                                 // Preferences are cleared before name comments are removed. An
                                 // InvalidOperationException skips the rest of this block
                                 // silently.
                                 ClearOrder(args);
                                 RemoveCommentAboutGuestToPosition(args.Item1, args.Item2);
                             }
                             catch (InvalidOperationException) { }
                             catch (Exception ex)
                             {
                                 Log.Error(ex, ex.Message);
                             }

                             // Without check-in data the partner selector opens; with it, the
                             // guest info view opens.
                             if (orderEditScreen.Order.GetCheckinData() is null)
                             {
                                 PluginContext.ViewSession.ShowView(// Вызов окна выбора партнера.
                                    () => ActionSelectorView.Generator(
                                        orderEditScreen.Order.Id,
                                        args.Item3,
                                        (ex) =>
                                        {
                                        },
                                        args.Item2)
                                );

                                 return;
                             }

                             PluginContext.ViewSession.ShowView(// Вызов окна информации о госте.
                                () => OrderGuestInfoView.Generator(
                                    orderEditScreen.Order.Id,
                                    args.Item3,
                                    (ex) =>
                                    {
                                    },
                                    args.Item2)
                           );
                         });
                    }
                    else if (screen is IUnknownScreen)
                    {
                        // Any other screen type the front does not model opens a personal session
                        // with the plugin credentials when the current user has none.
                        var currentUser = PluginContext.Operations.GetCurrentUser();
                        if (!currentUser.IsSessionOpen)
                        {
                            PluginContext.Operations.OpenPersonalSession(
                                PluginContext.Credentials,
                                null /* Произвольная роль. */,
                                currentUser);
                        }
                    }
                    else
                    {
                        // All remaining screens close the current plugin view. Close is marshalled
                        // to the view's dispatcher because this code runs on a pool thread.
                        var currentView = PluginContext.ViewSession.CurrentView;
                        currentView?.Dispatcher.Invoke(currentView.Close);
                    }
                }
                catch (NotSupportedException er) // Попытка редактирования заказа.
                {
                    Log.Information(er, "An error occurred while trying to change order on the order edit screen: {ErrorMessage}", er.Message);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occurred while going to the order screen: {ErrorMessage}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Очистка SailPlay предпочтений из заказа.
        /// </summary>
        /// <param name="arg">Входящие аргументы.</param>
        private void ClearOrder((IOrder, Resto.Front.Api.IOperationService, Resto.Front.Api.UI.IViewManager) arg)
        {
            // Unlike the button handler, this lets every exception reach the caller, which catches
            // it in OnScreenChanged.
            arg
                .Item2
                .CreateEditSession()
                .ClearSailPlayPrefers(arg.Item1)
                .SubmitChanges(arg.Item2);
        }

        /// <summary>
        /// Добавление комментария к позициям с печатью под чек.
        /// </summary>
        /// <param name="order">Заказ, для которого необходимо выполнить добавление комментария.</param>
        /// <param name="operationService">Сервис операций.</param>
        private void AddCommentAboutGuestToPosition(IOrder order, Resto.Front.Api.IOperationService operationService)
        {
            var orderNum = order.Number.ToString();

            ExecuteMethodWithStopwatch(
                orderNum,
                "Add Comment About Guest To Position",
                () =>
                {
                    try
                    {
                        // A blank check-in phone ends the method. A blank check-in first name is
                        // then fetched from the user service by phone, and if that is also blank
                        // the method ends.
                        var phone = order.GetCheckinData()?.UserPhone;
                        if (string.IsNullOrWhiteSpace(phone))
                            return;

                        var firstName = order.GetCheckinData()?.FirstName;
                        if (string.IsNullOrWhiteSpace(firstName))
                        {
                            firstName = PluginContext.UserClient.GetUserInfo(phone.AsUserId())
                            .Data?.FirstName;
                            if (string.IsNullOrWhiteSpace(firstName))
                                return;
                        }

                        // order.Items is read now, before order is replaced below, so the loop
                        // walks the items of the incoming instance while edits target the freshly
                        // fetched order. Only cooking items with no comment text pass the filter.
                        var items = order.Items.Where(item => item is IOrderCookingItem).Cast<IOrderCookingItem>().Where(item => string.IsNullOrEmpty(item.Comment?.Comment));

                        IEditSession editSession = operationService.CreateEditSession();

                        order = operationService.GetOrderById(order.Id);

                        foreach (IOrderCookingItem item in items)
                        {
                            var comment = item.Comment?.Comment ?? string.Empty;
                            if (comment.Contains(firstName))
                                continue;

                            // With an empty comment and name X, the trimmed result is "X".
                            var trimmedComment = $"{comment} {firstName}".Trim();

                            editSession.ChangeOrderItemComment(
                                trimmedComment,
                                order,
                                item);
                        }

                        // An empty session is only logged, and the submit below still runs.
                        if (!editSession.HasChanges)
                        {
                            Log.Information("The comment was not added because it had already been added earlier, order [{OrderNum}]", order.Number);
                        }

                        // Only EntityAlreadyInUseException is retried, up to 5 times with a
                        // one-second wait, giving at most 6 submit attempts. The last failure
                        // propagates to the catch blocks below.
                        Policy.Handle<EntityAlreadyInUseException>().WaitAndRetry(
                            retryCount: 5,
                            _ => 1.Seconds(),
                            onRetry: (exception, span) =>
                            {
                                Log.Warning(exception, "[{0}/5] Add comment about guest to position is failed", span);
                            })
                        .Execute(() =>
                        {
                            editSession.SubmitChanges(operationService);
                        });
                    }
                    catch (ConstraintViolationException)
                    {
                        // A ConstraintViolationException is logged at information level and ends
                        // the method.
                        Log.Information("Can not change comment for printing position");
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, ex.Message);
                    }
                });
        }

        /// <summary>
        /// Очистка комментария к позициям с печатью под чек.
        /// </summary>
        /// <param name="order">Заказ, для которого необходимо выполнить очистку комментария.</param>
        /// <param name="operationService">Сервис операций.</param>
        private void RemoveCommentAboutGuestToPosition(IOrder order, Resto.Front.Api.IOperationService operationService)
        {
            var orderNum = order.Number.ToString();

            ExecuteMethodWithStopwatch(
                orderNum,
                "Remove Comment About Guest To Position",
                () =>
                {
                    try
                    {
                        // The items come from the incoming order instance, while edits below
                        // target the refreshed order.
                        var items = order.Items.OfType<IOrderCookingItem>();
                        // Only comments exactly equal to the trimmed name are removed: a comment
                        // "X" is deleted, but "no onions X" is kept. With no check-in name,
                        // firstName is null and the test matches items that have no comment.
                        var firstName = order.GetCheckinData()?.FirstName?.Trim();

                        IEditSession editSession = operationService.CreateEditSession();

                        order = operationService.GetOrderById(order.Id);

                        foreach (IOrderCookingItem item in items)
                        {
                            if (item.Comment?.Comment != firstName)
                                continue;

                            // Items still in Added status use the plain delete, and all other
                            // statuses use the printed-item variant.
                            if (item.Status == OrderItemStatus.Added)
                            {
                                editSession.DeleteOrderItemComment(order, item);
                                continue;
                            }

                            editSession.DeletePrintedOrderItemComment(order, item);
                        }

                        if (!editSession.HasChanges)
                        {
                            Log.Information("The comment was not added because it had already been added earlier, order [{OrderNum}]", order.Number);
                        }
                        
                        // Same retry as in the add path: up to 6 submit attempts on
                        // EntityAlreadyInUseException, then the exception propagates.
                        Policy.Handle<EntityAlreadyInUseException>().WaitAndRetry(
                           retryCount: 5,
                           _ => 1.Seconds(),
                           onRetry: (exception, span) =>
                           {
                               Log.Warning(exception, "[{0}/5] Add comment about guest to position is failed", span);
                           })
                       .Execute(() =>
                       {
                           editSession.SubmitChanges(operationService);
                       });
                    }
                    catch (ConstraintViolationException)
                    {
                        // A ConstraintViolationException is logged at information level and ends
                        // the method.
                        Log.Information("Can not change comment for printing position");
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, ex.Message);
                    }
                });
        }
    }
}
