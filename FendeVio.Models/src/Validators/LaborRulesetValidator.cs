/*
 * Requires a labor ruleset to have a name and non-null line items, validates each item with
 * LaborConfigurationLineItemValidator and rejects duplicate labels; id and dataset id are checked
 * only in the Update rule set.
 */
using FluentValidation;
using FendeVio.Models;

namespace FendeVio.Models.Validators
{
    public class LaborRulesetValidator : AbstractValidator<LaborRuleset>
    {
        public LaborRulesetValidator()
        {
            RuleSet("Update", () => {
                RuleFor(x => x.Id).NotEmpty();
                RuleFor(x => x.DatasetId).NotEmpty();
            });

            RuleFor(x => x.Name).NotEmpty().WithMessage("Please give your \"Selected Labor Config\" a name");
            RuleFor(x => x.LineItems).NotNull();
            RuleForEach(x => x.LineItems)
                .SetValidator(new LaborConfigurationLineItemValidator());
            RuleFor(x => x.LineItems).SetValidator(new UniqueLineItemLabelValidator());
        }
    }
}
