/*
 * Validates a phone number as 11 or 12 characters after '+' is removed, with a leading country
 * code found in PhoneHelper.RealCodes.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.SailPlay.App.Validators
{
    public class PhoneValidator : AbstractValidator<string>
    {
        public PhoneValidator()
        {
            RuleFor(item => item)
                .NotNull()
                .NotEmpty()
                .Length(11, 12)
                .Must(CheckRealCountryCode);
        }
        
        /// <summary>
        /// Stripping '+' first means "+12345678901" is measured as 11 characters and passes the
        /// length rule.
        /// </summary>
        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("+", string.Empty);
            return base.Validate(context);
        }

        /// <summary>
        /// Tries prefixes of 4, 3, 2 and then 1 characters and accepts the first one that
        /// PhoneCountryCodeValidator passes. A value of 4 characters or fewer fails before any
        /// Substring call. FluentValidation by default keeps running rules after Length fails, so
        /// this guard keeps short input from throwing.
        /// </summary>
        private bool CheckRealCountryCode(string value)
        {
            if (value.Length <= 4) 
            {
                return false;
            }
            var countryCodeValidator = new PhoneCountryCodeValidator();
            
            // Длина кода страны 4 цифры
            if(countryCodeValidator.Validate(value.Substring(0, 4)).IsValid)
            {
                return true;
            }
            
            // Длина кода страны 3 цифры
            if(countryCodeValidator.Validate(value.Substring(0, 3)).IsValid)
            {
                return true;
            }
            
            // Длина кода страны 2 цифры
            if(countryCodeValidator.Validate(value.Substring(0, 2)).IsValid)
            {
                return true;
            }
            
            // Длина кода страны 1 цифра
            if(countryCodeValidator.Validate(value.Substring(0, 1)).IsValid)
            {
                return true;
            }
            
            // Валидный код страны не найден
            return false;
        }
    }
}
