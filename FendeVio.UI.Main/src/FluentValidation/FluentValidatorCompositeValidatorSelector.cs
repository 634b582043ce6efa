/*
 * Combines several rule selectors so that a validation rule runs only when every selector in the
 * list allows it; an empty list allows every rule.
 */
using System.Collections.Generic;
using System.Linq;
using FluentValidation.Internal;

namespace FluentValidation;

public class FluentValidatorCompositeValidatorSelector : IValidatorSelector
{
    private IEnumerable<IValidatorSelector> _selectors;

    public FluentValidatorCompositeValidatorSelector(IEnumerable<IValidatorSelector> selectors)
    {
        _selectors = selectors;
    }

    public bool CanExecute(IValidationRule rule, string propertyPath, IValidationContext context)
    {
        return _selectors.All(s => s.CanExecute(rule, propertyPath, context));
    }
}
