/*
 * Replaces item prices in an OEM pre-authorization body with the prices SailPlay calculated for
 * the order, then recomputes the sum. If there is no calculation data, the body is returned
 * unchanged.
 */
using System.Linq;
using Oem.Client.Models;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>
    /// Цены позиций для предавторизации OEM с учётом расчёта акций SailPlay
    /// </summary>
    public class OemItemsHelper
    {
        public PreAuthorizationBody ChangeItems(PreAuthorizationBody body)
        {
            var positions = PluginContext.Operations.GetOrderById(body.OrderId).GetMarketingActionCalcData()?.Cart?.Positions?.ToList();
            if (positions == null)
                return body;

            foreach (var item in body.Items.Where(item => item.Amount != 0))
            {
                // A cart position is matched by SKU and equal quantity and removed once it is
                // used, so two identical lines take two different positions. Example: NewPrice 300
                // for quantity 2 gives a Price of 150.
                var position = positions.FirstOrDefault(p => p.Product?.Sku == item.ProductCode && p.Product.Quantity == item.Amount);
                if (position != null && positions.Remove(position))
                    item.Price = position.NewPrice / item.Amount;
            }

            body.Sum = body.Items.Sum(item => item.Price * item.Amount);
            return body;
        }
    }
}
