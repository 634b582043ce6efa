/*
 * Provides an editable, validating mirror of a Part for the parts form. FromModel copies a Part in
 * through the property setters, so each field raises change notification and bound views refresh,
 * and ToModel builds a new Part from the current values. Validation rules come from the attributes
 * on the properties together with the ValidatableBindableBase base. Length depends on Handling and
 * CanEditPartNumber depends on Id, so those setters also raise the dependent names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts;

public class PartViewModel : ValidatableBindableBase
{
    private string? _id;
    private string? _type;
    private string? _displayPartNumber;
    private string? _partNumber;
    private string? _description;
    private PartHandling _handling;
    private float _length;
    private float _multiplier;
    private float _weight;
    private int _unitsPerPackage;
    private string? _catalogCode;
    private string? _catalogPage;
    private string? _notes;
    private bool _allowBreaksAnywhere;
    private bool _doNotCleanupEnds;

    public PartViewModel()
    { }

    public PartViewModel(Part model)
    => FromModel(model);

    public string? Id
    {
        get => _id;
        set
        {
            SetProperty(ref _id, value);
            // CanEditPartNumber is computed from Id, so it is raised here on every Id set.
            RaisePropertyChanged(nameof(CanEditPartNumber));
        }
    }

    public string? Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    /// <summary>
    /// Series, like the auto-properties from Version down, raises no change notification when set.
    /// </summary>
    public List<string>? Series { get; set; }

    /// <summary>
    /// RegularExpressionAttribute must match the whole value, so a single character outside the set
    /// fails it. A null or empty value passes the pattern and is left to Required, which rejects
    /// empty strings here.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "A Part Number is required.")]
    [RegularExpression("[0-9A-Za-z-]*", ErrorMessage = "Valid characters are 0-9, Uppercase letters, and -")]
    public string? DisplayPartNumber
    {
        get => _displayPartNumber;
        set => SetProperty(ref _displayPartNumber, value);
    }

    public string? PartNumber
    {
        get => _partNumber;
        set => SetProperty(ref _partNumber, value);
    }

    /// <summary>
    /// The part number stays editable only while Id is null, that is, for a part that has no Id
    /// yet.
    /// </summary>
    public bool CanEditPartNumber => Id == null;

    [Required(AllowEmptyStrings = false, ErrorMessage = "A Description is required.")]
    public string? Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public PartHandling Handling
    {
        get => _handling;
        set
        {
            SetProperty(ref _handling, value);
            // Length reads as 0 while Handling is Count, so a Handling change must refresh
            // Length bindings.
            RaisePropertyChanged(nameof(Length));
        }
    }

    [Range(0d, 120000d)]
    public float Length
    {
        // The stored _length is kept while Handling is Count and shows again once Handling
        // changes.
        get => Handling == PartHandling.Count ? 0 : _length;
        set => SetProperty(ref _length, value);
    }

    [Range(0d, 9d)]
    public float Multiplier
    {
        get => _multiplier;
        set => SetProperty(ref _multiplier, value);
    }

    [Range(0d, 10000d)]
    public float Weight
    {
        get => _weight;
        set => SetProperty(ref _weight, value);
    }

    [Range(0, 10000)]
    public int UnitsPerPackage
    {
        get => _unitsPerPackage;
        set => SetProperty(ref _unitsPerPackage, value);
    }

    /// <summary>
    /// MaxLength counts the string's characters, so a 21-character code fails.
    /// </summary>
    [MaxLength(20)]
    public string? CatalogCode
    {
        get => _catalogCode;
        set => SetProperty(ref _catalogCode, value);
    }

    [MaxLength(20)]
    public string? CatalogPage
    {
        get => _catalogPage;
        set => SetProperty(ref _catalogPage, value);
    }

    [MaxLength(500)]
    public string? Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public bool AllowBreaksAnywhere
    {
        get => _allowBreaksAnywhere;
        set => SetProperty(ref _allowBreaksAnywhere, value);
    }

    public bool DoNotCleanupEnds
    {
        get => _doNotCleanupEnds;
        set => SetProperty(ref _doNotCleanupEnds, value);
    }

    public int? Version { get; set; }
    public IDictionary<string, object?>? ExData { get; set; }
    public bool IsObsolete { get; set; }
    public bool PriceByQuoteOnly { get; set; }
    public string? ReplaceWith { get; set; }
    public string? VendorId { get; set; }
    public string? DatasetId { get; set; }
    public DateTime? LastModified { get; set; }
    public DateTime? LastModifiedPrices { get; set; }

    public void FromModel(Part model)
    {
        Id = model.Id;
        Type = model.Type;
        // Series is copied into a new list so later edits do not change the model's list, whereas
        // ExData below is assigned as the same dictionary instance.
        Series = model.Series != null ? new List<string>(model.Series) : null;
        DisplayPartNumber = model.DisplayPartNumber;
        PartNumber = model.PartNumber;
        Description = model.Description;
        Handling = model.Handling;
        Length = model.Length;
        Multiplier = model.Multiplier;
        Weight = model.Weight;
        UnitsPerPackage = model.UnitsPerPackage;
        CatalogCode = model.CatalogCode;
        CatalogPage = model.CatalogPage;
        Notes = model.Notes;
        AllowBreaksAnywhere = model.AllowBreaksAnywhere;
        DoNotCleanupEnds = model.DoNotCleanupEnds;
        Version = model.Version;
        ExData = model.ExData;
        IsObsolete = model.IsObsolete;
        PriceByQuoteOnly = model.PriceByQuoteOnly;
        ReplaceWith = model.ReplaceWith;
        VendorId = model.VendorId;
        DatasetId = model.DatasetId;
        LastModified = model.LastModified;
        LastModifiedPrices = model.LastModifiedPrices;
    }

    /// <summary>
    /// Id and VendorId go through the Part constructor and the rest through the initializer. Length
    /// is read through its getter, so with Handling set to Count the model gets 0, even when 240 is
    /// stored.
    /// </summary>
    public Part ToModel() => new(Id, VendorId!)
    {
        Type = Type,
        Series = Series != null ? new List<string>(Series) : null,
        DisplayPartNumber = DisplayPartNumber,
        Description = Description,
        Handling = Handling,
        Length = Length,
        Multiplier = Multiplier,
        Weight = Weight,
        UnitsPerPackage = UnitsPerPackage,
        CatalogCode = CatalogCode,
        CatalogPage = CatalogPage,
        Notes = Notes,
        AllowBreaksAnywhere = AllowBreaksAnywhere,
        DoNotCleanupEnds = DoNotCleanupEnds,
        Version = Version,
        ExData = ExData,
        IsObsolete = IsObsolete,
        PriceByQuoteOnly = PriceByQuoteOnly,
        ReplaceWith = ReplaceWith,
        DatasetId = DatasetId,
        LastModified = LastModified,
        LastModifiedPrices = LastModifiedPrices,
    };
}
