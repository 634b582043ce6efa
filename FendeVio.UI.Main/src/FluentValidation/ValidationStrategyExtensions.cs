using System;
using FluentValidation.Internal;
using FluentValidation.Results;

namespace FluentValidation;

/// <summary>
/// The forms the screens call a validator in: several option steps applied to one validation, the
/// property to check named on the strategy, and a property checked within rule sets.
/// </summary>
public static class ValidationStrategyExtensions
{
    /// <summary>Validates with every option step applied, in order, to one strategy.</summary>
    public static ValidationResult Validate<T>(this IValidator<T> @this, T instance, params Action<ValidationStrategy<T>>[] options)
        => @this.Validate(instance, strategy =>
        {
            foreach (var option in options)
            {
                option(strategy);
            }
        });

    /// <summary>Validates only the named property, within the named rule sets.</summary>
    public static ValidationResult Validate<T>(this IValidator<T> @this, T instance, string propertyName, params string[] ruleSets)
        => @this.Validate(instance, new[] { propertyName }, ruleSets);

    /// <summary>Limits the validation to the named property.</summary>
    public static ValidationStrategy<T> ValidateProperty<T>(this ValidationStrategy<T> strategy, string propertyName)
        => strategy.IncludeProperties(propertyName);

    /// <summary>Limits the validation to the named property.</summary>
    public static ValidationStrategy<T> ForProperty<T>(this ValidationStrategy<T> strategy, string propertyName)
        => strategy.IncludeProperties(propertyName);
}
