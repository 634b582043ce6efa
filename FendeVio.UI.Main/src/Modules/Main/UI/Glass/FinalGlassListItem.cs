/*
 * Wraps one GlassProduct as a bindable row, mixing values stored on the product with values held
 * on the row. Identifier, price, label, thickness and minimum block area read and write through to
 * the product, so edits here change that shared object. Width, height, quantity and glass type
 * live only on the row. Block sizes, areas and prices are worked out again on each read and are
 * never stored.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Glass
{
    public class FinalGlassListItem : ValidatableBindableBase
    {
        /// <summary>
        /// A null product throws at once, because most properties read through Product.
        /// </summary>
        public FinalGlassListItem(GlassProduct product, string glassTypeName)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            Product = product;
            GlassType = glassTypeName;
        }

        public GlassProduct Product { get; }

        public string GlassId
        {
            get => Product.Id;
            // After the change notice, the new identifier is also passed to the base class's
            // ValidateProperty.
            set
            {
                Product.Id = value;
                RaisePropertyChanged(nameof(GlassId));
                ValidateProperty(nameof(GlassId), value);
            }
        }

        public double Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        private double _width;
        public int Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        public decimal PricePerSquareUnit
        {
            get => Product.PricePerSquareMeterOrFoot;
            set
            {
                Product.PricePerSquareMeterOrFoot = value;
                RaisePropertyChanged(nameof(PricePerSquareUnit));
            }
        }

        public string Description { get => Product.Description; }

        private double _height;
        public string GlassType
        {
            get => _glassType;
            set => SetProperty(ref _glassType, value);
        }

        public string Label
        {
            get => Product.ShowLabel;
            set
            {
                Product.ShowLabel = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        public string Color { get => Product.Color; }
        public double Thickness
        {
            get => Product.Thickness;
            set
            {
                Product.Thickness = value;
                RaisePropertyChanged(nameof(Thickness));
            }
        }
        /// <summary>
        /// Each raw size is rounded up to an even whole number. A width of 23.5 gives 24 and a
        /// height of 35 gives 36, so BlockSize reads "24 x 36" and BlockArea is 864.
        /// </summary>
        public double BlockWidth { get => RoundUpToEvenInteger(Width); }
        public double BlockHeight { get => RoundUpToEvenInteger(Height); }
        public string BlockSize { get => $"{BlockWidth} x {BlockHeight}"; }
        public double BlockArea { get => BlockWidth * BlockHeight; }

        /// <summary>
        /// Prices whichever is larger: the block area divided by 144, or the minimum block area. A
        /// block area of 864 gives 6, so a minimum of 3 prices 6 units and a minimum of 8 prices 8.
        /// </summary>
        public decimal BlockPrice
        {
            get => (decimal)Math.Max((BlockArea / 144), Product.MinimumBlockArea) * Product.PricePerSquareMeterOrFoot;
        }

        /// <summary>
        /// Uses the raw width and height, not the rounded block sizes.
        /// </summary>
        public double Area { get => (Width * Height) / 144; }

        public string GlassTypeId { get => Product.GlassTypeId; }

        private int _quantity;
        private string _glassType;

        public double MinimumBlockArea
        {
            get => Product.MinimumBlockArea;
            set
            {
                Product.MinimumBlockArea = value;
                RaisePropertyChanged(nameof(MinimumBlockArea));
            }
        }
        /// <summary>
        /// The same comparison as BlockPrice, scaled the other way: true when the minimum outweighs
        /// the block area.
        /// </summary>
        public bool IsUnderMinimum { get => BlockArea < (Product.MinimumBlockArea * 144); }
        public string Supplier { get => Product?.Supplier; }
        public string ProductId { get => Product?.Id; }
        public decimal TotalPriceByBlock { get => BlockPrice * Quantity; }
        
        private bool _isSpecialShape;
        public bool IsSpecialShape
        {
            get => _isSpecialShape;
            set => SetProperty(ref _isSpecialShape, value);
        }
        
        private double _glassShapeArea;
        public double GlassShapeArea
        {
            get => _glassShapeArea;
            set => SetProperty(ref _glassShapeArea, value);
        }
        
        /// <summary>
        /// Takes the ceiling, then adds one to odd results: 7.2 becomes 8, 8.5 becomes 9 and then
        /// 10, and an even 6 stays 6.
        /// </summary>
        private double RoundUpToEvenInteger(double value)
        {
            var roundedUp = Math.Ceiling(value);
            return roundedUp % 2 == 0 ? roundedUp : roundedUp + 1;
        }
    }
}
