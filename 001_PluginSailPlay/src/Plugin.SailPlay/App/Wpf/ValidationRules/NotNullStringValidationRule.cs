/*
 * WPF validation rule that accepts a value only if it is a string with at least one non-whitespace
 * character. For example, "a" passes, "  " gets the cannot-be-empty message, and null or a number
 * gets the must-be-string message.
 */
using System.Globalization;
using System.Windows.Controls;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.ValidationRules
{
    internal sealed class NotNullStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value or a value of another type becomes null here and fails with the
            // must-be-string message.
            var stringValue = value as string;
            if (stringValue != null)
            {
                if (string.IsNullOrWhiteSpace(stringValue))
                {
                    return new ValidationResult(false, CultureHelper.GetCultureString("string_value_cannot_be_empty"));
                }
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, CultureHelper.GetCultureString("string_value_must_be_string"));
        }
    }
}
