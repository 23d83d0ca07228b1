using System;
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.SailPlay.App.Validators
{
    public class PhoneCountryCodeValidator : AbstractValidator<string>
    {
        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("+", string.Empty);
            return base.Validate(context);
        }
    }
}
