using System;
using System.Windows;
using System.Windows.Data;
using Plugin.SailPlay.App.Wpf.Enums;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер из текущего статуса доступа в цвет
    /// <para>На входе: <see cref="AccessStatus"/> - статус доступа</para>
    /// <para>На выходе: <see cref="System.Windows.Media.SolidColorBrush"/> - кисть заливки</para> 
    /// </summary>
    public class AccessStatusToColorBrushConverter : IValueConverter
    {
        private readonly System.Windows.Media.Color _red = System.Windows.Media.Color.FromRgb(206, 57, 43);
        private readonly System.Windows.Media.Color _green = System.Windows.Media.Color.FromRgb(26, 128, 26);
        private readonly System.Windows.Media.Color _yellow = System.Windows.Media.Color.FromRgb(223, 227, 132);

        /// <summary>
        /// Однонаправленный конвертер из текущего статуса доступа в цвет
        /// </summary>
        /// <param name="value">AccessStatus - статус доступа</param>
        /// <param name="targetType">Заглушка</param>
        /// <param name="parameter">Заглушка</param>
        /// <param name="culture">Заглушка</param>
        /// <returns>кисть заливки <see cref="System.Windows.Media.SolidColorBrush"/></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is null)
            {
                return new System.Windows.Media.SolidColorBrush(_red);
            }
            else if(value is AccessStatus)
            {
                switch ((AccessStatus)value)
                {
                    case AccessStatus.Success:
                        return new System.Windows.Media.SolidColorBrush(_green);
                    case AccessStatus.Fail:
                        return new System.Windows.Media.SolidColorBrush(_red);
                    case AccessStatus.Warning:
                        return new System.Windows.Media.SolidColorBrush(_yellow);
                    default:
                        return new System.Windows.Media.SolidColorBrush(_red);
                }
            }

            return new System.Windows.Media.SolidColorBrush(_red);
        }

        /// <summary>
        /// Обратное преобразование, не используется.
        /// </summary>
        /// <param name="value">Заглушка</param>
        /// <param name="targetType">Заглушка</param>
        /// <param name="parameter">Заглушка</param>
        /// <param name="culture">Заглушка</param>
        /// <returns><see cref="DependencyProperty.UnsetValue"/></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Заглушка, конвертер используется только в ручном формате.
            return DependencyProperty.UnsetValue;
        }
    }
}
