using System;

namespace Plugin.SailPlay.App.Models.Bravanex
{
    /// <summary>
    /// Событие изменения заказа для отправки на дисплей BRAVANEX
    /// </summary>
    public class RxOrderEvent
    {
        /// <summary>
        /// Leaves OrderId as Guid.Empty until it is set.
        /// </summary>
        public RxOrderEvent()
        {
        }

        public RxOrderEvent(Guid orderId)
        {
            OrderId = orderId;
        }

        public Guid OrderId { get; set; }
    }
}
