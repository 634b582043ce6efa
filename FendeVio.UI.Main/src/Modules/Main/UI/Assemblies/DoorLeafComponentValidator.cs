/*
 * A validator for door leaf assemblies that declares no rules, so every model passes it.
 */
using FluentValidation;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	public class DoorLeafComponentValidator : AbstractValidator<DoorLeafAssembly>
	{
		public DoorLeafComponentValidator()
		{
		}
	}
}
