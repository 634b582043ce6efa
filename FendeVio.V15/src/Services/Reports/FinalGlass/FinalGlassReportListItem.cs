/*
 * A COM-visible final glass report row. The caller sets its sizes and labels, while its prices,
 * block dimensions and elevation id are read from the wrapped lite.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalGlass
{
    [ComVisible(true)]
    [Guid("32a15fca-5c63-4d25-a459-8e162017a477")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class FinalGlassReportListItem
    {
        /// <summary>
        /// Private and set only by the constructor that takes a Lite, so members that read it need
        /// an instance created that way.
        /// </summary>
        Lite Lite { get; set; }

        public FinalGlassReportListItem()
        {
        }

        public FinalGlassReportListItem(Lite lite)
        {
            Lite = lite;
        }

        public int Quantity { get; set; }
        public int ElevationId => Lite.ElevationId;
        public string Description { get; set; }
        public string LocationLabel { get; set; }
        public string ProductLabel { get; set; }
        public string GlassType { get; set; }
        public string PanelGlass { get; set; }
        public double Width { get; set; }
        public double LeftHeight { get; set; }
        public double RightHeight { get; set; }
        public decimal PricePerSquareFoot => Lite.PricePerSquareFoot;
        public double BlockWidth => Lite.BlockWidth;
        public double BlockHeight => Lite.BlockHeight;
        public double BlockArea => Lite.BlockArea;
        /// <summary>
        /// Price per lite times this row's quantity; for example, 12.50 × 4 = 50.00.
        /// </summary>
        public decimal TotalPrice => Lite.PricePerLite * Quantity;
        /// <summary>
        /// Any nonzero slope, positive or negative, counts as a sloped top.
        /// </summary>
        public bool HasSlopedTop => Lite.Slope != 0;
    }
}
