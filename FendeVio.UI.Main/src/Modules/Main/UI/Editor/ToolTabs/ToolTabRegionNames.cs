/*
 * Names of the Prism regions that host each tool tab's views. They serve as RegionName keys for
 * region lookup, so each value must match the name the region is registered under.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs {
    public static class ToolTabRegionNames {
        public const string HorizontalToolTabRegion = "HorizontalToolTabRegion";
        public const string PanelToolTabRegion = "PanelToolTabRegion";
        public const string MergeToolTabRegion = "MergeToolTabRegion";
        public const string EntranceToolTabRegion = "EntranceToolTabRegion";
        public const string SpliceToolTabRegion = "SpliceToolTabRegion";
        public const string ElevationToolTabRegion = "ElevationToolTabRegion";
        public const string ExcludeToolTabRegion = "ExcludeToolTabRegion";
        public const string AssemblyToolTabRegion = "AssemblyToolTabRegion";
        /// <summary>
        /// The member is named GlassToolTabRegion, but the key it holds is "LiteToolTabRegion", and
        /// lookups go by that string.
        /// </summary>
        public const string GlassToolTabRegion = "LiteToolTabRegion";
        public const string StopToolTabRegion = "StopToolTabRegion";
        public const string BulkheadToolTabRegion = "BulkheadToolTabRegion";
        public const string FixedWidthToolTabRegion = "FixedWidthToolTabRegion";
        public const string RakeToolTabRegion = "RakeToolTabRegion";
        public const string SplitToolTabRegion = "SplitToolTabRegion";
        public const string NoteToolTabRegion = "NoteToolTabRegion";
        public const string OperableWindowToolTabRegion = "OperableWindowToolTabRegion";
        public const string AnnotationToolTabRegion = "AnnotationToolTabRegion";
        public const string ArchesToolTabRegion = "ArchesToolTabRegion";
        public const string JointsToolTabRegion = "JointsToolTabRegion";


        /// <summary>
        /// A static field rather than a const, so it can be reassigned at run time and cannot be
        /// used where a constant is required, such as an attribute argument or a switch case.
        /// </summary>
        public static string TestToolTabRegion = "TestToolTabRegion";
    }
}
