using FendeVio.Models.Assemblies;
using System.Collections.Generic;

namespace FendeVio.Core.Metadata
{
	/// <summary>
	/// Groups the horizontal fragments one face cover runs over, with the assembly it is cut
	/// from; the fragment list starts empty.
	/// </summary>
	public class FaceCoverRun
	{
		public FaceCoverRun(AssemblyBaseWithProfile assembly)
		{
			this.Assembly = assembly;
		}

		public AssemblyBaseWithProfile Assembly { get; set; }

		public List<MetaHorizontalFragment> Fragments { get; set; } = new List<MetaHorizontalFragment>();
	}
}
