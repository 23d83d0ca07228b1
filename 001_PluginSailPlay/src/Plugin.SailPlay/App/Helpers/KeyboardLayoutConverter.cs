using System.Linq;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>
    /// Перевод текста, набранного сканером в русской раскладке, в английскую (те же клавиши)
    /// </summary>
    public static class KeyboardLayoutConverter
    {
        /// <summary>
        /// Ru and En must stay index-aligned, one character each. For example "ы_зЖ" becomes
        /// "s_p:", and characters absent from Ru pass through unchanged.
        /// </summary>
        private const string Ru = "ёйцукенгшщзхъфывапролджэячсмитьбю.ЁЙЦУКЕНГШЩЗХЪФЫВАПРОЛДЖЭЯЧСМИТЬБЮ,\"№;:?";
        private const string En = "`qwertyuiop[]asdfghjkl;'zxcvbnm,./~QWERTYUIOP{}ASDFGHJKL:\"ZXCVBNM<>?@#$^&";

        public static string ConvertRuToEn(string text)
            => text == null ? null : new string(text.Select(c => Ru.IndexOf(c) is var i && i >= 0 ? En[i] : c).ToArray());
    }
}
