/*
 * Input field kinds; None is zero, so unset values read None.
 */
namespace Plugin.SailPlay.App.Wpf.Enums
{
    public enum InputPresenterType
    {
        None, PinCode, PhoneNumber, Date, Password
    }
}
