/*
 * Groups a joint's plug, bridge and per-joint parts with joint and meet selection strings; every
 * list starts empty, not null.
 */
using System.Collections.Generic;

namespace FendeVio.Models.Assemblies
{
	public class JointConfiguration {
		public List<AssemblyPart> PlugParts { get; set; } = new List<AssemblyPart>();
		public List<AssemblyPart> BridgeParts { get; set; } = new List<AssemblyPart>();
		public List<AssemblyPart> PerJointParts { get; set; } = new List<AssemblyPart>();
		public List<string> JointAssemblySelections { get; set; } = new List<string>();
		public List<string> MeetAssemblySelections { get; set; } = new List<string>();
	}
}
