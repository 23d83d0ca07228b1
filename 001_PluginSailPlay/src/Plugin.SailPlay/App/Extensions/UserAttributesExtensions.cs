/*
 * Splits the value of a SailPlay guest attribute into article codes, with commas and semicolons
 * both acting as separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.SailPlay.App.Extensions
{
    public static class UserAttributesExtensions
    {
        /// <summary>Артикулы из значения атрибута гостя SailPlay («sku1, sku2; sku3»)</summary>
        public static IEnumerable<string> GetSkus(this string value)
            => value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim())
                .Where(item => item.Length > 0);
    }
}
