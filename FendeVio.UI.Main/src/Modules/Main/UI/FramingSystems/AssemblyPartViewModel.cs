/*
 * Wraps an AssemblyPart model for editing, reading each editable property from the model and
 * writing it back through SetModelProperty, while the selected Part is kept in a separate field.
 * Assigning Part copies its part numbers into the model and raises change notices for the values
 * derived from it. Validation runs the model through AssemblyPartValidator with the "default" rule
 * set plus "Metric" or "Imperial", picked by IsMetric, which is fixed at construction.
 */
using System;
using FluentValidation;
using FendeVio.Models;
using System.Linq;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FluentValidation.Results;

namespace FendeVio.Modules.Main.UI.FramingSystems;

public class AssemblyPartViewModel : ValidatableObservable
{
    /// <summary>
    /// Starts with a BidScope part, no Part and imperial validation.
    /// </summary>
    public AssemblyPartViewModel() : this(new AssemblyPart(AssemblyType.BidScope), null, false)
    {
    }

    public AssemblyPartViewModel(AssemblyPart model, Part? part, bool isMetric)
    {
        Model = model;
        IsMetric = isMetric;
        Validator = new AssemblyPartValidator();
        Part = part;
    }

    public AssemblyPart Model { get; set; }
    public bool IsMetric { get; }

    private Part? _part;


    #region Assembly Part Properties

    /// <summary>
    /// Null while no Part is set.
    /// </summary>
    public string Description => Part?.Description;

    public string PartNumber
    {
        get => Model.PartNumber;
        set => SetModelProperty(() => Model.PartNumber, val => Model.PartNumber = val, value);
    }
    

    public string DisplayPartNumber
    {
        get => Model.DisplayPartNumber;
        set => SetModelProperty(() => Model.DisplayPartNumber, val => Model.DisplayPartNumber = val, value);
    }
    public int Order
    {
        get => Model.Order;
        set => SetModelProperty(() => Model.Order, val => Model.Order = val, value);
    }
    public int Quantity
    {
        get => Model.Quantity;
        set => SetModelProperty(() => Model.Quantity, val => Model.Quantity = val, value);
    }
    public double? LengthAdjustment
    {
        get => Model.LengthAdjustment;
        set => SetModelProperty(() => Model.LengthAdjustment, val => Model.LengthAdjustment = val, value);
    }
    public MemberType Member
    {
        get => Model.Member;
        set
        {
            SetModelProperty(() => Model.Member, val => Model.Member = val, value);
            RaisePropertyChanged(nameof(MemberTypeName));
        }
    }
    public string MemberTypeName
    {
        get => Model.Member.ToString();
        // Enum.Parse throws for a name that is not a MemberType member; the change is written
        // under the Member name, and MemberTypeName is raised separately so bindings to either
        // property refresh.
        set
        {
            SetModelProperty(() => Model.Member,
                val => Model.Member = val, (Models.Assemblies.MemberType)Enum.Parse(typeof(Models.Assemblies.MemberType), value), nameof(Member));
            RaisePropertyChanged(nameof(MemberTypeName));
        }
    }
    public Part? Part
    {
        get => _part;
        set
        {
            // The field is set first so the copies below read the new part; a null part clears
            // both part numbers in the model.
            SetProperty(ref _part, value);
            PartNumber = _part?.PartNumber;
            DisplayPartNumber = _part?.DisplayPartNumber;
            RaisePropertyChanged(nameof(PartTypeName));
            RaisePropertyChanged(nameof(Handling));
            RaisePropertyChanged(nameof(Description));
            RaisePropertyChanged(nameof(IsObsolete));
        }
    }

    /// <summary>
    /// A missing part counts as not obsolete.
    /// </summary>
    public bool IsObsolete => (_part?.IsObsolete ?? false);
    public string PartTypeName => _part?.Type;

    public double SpacingPartEveryDistance
    {
        get => Model.SpacingPartEveryDistance;
        set => SetModelProperty(() => Model.SpacingPartEveryDistance, val => Model.SpacingPartEveryDistance = val, value);
    }
    public double EdgeMinDistance
    {
        get => Model.EdgeMinDistance;
        set => SetModelProperty(() => Model.EdgeMinDistance, val => Model.EdgeMinDistance = val, value);
    }
    public double? ExactLength
    {
        get => Model.ExactLength;
        set => SetModelProperty(() => Model.ExactLength, val => Model.ExactLength = val, value);
    }

    public PartHandling? Handling => _part?.Handling;

    /// <summary>
    /// Shows the spacing text whenever Quantity is 0 or below.
    /// </summary>
    public string QuantityToolTip => Quantity > 0 ? $"Quantity of parts: {Quantity}" : "N/A, part is using spacing";
    /// <summary>
    /// A null LengthAdjustment fails the &gt;= test and so gets the Deduct text.
    /// </summary>
    public string AddDeductToolTip => LengthAdjustment >= 0 ? $"Add {LengthAdjustment}  inches to length." : $"Deduct {LengthAdjustment}  inches to length.";
    public string SpacingToolTip => $"Place part every {SpacingPartEveryDistance} inches no less than {EdgeMinDistance} inches from the edge";

    #endregion

    #region Validation Properties

    protected IValidator<AssemblyPart> Validator { get; }

    /// <summary>
    /// Because IsMetric never changes after construction, a part built as metric is always checked
    /// against the metric rule set.
    /// </summary>
    protected override ValidationResult ValidateProperty(string propertyName)
    {
        var measurementValidation = IsMetric ? "Metric" : "Imperial";
        return Validator.Validate(Model, propertyName, "default", measurementValidation);
    }

    protected override ValidationResult ValidateObject()
    {
        var measurementValidation = IsMetric ? "Metric" : "Imperial";

        // IncludeRuleSets limits the run to rules in the named sets, here "default" together with
        // the unit set chosen above.
        return Validator.Validate(Model, options =>
        {
            options.IncludeRuleSets("default", measurementValidation);
        });
    }

    #endregion

}
