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

        /// <summary>Известные коды стран (без "+").</summary>
        public static readonly HashSet<string> RealCodes = new HashSet<string>(Codes.Values);

        /// <summary>Код страны (без "+") для ключа культуры ("by-BY" ищется по стране), по умолчанию 7.</summary>
        public static string GetCodeCountry(string cultureKey)
        {
            cultureKey ??= CultureHelper.GetConfigCultureKey();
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
            return digits.StartsWith(code) ? digits.Substring(code.Length) : digits;
        }

        /// <summary>Номер без "+" с кодом страны.</summary>
        public static string GetPhoneWithCountryCode(string phone, string cultureKey)
        {
            var digits = WithoutPlus(phone);
            var code = GetCodeCountry(cultureKey);
            return digits.StartsWith(code) ? digits : code + digits;
        }

        /// <summary>Ключ культуры по коду страны в номере (самый длинный совпавший код).</summary>
        public static string GetCultureKeyFromPhone(string phone)
        {
            var digits = WithoutPlus(phone);
            return Codes.Where(item => digits.StartsWith(item.Value))
                .OrderByDescending(item => item.Value.Length)
                .Select(item => item.Key)
                .FirstOrDefault() ?? CultureHelper.GetConfigCultureKey();
        }

        /// <summary>Номер со скрытыми цифрами: +7916XXXXX67.</summary>
        public static string MaskedPhone(string phone)
        {
            var digits = WithoutPlus(phone);
            return digits.Length < 9 ? digits : $"+{digits.Substring(0, digits.Length - 7)}XXXXX{digits.Substring(digits.Length - 2)}";
        }

        private static string WithoutPlus(string phone) => phone?.Replace("+", string.Empty) ?? string.Empty;
    }
}
