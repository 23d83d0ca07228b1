using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер строка в длину строки
    /// <para>На входе: <see cref="string"/></para>
    /// <para>На выходе: <see cref="int"/> длина строки</para> 
    /// </summary>
    public class StringtoLengthConverter : IValueConverter
    {
        /// <summary>
        /// Однонаправленный conversion from <see cref="string"/> в длину строки <see cref="int"/>
        /// </summary>
        /// <param name="value"><see cref="string"/></param>
        /// <param name="targetType">Заглушка</param>
        /// <param name="parameter">Заглушка</param>
        /// <param name="culture">Заглушка</param>
        /// <returns>Длина строки</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Count(i => !Char.IsWhiteSpace(i)) ?? 0;
        }

        /// <summary>
        /// Однонаправленный conversion from <see cref="string"/> в длину строки <see cref="int"/>, не используется.
        /// </summary>
        /// <param name="value"><see cref="int"/> длина строки</param>
        /// <param name="targetType">Заглушка</param>
        /// <param name="parameter">Заглушка</param>
        /// <param name="culture">Заглушка</param>
        /// <returns>Строка</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
