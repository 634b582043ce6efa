/*
 * Wraps one OperableWindowItem model as a bindable WPF view model. The constructor copies every
 * model field into change-notifying properties through FromModel, and ToModel builds a fresh
 * OperableWindowItem from the current property values, so edits made through bindings reach a
 * model only when ToModel is called. WidthXHeight formats the size for display, as fractions when
 * the application resource UnitFormat is "Fractional" and as plain numbers otherwise.
 */
using System.Windows;
using Prism.Mvvm;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.OperableWindows;

public class OperableWindowItemViewModel : BindableBase
{
    private string _description;
    private string _label;
    private double _width;
    private double _height;
    private double _quantity;
    private string _elevationMark;
    private GlassProduct _glassProduct;
    private string _glassType;
    private string _elevationId;
    private bool _isFraction;
    
    public OperableWindowItemViewModel(OperableWindowItem operableWindowItem)
    {
        FromModel(operableWindowItem);
        // The unit format is read once, after FromModel, so a later change to the UnitFormat
        // resource does not affect this instance; a missing key casts to null and selects plain
        // numeric display.
        _isFraction = (string)Application.Current.Resources["UnitFormat"] == "Fractional";
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public string Label
    {
        get => _label;
        set => SetProperty(ref _label, value);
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

    public double Quantity
    {
        get => _quantity;
        set => SetProperty(ref _quantity, value);
    }

    public string ElevationMark
    {
        get => _elevationMark;
        set => SetProperty(ref _elevationMark , value);
    }

    public GlassProduct GlassProduct
    {
        get => _glassProduct;
        set => SetProperty(ref _glassProduct, value);
    }

    public string GlassType
    {
        get => _glassType;
        set => SetProperty(ref _glassType, value);
    }

    public string ElevationId
    {
        get => _elevationId;
        set => SetProperty(ref _elevationId, value);
    }

    /// <summary>
    /// Computed on each read and raises no change notification of its own. For example, width 36.5
    /// and height 48 in non-fractional mode give "36.5 x 48" under a culture with a period decimal
    /// separator; in fractional mode each value goes through Fract.MakeFraction instead.
    /// </summary>
    public string WidthXHeight => $"{(_isFraction ? Fract.MakeFraction(_width) : _width)} x {(_isFraction ? Fract.MakeFraction(_height) : _height)}";
    
    /// <summary>
    /// Assigns through the public setters, so each field raises PropertyChanged; the model passed
    /// in must not be null.
    /// </summary>
    private void FromModel(OperableWindowItem operableWindowItem)
    {
        Description = operableWindowItem.Description;
        Label = operableWindowItem.Label;
        Width = operableWindowItem.Width;
        Height = operableWindowItem.Height;
        Quantity = operableWindowItem.Quantity;
        ElevationMark = operableWindowItem.ElevationMark;
        ElevationId = operableWindowItem.ElevationId;
        GlassProduct = operableWindowItem.GlassProduct;
        GlassType = operableWindowItem.GlassType;
    }

    /// <summary>
    /// Returns a new model on every call, carrying the same nine values that FromModel copies in.
    /// </summary>
    public OperableWindowItem ToModel()
    {
        return new OperableWindowItem()
        {
            Description = Description,
            Label = Label,
            Width = Width,
            Height = Height,
            Quantity = Quantity,
            GlassProduct = GlassProduct,
            GlassType = GlassType,
            ElevationId = ElevationId,
            ElevationMark = ElevationMark
        };
    }
}
