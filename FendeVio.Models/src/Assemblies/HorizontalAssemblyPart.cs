namespace FendeVio.Models.Assemblies
{
    /// <summary>
    /// A part of a horizontal assembly, with whether its joints take hole patterns.
    /// </summary>
    public class HorizontalAssemblyPart : AssemblyPart
    {
        public HorizontalAssemblyPart(AssemblyType assemblyType)
            : base(assemblyType)
        {
        }

        public bool UseForJointHolePatterns { get; set; }
    }
}
