/*
 * One row of a guest's points history: the change in points, its title and description, and an
 * optional current balance.
 */
using System;

namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Строка истории баллов гостя
    /// </summary>
    public class PointsHistory
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string OrderNum { get; set; }
        public string Name { get; set; }
        public string Action { get; set; }
        public int DeltaPoints { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? CurrentPointBalance { get; set; }
    }
}
