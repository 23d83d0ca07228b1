/*
 * Campaign discount value and discount amount for a BRAVANEX display order.
 */
namespace Plugin.SailPlay.App.Models.Bravanex
{
    public class Discounts
    {
        public int CampaignDiscount { get; set; }
        public decimal DiscountAmount { get; set; }
    }
}
