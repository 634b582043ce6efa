/*
 * Holds the three optional values of a batch glass-cut edit. Each setter stores the value, raises
 * the change and then validates it, so validation follows every assignment, even of the same
 * value. The resulting errors feed HasErrors, which the batch edit dialog checks before applying.
 */
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Glass;

public class BatchEditGlassCut : ValidatableBindableBase
{
    private decimal? _price;
    public decimal? Price
    {
        get => _price;
        set
        {
            _price = value;
            RaisePropertyChanged(nameof(Price));
            ValidateProperty(nameof(Price),value);
        }
    }

    private double? _width;
    public double? Width
    {
        get => _width;
        set
        {
            _width = value;
            RaisePropertyChanged(nameof(Width));
            ValidateProperty(nameof(Width), value);
        }
    }

    private double? _height;
    public double? Height
    {
        get => _height;
        set
        {
            _height = value;
            RaisePropertyChanged(nameof(Height));
            ValidateProperty(nameof(Height), value);
        }
    }
}
