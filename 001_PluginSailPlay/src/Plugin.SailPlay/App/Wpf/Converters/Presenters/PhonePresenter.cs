/*
 * Masks a phone number for display and input. FormatPhoneNumber splits the digits into a country
 * code accepted by PhoneCountryCodeValidator and the remaining number, then hides the middle
 * groups behind X. TryConvert and Convert send strings through it. GetAffinityForObjects lets
 * ReactiveUI bindings choose this converter for string-to-string conversions.
 */
using System;
using System.Linq;
using Plugin.SailPlay.App.Validators;
using ReactiveUI;
using Splat;

namespace Plugin.SailPlay.App.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представление телефона
    /// </summary>
    public class PhonePresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конвертирует номер телефона в маску для отображения и ввода
        /// </summary>
        /// <param name="value">Номер телефона</param>
        /// <returns>Маска</returns>
        public static string FormatPhoneNumber(string value)
        {
            // Null is treated as empty, so the LINQ and validator calls below always receive a
            // string.
            value = value ?? string.Empty;
            var validator = new PhoneCountryCodeValidator();

            // Twelve trailing spaces keep every Substring below in range even for short or empty
            // input; missing digits then appear as spaces in the mask.
            var digits = new string(value.Where(char.IsDigit).ToArray()) + "            ";
            var phone_number = string.Empty;

            // Введён только код страны
            if (validator.Validate(value).IsValid)
                return $"+{value}";

            // Reached only when the raw text is not itself an accepted code; blank text then
            // yields just the plus sign.
            if (string.IsNullOrWhiteSpace(value)) return "+";

            // Prefixes are tried longest first, so a 4-digit code wins over a shorter code it
            // begins with.
            for (int code_length = 4; code_length > 0; code_length--)
            {
                var phone_code = digits.Substring(0, code_length);
                if (validator.Validate(phone_code).IsValid)
                {
                    // Format arguments left out of each template are the masked groups, shown as
                    // XX or XXX. Example: digits 79161234567, where 7916, 791 and 79 are rejected
                    // and 7 is accepted, give phone_number 9161234567, so the result is +7 916 XXX
                    // XX 67.
                    phone_number = digits.Substring(code_length, digits.Length - code_length);

                    // 4 цифры в коде страны
                    if (code_length == 4)
                        return string.Format("+{0} {1} XX {3}",
                            phone_code, phone_number.Substring(0, 3), phone_number.Substring(3, 2), phone_number.Substring(5, 2));
                    // 3 цифры в коде страны
                    if (code_length == 3)
                        return string.Format("+{0} {1} XXX XX {4}",
                            phone_code, phone_number.Substring(0, 2), phone_number.Substring(2, 3), phone_number.Substring(5, 2), phone_number.Substring(7, 2));
                    // 2 цифры в коде страны
                    if (code_length == 2)
                        return string.Format("+{0} {1} XXX XX {4}",
                            phone_code, phone_number.Substring(0, 3), phone_number.Substring(3, 3), phone_number.Substring(6, 2), phone_number.Substring(8, 2));
                    // 1 цифра кода страны
                    if (code_length == 1)
                        return string.Format("+{0} {1} XXX XX {4}",
                            phone_code, phone_number.Substring(0, 3), phone_number.Substring(3, 3), phone_number.Substring(6, 2), phone_number.Substring(8, 2));
                }
            }

            // No prefix passed validation, so the first digit serves as the code, with the same
            // 3-3-2-2 layout as a 1-digit code.
            return string.Format("+{0} {1} XXX XX {4}",
                digits.Substring(0, 1), digits.Substring(1, 3), digits.Substring(4, 3), digits.Substring(7, 2), digits.Substring(9, 2));
        }

        /// <summary>
        /// Возвращает приоритетность конвертации
        /// </summary>
        /// <param name="fromType">Тип исходного значения</param>
        /// <param name="toType">Тип конвертируемого значения</param>
        /// <returns>Приоритетность конвертации</returns>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // ReactiveUI picks the converter with the highest affinity; 100 claims
            // string-to-string bindings, and 0 declines all others.
            if (fromType == typeof(string) && toType == typeof(string))
                return 100;
            
            return 0;
        }

        /// <summary>
        /// Конвертация
        /// </summary>
        /// <param name="phone">Исходное значение</param>
        /// <returns>Результат конвертации</returns>
        public string Convert(string phone)
        {
            // Falls back to the input when TryConvert refuses it, which here happens only for
            // null.
            if (TryConvert(phone, typeof(string), null, out var result))
                return (string)result;
            else return phone;
        }

        /// <summary>
        /// Конвертация
        /// </summary>
        /// <param name="from">Исходное значение</param>
        /// <param name="toType">Тип конвертируемого значения</param>
        /// <param name="conversionHint">Подсказка конвертации</param>
        /// <param name="result">Результат конвертации</param>
        /// <returns>Признак выполнения конвертации</returns>
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // Only strings are formatted; any other value is returned unchanged together with
            // false.
            if (from is string @value)
            {
                result = FormatPhoneNumber(@value);
                return true;
            }
            else
            {
                result = from;
                return false;
            }
        }
    }
}
