using FluentValidation;
using FluentValidation.Results;

namespace SailPlayPlugin.App.Validators
{
    /// <summary>
    /// Accepts a loyalty card number: 1 to 10 digits.
    /// </summary>
    public class CardNumberValidator : AbstractValidator<string>
    {
        public CardNumberValidator()
        {
            RuleFor(cardNumber => cardNumber)
                .Matches(@"^[0-9]{1,10}\z")
                .OverridePropertyName("CardNumber")
                .WithMessage("The card number must be 1 to 10 digits.");
        }

        /// <summary>
        /// A missing card number (a cancelled keyboard) is invalid.
        /// </summary>
        protected override bool PreValidate(ValidationContext<string> context, ValidationResult result)
        {
            if (context.InstanceToValidate != null)
            {
                return true;
            }

            result.Errors.Add(new ValidationFailure("CardNumber", "The card number is missing."));
            return false;
        }
    }
}
