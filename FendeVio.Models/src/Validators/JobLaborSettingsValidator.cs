/*
 * Checks labor settings for a non-empty currency that passes CurrencyCodeValidation and a positive
 * weight limit per laborer; id and dataset id are checked only in the Update rule set.
 */
using FluentValidation;

namespace FendeVio.Models.Validators
{
    public class JobLaborSettingsValidator : AbstractValidator<LaborSettings>
    {
        public JobLaborSettingsValidator()
        {
            RuleSet("Update", () => {
                RuleFor(x => x.Id).NotEmpty();
                RuleFor(x => x.DatasetId).NotEmpty();
            });

            RuleFor(x => x.Currency).NotEmpty().Must(CurrencyCodeValidation.BeAValidCurrencyCode)
                .WithMessage("Invalid currency code");
            RuleFor(x => x.WeightLimitPerLaborer).GreaterThan(0);
        }
    }
}
