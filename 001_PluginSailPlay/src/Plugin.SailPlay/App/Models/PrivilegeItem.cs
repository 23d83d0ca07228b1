namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Остаток привилегии гостя по акции
    /// </summary>
    public class PrivilegeItem
    {
        public string Description { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Unit label after Count. It is empty for a remaining discount.
        /// </summary>
        public string CountPrefix { get; set; }
    }
}
