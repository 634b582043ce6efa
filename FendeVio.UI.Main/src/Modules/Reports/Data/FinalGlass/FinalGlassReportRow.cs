/*
 * Flat, settable record for one row of a final glass report, combining glass size and price
 * figures with job and contact fields such as JobName, Company and Estimator. It holds no logic,
 * and every value is set from outside except GlassWeightConstant, which is fixed.
 */
using devDept.Eyeshot.Entities;
using FendeVio.Models;

namespace FendeVio.Modules.Reports.Data.FinalGlass
{
    public class FinalGlassReportRow
    {
        public FinalGlassReportRow()
        { }

        public User User { get; set; }
        public string ElevationCode { get; set; }
        /// <summary>
        /// Width and Height hold display text, while WidthValue and HeightValue carry the numeric
        /// sizes.
        /// </summary>
        public string Width { get; set; }
        public string Height { get; set; }
        public int Quantity { get; set; }
        public decimal PricePerSquareUnit { get; set; }
        public string Description { get; set; }
        public string GlassTypeId { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Panes is kept as a plain int here, unlike the PanesEnum exposed by
        /// FinalGlassReportListItem.
        /// </summary>
        public int Panes { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// Thickness is text; GlassMaterialThickness and ThicknessValue are numeric.
        /// </summary>
        public string Thickness { get; set; }
        public double GlassMaterialThickness { get; set; }
        /// <summary>
        /// Same fixed value as FinalGlassReportListItem.GlassWeightConstant, with no setter.
        /// </summary>
        public double GlassWeightConstant { get { return 1.635; } }
        public double UnitThickness { get; set; }
        public double BlockWidth { get; set; }
        public double BlockHeight { get; set; }
        public string BlockSize { get; set; }
        public double BlockArea { get; set; }
        public bool IsSpecialShape { get; set; }
        public decimal BlockPrice { get; set; }
        public double Area { get; set; }
        public double MinimumBlockArea { get; set; }
        public bool IsUnderMinimum { get; set; }
        public string Supplier { get; set; }
        public string ProductId { get; set; }
        public decimal TotalPriceByBlock { get; set; }
        public string JobName { get; set; }
        public string VendorName { get; set; }
        public string Finish { get; set; }
        public string Phone { get; set; }
        public decimal AllLites { get; set; }
        public double PerimeterOfAllGlass { get; set; }
        public int LitesWithDoors { get; set; }
        public string AreaDoorLites { get; set; }
        public decimal LitesWithDoorsCost { get; set; }
        public string LocationCode { get; set; }
        public string Company { get; set; }
        public string Estimator { get; set; }
        public string Email { get; set; }
        public double HeightValue { get; set; }
        public double WidthValue { get; set; }
        public double ThicknessValue { get; set; }
        public CompositeCurve Contour { get; set; }
        public string GlassTypeName { get; set; }
    }
}
