/*
 * Accepts a card number only when it is non-null and exactly 10 characters long; the characters
 * themselves are not checked.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.SailPlay.App.Validators
{
    public class CardNumberValidator : AbstractValidator<string>
    {
        public CardNumberValidator()
        {
            RuleFor(item => item)
                .NotNull()
                .NotEmpty()
                .Length(10);
        }

        /// <summary>
        /// Newlines are not removed here, so a trailing newline counts toward the 10 characters.
        /// </summary>
        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            return base.Validate(context);
        }
    }
}
