/*
 * Window origin kinds; Default is zero, so unset values read Default.
 */
namespace Plugin.SailPlay.App.Wpf.Enums
{
    public enum WindowsParrent
    {
        Default, OrderGuestInfo, UsePromocode
    }
}
