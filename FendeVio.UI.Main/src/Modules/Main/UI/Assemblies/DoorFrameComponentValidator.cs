/*
 * Validates door frame assemblies: profile must be zero or more, and reveal must be at most
 * profile. A null reveal passes that comparison.
 */
using FluentValidation;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	public class DoorFrameComponentValidator : AbstractValidator<FendeVio.Models.Assemblies.DoorFrameAssembly>
	{
		public DoorFrameComponentValidator()
		{
			RuleFor(x => x.Profile).GreaterThanOrEqualTo(0.0);

			RuleFor(x => x.Reveal).LessThanOrEqualTo(x => x.Profile);
		}
	}
}
