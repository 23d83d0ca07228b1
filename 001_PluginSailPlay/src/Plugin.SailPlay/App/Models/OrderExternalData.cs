namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Обёртка данных, сохраняемых в заказе iiko
    /// </summary>
    public class OrderExternalData<T>
    {
        /// <summary>
        /// Single property holding the stored value of type T.
        /// </summary>
        public T Data { get; set; }
    }
}
