/*
 * Validates an instance with a single call that limits the run to the named properties and to the
 * named rule sets. It builds both selectors from the global FluentValidation factories, wraps them
 * in the composite selector so a rule must pass both, and validates through a fresh context.
 */
using System.Collections.Generic;
using FluentValidation.Internal;
using FluentValidation.Results;

namespace FluentValidation;

public static class ValidatorExtensions
{
    public static ValidationResult Validate<T>(this IValidator<T> @this, T instance, IEnumerable<string> properties, IEnumerable<string> ruleSets)
    {
        IValidatorSelector memberNameSelector = ValidatorOptions.Global.ValidatorSelectors.MemberNameValidatorSelectorFactory(properties);
        IValidatorSelector ruleSetSelector = ValidatorOptions.Global.ValidatorSelectors.RulesetValidatorSelectorFactory(ruleSets);

        var context = new ValidationContext<T>(instance, new PropertyChain(),
            new FluentValidatorCompositeValidatorSelector(new[] { memberNameSelector, ruleSetSelector }));

        return @this.Validate(context);
    }
}
