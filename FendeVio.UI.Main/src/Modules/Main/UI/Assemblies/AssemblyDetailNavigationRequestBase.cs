/*
 * Carries what is needed to open an assembly detail view. The mode starts read-only and every
 * property stays settable after construction.
 */
using FendeVio.Models.Assemblies;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	public class AssemblyDetailNavigationRequestBase
	{
		protected AssemblyDetailNavigationRequestBase(string vendorId, AssemblyType assemblyType, IAssemblyViewModel assembly)
		{
			Mode = ModificationMode.ReadOnly;
			VendorId = vendorId;
			AssemblyType = assemblyType;
			// A null assembly throws here, so a new request always holds an assembly view model.
			Assembly = assembly ?? throw new System.ArgumentNullException(nameof(assembly));
		}

		public ModificationMode Mode { get; set; }

		public string VendorId { get; set; }

		public IAssemblyViewModel Assembly { get; set; }

		public AssemblyType AssemblyType { get; set; }

		public bool FromAltTab { get; set; }
	}
}
