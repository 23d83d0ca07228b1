/*
 * Turns an AccessStatus into localized text for display. Success and Fail each get their own
 * string, and every other input shows the not-verified text: None, null or a value that is not an
 * AccessStatus. The binding is one-way.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Data;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Enums;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    public class AccessStatusToStringConverter : IValueConverter
    {
        /// <summary>
        /// The three texts are looked up once, when the converter instance is created, so a culture
        /// change afterwards does not affect an existing instance.
        /// </summary>
        private readonly string SuccessResultValue =
            CultureHelper.GetCultureString("string_successfully");
        private readonly string NoneResultValue =
            CultureHelper.GetCultureString("string_not_verified");
        private readonly string FailResultValue =
            CultureHelper.GetCultureString("string_error");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return NoneResultValue;

            if (value is AccessStatus)
            {
                var result = (AccessStatus) value;

                if (result == AccessStatus.Success)
                {
                    return SuccessResultValue;
                }
                else if (result == AccessStatus.Fail)
                {
                    return FailResultValue;
                }
                else
                {
                    return NoneResultValue;
                }
            }

            return NoneResultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text cannot be turned back into a status; UnsetValue tells WPF that no value was
            // produced.
            return DependencyProperty.UnsetValue;
        }
    }
}
