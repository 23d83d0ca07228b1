using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер <see cref="Visibility"/> в <see cref="bool"/>
    /// <para>На входе: <see cref="Visibility"/>.</para>
    /// <para>На выходе: <see cref="bool"/></para>
    /// </summary>
    public class VisibilityToBoolConverter : IValueConverter 
    {
        /// <summary>
        /// Инвертирование направления конвертации
        /// </summary>
        public bool Inverted { get; set; }

        /// <summary>
        /// Инвертирование (True | False)
        /// </summary>
        public bool Not { get; set; }

        /// <summary>
        /// Конвертирование <see cref="Visibility"/> в <see cref="bool"/>
        /// <para><see cref="Visibility.Visible"/> => True, остальное => False</para>
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns><see cref="bool"/></returns>
        private object VisibilityToBool(object value)
        {
            if (value is Visibility visibility)
            {
                return ((visibility == Visibility.Visible) ^ Not);
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Конвертирование <see cref="bool"/> в <see cref="Visibility"/>
        /// <para>True => <see cref="Visibility.Visible"/>, False => <see cref="Visibility.Collapsed"/></para>
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns><see cref="Visibility"/></returns>
        private object BoolToVisibility(object value)
        {
            if (value is bool is_visible)
            {
                return (is_visible ^ Not) ? Visibility.Visible : Visibility.Collapsed; 
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Однонаправленный конвертор <see cref="Visibility"/> в <see cref="bool"/> с установленным параметром <see cref="Inverted"/>
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Заглушка.</param>
        /// <param name="parameter">Заглушка.</param>
        /// <param name="culture">Заглушка.</param>
        /// <returns>Значение.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Inverted)
            {
                return BoolToVisibility(value);
            }
            else
            {
                return VisibilityToBool(value);
            }
        }

        /// <summary>
        /// Обратный конвертор <see cref="bool"/> в <see cref="Visibility"/> с установленным параметром <see cref="Inverted"/>
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="targetType">Заглушка.</param>
        /// <param name="parameter">Заглушка.</param>
        /// <param name="culture">Заглушка.</param>
        /// <returns>Значение.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Inverted)
            {
                return VisibilityToBool(value);
            }
            else
            {
                return BoolToVisibility(value);
            }
        }
    }
}
