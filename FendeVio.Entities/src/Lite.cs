/*
 * Describes one glass lite with its glass, geometry, costing and display fields. Block sizes round
 * height and width up to even inches, taking the taller side when the top slopes up; block area in
 * square feet is floored at MinBlockArea and priced per square foot, while Area gives the true
 * trapezoid area.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    public class Lite
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public int ElevationId { get; set; }
        public int GlassId { get; set; }
        public string Label { get; set; }
        public int LaborCode { get; set; }
        public string PartType { get; set; }
        public string GlassType { get; set; }
        public double Thickness { get; set; }
        public bool Insulated { get; set; }
        public string Description { get; set; }

        // Geometry
        public double LeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Slope { get; set; }
        public double Height { get; set; }

        public double RightHeight
        {
            // Height at the right edge, rising by Slope per unit of width: Height 36, Slope 0.25
            // and Width 24 give 42.
            get { return Height + (Slope * Width); }
        }

        public double Width { get; set; }
        public double FaceHeight { get; set; }
        public int PanelNumber { get; set; }
        public int RowNumber { get; set; }

        // Costing
        public decimal PricePerSquareFoot
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public int MinBlockArea { get; set; }
        public int DiscountQty { get; set; }
        public int ElevationQuantity { get; set; }
        public string Supplier { get; set; }
        public bool Save { get; set; }
        public DateTime EditDate { get; set; }
        public DateTime EditTime { get; set; }
        public int AddedQty { get; set; }
        public string UserDefinedType { get; set; }

        /// <summary>
        /// Height the glaziers install when blocking.
        /// </summary>
        public int BlockHeight
        {
            get
            {
                //Account for if the top and bottom are not parallel on trapizoidal shapes
                var height = this.Slope > 0 ? this.RightHeight : this.Height;

                //Height rounded up to even number
                if (height % 2 != 0)
                {
                    // Any height that isn't an even whole number goes up to the next even number:
                    // 35 and 35.5 give 36, 34.2 gives 36, while 34 stays 34.
                    return (int)(Math.Floor(height / 2) * 2 + 2);
                }

                return (int)height;
            }
        }

        /// <summary>
        /// Width the glaziers install when blocking.
        /// </summary>
        public int BlockWidth
        {
            get
            {
                if (this.Width % 2 != 0)
                {
                    // Same rounding as the height: a width of 23.25 gives 24, and 23 gives 24.
                    return (int)(Math.Floor(this.Width / 2) * 2 + 2);
                }

                return (int)this.Width;
            }
        }

        public double BlockArea
        {
            get
            {
                var area = (this.BlockHeight * this.BlockWidth) / 144d; // sq in a sq ft
                // A 24 by 36 block is 864 square inches, or 6 square feet; with MinBlockArea 8 the
                // result is 8.
                return area > this.MinBlockArea ? area : this.MinBlockArea;
            }
        }

        public double Area
        {
            get
            {
                if (this.Slope != 0)
                {
                    var slopeHeight = this.Width * this.Slope;
                    // Adds the slope triangle to the rectangle: Width 24, Height 36, Slope 0.5
                    // give (864 + 144) / 144 = 7 square feet; a negative slope subtracts it.
                    return ((this.Width * this.Height) + (slopeHeight * this.Width) / 2) / 144;
                }

                return (this.Width * this.Height) / 144;
            }
        }

        public decimal PricePerLite
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get { return (decimal) this.BlockArea * this.PricePerSquareFoot; }
        }

        public override string ToString()
        {
            // Lays out quantity, width, height, block width by block height, block area, price per
            // square foot and hatch pattern in fixed-width columns.
            return string.Format(
                "{0,3}, {1,7}\", {2,7}\", {3,3}\" x {4,3}\", {5,5}, ${6,6}, {7}",
                this.ElevationQuantity,
                this.Width,
                this.Height,
                this.BlockWidth,
                this.BlockHeight,
                this.BlockArea,
                this.PricePerSquareFoot,
                this.HatchPattern);
        }

        public Color Color { get; set; }
        public int? HatchPattern { get; set; }

        public Lite DeepCopy()
        {
            // Every property is a value or a string, so the memberwise copy shares nothing mutable
            // with its source.
            return (Lite)this.MemberwiseClone();
        }
    }
}
