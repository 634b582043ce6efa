
/*
 * Carries report rows without computing anything: a class for one part as it appears in an
 * elevation (quantities, cut length, costs, finish), and a positional record for one elevation
 * (dimensions, counts, cost totals, optional image). Values are filled in by callers. The record's
 * cost, finish, count, series and image parameters default to zero, empty or null, so callers may
 * pass only the leading geometry and count values.
 */
namespace FendeVio.Reports.Data
{
    /// <summary>
    /// Data item for tracking unique parts and their total quantities per elevation
    /// </summary>
    public class ElevationPartReportDataItem
    {
        /// <summary>
        /// Copies each argument into its matching property without validation, so null strings,
        /// negative quantities or a null cut length pass through exactly as given.
        /// </summary>
        public ElevationPartReportDataItem(
            int quantity,
            int quantityPerElevation,
            string elevationId,
            string elevationMark,
            string partId,
            string partNumber,
            string partDescription,
            string partType,
            int handling,
            double? cutLength,
            decimal cost,
            decimal costPerElevationInstance,
            string parentComponent,
            string finishId,
            string finishName)
        {
            Quantity = quantity;
            QuantityPerElevation = quantityPerElevation;
            ElevationId = elevationId;
            ElevationMark = elevationMark;
            PartId = partId;
            PartNumber = partNumber;
            PartDescription = partDescription;
            PartType = partType;
            Handling = handling;
            CutLength = cutLength;
            Cost = cost;
            CostPerElevationInstance = costPerElevationInstance;
            ParentComponent = parentComponent;
            FinishId = finishId;
            FinishName = finishName;
        }

        public int Quantity { get; set; }
        /// <summary>
        /// Declared nullable although the constructor takes a plain int, so a freshly built item
        /// always has a value here; it becomes null only if a caller later assigns null through the
        /// setter.
        /// </summary>
        public int? QuantityPerElevation { get; set; }
        public string? ElevationId { get; set; }
        /// <summary>
        /// Has no setter, like CostPerElevationInstance, so only the constructor fixes it and it
        /// cannot change for the object's lifetime.
        /// </summary>
        public string? ElevationMark { get; }
        public string PartId { get; set; }
        public string PartNumber { get; set; }
        public string PartDescription { get; set; }
        public string? PartType { get; set; }
        public int Handling { get; set; }
        public double? CutLength { get; set; }
        /// <summary>
        /// Both this and CostPerElevationInstance come straight from the caller; nothing here keeps
        /// them consistent with each other or with Quantity.
        /// </summary>
        public decimal Cost { get; set; }
        /// <summary>
        /// Cost per elevation instance
        /// Get access to the cost for this specific ElevationId that we're seeing (whereas "Cost" is the sum of all of those)
        /// </summary>
        public decimal CostPerElevationInstance { get; }
        public string ParentComponent { get; set; }
        public string FinishId { get; set; }
        public string FinishName { get;  set; }
    }

    /// <summary>
    /// Data item for Elevation report (one row per elevation)
    /// Designed to receive convenience properties from Elevation model
    /// </summary>
    public record ElevationReportDataItem(
        string Id,
        int SortOrder,
        string Mark,
        string Description,
        ElevationType Type,
        string SystemDescription,
        string SystemNotes,
        int Quantity,
        int NumberOfPanels,
        double OpeningWidth,
        double OpeningHeight,
        int EntranceCount,
        int DoorLeafCount,
        double Area,
        double Perimeter,
        double GlassArea,
        double GlassPerimeter,
        double LiteCount,
        double CutCount,
        double JointCount,
        decimal MiscPartsCost = 0,
        decimal ExtrusionsCost = 0,
        decimal GlassCost = 0,
        decimal RoughDroppedMaterialCost = 0,
        decimal LaborCost = 0,
        decimal EntranceCost = 0,
        string FinishName = "",
        int OperableWindowCount = 0,
        int IntermediateNonDoorheadHorizontalCount = 0,
        string Series = "",
        System.Drawing.Image? ElevationImage = null);
}
