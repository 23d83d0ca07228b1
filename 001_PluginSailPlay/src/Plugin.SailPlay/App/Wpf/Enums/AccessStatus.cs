/*
 * Four access outcomes; None is zero, so unset values read None.
 */
namespace Plugin.SailPlay.App.Wpf.Enums
{
    public enum AccessStatus
    {
        None, Success, Warning, Fail
    }
}
