namespace FendeVio.Models.Assemblies
{
    public class JoineryFabDefaults
    {
        /// <summary>
        /// Each read builds a new instance, so no caller can change a shared default. The setters
        /// are internal, so outside code can only read the values.
        /// </summary>
        public static JoineryFabDefaults Default => new JoineryFabDefaults
        {
            ToolType        = "DRILL",
            ToolDiameter    = 0.25,
            ProjectionDepth = 0.5,
        };

        /// <summary>Fabrication tool type.</summary>
        public string ToolType { get; internal set; }

        /// <summary>Tool diameter (e.g. 0.25).</summary>
        public double ToolDiameter { get; internal set; }

        /// <summary>Depth of cut (e.g. 0.5).</summary>
        public double ProjectionDepth { get; internal set; }
    }
}
