/*
 * Maps an AssemblyType to its concrete assembly class, either as a Type or as a new instance with
 * Type set. Both methods test the same groups in the same order: door leaf, door frame, horizontal
 * mullion, vertical mullion, receptor-like types, then framing fillers. The first match wins, and
 * anything else falls back to FramingSystemAssembly.
 */
namespace FendeVio.Models.Assemblies
{
	public static class AssemblyFactory
	{
		public static Type GetClassTypeFromAssemblyType(AssemblyType type)
		{
			// Order matters because the lists overlap. DoorHead, DoorHorizontal, DoorLeftJamb and
			// DoorRightJamb are also mullion types, yet reaching the door-frame check first makes
			// them DoorFrameAssembly.
			if (AssemblyBase.IsDoorLeafComponent(type))
            {
                return type == AssemblyType.MidRail ? typeof(MidRailAssembly) : typeof(DoorLeafAssembly);
            }

			if (AssemblyBase.IsDoorFrameComponent(type))
            {
                return typeof(DoorFrameAssembly);
            }

			if (AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(type))
            {
                return typeof(HorizontalAssembly);
            }

			if (AssemblyBaseWithProfile.IsATypeOfVerticalMullion(type))
            {
                return typeof(VerticalAssembly);
            }

			if (type == AssemblyType.Receptor || type == AssemblyType.SloanChannel || type == AssemblyType.ContinuousHead || type == AssemblyType.ContinuousSill || type == AssemblyType.FinHeadJamb)
				return typeof(ReceptorAssembly);

			if (AssemblyBase.IsFramingSystemFiller(type))
				return typeof(FillerAssembly);

			return typeof(FramingSystemAssembly);
		}

		/// <param name="doorLeaf">A member of a door leaf: its GlassStop is a leaf member too (elsewhere a framing-system stop).</param>
		public static AssemblyBase Create(AssemblyType type, bool doorLeaf = false)
        {
            AssemblyBase assembly;

			// With doorLeaf true, any type becomes a DoorLeafAssembly, or a MidRailAssembly for
			// MidRail, and the later groups are skipped. GetClassTypeFromAssemblyType takes no
			// such flag and goes by type alone.
			if (doorLeaf || AssemblyBase.IsDoorLeafComponent(type))
            {
				assembly = type == AssemblyType.MidRail ? new MidRailAssembly() : new DoorLeafAssembly();
			}
			else if (AssemblyBase.IsDoorFrameComponent(type))
            {
				assembly = new DoorFrameAssembly();
			}
			else if (AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(type))
			{
				assembly = new HorizontalAssembly();
			}
			else if (AssemblyBaseWithProfile.IsATypeOfVerticalMullion(type))
            {
                assembly = new VerticalAssembly();
            }
			else if (type == AssemblyType.Receptor || type == AssemblyType.SloanChannel || type == AssemblyType.ContinuousHead || type == AssemblyType.ContinuousSill || type == AssemblyType.FinHeadJamb)
			{
				// The initializer replaces the splice model that the constructor built with a new
				// one, again with BackMemberGap 0.
				assembly = new ReceptorAssembly
				{
					SpliceConfigurationModel = new SpliceConfigurationModel
					{
						BackMemberGap = 0,
					}
				};
			}
			else if (AssemblyBase.IsFramingSystemFiller(type))
			{
				assembly = new FillerAssembly();
			}
			else
			{
				assembly = new FramingSystemAssembly();
			}

			// Every branch reaches this line, so every created assembly carries the requested type
			// even when doorLeaf overrode the class.
			assembly.Type = type;
			return assembly;
		}
    }
}
