/*
 * Wraps a GlassProduct as a bindable row of the final glass report. Most glass fields are read and
 * written straight through to that product, so edits made in the report change the product itself.
 * Width, Height and Quantity are kept on the row. On every read they are fed into GlassBlockMath,
 * together with the product's metric flag, minimum area and unit price, to get the block sizes,
 * area, price and under-minimum flag. Editable setters skip equal values and raise change
 * notification, and the two price inputs also notify the derived price members through
 * RaisePriceChanged.
 */
using devDept.Eyeshot.Entities;
using Prism.Mvvm;
using System;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Modules.Reports.Data.FinalGlass
{
    public class FinalGlassReportListItem : BindableBase
    {
        private string _glassTypeName = string.Empty;

        /// <summary>
        /// Product is required and throws ArgumentNullException when null. A null type name becomes
        /// empty, and a null cache leaves ElevationCode empty. The elevation code is read once
        /// here, so later changes to the cache's model do not show up on the row.
        /// </summary>
        public FinalGlassReportListItem(GlassProduct product, string glassTypeName, ElevationDataCache elevationDataCache)
        {
            Product = product ?? throw new ArgumentNullException(nameof(product));
            GlassTypeName = glassTypeName ?? string.Empty;
            ElevationCode = elevationDataCache?.Model.Code ?? string.Empty;
        }

        public GlassProduct Product { get; }

        /// <summary>
        /// Same value as ProductId, since both read the product's Id.
        /// </summary>
        public string GlassId => Product.Id;

        public string ElevationCode { get; set; }

        /// <summary>
        /// Width, Height and Quantity raise no change notification, so setting them does not by
        /// itself refresh bindings to the block values derived from them.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public int Quantity { get; set; }

        public decimal PricePerSquareUnit
        {
            get => Product.PricePerSquareMeterOrFoot;
            set
            {
                if (Product.PricePerSquareMeterOrFoot == value)
                {
                    return;
                }

                Product.PricePerSquareMeterOrFoot = value;
                RaisePropertyChanged();
                // BlockPrice, TotalPriceByBlock and IsUnderMinimum all read this price, so their
                // bindings are told to re-read as well.
                RaisePriceChanged();
            }
        }

        /// <summary>
        /// Glass description
        /// </summary>
        public string Description
        {
            get { return Product.Description; }
            set
            {
                if (Product.Description == value) return;
                Product.Description = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Glass Type: (TX - PPG E2)
        /// </summary>
        public string GlassTypeId
        {
            get { return Product.GlassTypeId; }
            set
            {
                if (Product.GlassTypeId == value) return;
                Product.GlassTypeId = value;
                RaisePropertyChanged();
            }
        }

        public string GlassTypeName
        {
            get => _glassTypeName;
            set => SetProperty(ref _glassTypeName, value);
        }

        /// <summary>
        /// The label/tag of the glass product.
        /// </summary>
        public string Label
        {
            get => Product.ShowLabel;
            set
            {
                if (Product.ShowLabel == value) return;
                Product.ShowLabel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The number of panes of the glass.
        /// </summary>
        public Panes Panes => (Panes)Product.Panes;

        /// <summary>
        /// Enum name of Panes. A raw pane count with no matching enum member still casts, and then
        /// prints as its number.
        /// </summary>
        public string PanesName => Panes.ToString();

        /// <summary>
        /// The color of the glass product.
        /// </summary>
        public string Color
        {
            get => Product.Color;
            set
            {
                if (Product.Color == value) return;
                Product.Color = value;
                RaisePropertyChanged();
            }
        }

        public double UnitThickness => Product.Thickness;

        public double GlassWeightConstant => 1.635;

        /// <summary>
        /// Block width
        /// </summary>
        public double BlockWidth => GlassBlockMath.BlockDimension(Width, Product.IsMetric);

        /// <summary>
        /// Block height
        /// </summary>
        public double BlockHeight => GlassBlockMath.BlockDimension(Height, Product.IsMetric);

        /// <summary>
        /// Imperial products show the entered Width and Height as typed, while metric ones show the
        /// block dimensions from GlassBlockMath, so for metric items BlockSize and BlockDimensions
        /// give the same text.
        /// </summary>
        public string BlockSize => !Product.IsMetric ? $"{Width} x {Height}" : $"{BlockWidth} x {BlockHeight}";

        public string BlockDimensions => $"{BlockWidth} x {BlockHeight}";

        /// <summary>
        /// Block area
        /// </summary>
        public double BlockArea => GlassBlockMath.BlockArea(Width, Height, Product.IsMetric);

        public bool IsSpecialShape { get; set; }

        /// <summary>
        /// Recalculated on every read from the block area, minimum block area, unit price and
        /// metric flag. TotalPriceByBlock multiplies it by Quantity, so a block price of 12.50 at
        /// quantity 4 gives 50.00, and quantity 0 gives 0.
        /// </summary>
        public decimal BlockPrice => GlassBlockMath.BlockPrice(BlockArea, Product.MinimumBlockArea, Product.PricePerSquareMeterOrFoot, Product.IsMetric);

        /// <summary>
        /// Area
        /// </summary>
        public double Area { get; set; }

        public double MinimumBlockArea
        {
            get => Product.MinimumBlockArea;
            set
            {
                if (Product.MinimumBlockArea == value) return;
                Product.MinimumBlockArea = value;
                RaisePropertyChanged();
                // The minimum area feeds both BlockPrice and IsUnderMinimum, so the price-related
                // notifications are raised here too.
                RaisePriceChanged();
            }
        }

        public bool IsUnderMinimum => GlassBlockMath.IsUnderMinimum(BlockArea, Product.MinimumBlockArea, Product.IsMetric);

        public string Supplier
        {
            get => Product.Supplier;
            set
            {
                if (Product.Supplier == value) return;
                Product.Supplier = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Product Id.
        /// </summary>
        public string ProductId => Product.Id;

        /// <summary>
        /// Block price times quantity
        /// </summary>
        public decimal TotalPriceByBlock => BlockPrice * Quantity;

        public string LocationCode { get; set; }

        /// <summary>
        /// Only code in this assembly can set the contour.
        /// </summary>
        public CompositeCurve Contour { get; internal set; }

        /// <summary>
        /// Notifies the three members derived from unit price and minimum area. A member added
        /// later that depends on those inputs needs its name raised here too.
        /// </summary>
        private void RaisePriceChanged()
        {
            RaisePropertyChanged(nameof(BlockPrice));
            RaisePropertyChanged(nameof(TotalPriceByBlock));
            RaisePropertyChanged(nameof(IsUnderMinimum));
        }
    }
}
