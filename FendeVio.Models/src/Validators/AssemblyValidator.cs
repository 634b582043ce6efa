/*
 * Holds one named rule set, which FluentValidation runs only when "AssemblyReceptor" is requested;
 * it requires a receptor assembly's vertical trim to be at most its profile.
 */
using FluentValidation;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models.Validators;

public class AssemblyValidator : AbstractValidator<AssemblyBase>
{
    public AssemblyValidator()
    {
        RuleSet("AssemblyReceptor", () =>
        {
            RuleFor(x => (x as ReceptorAssembly)!.VerticalTrim)
                .LessThanOrEqualTo(x => (x as ReceptorAssembly)!.Profile)
                .WithMessage("'Vertical Trim' must be less then or equal to 'Profile'");
        });
    }
}
