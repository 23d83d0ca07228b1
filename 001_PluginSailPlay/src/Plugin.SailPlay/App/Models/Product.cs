/*
 * Turns a guest attribute value into an iiko product found by SKU, keeping the optional prefix in
 * front of it.
 */
using System;
using System.Linq;

namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Блюдо из атрибутов гостя SailPlay («prefix:sku» или «sku»), найденное в номенклатуре iiko
    /// </summary>
    public class Product
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public string Prefix { get; set; }

        public static Product Parse(string value)
        {
            // "gift: 1234" splits only at the first ':' into the prefix "gift" and the SKU "1234".
            // Without a ':' the whole trimmed value is the SKU, and First throws if no product has
            // that number.
            var parts = value.Split(new[] { ':' }, 2);
            var sku = parts.Last().Trim();
            var product = PluginContext.Operations.GetAllProducts().First(item => item.Number == sku);
            return new Product
            {
                Id = product.Id,
                Name = product.Name,
                Sku = sku,
                Prefix = parts.Length > 1 ? parts[0].Trim() : null
            };
        }
    }
}
