/*
 * Validates a framing system assembly. The Imperial and Metric rule sets hold different Profile
 * bounds, and rules outside a rule set belong to the default set. SiliconeWidth is checked against
 * Profile only for SSG assemblies. Reveal must lie between zero and Profile.
 */
using FluentValidation;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models.Validators;

public class FramingSystemComponentValidator : AbstractValidator<FramingSystemAssembly>
{
    public FramingSystemComponentValidator()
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

        // WithMessage applies only to the preceding Profile upper-bound check, so a negative
        // Reveal reports the default message.
        RuleFor(x => x.Reveal).GreaterThanOrEqualTo(0).LessThanOrEqualTo(x => x.Profile)
            .WithMessage("Reveal cannot be greater than the Profile");
    }

}
