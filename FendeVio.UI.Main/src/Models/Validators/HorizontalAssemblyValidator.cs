/*
 * Validates a horizontal assembly. Its rules match the framing system validator: unit-specific
 * Profile bounds sit in the Imperial and Metric rule sets, while the default set checks
 * SiliconeWidth against Profile for SSG assemblies and keeps Reveal between zero and Profile.
 */
using FluentValidation;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models.Validators;

public class HorizontalAssemblyValidator : AbstractValidator<HorizontalAssembly>
{
    public HorizontalAssemblyValidator()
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
