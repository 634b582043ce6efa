/*
 * Wraps an AssemblyPart model for editing. Each editable property reads and writes straight
 * through Model, then raises its change notification and hands the value to ValidateProperty, so
 * Model must be assigned before any binding touches a property. A separately held Part supplies
 * the type and handling shown beside the row, and setting it copies its part number into the
 * model. The tooltip properties build display strings from the current values.
 * JobLaborConfigurationViewModel copies a LaborSettings record into its own bindable fields when
 * constructed, and ToModel builds a fresh LaborSettings from those fields.
 */
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class AssemblyPartViewModel : ValidatableBindableBase
    {
        /// <summary>
        /// Catalog part picked for this row. It is held only here, not on Model, and PartTypeName
        /// and Handling read from it.
        /// </summary>
        private Part _part;

        public AssemblyPartViewModel()
        {
        }

        /// <summary>
        /// Backing record for every pass-through property; while it is null, reading or writing any
        /// of them throws NullReferenceException.
        /// </summary>
        public AssemblyPart Model { get; set; }

        [Required]
        public string PartNumber
        {
            get { return Model.PartNumber ; }
            // Writes the model first, then notifies and validates, and does all three even when
            // the value is unchanged. Required marks null or empty text as invalid.
            set
            {
                Model.PartNumber = value;
                RaisePropertyChanged(nameof(PartNumber));
                ValidateProperty(nameof(PartNumber), value);
            }
        }

        public int Order
        {
            get { return Model.Order; }
            // Carries no validation attribute, yet still goes through ValidateProperty like the
            // other properties.
            set
            {
                Model.Order = value;
                RaisePropertyChanged(nameof(Order));
                ValidateProperty(nameof(Order), value);
            }
        }

        /// <summary>
        /// Range allows 0 to 1000 inclusive; QuantityToolTip treats 0 as meaning the part is placed
        /// by spacing instead.
        /// </summary>
        [Range(0, 1000)]
        public int Quantity
        {
            get { return Model.Quantity; }
            set
            {
                Model.Quantity = value;
                RaisePropertyChanged(nameof(Quantity));
                ValidateProperty(nameof(Quantity), value);
            }
        }

        /// <summary>
        /// Should the part make side panel longer or shorter?  The more panel lugs and the larger the clip angle the longer the panel lug would be
        /// each connecting part would affect the length of the panel causing lugs to be offset by side panel adjustents
        /// </summary>
        /// <example>
        /// ++++++++++++++++++++++
        /// +                    +
        ///   ++++               x <- side panel adjustment moves lug to the left or right(notches can now pass over the lug)
        ///   +  +                 
        ///         +------------+
        ///         + Side Panel +
        /// </example>
        [Range(-100.0, 100.0)]
        public double? LengthAdjustment
        {
            get { return Model.LengthAdjustment; }
            // Null is allowed here, because Range only checks a value that is present: 150.0 is
            // out of range, while null passes.
            set
            {
                Model.LengthAdjustment = value;
                RaisePropertyChanged(nameof(LengthAdjustment));
                ValidateProperty(nameof(LengthAdjustment), value);
            }
        }

        [Required]
        public MemberType Member
        {
            get { return Model.Member; }
            set
            {
                Model.Member = value;
                RaisePropertyChanged(nameof(Member));
                ValidateProperty(nameof(Member), value);
            }
        }

        /// <summary>
        /// Member exposed as its enum name, for bindings that work with text.
        /// </summary>
        public string MemberTypeName
        {
            get { return Model.Member.ToString(); }
            set
            {
                    // Enum.Parse is case-sensitive and throws on null or on a name that is not a
                    // MemberType member; numeric text such as "2" is accepted and cast. Both names
                    // are raised because they share one model field.
                    Model.Member = (MemberType)System.Enum.Parse(typeof(MemberType), value);
                    RaisePropertyChanged(nameof(MemberTypeName));
                    RaisePropertyChanged(nameof(Member));
                    ValidateProperty(nameof(MemberTypeName), value);
            }
        }

        public Part Part
        {
            get { return _part; }
            set {
                // The part is stored first so the PartNumber copy below reads the new one. A null
                // part writes a null part number, which Required then flags.
                SetProperty(ref _part, value);

                PartNumber = _part?.PartNumber;

                // Raise changes
                RaisePropertyChanged(nameof(PartTypeName));
                // PartTypeName and Handling have no setters and read from _part, so they are
                // raised here by hand.
                RaisePropertyChanged(nameof(Handling));
            }
        }

        public string PartTypeName
        {
            get { return _part?.Type; }
        }

        /// <summary>
        /// For parts that repeat along a member, how often will it be placed?
        /// </summary>
        public double SpacingPartEveryDistance
        {
            get { return Model.SpacingPartEveryDistance; }
            set
            {
                Model.SpacingPartEveryDistance = value;
                RaisePropertyChanged(nameof(SpacingPartEveryDistance));
                ValidateProperty(nameof(SpacingPartEveryDistance), value);
            }
        }

        /// <summary>
        /// For parts that repeat along a member, how close to the member edge can it be placed?
        /// </summary>
        public double EdgeMinDistance
        {
            get { return Model.EdgeMinDistance; }
            set
            {
                Model.EdgeMinDistance = value;
                RaisePropertyChanged(nameof(EdgeMinDistance));
                ValidateProperty(nameof(EdgeMinDistance), value);
            }
        }

        public PartHandling? Handling
        {
            get { return _part?.Handling; }
        }

        public string QuantityToolTip
        {
            get
            {
                // Example: Quantity 4 gives "Quantity of parts: 4"; 0 or less falls through to the
                // spacing text.
                if (Quantity > 0)
                {
                    return "Quantity of parts: " + Quantity;
                }
                return "N/A, part is using spacing";
            }
        }

        public string AddDeductToolTip
        {
            get
            {
                // An adjustment of 0 counts as Add. A null adjustment makes the lifted >= false,
                // so it takes the Deduct text.
                if (LengthAdjustment >= 0)
                {
                    return "Add " + LengthAdjustment + "  inches to length.";
                }
                return "Deduct " + LengthAdjustment + "  inches to length.";
            }
        }

        public string SpacingToolTip
        {
            get
            {
                // Example: spacing 12 and edge 2 give "Place part every 12 inches no less than 2
                // inches from the edge".
                return "Place part every " + SpacingPartEveryDistance + " inches no less than " + EdgeMinDistance + " inches from the edge";
            }
        }

    }
}

namespace FendeVio.Modules.Main.UI.Labor
{
    using Prism.Mvvm;
    using FendeVio.Models;
    using JobLaborConfiguration = FendeVio.Models.LaborSettings;

    /// <summary>
    /// Bindable editing copy of a LaborSettings record, named through the JobLaborConfiguration
    /// alias; edits stay in these fields until ToModel is called.
    /// </summary>
    public class JobLaborConfigurationViewModel : BindableBase
    {
        private string _id;
        private string _datasetId;
        private string _currency;
        private bool _isMetric;
        private double _weightLimitPerLaborer;
        private double _machineryRequiredAtWeight;
        private int _laborersWhenUsingMachinery;
        private decimal _fabLaborRate;
        private decimal _installLaborRate;
        private decimal _glazingLaborRate;
        private decimal _miscLaborRate;
        private string _defaultLaborConfigurationId;

        public JobLaborConfigurationViewModel(JobLaborConfiguration model)
        {
            // model must not be null, since FromModel reads every member of it.
            FromModel(model);
        }

        private void FromModel(JobLaborConfiguration model)
        {
            // Assigns through the setters; a null Currency is replaced with "USD".
            Id = model.Id;
            DatasetId = model.DatasetId;
            Currency = model.Currency ?? "USD";
            IsMetric = model.IsMetric;
            WeightLimitPerLaborer = model.WeightLimitPerLaborer;
            MachineryRequiredAtWeight = model.MachineryRequiredAtWeight;
            LaborersWhenUsingMachinery = model.LaborersWhenUsingMachinery;
            FabLaborRate = model.FabLaborRate;
            InstallLaborRate = model.InstallLaborRate;
            GlazingLaborRate = model.GlazingLaborRate;
            MiscLaborRate = model.MiscLaborRate;
            DefaultLaborConfigurationId = model.DefaultLaborConfigurationId;
        }

        public JobLaborConfiguration ToModel()
        {
            // Builds a new LaborSettings on each call instead of updating the one passed in.
            // Currency falls back to "USD" again in case it was set to null after loading.
            return new JobLaborConfiguration
            {
                Id = Id,
                DatasetId = DatasetId,
                Currency = Currency ?? "USD",
                IsMetric = IsMetric,
                WeightLimitPerLaborer = WeightLimitPerLaborer,
                MachineryRequiredAtWeight = MachineryRequiredAtWeight,
                LaborersWhenUsingMachinery = LaborersWhenUsingMachinery,
                FabLaborRate = FabLaborRate,
                InstallLaborRate = InstallLaborRate,
                GlazingLaborRate = GlazingLaborRate,
                MiscLaborRate = MiscLaborRate,
                DefaultLaborConfigurationId = DefaultLaborConfigurationId
            };
        }

        public string Id
        {
            get => _id;
            // Prism's SetProperty raises PropertyChanged only when the value differs, so unlike
            // the part view model these setters stay silent on repeated values.
            set => SetProperty(ref _id, value);
        }

        public string DatasetId
        {
            get => _datasetId;
            set => SetProperty(ref _datasetId, value);
        }

        public string Currency
        {
            get => _currency;
            set => SetProperty(ref _currency, value);
        }

        public bool IsMetric
        {
            get => _isMetric;
            set => SetProperty(ref _isMetric, value);
        }

        public double WeightLimitPerLaborer
        {
            get => _weightLimitPerLaborer;
            set => SetProperty(ref _weightLimitPerLaborer, value);
        }

        public double MachineryRequiredAtWeight
        {
            get => _machineryRequiredAtWeight;
            set => SetProperty(ref _machineryRequiredAtWeight, value);
        }

        public int LaborersWhenUsingMachinery
        {
            get => _laborersWhenUsingMachinery;
            set => SetProperty(ref _laborersWhenUsingMachinery, value);
        }

        public decimal FabLaborRate
        {
            get => _fabLaborRate;
            set => SetProperty(ref _fabLaborRate, value);
        }

        public decimal InstallLaborRate
        {
            get => _installLaborRate;
            set => SetProperty(ref _installLaborRate, value);
        }

        public decimal GlazingLaborRate
        {
            get => _glazingLaborRate;
            set => SetProperty(ref _glazingLaborRate, value);
        }

        public decimal MiscLaborRate
        {
            get => _miscLaborRate;
            set => SetProperty(ref _miscLaborRate, value);
        }

        public string DefaultLaborConfigurationId
        {
            get => _defaultLaborConfigurationId;
            set => SetProperty(ref _defaultLaborConfigurationId, value);
        }
    }
}
