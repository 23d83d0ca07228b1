/*
 * Picks a row background brush from an integer: even numbers get light gray (237,237,237) and odd
 * numbers near-white (254,254,254).
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    public class EvenNumbersToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws. A negative odd number gives -1
            // here and still counts as odd.
            int num = (int)value;

            bool even = (num % 2) == 0;

            SolidColorBrush firstColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(237,237,237));

            SolidColorBrush secondColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 254, 254));

            if (!even)
            {
                return secondColor;
            }

            return firstColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
