/*
 * One row of an optimized cut-list export. The constructor sets the identifying text;
 * PrepareCutListItems fills the rest through object initializers.
 */
namespace FendeVio.Core.Services.Exports
{
    internal class OptimizedStockCutExportItem
    {
        public OptimizedStockCutExportItem(string component, string partNumber, string partDescription, string label)
        {
            Component = component;
            PartNumber = partNumber;
            PartDescription = partDescription;
            Label = label;
        }

        /// <summary>
        /// Set to 1 for every row PrepareCutListItems builds.
        /// </summary>
        public int Quantity { get; internal set; }
        public double CutLength { get; internal set; }
        public string Component { get; internal set; }
        public string PartNumber { get; internal set; }
        public string? PartDescription { get; internal set; }
        public int StockNumber { get; internal set; }
        public string ElevationName { get; internal set; }
        /// <summary>
        /// "N/A" on cleanup and drop rows.
        /// </summary>
        public string? ElevationCode {  get; internal set; }
        public double StockLength { get; internal set; }
        public string Label { get; internal set; }
        public string? JobName { get; internal set; }
        public string? FinishName { get; internal set; }
    }
}
