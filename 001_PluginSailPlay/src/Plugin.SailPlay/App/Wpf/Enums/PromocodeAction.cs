/*
 * Promocode handling kinds; Default is zero, the unset value.
 */
namespace Plugin.SailPlay.App.Wpf.Enums
{
    public enum PromocodeAction
    {
        Default, MtsPremium, MtsCashBack
    }
}
