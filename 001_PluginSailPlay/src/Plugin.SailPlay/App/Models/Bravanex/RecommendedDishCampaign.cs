/*
 * A dish recommended by a campaign, identified only by its SKU.
 */
namespace Plugin.SailPlay.App.Models.Bravanex
{
    public class RecommendedDishCampaign
    {
        public string Sku { get; set; }
    }
}
