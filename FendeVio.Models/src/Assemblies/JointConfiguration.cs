/*
 * Holds the plug, bridge and per-joint part lists plus the joint and meet selection strings. Every
 * list starts empty.
 */
namespace FendeVio.Models.Assemblies
{
    public class JointConfiguration
    {
        public List<AssemblyPart> PlugParts { get; set; } = new();
        public List<AssemblyPart> BridgeParts { get; set; } = new();
        public List<AssemblyPart> PerJointParts { get; set; } = new();
        public List<string> JointAssemblySelections { get; set; } = new();
        public List<string> MeetAssemblySelections { get; set; } = new();
    }

}
