using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер из текущего статуса промокода в цвет
    /// <para>На входе: <see cref="PromocodeHelper.PromocodeStatus"/> текущий статус промокода</para>
    /// <para>На выходе: <see cref="SolidColorBrush"/> цвет промокода</para> 
    /// </summary>
    public class PromocodeStatusToBrush : IValueConverter
    {
        private const string PromocodeAppliedColor = "#FF89D782";
        private const string PromocodeDisabledColor = "#FFB3B3B3";
        private const string PromocodeNotAvailableColor = "#FFEDE990";
        private const string PromocodeNotFoundColor = "#FFD78282";
        private const string PromocodeDefaultColor = "#FFFFFFFF";

        /// <summary>
        /// Однонаправленный конвертер, из текущего статуса промокода в цвет
        /// </summary>
        /// <param name="value"><see cref="PromocodeHelper.PromocodeStatus"/> текущий статус промокода</param>
        /// <param name="targetType">Заглушка</param>
        /// <param name="parameter">Заглушка</param>
        /// <param name="culture">Заглушка</param>
        /// <returns>Цвет промокода</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((PromocodeHelper.PromocodeStatus)value)
            {
                case PromocodeHelper.PromocodeStatus.Applied:
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(PromocodeAppliedColor);

                case PromocodeHelper.PromocodeStatus.Disabled:
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(PromocodeDisabledColor);

                case PromocodeHelper.PromocodeStatus.NotFound:
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(PromocodeNotFoundColor);

                case PromocodeHelper.PromocodeStatus.NotAvailable:
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(PromocodeNotAvailableColor);

                case PromocodeHelper.PromocodeStatus.Default:
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(PromocodeDefaultColor);

                default:
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(PromocodeDefaultColor);

            }
        }

        /// <summary>
        /// Однонаправленный конвертер, не используется
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Заглушка, конвертер используется только в ручном формате.
            return DependencyProperty.UnsetValue;
        }
    }
}
