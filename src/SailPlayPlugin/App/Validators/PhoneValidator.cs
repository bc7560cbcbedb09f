using FluentValidation;
using FluentValidation.Results;

namespace SailPlayPlugin.App.Validators
{
    /// <summary>
    /// Accepts a guest's phone number: an optional '+' and 11 digits starting with 7.
    /// </summary>
    public class PhoneValidator : AbstractValidator<string>
    {
        public PhoneValidator()
        {
            RuleFor(phone => phone)
                .Matches(@"^\+?7[0-9]{10}\z")
                .OverridePropertyName("Phone")
                .WithMessage("The phone number must be an optional '+' and 11 digits starting with 7.");
        }

        /// <summary>
        /// A missing phone number (a cancelled keyboard) is invalid.
        /// </summary>
        protected override bool PreValidate(ValidationContext<string> context, ValidationResult result)
        {
            if (context.InstanceToValidate != null)
            {
                return true;
            }

            result.Errors.Add(new ValidationFailure("Phone", "The phone number is missing."));
            return false;
        }
    }
}
