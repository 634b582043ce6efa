/*
 * A door frame view model that adds no members. The factory creates it for door frame types that
 * can serve as glass stops, so callers can tell those apart by type.
 */
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	public class DoorFrameComponentWithProfileViewModel : DoorFrameAssemblyViewModel
	{
		public DoorFrameComponentWithProfileViewModel(DoorFrameAssembly assembly, bool useMetricValidation, IEnumerable<Part> parts)
			: base(assembly, useMetricValidation, parts)
		{
		}
	}
}
