/*
 * Holds one finish's price row for binding. Finish comes from the constructor and, like Price and
 * PartNumber, notifies on change; IsPriceDerived, KeptRow and DerivedToolTip are fixed at creation
 * through init.
 */
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts;

public class PriceViewModel(Finish finish) : ValidatableBindableBase
{
    private Finish _finish = finish;
    private decimal? _price;
    private string? _partNumber;

    public Finish Finish
    {
        get => _finish;
        set => SetProperty(ref _finish, value);
    }

    public decimal? Price
    {
        get => _price;
        set => SetProperty(ref _price, value);
    }

    public string? PartNumber
    {
        get => _partNumber;
        set => SetProperty(ref _partNumber, value);
    }

    public bool IsPriceDerived { get; init; }

    public PartFinish? KeptRow { get; init; }

    public string? DerivedToolTip { get; init; }
}
