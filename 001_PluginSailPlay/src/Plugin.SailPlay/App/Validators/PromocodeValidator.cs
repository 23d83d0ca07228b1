/*
 * Validates a promocode by length, 3 to 30 characters after newline removal, and by asking
 * PromocodeHelper whether it applies for the phone given at construction.
 */
using System;
using FluentValidation;
using FluentValidation.Results;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Validators
{
    public class PromocodeValidator : AbstractValidator<string>
    {
        /// <summary>
        /// Passed unchanged to PromocodeHelper.CheckPromocode; it stays null when no phone is
        /// given.
        /// </summary>
        private readonly string _phone;

        public PromocodeValidator(string phone = null)
        {
            _phone = phone;

            RuleFor(item => item)
                .NotNull()
                .NotEmpty()
                .Length(3, 30)
                .Must(BeAValidPromocode);
        }

        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("\n", "");
            return base.Validate(context);
        }

        /// <summary>
        /// Only PromocodeStatus.Applied passes; every other status is a validation failure.
        /// </summary>
        private bool BeAValidPromocode(string promocode)
        {
            return PromocodeHelper.CheckPromocode(promocode, _phone) ==
                   PromocodeHelper.PromocodeStatus.Applied;
        }
    }
}
