/*
 * Guest bonus balance for the BRAVANEX display, held as text.
 */
namespace Plugin.SailPlay.App.Models.Bravanex
{
    public class Bonuses
    {
        public string BonusBalance { get; set; }
    }
}
