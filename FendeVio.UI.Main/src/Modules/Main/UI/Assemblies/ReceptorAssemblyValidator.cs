/*
 * Defines FluentValidation rules for receptor assemblies. Imperial and metric rule sets bound the
 * profile, and the default rules tie silicone width and vertical trim to the profile and require
 * reveal to be zero or null.
 */
using FluentValidation;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies;

public class ReceptorAssemblyValidator : AbstractValidator<ReceptorAssembly>
{
    public ReceptorAssemblyValidator()
    {
        RuleSet("Imperial", () =>
        {
            RuleFor(x => x.Profile).GreaterThan(0).LessThan(100);
        });
        RuleSet("Metric", () =>
        {
            RuleFor(x => x.Profile).LessThan(2540);
        });

        // Both width checks run only when IsSsg is true. With a profile of 2, a width of 2 passes
        // and a width of 2.5 fails.
        RuleFor(x => x.SiliconeWidth)
            .GreaterThan(0)
            .When(x => x.IsSsg)
            .LessThanOrEqualTo(x => x.Profile)
            .When(x => x.IsSsg);
        RuleFor(x => x.VerticalTrim)
            .LessThanOrEqualTo(x => x.Profile)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Vertical Trim cannot be greater than the Profile");

        RuleFor(x => x.Reveal)
            .Must(x => x == 0 || x == null)
            .WithMessage("Reveal must be 0 (unset) for receptor assemblies because it is not applicable to this assembly.");

    }
} // End of ReceptorAssemblyValidator
