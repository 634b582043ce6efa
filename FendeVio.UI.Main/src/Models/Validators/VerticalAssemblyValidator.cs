/*
 * Validates a vertical assembly with the same rules as the horizontal one. The Imperial and Metric
 * rule sets bound Profile differently, and the default rules limit SiliconeWidth for SSG
 * assemblies and keep Reveal between zero and Profile.
 */
using FluentValidation;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models.Validators;

public class VerticalAssemblyValidator : AbstractValidator<VerticalAssembly>
{
    public VerticalAssemblyValidator()
    {
        RuleSet("Imperial", () =>
        {
            RuleFor(x => x.Profile).GreaterThanOrEqualTo(0).LessThan(100);
        }
        );
        RuleSet("Metric", () =>
        {
            RuleFor(x => x.Profile).LessThan(2540);
        }
        );

        RuleFor(x => x.SiliconeWidth)
            .LessThanOrEqualTo(x => x.Profile).When(x => x.IsSsg);

        // The custom message belongs only to the upper-bound check. A negative Reveal gets the
        // default message.
        RuleFor(x => x.Reveal).GreaterThanOrEqualTo(0).LessThanOrEqualTo(x => x.Profile)
            .WithMessage("Reveal cannot be greater than the Profile");
    }
}
