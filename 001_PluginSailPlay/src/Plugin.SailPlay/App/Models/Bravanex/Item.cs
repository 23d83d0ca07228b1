/*
 * One order line for the BRAVANEX display, with prices before and after discount. Modifiers use
 * the same type, so lines can nest.
 */
using System;
using System.Collections.Generic;

namespace Plugin.SailPlay.App.Models.Bravanex
{
    public class Item
    {
        public Guid ItemId { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public decimal Quantity { get; set; }
        public decimal DiscountedPrice { get; set; }
        public decimal OriginalPrice { get; set; }
        public ICollection<Item> Modifiers { get; set; }
    }
}
