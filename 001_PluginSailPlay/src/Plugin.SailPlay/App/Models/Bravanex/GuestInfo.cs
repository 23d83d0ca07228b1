/*
 * Guest name and identifier, both held as text, for the BRAVANEX display.
 */
namespace Plugin.SailPlay.App.Models.Bravanex
{
    public class GuestInfo
    {
        public string Name { get; set; }
        public string Guid { get; set; }
    }
}
