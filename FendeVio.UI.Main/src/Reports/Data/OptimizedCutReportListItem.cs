/*
 * Holds one cut from an optimized cutting run, flattened for a report list: the part and its
 * pricing, the stock bar it comes from, the cut itself and the elevation it belongs to. The
 * constructor sets the values once. Every property is get-only or privately set except
 * ShowRakeLegend, so that flag is the only one callers can change afterwards. Being a class, two
 * items with the same values are still distinct objects.
 */
namespace FendeVio.Reports.Data
{
    public class OptimizedCutReportListItem
    {
        /// <summary>
        /// partStockLength and stockLength are separate inputs: the first becomes
        /// PartStandardStockLength and the second StockLength, so a cut's bar length can differ
        /// from the part's standard length. thumbnailImageBytes may be left out, and it then stays
        /// null.
        /// </summary>
        public OptimizedCutReportListItem(
            string partNumber,
            string displayPartNumber,
            string altPartNumber,
            string partSuffix,
            string fullPartNumber,
            string partDescription,
            string partType,
            double partStockLength,
            decimal pricePerPackage,
            double multiplier,
            int packageQuantity,
            double stockLength,
            double stockDrop,
            string finishName,
            int stockNumber,
            int stocksRequired,
            double cutLength,
            int cutNumber,
            string cutLabel,
            string parentComponent,
            string elevationMark,
            string elevationName,
            bool cutIsForCleanup,
            bool isDrop,
            bool isRaked,
            double? rakeDropAdded,
            byte[] thumbnailImageBytes = null)
        {
            this.PartNumber = partNumber;
            this.DisplayPartNumber = displayPartNumber;
            this.AltPartNumber = altPartNumber;
            this.PartSuffix = partSuffix;
            this.FullPartNumber = fullPartNumber;
            this.PartDescription = partDescription;
            this.PartType = partType;
            this.PartStandardStockLength = partStockLength;
            this.PricePerPackage = pricePerPackage;
            this.Multiplier = multiplier;
            this.PackageQuantity = packageQuantity;
            this.StockLength = stockLength;
            this.StockDrop = stockDrop;
            this.FinishName = finishName;
            this.StockNumber = stockNumber;
            this.StocksRequired = stocksRequired;
            this.CutLength = cutLength;
            this.CutNumber = cutNumber;
            this.CutLabel = cutLabel;
            this.ParentComponent = parentComponent;
            this.ElevationMark = elevationMark;
            this.ElevationName = elevationName;
            this.CutIsForCleanup = cutIsForCleanup;
            this.IsDrop = isDrop;
            this.IsRaked = isRaked;
            this.RakeDropAdded = rakeDropAdded;
            // The array reference is kept as passed, not copied, so later changes the caller makes
            // to that array show through here.
            this.ThumbnailImageBytes = thumbnailImageBytes;
        }

        public string PartNumber { get; private set; }
        public string DisplayPartNumber { get; }
        public string AltPartNumber { get; }
        public string PartSuffix { get; }
        public string FullPartNumber { get; }
        public string PartDescription { get; private set; }
        public string PartType { get; }
        public double PartStandardStockLength { get; }
        public double StockLength { get; }
        public double StockDrop { get; }
        public decimal PricePerPackage { get; }
        public double Multiplier { get; }
        public int PackageQuantity { get; }
        public string FinishName { get; }
        public int StockNumber { get; private set; }
        public int StocksRequired { get; private set; }
        public double StockYield { get; private set; }
        public double CutLength { get; private set; }
        public int CutNumber { get; private set; }
        public string CutLabel { get; }
        public string ParentComponent { get; private set; }
        public string ElevationMark { get; private set; }
        public string ElevationName { get; private set; }
        public bool CutIsForCleanup { get; private set; }
        public bool IsDrop { get; private set; }
        public bool IsRaked { get; private set; }
        /// <summary>
        /// Null means no rake drop value was supplied; readers must check HasValue rather than
        /// assume zero.
        /// </summary>
        public double? RakeDropAdded { get; private set; }
        /// <summary>
        /// The constructor does not set this, so it starts false and can only be turned on by the
        /// caller after construction.
        /// </summary>
        public bool ShowRakeLegend { get; set; }
        public byte[] ThumbnailImageBytes { get; }
        /// <summary>
        /// False for both a missing and an empty array, so a report can test this one flag before
        /// showing an image.
        /// </summary>
        public bool HasThumbnailImage => this.ThumbnailImageBytes != null && this.ThumbnailImageBytes.Length > 0;
    }
}
