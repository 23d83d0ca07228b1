/*
 * Makes an element Visible while a bound string is empty or whitespace, and Collapsed once it has
 * text; setting Not reverses this.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    public class EmptyStringToVisibilityConverter : IValueConverter
    {
        /// <summary>Постфиксный параметр указывающий на то, что нужно инвертировать полученное значение.</summary>
        public bool Not { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value does not match the string pattern, so it yields UnsetValue rather than
            // Visible. Conversion is one-way only.
            if (value is string val)
                return string.IsNullOrWhiteSpace(val) ^ Not ? Visibility.Visible : Visibility.Collapsed;

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
