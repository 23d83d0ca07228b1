/*
 * A modifier chosen for a gift dish: how many are chosen, the maximum allowed, and its modifier
 * group.
 */
using System;

namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Модификатор, выбираемый к подарочному блюду
    /// </summary>
    public class SelectedModifierItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int MaxCount { get; set; }
        public int Count { get; set; }
        public Guid ModifierGroup { get; set; }
    }
}
