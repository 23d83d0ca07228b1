using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Plugin.SailPlay.App.Wpf.ViewModels;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер активности кнопки. Входными параметрами выступают активная кнопка,
    /// кнопка к которой пробразуем и логически, с точки зрения необходимости, инвертируем результат
    /// </summary>
    public class ActionSelectorButtonToVisibilityConverter : IValueConverter
    {
        /// <summary>Кнопка активного действия.</summary>
        public ActionSelectorViewModel.ActionSelectorButton Button { get; set; }

        /// <summary>Постфиксный параметр указывающий на то, что нужно инвертировать.</summary>
        public bool Not { get; set; }

        /// <summary>
        /// Visible when the bound button equals Button; Not swaps the two results.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null means no button is active, so it is treated like a non-matching button.
            if (value == null)
            {
                return Not ? Visibility.Visible : Visibility.Collapsed;
            }

            if (value is ActionSelectorViewModel.ActionSelectorButton)
            {
                var button = (ActionSelectorViewModel.ActionSelectorButton) value;
                
                // For example, Button = A and value = A gives Visible, or Collapsed when Not is
                // set.
                return Button == button ? Not ? Visibility.Collapsed : Visibility.Visible : Not ? Visibility.Visible : Visibility.Collapsed;
            }

            // Values of any other type give UnsetValue, so the binding uses its fallback.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
