namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Персональная акция гостя
    /// </summary>
    public class MarketingAction
    {
        /// <summary>
        /// Built from the action name, with escaped \n turned into line breaks.
        /// </summary>
        public string Description { get; set; }
    }
}
