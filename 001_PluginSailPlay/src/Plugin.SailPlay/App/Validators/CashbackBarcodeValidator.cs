/*
 * Accepts a barcode whose text before the first '&', with every '@' removed, parses as a GUID;
 * newlines are stripped first.
 */
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Linq;

namespace Plugin.SailPlay.App.Validators
{
    public class CashbackBarcodeValidator : AbstractValidator<string>
    {
        public CashbackBarcodeValidator()
        {
            RuleFor(item => item)
                .NotNull()
                .NotEmpty()
                .Must(ContainsGuid);
        }

        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("\n", "");
            return base.Validate(context);
        }

        /// <summary>
        /// Both '@' and '&amp;' must be present, or the check fails at once. Example: '@', then a
        /// GUID, then '&amp;' and more text loses the '@' and splits on '&amp;', and only the GUID
        /// part goes to Guid.TryParse.
        /// </summary>
        private bool ContainsGuid(string barcode)
        {
            if (barcode.Contains("@") && barcode.Contains("&"))
            {
                barcode = barcode.Replace("@", "");
                return Guid.TryParse(barcode.Split('&')[0], out _);
            }
            return false;
        }
    }
}
