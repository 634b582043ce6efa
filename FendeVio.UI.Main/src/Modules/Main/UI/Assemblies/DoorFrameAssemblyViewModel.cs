/*
 * Binds a door frame assembly's profile and reveal for editing, validates them with
 * DoorFrameComponentValidator, and reports the assembly as not part of a framing system.
 */
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	public class DoorFrameAssemblyViewModel : AssemblyViewModelBase<DoorFrameAssembly>
	{
		public DoorFrameAssemblyViewModel(DoorFrameAssembly assembly, bool useMetricValidation, System.Collections.Generic.IEnumerable<FendeVio.Models.Part> parts)
			: base(assembly, new DoorFrameComponentValidator(), useMetricValidation, parts)
		{
		}

		public double Profile
		{
			get => Model.Profile;
			// A change to Profile can affect whether Reveal is valid, because Reveal is compared
			// against it.
			set => SetModelProperty(() => Model.Profile, x => Model.Profile = x, value);
		}

		public double? Reveal
		{
			get => Model.Reveal;
			set => SetModelProperty(() => Model.Reveal, x => Model.Reveal = x, value);
		}

		public override bool IsFramingSystemAssembly => false;
	}
}
