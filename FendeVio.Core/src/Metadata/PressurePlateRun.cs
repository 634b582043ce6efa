/*
 * Groups horizontal fragments under one profiled assembly. Fragments starts as an empty list, so
 * items can be added without a null check.
 */
using FendeVio.Models.Assemblies;
using System.Collections.Generic;


namespace FendeVio.Core.Metadata
{
	public class PressurePlateRun
	{
		public PressurePlateRun(AssemblyBaseWithProfile assembly)
		{
			this.Assembly = assembly;
		}

		public AssemblyBaseWithProfile Assembly { get; set; }

		public List<MetaHorizontalFragment> Fragments { get; set; } = new List<MetaHorizontalFragment>();
	}
}
