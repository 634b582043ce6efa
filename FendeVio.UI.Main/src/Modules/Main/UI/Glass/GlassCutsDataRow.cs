/*
 * Wraps one GlassCut as an editable grid row. Nearly every property reads and writes straight
 * through to the model or its Product, so an edit changes the shared model at once. Each setter
 * raises its own change, validates the new value, then raises the computed properties that depend
 * on it. Block size, price and minimum checks come from GlassBlockMath, using the product's unit
 * system. Picking a dropdown product swaps the model's product and refreshes every product-based
 * cell, and ToModificationModel turns the row into a modification record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using FendeVio.CommonModels;
using FendeVio.Models;
using FendeVio.Modules.Reports.Data.FinalGlass;

namespace FendeVio.Modules.Main.UI.Glass;

public class GlassCutsDataRow : ValidatableBindableBase
{
    private string _glassTypeName;
    private DropdownItem<GlassProduct> _selectedGlassProduct;

    /// <summary>
    /// The glass type name is display text held here rather than in the model, so changing
    /// GlassTypeId neither updates nor raises it.
    /// </summary>
    public GlassCutsDataRow(GlassCut row, string elevationMark, string glassTypeName)
    {
        Model = row;
        _glassTypeName = glassTypeName;
        ElevationName = elevationMark;
    }

    public GlassCut Model { get; }
    public string Id => Model.Id.ToString();

    [Required]
    public string Description
    {
        // Reads through Model.Product without a null check, as do Label, GlassTypeId, Panes,
        // Thickness, Supplier and ProductId. Every setter that writes a product field dereferences
        // it too.
        get => Model.Product.Description;
        set
        {
            Model.Product.Description = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Description), value);
        }
    }

    public string Label
    {
        get => Model.Product.ShowLabel;
        set
        {
            Model.Product.ShowLabel = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Label), value);
        }
    }

    public string Location => Model.Location;

    [Required]
    public string GlassTypeId
    {
        get => Model.Product.GlassTypeId;
        set
        {
            Model.Product.GlassTypeId = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(GlassTypeId), value);
        }
    }

    public string GlassTypeName
    {
        get => _glassTypeName;
        set
        {
            _glassTypeName = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(GlassTypeName), value);
        }
    }

    /// <summary>
    /// Validated to 1 through 5, but the value is written to the model before ValidateProperty
    /// runs, so an out-of-range count still reaches the product.
    /// </summary>
    [Range(1, 5)]
    public int Panes
    {
        get => Model.Product.Panes;
        set
        {
            Model.Product.Panes = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Panes), value);
        }
    }

    [Required]
    public decimal PricePerFoot
    {
        get => Model.Product?.PricePerSquareMeterOrFoot ?? 0;
        set
        {
            Model.Product.PricePerSquareMeterOrFoot = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(PricePerFoot), value);
            // BlockPrice and TotalPriceByBlock depend on this price through PricePerSquareUnit, so
            // all three are raised after the write; a null product reads as 0.
            RaisePropertyChanged(nameof(PricePerSquareUnit));
            RaisePropertyChanged(nameof(BlockPrice));
            RaisePropertyChanged(nameof(TotalPriceByBlock));
        }
    }

    public string Color
    {
        get => Model.Product?.Color;
        set
        {
            Model.Product.Color = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Color), value);
        }
    }

    public string ElevationCode
    {
        get => Model.ElevationCode;
        set
        {
            Model.ElevationCode = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(ElevationCode), value);
        }
    }

    /// <summary>
    /// A null product counts as non-metric; the flag is passed to every GlassBlockMath call below.
    /// </summary>
    public bool IsMetric => Model.Product?.IsMetric ?? false;
    public bool UnderMinimum => GlassBlockMath.IsUnderMinimum(BlockArea, MinimumBlockArea, IsMetric);

    public double Width
    {
        get => Model.GlassCutDimension.Width;
        set
        {
            Model.GlassCutDimension.Width = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Width), value);
            // Width feeds BlockWidth, and through it the area, size, minimum check and both
            // prices, so each of these is raised after the write.
            RaisePropertyChanged(nameof(BlockWidth));
            RaisePropertyChanged(nameof(BlockArea));
            RaisePropertyChanged(nameof(BlockSize));
            RaisePropertyChanged(nameof(IsMinOk));
            RaisePropertyChanged(nameof(BlockPrice));
            RaisePropertyChanged(nameof(TotalPriceByBlock));
            RaisePropertyChanged(nameof(UnderMinimum)); 
        }
    }

    public double Height
    {
        get => Model.GlassCutDimension.Height;
        set
        {
            Model.GlassCutDimension.Height = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Height), value);
            // Mirrors the Width setter for the height-based block figures.
            RaisePropertyChanged(nameof(BlockHeight));
            RaisePropertyChanged(nameof(BlockArea));
            RaisePropertyChanged(nameof(BlockSize));
            RaisePropertyChanged(nameof(IsMinOk));
            RaisePropertyChanged(nameof(BlockPrice));
            RaisePropertyChanged(nameof(TotalPriceByBlock));
            RaisePropertyChanged(nameof(UnderMinimum)); 
        }
    }

    public int Quantity
    {
        get => Model.Quantity;
        set
        {
            Model.Quantity = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Quantity), value);
            RaisePropertyChanged(nameof(TotalPriceByBlock));
        }
    }

    /// <summary>
    /// Validated to 0.125 through 3; as with Panes, the value is stored before validation.
    /// </summary>
    [Range(0.125, 3)]
    public double Thickness
    {
        get => Model.Product.Thickness;
        set
        {
            Model.Product.Thickness = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Thickness), value);
        }
    }

    public GlassProduct Product
    {
        get => Model.Product;
        set
        {
            // Replaces the product without updating Model.ProductId or raising the product-based
            // properties; ApplyGlassProduct does both.
            Model.Product = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Product), value);
        }
    }

    public DropdownItem<GlassProduct> SelectedGlassProduct
    {
        get => _selectedGlassProduct;
        set
        {
            // Prism's SetProperty returns false when the value is unchanged, so reselecting the
            // same item does nothing, and clearing to null keeps the current product.
            if (SetProperty(ref _selectedGlassProduct, value) && value != null)
            {
                ApplyGlassProduct(value.Value);
            }
        }
    }

    /// <summary>
    /// Sets the selection without notifying or applying the product, so showing a row's existing
    /// product does not rewrite the model.
    /// </summary>
    public void InitGlassProduct(DropdownItem<GlassProduct> item) => _selectedGlassProduct = item;

    /// <summary>
    /// The product must not be null, since its Id is read. The raise list covers every property
    /// read from the product; GlassTypeName is absent because it is stored separately.
    /// </summary>
    public void ApplyGlassProduct(GlassProduct product)
    {
        Model.Product = product;
        Model.ProductId = product.Id;
        RaisePropertyChanged(nameof(Description));
        RaisePropertyChanged(nameof(Label));
        RaisePropertyChanged(nameof(GlassTypeId));
        RaisePropertyChanged(nameof(Thickness));
        RaisePropertyChanged(nameof(Panes));
        RaisePropertyChanged(nameof(Color));
        RaisePropertyChanged(nameof(Supplier));
        RaisePropertyChanged(nameof(ProductId));
        RaisePropertyChanged(nameof(PricePerFoot));
        RaisePropertyChanged(nameof(PricePerSquareUnit));
        RaisePropertyChanged(nameof(MinimumBlockArea));
        RaisePropertyChanged(nameof(BlockPrice));
        RaisePropertyChanged(nameof(TotalPriceByBlock));
        RaisePropertyChanged(nameof(UnderMinimum));
        RaisePropertyChanged(nameof(IsMinOk));
    }

    /// <summary>
    /// Same model field as PricePerFoot; setting either changes both, and each setter also raises
    /// the other.
    /// </summary>
    public decimal PricePerSquareUnit
    {
        get => Model.Product?.PricePerSquareMeterOrFoot ?? 0;
        set
        {
            Model.Product.PricePerSquareMeterOrFoot = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(PricePerSquareUnit), value);
            RaisePropertyChanged(nameof(PricePerFoot));
            RaisePropertyChanged(nameof(BlockPrice));
            RaisePropertyChanged(nameof(TotalPriceByBlock));
        }
    }

    public double MinimumBlockArea
    {
        get => Model.Product?.MinimumBlockArea ?? 0;
        set
        {
            Model.Product.MinimumBlockArea = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(MinimumBlockArea), value);
            // The minimum area feeds UnderMinimum, IsMinOk and BlockPrice, and through BlockPrice
            // also TotalPriceByBlock.
            RaisePropertyChanged(nameof(UnderMinimum));
            RaisePropertyChanged(nameof(IsMinOk));
            RaisePropertyChanged(nameof(BlockPrice));
            RaisePropertyChanged(nameof(TotalPriceByBlock));
        }
    }

    /// <summary>
    /// Width passed through GlassBlockMath.BlockDimension with the product's unit system;
    /// BlockHeight does the same for Height.
    /// </summary>
    public double BlockWidth => GlassBlockMath.BlockDimension(Width, IsMetric);

    public double BlockHeight => GlassBlockMath.BlockDimension(Height, IsMetric);

    /// <summary>
    /// With a BlockWidth of 24 and a BlockHeight of 36 this reads "24 x 36", and BlockArea is then
    /// 864.
    /// </summary>
    public string BlockSize => $"{BlockWidth} x {BlockHeight}";

    public double BlockArea => BlockWidth * BlockHeight;

    /// <summary>
    /// Combines block area, minimum block area, unit price and unit system; every setter of those
    /// inputs raises it.
    /// </summary>
    public decimal BlockPrice => GlassBlockMath.BlockPrice(BlockArea, MinimumBlockArea, PricePerSquareUnit, IsMetric);

    /// <summary>
    /// Uses the raw cut dimensions, not the block dimensions: 23.5 by 35.25 gives 828.375.
    /// </summary>
    public double Area => Width * Height;
    public double GlassShapeArea => Model.GlassShapeArea;
    public bool IsSpecialShape => Model.IsSpecialShape;
    public bool IsMinOk => !UnderMinimum;

    public string Supplier
    {
        // The getter goes through Product and the setter through Model.Product, which are the same
        // object.
        get => Product.Supplier;
        set
        {
            Model.Product.Supplier = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Supplier), value);
        }
    }

    public string ProductId => Product.Id;
    /// <summary>
    /// Example: a BlockPrice of 12.50 with Quantity 4 gives 50.00. Quantity changes raise
    /// this property.
    /// </summary>
    public decimal TotalPriceByBlock => BlockPrice * Quantity;
    public GlassCutDimension GlassCutDimension => Model.GlassCutDimension;

    /// <summary>
    /// NaN marks a cut whose dimension is not the matching kind: RightHeight needs a RakeDimension,
    /// Radius an ArchDimension, CenterHeight a GableDimension.
    /// </summary>
    public double RightHeight => Model.GlassCutDimension is RakeDimension dim ? dim.RightHeight : double.NaN;
    public double Radius => Model.GlassCutDimension is ArchDimension archDim ? archDim.Radius : double.NaN;
    public double CenterHeight => Model.GlassCutDimension is GableDimension gableDim ? gableDim.CenterHeight : double.NaN;

    public string ElevationId
    {
        get => Model.ElevationId;
        set
        {
            Model.ElevationId = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(ElevationId), value);
        }
    }

    /// <summary>
    /// Setting State does not raise IsModified, IsAdded, IsExcluded or the ByUser flags, which all
    /// read it.
    /// </summary>
    public GlassCutState State
    {
        get => Model.State;
        set
        {
            Model.State = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(State), value);
        }
    }

    /// <summary>
    /// Plain property set from the elevation mark passed to the constructor; it raises no change.
    /// </summary>
    public string ElevationName { get; set; }
    public string Key => Model.Key;
    public string Position => Model.Location;

    public bool IsModified => State == GlassCutState.Modified;
    public bool IsAdded => State == GlassCutState.Added;
    public bool IsExcluded => State == GlassCutState.Excluded;

    /// <summary>
    /// Same tests as IsModified and IsAdded.
    /// </summary>
    public bool IsModifiedByUser => State == GlassCutState.Modified;
    public bool IsAddedByUser => State == GlassCutState.Added;

    /// <summary>
    /// Row and panel indexes are copied only for Modified cuts; other states keep the constructor
    /// defaults.
    /// </summary>
    public GlassCutModification ToModificationModel()
    {
        // The product id comes from Model.ProductId, so it reflects a product chosen through
        // ApplyGlassProduct.
        var modification = new GlassCutModification(Model.Id, Model.ProductId, ElevationId, Quantity, Width, Height,
            State);

        if (State == GlassCutState.Modified)
        {
            modification.RowIndex = Model.RowIndex;
            modification.PanelIndex = Model.PanelIndex;
        }

        return modification;
    }
}
