/*
 * Holds the validators for labor rules and their modifications, plus a property validator that
 * rejects duplicate labels in a ruleset's line items. Both line item validators check the label,
 * reported under the name "Name", and the category and application enums on every run, and they
 * require minutes only in the Job rule set. The duplicate check groups the items by label and
 * passes the repeated labels to the message through a labels argument.
 */
using System.Collections.Generic;
using System.Linq;

using FluentValidation;
using FluentValidation.Validators;

namespace FendeVio.Models.Validators
{
    public class LaborConfigurationLineItemValidator : AbstractValidator<LaborRule>
    {
        public LaborConfigurationLineItemValidator()
        {
            RuleSet("Job", () => {
                RuleFor(x => x.Minutes).NotEmpty();
            });
            RuleFor(x => x.Label).NotEmpty().MaximumLength(128).WithName("Name");
            RuleFor(x => x.Category).IsInEnum();
            RuleFor(x => x.Application).IsInEnum();
            RuleFor(x => x.Minutes);
        }
    }

    public class UniqueLineItemLabelValidator : PropertyValidator<LaborRuleset, IEnumerable<LaborRule>>
    {
        public UniqueLineItemLabelValidator()
        {

        }
        public override string Name
        {
            get { return "UniqueLineItemLabelValidator"; }
        }

        protected override string GetDefaultMessageTemplate(string errorCode)
        {
            return "Labor line items must have unique names. Duplicate name(s): {labels}";
        }

        public override bool IsValid(ValidationContext<LaborRuleset> context, IEnumerable<LaborRule> list)
        {
            // A null list passes here; LaborRulesetValidator reports null line items through its
            // own NotNull rule.
            if (list == null)
            {
                return true;
            }

            // Grouping uses default string equality, so it is case sensitive: labels Install,
            // Install and Trim yield 'Install', while Install and install count as distinct.
            string[] matches = list
                .GroupBy(x => x.Label)
                .Where(x => x.Count() > 1)
                .Select(x => "'" + x.Key + "'")
                .ToArray();

            if (matches.Length > 0)
            {
                string labels = string.Join(", ", matches);
                // This argument fills the {labels} placeholder in the default message template.
                context.MessageFormatter.AppendArgument("labels", labels);
                return false;
            }

            return true;
        }


        public class ElevationLaborConfigurationValidator : AbstractValidator<ElevationLaborRules>
        {
            public ElevationLaborConfigurationValidator()
            {
                RuleFor(x => x.LineItems).NotNull();
                RuleForEach(x => x.LineItems)
                    .SetValidator(new LaborLineItemModificationValidator());
            }
        }

        public class LaborLineItemModificationValidator : AbstractValidator<LaborRuleModification>
        {
            public LaborLineItemModificationValidator()
            {
                RuleSet("Job", () => {
                    RuleFor(x => x.Minutes).NotEmpty();
                });
                RuleFor(x => x.Label).NotEmpty().MaximumLength(128).WithName("Name");
                RuleFor(x => x.Category).IsInEnum();
                RuleFor(x => x.Application).IsInEnum();
                RuleFor(x => x.Minutes);
            }
        }
    }
}
