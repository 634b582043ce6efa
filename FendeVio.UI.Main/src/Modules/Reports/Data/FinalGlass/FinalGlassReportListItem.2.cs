/*
 * Wraps one grouped glass size from a job: a GlassProduct plus a cut Width, Height and Quantity
 * that are set after construction. Most values pass straight through from Product, while sizes are
 * formatted for display and block figures are worked out on each read. Block size rounds each side
 * up to an even whole number. Block pricing divides by 144 to work in square feet and charges no
 * less than the product's minimum block area.
 */
using System;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Modules.Reports.Data.FinalGlass
{
    public class FinalGlassReportListItem
    {
        private bool _isFraction;

        /// <summary>
        /// Throws ArgumentNullException for a null product. elevationDataCache must also be
        /// non-null, because its model's Code is read and kept.
        /// </summary>
        public FinalGlassReportListItem(GlassProduct product, bool isFraction, string glassTypeName, ElevationDataCache elevationDataCache)
        {
            if (product == null)
                throw new ArgumentNullException("Product");

            Product = product;
            _isFraction = isFraction;
            GlassTypeName = glassTypeName;
            ElevationCode = elevationDataCache.Model.Code;
        }

        public GlassProduct Product { get; }

        public string GlassId => Product.Id;

        public string ElevationCode { get; set; }

        public double Width { get; set; }

        /// <summary>
        /// With _isFraction false, the width goes through MathEx.RoundTo32nd and is printed as a
        /// number; with it true, Fract.MakeFraction builds the text.
        /// </summary>
        public string WidthAsString =>
            !_isFraction ? MathEx.RoundTo32nd(Width).ToString() : Fract.MakeFraction(Width, false, 16);

        public double Height { get; set; }

        public string HeightAsString =>
            !_isFraction ? MathEx.RoundTo32nd(Height).ToString() : Fract.MakeFraction(Height, false, 16);

        public int Quantity { get; set; }

        public decimal PricePerSquareUnit => Product.PricePerSquareFoot;

        public string Description => Product.Description;

        public string GlassTypeId => Product.GlassTypeId;

        public string GlassTypeName { get; set; }

        public string Label => Product.ShowLabel;

        public PanesEnum Panes => (PanesEnum)Product.Panes;

        public string PanesName => Panes.ToString();

        public string Color => Product.Color;

        public double Thickness => Product.TotalMaterialThickness;

        /// <summary>
        /// Returns the same value as Thickness.
        /// </summary>
        public double UnitThickness => Product.TotalMaterialThickness;

        public double GlassWeightConstant => 1.635;

        /// <summary>
        /// Example: Width 35.25 has ceiling 36, which is already even, so 36; Width 36.1 has
        /// ceiling 37, which is odd, so 38.
        /// </summary>
        public double BlockWidth => RoundUpToEvenInteger(Width);

        public double BlockHeight => RoundUpToEvenInteger(Height);

        public string BlockSize => $"{BlockWidth} x {BlockHeight}";

        public double BlockArea => BlockWidth * BlockHeight;

        public bool IsSpecialShape { get; set; }

        /// <summary>
        /// Example: a 36 x 48 block is 1728 / 144 = 12 sq ft; with MinimumBlockArea 15, the larger
        /// value 15 is multiplied by PricePerSquareFoot.
        /// </summary>
        public decimal BlockPrice => ((decimal)Math.Max(BlockArea / 144, Product.MinimumBlockArea) * Product.PricePerSquareFoot);

        public double Area { get; set; }

        public double MinimumBlockArea => Product.MinimumBlockArea;

        /// <summary>
        /// True when BlockPrice charges the minimum area instead of the block's own area.
        /// </summary>
        public bool IsUnderMinimum => BlockArea < (Product.MinimumBlockArea * 144);

        public string Supplier => Product.Supplier;

        public string ProductId => Product.Id;

        /// <summary>
        /// FinalGlassService.GetGlassCost sums this over the list to give the job's glass cost.
        /// </summary>
        public decimal TotalPriceByBlock => BlockPrice * Quantity;

        private double RoundUpToEvenInteger(double value)
        {
            var rounded = Math.Ceiling(value);

            if (rounded % 2 != 0)
                return rounded + 1;

            return rounded;
        }

        public string LocationCode { get; set; }

        public CompositeCurve Contour
        {
            get;
            internal set;
        }
    }
}
