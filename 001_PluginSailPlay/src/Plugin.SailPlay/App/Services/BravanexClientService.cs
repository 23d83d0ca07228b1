using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Clients.LocalChanel.Interfaces;
using Plugin.SailPlay.App.Extensions.Order.Bravanex;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Interfaces;
using Plugin.SailPlay.App.Models.Bravanex;
using Resto.Front.Api;

namespace Plugin.SailPlay.App.Services
{
    /// <summary>
    /// Сервис для работы с клиентом BRAVANEX
    /// </summary>
    public class BravanexClientService : IBravanexClientService
    {
        /// <summary>
        /// Уровень детализации логирования по умолчанию
        /// </summary>
        private const int VerboseDefaultValue = 1;
        
        /// <summary>
        /// Клиент BRAVANEX
        /// </summary>
        private readonly IPipeClient _client;
        
        /// <summary>
        /// Логгер
        /// </summary>
        private readonly ILog _logger;
        
        /// <summary>
        /// Сервис операций
        /// </summary>
        private readonly IOperationService _operationService;

        /// <summary>
        /// Subject для отправки заказа
        /// </summary>
        public ISubject<RxOrderEvent> SendOrder { get; set; }

        /// <summary>
        /// Набор освобождаемых объектов из подписок
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        
        /// <summary>
        /// Construction subscribes to order events and calls StartClient on the pipe client, so the
        /// client is started as soon as this service exists.
        /// </summary>
        public BravanexClientService(IPipeClient client, IOperationService operationService)
        {
            _client = client;
            _logger = PluginContext.IikoLogger;
            _operationService = operationService;
             
            SendOrder = new Subject<RxOrderEvent>();
                
            // Throttle collapses a burst of events: the handler runs only after 200 ms with no new
            // event, and only for the last order id in the burst. Earlier ids in the burst are
            // dropped.
            SendOrder
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(200))
                .Subscribe(SendOrderHandler)
                .DisposeWith(_disposables);
            
            StartClient();
        }
        
        /// <summary>
        /// Обработчик отправки заказа
        /// </summary>
        /// <param name="orderEventHandle"></param>
        private void SendOrderHandler(RxOrderEvent orderEventHandle)
        {
            // Runs on the throttle's timer thread. Every failure, including a missing order, is
            // logged here, because an exception escaping the handler would end the subscription.
            try
            {
                var order = _operationService.TryGetOrderById(orderEventHandle.OrderId);
                
                if (order is null) throw new Exception($"Order not found");
                
                var checkinData = order.GetCheckinData();
                var orderToSend = order.GetOrderForBravanex(checkinData, order.GetMarketingActionCalcData());
                
                _client.SendMessage(orderToSend);
            }
            catch (Exception ex)
            {
                // The logger comes from PluginContext and may be null, hence the null-conditional
                // call.
                _logger?.Error("[ERROR] Error sending order", ex);
            }
        }

        /// <summary>
        /// Метод запуска клиента
        /// </summary>
        public void StartClient()
        {
            _client.StartClient();
        }

        /// <summary>
        /// Метод отправки сообщения
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(BravanexOrderHandler message)
        {
            Observable.StartAsync(async () =>
            {
                _client.SendMessage(message);
            });
        }
        
        /// <summary>
        /// Освобождение объектов подписок, при закрытии плагина
        /// </summary>
        public void Dispose()
        {
            // Ends the throttled subscription, so an event still waiting out its 200 ms is never
            // sent.
            _disposables?.Dispose();
        }
    }
}
