namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Данные оплаты картой (CustomData внешней оплаты)
    /// </summary>
    public class PaymentBinData
    {
        /// <summary>
        /// Card BIN kept as a string, not parsed into a number.
        /// </summary>
        public string Bin { get; set; }
    }
}
