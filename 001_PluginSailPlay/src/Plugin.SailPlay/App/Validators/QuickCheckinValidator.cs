/*
 * Recognises quick check-in input by its leading text alone, after newlines are removed.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.SailPlay.App.Validators
{
    internal class QuickCheckinValidator : AbstractValidator<string>
    {
        public QuickCheckinValidator()
        {
            RuleFor(item => item)
                .NotNull()
                .NotEmpty()
                .Must(BeAValidQuickCheckinJson);
        }

        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("\n", "");
            return base.Validate(context);
        }

        /// <summary>
        /// Compares only the start of the string against three fixed prefixes, with case-sensitive,
        /// culture-sensitive StartsWith; nothing after the prefix is parsed.
        /// </summary>
        private bool BeAValidQuickCheckinJson(string json) =>
            json.StartsWith("s_p:") ||
            json.StartsWith("s-p:") ||
            json.StartsWith("ы_зЖ");
    }
}
