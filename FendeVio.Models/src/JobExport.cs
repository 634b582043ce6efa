using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    /// <summary>
    /// A job-level roll-up of the finished cut list and glass list, suitable for serialization to a
    /// portable intermediate format that another app (later the C# MetadataGeneration service) can
    /// translate into its own <c>JobSummary</c>. This is a plain serialization DTO -- it copies fields
    /// out of a loaded <see cref="Job"/> without touching engine/geometry internals.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class JobExport
    {
        /// <summary>
        /// True when the building units are metric. Cut/glass field names are fixed at export (a consumer can't
        /// guess from a value), so the receiver reads this to interpret each <c>*Mm</c> field as millimetres
        /// (true) or the legacy <c>*In</c> name as inches (false).
        /// </summary>
        public bool IsMetric { get; set; }
        /// <summary>
        /// Initialized to empty so a consumer always gets a list, never null.
        /// </summary>
        public List<JobExportFinalPart> Parts { get; set; } = new List<JobExportFinalPart>();
        public List<JobExportFinalGlass> Glass { get; set; } = new List<JobExportFinalGlass>();
        public List<JobExportElevation> Elevations { get; set; } = new List<JobExportElevation>();
        public List<JobExportEntrance> Entrances { get; set; } = new List<JobExportEntrance>();
    }

    /// <summary>
    /// One elevation (window unit) out of <see cref="Job.Elevations"/>, flattened for the intermediate
    /// format. Cuts/glass already live on <see cref="JobExport.Parts"/>/<see cref="JobExport.Glass"/> and
    /// are not repeated here.
    /// </summary>
    [BsonIgnoreExtraElements]
    [BsonNoId]
    public class JobExportElevation
    {
        /// <summary>
        /// Defaults to "" so the export never writes a null for this field.
        /// </summary>
        public string Id { get; set; } = "";
        public string Mark { get; set; } = "";
        public string Description { get; set; } = "";
        public string ElevationType { get; set; } = "";
        public int Quantity { get; set; }
        public int Panels { get; set; }
        public JobExportFramingSystem FramingSystem { get; set; } = new JobExportFramingSystem();
        /// <summary>
        /// Unlike the other nested objects this one has no initializer, so it can be null.
        /// </summary>
        public JobExportLaborRuleset LaborRuleset { get; set; }
        public double OriginalWidth { get; set; }
        public double OriginalHeight { get; set; }
        /// <summary>Size after adjustments (RUL flex, block-up, etc.) — what the elevation was actually built to.</summary>
        public double ActualWidth { get; set; }
        public double ActualHeight { get; set; }
        public double FrameWidth { get; set; }
        public double FrameHeight { get; set; }
        /// <summary>
        /// Per-edge caulk/sealant gaps the frame was CUT with (e.g. a laminating job's split-frame joints) —
        /// <c>GetParts(ResultsOption.CatalogDefault)</c> builds the model with these, so the imported frame
        /// size sits the sticks back from the glazed opening. Without them the cut sizes look oversized.
        /// </summary>
        public JobExportCaulkJoints CaulkJoints { get; set; } = new JobExportCaulkJoints();
        public string Finish { get; set; } = "";
        public int EntranceCount { get; set; }
        public int DoorCount { get; set; }
        public int CutCount { get; set; }
        public int OperableWindowCount { get; set; }
        public int IntermediateHorizontalCount { get; set; }
        public double Perimeter { get; set; }
        public double FrameArea { get; set; }
        public double GlassArea { get; set; }
        public double GlassBlockArea { get; set; }
        public double GlassPerimeter { get; set; }
        public List<string> EntranceIds { get; set; } = new List<string>();
        public int LiteCount { get; set; }
        public int JointCount { get; set; }
        public int EdgeJointCount { get; set; }
        public int ReceptorJointCount { get; set; }
        public int BridgeCount { get; set; }
        public JobExportLabor Labor { get; set; } = new JobExportLabor();
        public JobExportElevationCosts Costs { get; set; } = new JobExportElevationCosts();
        public List<JobExportGlassLite> Glass { get; set; } = new List<JobExportGlassLite>();
        public List<JobExportElevationPart> Parts { get; set; } = new List<JobExportElevationPart>();
    }

    /// <summary>The elevation's framing system — what it cuts and prices against.</summary>
    [BsonIgnoreExtraElements]
    [BsonNoId]
    public class JobExportFramingSystem
    {
        /// <summary>
        /// No default here, unlike the sibling strings, so Id may serialize as null.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; } = "";
        public string Series { get; set; } = "";
        public string Vendor { get; set; } = "";
    }

    /// <summary>The labor ruleset that drove the elevation's labor hours.</summary>
    [BsonIgnoreExtraElements]
    [BsonNoId]
    public class JobExportLaborRuleset
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    /// <summary>Per-edge caulk/sealant gaps an elevation's frame was cut with (inches).</summary>
    [BsonIgnoreExtraElements]
    public class JobExportCaulkJoints
    {
        /// <summary>
        /// Zero on an edge means that edge was cut with no gap.
        /// </summary>
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>Per-elevation labor summary: resolved rates, hours by category, the cost that drove it, and the lines.</summary>
    [BsonIgnoreExtraElements]
    public class JobExportLabor
    {
        public JobExportLaborRates Rates { get; set; } = new JobExportLaborRates();
        /// <summary>Name of the global rate category multiplying installation hours (e.g. "Commercial", "Residential"), or null.</summary>
        public string RateCategory { get; set; }
        /// <summary>Hours by category; <c>Total</c> is the actual elevation run time, the rest are bidding figures.</summary>
        public JobExportLaborHours Hours { get; set; } = new JobExportLaborHours();
        public JobExportLaborCost Cost { get; set; } = new JobExportLaborCost();
        public System.Collections.Generic.List<JobExportLaborLine> Lines { get; set; } = new System.Collections.Generic.List<JobExportLaborLine>();
    }

    /// <summary>
    /// Rates per labor category; cost for a category follows from its hours times its rate.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class JobExportLaborRates
    {
        /// <summary>
        /// Together with the sibling fields, for example 2 fabrication hours at a rate of 50 gives
        /// a cost of 100.
        /// </summary>
        public decimal Fabrication { get; set; }
        public decimal Installation { get; set; }
        public decimal Glazing { get; set; }
        public decimal Misc { get; set; }
    }

    [BsonIgnoreExtraElements]
    public class JobExportLaborHours
    {
        public double Fabrication { get; set; }
        /// <summary>Fabrication attributable to elevation-attached entrances (subset of <see cref="Fabrication"/>).</summary>
        public double EntranceFabrication { get; set; }
        public double Installation { get; set; }
        /// <summary>Installation attributable to elevation-attached entrances (subset of <see cref="Installation"/>).</summary>
        public double EntranceInstallation { get; set; }
        public double Glazing { get; set; }
        public double Misc { get; set; }
        /// <summary>
        /// Total is not a plain sum of the categories; the entrance fields already sit inside
        /// Fabrication and Installation, so adding them again would count them twice.
        /// </summary>
        public double Total { get; set; }
    }

    [BsonIgnoreExtraElements]
    public class JobExportLaborCost
    {
        public decimal Fabrication { get; set; }
        public decimal Installation { get; set; }
        public decimal Glazing { get; set; }
        public decimal Misc { get; set; }
        /// <summary>Fabrication + installation tied to elevation-attached entrances (already folded into Fabrication/Installation).</summary>
        public decimal Entrance { get; set; }
        /// <summary>
        /// Entrance is already folded into Fabrication and Installation, so adding it to them again
        /// double-counts.
        /// </summary>
        public decimal Total { get; set; }
    }

    [BsonIgnoreExtraElements]
    public class JobExportLaborLine
    {
        public string Label { get; set; } = "";
        public string Category { get; set; } = "";
        public string Application { get; set; } = "";
        public string Calculation { get; set; } = "";
        /// <summary>
        /// RateMinutes is the rule's rate and MinutesEach the time resolved for one item.
        /// </summary>
        public double RateMinutes { get; set; }
        public double MinutesEach { get; set; }
        public decimal HourlyRate { get; set; }
        public decimal CostEach { get; set; }
        public bool IsModified { get; set; }
        /// <summary>True when this row is fabrication/installation tied to an elevation-attached entrance (a subset
        /// of the base rows); false for the rest of the labor formula.</summary>
        public bool IsEntranceRelated { get; set; }
    }

    /// <summary>
    /// Cost totals for the elevation, split by what drove them.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class JobExportElevationCosts
    {
        public decimal Labor { get; set; }
        public decimal Metal { get; set; }
        public decimal Glass { get; set; }
        public decimal Material { get; set; }
    }

    [BsonIgnoreExtraElements]
    public class JobExportGlassLite
    {
        public string Location { get; set; } = "";
        public string ProductId { get; set; } = "";
        public string Description { get; set; } = "";
        public string Label { get; set; } = "";
        public string GlassType { get; set; } = "";
        public string Color { get; set; } = "";
        public double Thickness { get; set; }
        public int Panes { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Area { get; set; }
        public double BlockArea { get; set; }
        /// <summary>
        /// A double, so fractional quantities are allowed.
        /// </summary>
        public double Quantity { get; set; }
        public bool IsRectangular { get; set; }
        public string Supplier { get; set; } = "";
        // Non-rectangular lite: per-side edge lengths (Part.Left / Part.Right).
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [BsonIgnoreIfNull]
        public double? LeftLength { get; set; }
        /// <summary>
        /// Null for rectangular lites, and then left out of both JSON and BSON.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [BsonIgnoreIfNull]
        public double? RightLength { get; set; }
    }

    [BsonIgnoreExtraElements]
    public class JobExportElevationPart
    {
        public string PartNumber { get; set; } = "";
        /// <summary>
        /// Null when the part has no cut length.
        /// </summary>
        public double? Length { get; set; }
        public int QuantityEach { get; set; }
        public string Description { get; set; } = "";
        public string Component { get; set; }
        public string Finish { get; set; } = "";
        public decimal CostEach { get; set; }
        public string Handling { get; set; } = "";
    }

    /// <summary>One vertical entrance ("entrance line") out of one <see cref="Entrance"/>.</summary>
    [BsonIgnoreExtraElements]
    [BsonNoId]
    public class JobExportEntrance
    {
        public string Id { get; set; } = "";
        public string EntranceId { get; set; } = "";
        public string ElevationId { get; set; } = "";
        public string Mark { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// StartPanel and EndPanel give the elevation panels this entrance line covers.
        /// </summary>
        public int StartPanel { get; set; }
        public int EndPanel { get; set; }
        public JobExportFrame Frame { get; set; } = new JobExportFrame();
        /// <summary>
        /// Null for a frame-only entrance line, and then omitted from both JSON and BSON.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [BsonIgnoreIfNull]
        public JobExportDoor Door { get; set; }
    }

    [BsonIgnoreExtraElements]
    public class JobExportFrame
    {
        public string Description { get; set; } = "";
        public double Width { get; set; }
        public double Height { get; set; }
        public string Hand { get; set; } = "";
        public string FrameType { get; set; } = "";
        public bool HasRemovableMullion { get; set; }
        public string Swing { get; set; } = "";
        public string Hinge { get; set; } = "";
        public string Panic { get; set; } = "";
        public string Closure { get; set; } = "";
        public string Notes { get; set; } = "";
    }

    [BsonIgnoreExtraElements]
    public class JobExportDoor
    {
        public string Description { get; set; } = "";
        /// <summary>
        /// Opening size and the four gaps around the door leaf, in the job's units; IsMetric on
        /// JobExport says which.
        /// </summary>
        public double OpeningWidth { get; set; }
        public double OpeningHeight { get; set; }
        public double TopGap { get; set; }
        public double BottomGap { get; set; }
        public double HingeSideGap { get; set; }
        public double LatchSideGap { get; set; }
        public double ThresholdHeight { get; set; }
        public string Hand { get; set; } = "";
        public string SingleOrPair { get; set; } = "";
        public string Stile { get; set; } = "";
        public string LeafType { get; set; } = "";
        public string Swing { get; set; } = "";
        public string Hinge { get; set; } = "";
        public string Panic { get; set; } = "";
        public string Closure { get; set; } = "";
        public string ActiveLeaf { get; set; } = "";
        public string Notes { get; set; } = "";
        /// <summary>
        /// The door's own lites, kept apart from the elevation's Glass list.
        /// </summary>
        public List<JobExportGlassLite> Glass { get; set; } = new List<JobExportGlassLite>();
    }
}
