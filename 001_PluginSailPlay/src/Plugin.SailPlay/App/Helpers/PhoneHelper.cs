/*
 * Converts phone numbers between forms with and without a country calling code, where the code is
 * chosen by culture key. A small culture-to-code table drives the conversions, and RealCodes adds
 * a wider list of known codes. A culture key that is not in the table is matched by its country
 * part and otherwise defaults to 7.
 */
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>Телефонные коды стран и преобразования номеров.</summary>
    public static class PhoneHelper
    {
        /// <summary>Телефонные коды (без "+") по ключам культуры.</summary>
        private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>
        {
            { "ru-RU", "7" }, { "kk-KZ", "7" }, { "be-BY", "375" }, { "uk-UA", "380" }, { "en-US", "1" }
        };

        /// <summary>Коды стран по списку ITU E.164 (без "+").</summary>
        private static readonly string[] E164Codes =
        (
            "1 7 20 27 30 31 32 33 34 36 39 40 41 43 44 45 46 47 48 49 51 52 53 54 55 56 57 58 60 61 62 63 64 65 66 " +
            "81 82 84 86 90 91 92 93 94 95 98 " +
            "211 212 213 216 218 220 221 222 223 224 225 226 227 228 229 230 231 232 233 234 235 236 237 238 239 240 " +
            "241 242 243 244 245 246 247 248 249 250 251 252 253 254 255 256 257 258 260 261 262 263 264 265 266 267 " +
            "268 269 290 291 297 298 299 350 351 352 353 354 355 356 357 358 359 370 371 372 373 374 375 376 377 378 " +
            "379 380 381 382 383 385 386 387 389 420 421 423 500 501 502 503 504 505 506 507 508 509 590 591 592 593 " +
            "594 595 596 597 598 599 670 672 673 674 675 676 677 678 679 680 681 682 683 685 686 687 688 689 690 691 " +
            "692 850 852 853 855 856 880 886 960 961 962 963 964 965 966 967 968 970 971 972 973 974 975 976 977 992 " +
            "993 994 995 996 998"
        ).Split(' ');

        /// <summary>Известные коды стран (без "+").</summary>
        public static readonly HashSet<string> RealCodes = new HashSet<string>(Codes.Values.Concat(E164Codes));

        /// <summary>Код страны (без "+") для ключа культуры ("by-BY" ищется по стране), по умолчанию 7.</summary>
        public static string GetCodeCountry(string cultureKey)
        {
            // A null key falls back to the configured culture key, which in turn falls back to the
            // UI culture.
            cultureKey ??= CultureHelper.GetConfigCultureKey();
            // "kk-KZ" matches directly and gives 7. "xx-BY" matches "be-BY" by the part after the
            // last '-' and gives 375. "de-DE" matches nothing, so the default KeyValuePair's null
            // Value turns into "7".
            return Codes.TryGetValue(cultureKey, out var code) ? code
                : Codes.FirstOrDefault(item => item.Key.Split('-').Last() == cultureKey.Split('-').Last()).Value ?? "7";
        }

        /// <summary>Код страны с "+"; без страны в настройках - по культуре кассы.</summary>
        public static string GetPhoneCode(IOperationService operationService, string country)
            => "+" + GetCodeCountry(string.IsNullOrWhiteSpace(country) ? operationService.GetHostTerminalSettings().UICulture.Name : country);

        /// <summary>Номер без "+" и без кода страны.</summary>
        public static string GetPhoneWithoutCountryCode(string phone, string cultureKey)
        {
            var digits = WithoutPlus(phone);
            var code = GetCodeCountry(cultureKey);
            // The prefix check is plain text comparison. With code 7, "79160001122" becomes
            // "9160001122", and any number that starts with 7 loses that digit.
            return digits.StartsWith(code) ? digits.Substring(code.Length) : digits;
        }

        /// <summary>Номер без "+" с кодом страны.</summary>
        public static string GetPhoneWithCountryCode(string phone, string cultureKey)
        {
            var digits = WithoutPlus(phone);
            var code = GetCodeCountry(cultureKey);
            // Adds the code only when the digits do not already start with it. With ru-RU,
            // "9160001122" becomes "79160001122".
            return digits.StartsWith(code) ? digits : code + digits;
        }

        /// <summary>Ключ культуры по коду страны в номере (самый длинный совпавший код).</summary>
        public static string GetCultureKeyFromPhone(string phone)
        {
            var digits = WithoutPlus(phone);
            // The longest matching code wins. For example, "380…" gives uk-UA. A number that
            // matches no code in the table uses the configured culture key.
            return Codes.Where(item => digits.StartsWith(item.Value))
                .OrderByDescending(item => item.Value.Length)
                .Select(item => item.Key)
                .FirstOrDefault() ?? CultureHelper.GetConfigCultureKey();
        }

        /// <summary>Номер со скрытыми цифрами: +7916XXXXX67.</summary>
        public static string MaskedPhone(string phone)
        {
            var digits = WithoutPlus(phone);
            // "79160000012" (11 digits) keeps its first 4 and last 2 digits and gives
            // "+7916XXXXX12". Numbers with fewer than 9 digits are returned unmasked and without a
            // '+'.
            return digits.Length < 9 ? digits : $"+{digits.Substring(0, digits.Length - 7)}XXXXX{digits.Substring(digits.Length - 2)}";
        }

        /// <summary>
        /// Null becomes an empty string, so the callers' StartsWith and Length checks never see
        /// null.
        /// </summary>
        private static string WithoutPlus(string phone) => phone?.Replace("+", string.Empty) ?? string.Empty;
    }
}
