/*
 * Maps an AssemblyType to the concrete assembly class that models it, either as a Type or as a new
 * instance with its Type already set. Both methods test categories in the same order: door leaf,
 * door frame, horizontal mullion, vertical mullion, receptor, then the FramingSystemAssembly
 * fallback. The first test that matches wins, so the two methods must keep that order in step to
 * agree.
 */
using System;

namespace FendeVio.Models.Assemblies {
    /// <summary>
    /// Factory that creates assemblies.
    /// </summary>
    public static class AssemblyFactory {
        public static Type GetClassTypeFromAssemblyType(AssemblyType type) {
            // The door leaf test runs first, so a type that also passes the door frame test still
            // resolves to a leaf class.
            if (AssemblyBase.IsDoorLeafComponent(type)) {
                if (type == AssemblyType.MidRail)
                    return typeof(MidRailAssembly);
                return typeof(DoorLeafAssembly);
            } else {
                if (AssemblyBase.IsDoorFrameComponent(type)) {
                    return typeof(DoorFrameAssembly);
                }
                if (AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(type))
                    return typeof(HorizontalAssembly);
                if (AssemblyBaseWithProfile.IsATypeOfVerticalMullion(type))
                    return typeof(VerticalAssembly);
                if (type == AssemblyType.Receptor || type == AssemblyType.FinHeadJamb)
                    return typeof(ReceptorAssembly);
                return typeof(FramingSystemAssembly);
            }
        }

        /// <summary>
        /// Any type that no category test matches falls through to FramingSystemAssembly.
        /// </summary>
        public static AssemblyBase Create(AssemblyType type) {
            AssemblyBase assembly;
            if (AssemblyBase.IsDoorLeafComponent(type)) {
                if (type == AssemblyType.MidRail)
                    assembly = new MidRailAssembly();
                else
                    assembly = new DoorLeafAssembly();
            }
            else if (AssemblyBase.IsDoorFrameComponent(type)) {
                // Every branch of this switch yields a DoorFrameAssembly, so listed and unlisted
                // door frame types get the same class.
                switch (type) {
                    case AssemblyType.Head:
                    case AssemblyType.Jamb:
                    case AssemblyType.Sill:
                    case AssemblyType.Bottom:
                    case AssemblyType.Subsill:
                    case AssemblyType.Threshold:
                    case AssemblyType.Sweep:
                    case AssemblyType.HeadSsg:
                        assembly = new DoorFrameAssembly();
                        break;
                    default:
                        assembly = new DoorFrameAssembly();
                        break;
                }
            }
            else if (AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(type)) {
                assembly = new HorizontalAssembly();
            }
            else if (AssemblyBaseWithProfile.IsATypeOfVerticalMullion(type)) {
                assembly = new VerticalAssembly();
            }
            else if (type == AssemblyType.Receptor || type == AssemblyType.FinHeadJamb) {
                // Receptor and FinHeadJamb get a fresh splice configuration whose BackMemberGap is
                // zero.
                assembly = new ReceptorAssembly {
                    SpliceConfigurationModel = new SpliceConfigurationModel
                    { BackMemberGap = 0.0 }
                };
            }
            else {
                assembly = new FramingSystemAssembly();
            }
            // The type is set after construction so the instance reports the requested type. For
            // example, Subsill yields a DoorFrameAssembly whose Type is Subsill.
            assembly.Type = type;
            return assembly;
        }
    }
}
