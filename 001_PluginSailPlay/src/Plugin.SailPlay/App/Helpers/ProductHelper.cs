/*
 * Finds front-office products by number, ignoring letter case, with a process-wide cache of
 * number-to-id pairs and a list of numbers already known to be missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;

namespace Plugin.SailPlay.App.Helpers
{
    public static class ProductHelpers
    {
        #region Properties

        private static Dictionary<string, Guid> ProductNumberToGuid = new Dictionary<string, Guid>();

        private static readonly List<string> IgnoreProductNumber = new List<string>();

        #endregion

        public static IProduct GetProductByNumber(string number)
        {
            number = number.ToLower();
            
            // A number that failed once gets null without another scan. The list is never cleared,
            // so a product added later under that number stays unfound for the rest of the
            // process.
            if (IgnoreProductNumber.Contains(number))
            {
                return null;
            }

            if (!ProductNumberToGuid.Any()) // Cache IProducts
            {
                // Built only while the cache is empty. When two products share a number ignoring
                // case, e.g. "A1" and "a1", the first one listed keeps the key.
                ProductNumberToGuid = PluginContext.Operations
                    .GetAllProducts()
                    .GroupBy(item => item.Number.ToLower())
                    .ToDictionary(item => item.Key.ToLower(), item => item.First().Id);
            }

            if (ProductNumberToGuid.TryGetValue(number, out Guid productGuid))
            {
                return PluginContext.Operations.GetProductById(productGuid);
            }
            
            IProduct product = PluginContext.Operations
                .GetAllProducts()
                .FirstOrDefault(item => item.Number.ToLower() == number);

            if (product != null)
            {
                ProductNumberToGuid.Add(number, product.Id);
                return product;
            }

            IgnoreProductNumber.Add(number);
            return null;
        }
    }
}
