/*
 * Validation rules for one assembly part. Quantity must be above 0 and at most 1000, both part
 * numbers are required, edge distance and order must be non-negative, exact length runs from 0 to
 * 120,000, and length adjustment stays within ±100, all bounds inclusive.
 */
using FluentValidation;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models.Validators;

public class AssemblyPartValidator : AbstractValidator<AssemblyPart>
{
    public AssemblyPartValidator()
    {
        RuleFor(x => x.Quantity).GreaterThan(0).LessThanOrEqualTo(1000);
        RuleFor(x => x.DisplayPartNumber).NotEmpty();
        RuleFor(x => x.PartNumber)
            .NotEmpty();
        RuleFor(x => x.EdgeMinDistance).GreaterThanOrEqualTo(0);
        RuleFor(x => x.ExactLength).GreaterThanOrEqualTo(0).LessThanOrEqualTo(120_000);
        RuleFor(x => x.LengthAdjustment).GreaterThanOrEqualTo(-100).LessThanOrEqualTo(100);
        RuleFor(x => x.Order).GreaterThanOrEqualTo(0);
    }
}
