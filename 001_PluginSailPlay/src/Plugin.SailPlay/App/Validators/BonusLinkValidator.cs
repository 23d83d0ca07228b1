/*
 * Accepts a link only if, after newlines are removed, it is non-empty, mentions the premium.mts.ru
 * host and contains a GUID-shaped token.
 */
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.SailPlay.App.Validators
{
    public class BonusLinkValidator : AbstractValidator<string>
    {
        public BonusLinkValidator()
        {
            RuleFor(item => item)
                .NotNull()
                .NotEmpty()
                .Must(BeAValidHost)
                .Must(BeAValidGuid);
        }

        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("\n", "");
            return base.Validate(context);
        }

        /// <summary>
        /// This is a case-insensitive substring test, so the host text may appear anywhere,
        /// including in the path or query.
        /// </summary>
        private bool BeAValidHost(string link)
        {
            return link.ToLower().Contains("premium.mts.ru".ToLower());
        }
        
        /// <summary>
        /// Matches 8-4-4-4-12 groups of lowercase letters or digits anywhere in the lowered link;
        /// letters beyond a–f also match.
        /// </summary>
        private bool BeAValidGuid(string link)
        {
            return Regex.IsMatch(link.ToLower(), "([a-z0-9]{8}-([a-z0-9]{4}-){3}[a-z0-9]{12})");
        }
    }
}
