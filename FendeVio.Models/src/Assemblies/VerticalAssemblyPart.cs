namespace FendeVio.Models.Assemblies
{
    /// <summary>
    /// A part of a vertical assembly, with the sides it takes horizontal screws from.
    /// </summary>
    public class VerticalAssemblyPart : AssemblyPart
    {
        public VerticalAssemblyPart(AssemblyType assemblyType)
            : base(assemblyType)
        {
        }

        public bool ReceivesHorizontalScrewsFromTheLeft { get; set; }

        public bool ReceivesHorizontalScrewsFromTheRight { get; set; }
    }
}
