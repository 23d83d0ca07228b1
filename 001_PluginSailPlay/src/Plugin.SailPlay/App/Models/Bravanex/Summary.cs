/*
 * Subtotal and the amount left to pay for a BRAVANEX display order.
 */
namespace Plugin.SailPlay.App.Models.Bravanex
{
    public class Summary
    {
        public decimal Subtotal { get; set; }
        public decimal TotalToPay { get; set; }
    }
}
