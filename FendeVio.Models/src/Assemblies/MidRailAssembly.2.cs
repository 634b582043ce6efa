/*
 * Door leaf assembly for mid rails, adding an optional center position and an empty parts list.
 */
using System.Collections.Generic;

namespace FendeVio.Models.Assemblies
{
	public class MidRailAssembly : DoorLeafAssembly
	{
		public MidRailAssembly()
		{
			AssemblyParts = new List<AssemblyPart>();
		}
		public double? MidRailCenterPosition { get; set; }
	    
	}
}
