/*
 * Payload for the BRAVANEX display: title, language and order number, bonus, discount and total
 * summaries, the guest, the order lines, and recommended dishes identified by SKU.
 */
using System.Collections.Generic;

namespace Plugin.SailPlay.App.Models.Bravanex
{
    /// <summary>
    /// Заказ для дисплея BRAVANEX
    /// </summary>
    public class Order
    {
        public string Title { get; set; }
        public string Lang { get; set; }
        public string OrderNumber { get; set; }
        public Bonuses Bonuses { get; set; }
        public Discounts Discounts { get; set; }
        public Summary Summary { get; set; }
        public GuestInfo GuestInfo { get; set; }
        public ICollection<Item> Items { get; set; }
        public List<RecommendedDishCampaign> RecommendedDishCampaign { get; set; }
    }
}
