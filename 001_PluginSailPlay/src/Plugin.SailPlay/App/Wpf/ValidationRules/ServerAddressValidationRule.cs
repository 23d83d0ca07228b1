/*
 * WPF validation rule that accepts a string only when UriBuilder can parse it. UriBuilder adds an
 * http scheme to input without one, so a bare host name passes.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.ValidationRules
{
    internal sealed class ServerAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null or non-string values skip the parse and get the address-is-not-correct message.
            var url = value as string;
            if (url != null)
            {
                try
                {
                    // Only the parse result matters, so the built object is thrown away.
                    new UriBuilder(url);
                    return new ValidationResult(true, null);
                }
                catch (UriFormatException)
                {
                    return new ValidationResult(false, CultureHelper.GetCultureString("string_incorrect_server_entered"));
                }
                catch (ArgumentNullException)
                {
                    return new ValidationResult(false, CultureHelper.GetCultureString("string_server_address_required"));
                }
            }

            return new ValidationResult(false, CultureHelper.GetCultureString("string_server_address_is_not_correct"));
        }
    }
}
