/*
 * Maps a bool to Visible or Collapsed and back, with Not flipping the mapping through XOR.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер типов
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>Постфиксный параметр указывающий на то, что нужно инвертировать полученное значение.</summary>
        public bool Not { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool val)
                return val ^ Not ? Visibility.Visible : Visibility.Collapsed;

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility val)
                return val == Visibility.Visible ^ Not;

            return DependencyProperty.UnsetValue;
        }
    }
}
