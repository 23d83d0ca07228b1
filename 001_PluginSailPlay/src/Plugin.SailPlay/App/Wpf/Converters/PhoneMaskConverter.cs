using System;
using System.Globalization;
using System.Windows.Data;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер маска телефона из национального формата
    /// <para>На входе: <see cref="string"/> национальная система телефона</para>
    /// <para>На выходе: <see cref="string"/> маска телефона</para>
    /// </summary>
    public class PhoneMaskConverter : IValueConverter
    {
        /// <summary>
        /// Однонаправленный конвертор, маска телефона из национального формата
        /// </summary>
        /// <param name="value"><see cref="string"/> национальная система телефона</param>
        /// <param name="targetType">Заглушка</param>
        /// <param name="parameter">Заглушка</param>
        /// <param name="culture">Заглушка</param>
        /// <returns>Маска телефона</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values and null fall through to the default mask, as does any culture not
            // listed.
            switch (value as string)
            {
                case "ru-RU":
                    return "+7999&&&&9999";
                case "cs-CZ":
                    // The doubled backslash places one backslash before the 0 in the resulting
                    // mask string.
                    return "+42\\0999&&&999";
                case "en-US":
                    return "+1999&&&&&999";
                case "hy-AM":
                    return "+374999&&&&999";
                case "pl-PL":
                    return "+48999&&&&999";
                case "uk-UA":
                    return "+38\\0999&&&999";
                case "by-BY":
                    return "+375999&&&999";
                default:
                    // The default mask is used for every culture not matched by the cases above.
                    return "+999999999999";

            }
        }

        /// <summary>
        /// Однонаправленный конвертор, не используется
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: any attempt to convert back throws.
            throw new NotSupportedException();
        }
    }
}
