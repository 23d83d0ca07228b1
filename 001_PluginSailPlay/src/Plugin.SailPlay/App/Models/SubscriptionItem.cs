/*
 * Builds a guest subscription from a marketing action and the tag event that started it. Days left
 * are the action's period minus the whole days since the tag's date, and Description is left
 * unset.
 */
using System;
using Clients.SailPlay.Models;

namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Подписка гостя: акция «My Subscription» с периодом в днях, начатая тегом
    /// </summary>
    public class SubscriptionItem
    {
        public string Name { get; set; }
        public int DaysLeft { get; set; }
        public string Description { get; set; }

        public static SubscriptionItem Create(Clients.SailPlay.Models.MarketingAction action, TagEvent tag)
        {
            // A null or non-numeric period gives 0. For example, period 30 with a tag 10.7 days
            // old gives 30 - 10 = 20, because the cast truncates; with period 0 the result is
            // negative after a day.
            var period = int.TryParse(action.Attributes["period"], out var days) ? days : 0;
            return new SubscriptionItem
            {
                Name = action.Name,
                DaysLeft = period - (int)(DateTimeOffset.Now - tag.ActionDate).TotalDays
            };
        }
    }
}
