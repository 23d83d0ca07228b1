/*
 * Accepts an action promocode that is non-empty and 3 to 30 characters long once newlines are
 * removed.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.SailPlay.App.Validators
{
    public class ActionSelectPromocodeValidator : AbstractValidator<string>
    {
        public ActionSelectPromocodeValidator()
        {
            RuleFor(item => item)
                .NotNull()
                .NotEmpty()
                .Length(3, 30);
        }

        /// <summary>
        /// Declared with new, so this method hides the base one rather than overriding it: only
        /// calls through this class get the normalisation. For example, "AB\nC" becomes "ABC" and
        /// passes.
        /// </summary>
        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("\n", "");
            return base.Validate(context);
        }
    }
}
