using System;

namespace Plugin.SailPlay.App.Models.Bravanex
{
    /// <summary>
    /// Сообщение BRAVANEX с заказом
    /// </summary>
    public class BravanexOrderHandler
    {
        public Guid OrderId { get; set; }
        /// <summary>
        /// Order is a plugin model type, not the iikoFront IOrder interface.
        /// </summary>
        public Order Order { get; set; }
    }
}
