/*
 * Checks that a string, with every '+' removed, is one of the codes in PhoneHelper.RealCodes; null
 * is treated as empty.
 */
using System;
using FluentValidation;
using FluentValidation.Results;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Validators
{
    public class PhoneCountryCodeValidator : AbstractValidator<string>
    {
        public PhoneCountryCodeValidator()
        {
            RuleFor(item => item)
                .Must(PhoneHelper.RealCodes.Contains);
        }

        /// <summary>
        /// The match is an exact membership test, so "+7" is checked as "7", and surrounding spaces
        /// make it fail.
        /// </summary>
        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("+", string.Empty);
            return base.Validate(context);
        }
    }
}
