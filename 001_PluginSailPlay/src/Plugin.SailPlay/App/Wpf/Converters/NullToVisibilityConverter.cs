using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер null в <see cref="Visibility"/>
    /// <para>На входе: <see cref="object"/>.</para>
    /// <para>На выходе: <see cref="Visibility"/></para>
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Инвертирование
        /// </summary>
        public bool Not { get; set; }

        /// <summary>
        /// Однонаправленный конвертор null в <see cref="Visibility"/>
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Заглушка.</param>
        /// <param name="parameter">Заглушка.</param>
        /// <param name="culture">Заглушка.</param>
        /// <returns>Значение.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Not ? Visibility.Visible : Visibility.Collapsed;
            }

            return Not ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Обратное преобразование, не используется
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Заглушка.</param>
        /// <param name="parameter">Заглушка.</param>
        /// <param name="culture">Заглушка.</param>
        /// <returns>Значение.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
