/*
 * Form state for editing one catalog Part. Its validation runs the part validator on a fresh Part
 * built by ToModel each time. FromModel copies a Part into the properties: editable ones go
 * through SetProperty so the view is notified, and the pass-through ones are plain properties. The
 * measurement rule set, Metric or Imperial, is fixed at construction and is included alongside the
 * default rules in both per-property and whole-object validation. Length and Handling are linked,
 * and each setter revalidates the other.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Results;
using FendeVio.Models;
using FendeVio.Models.Validators;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// Backing state for the Catalog Part manager form. Mirrors the
    /// AssemblyModel ViewModel pattern: ValidatableObservable with
    /// SetProperty/ValidatePropertyAndRaiseErrors plus a ToModel round-trip
    /// for repository Save. All editable fields on Part are exposed so the
    /// form covers the full Mongo schema.
    /// </summary>
    public class PartFormViewModel : ValidatableObservable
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

        /// <summary>
        /// One validator instance serves every validation call on this form.
        /// </summary>
        private PartValidator _validator = new PartValidator();

        /// <summary>
        /// UseMetricValidation stays false here, so validation uses the Imperial rule set.
        /// </summary>
        public PartFormViewModel()
        {
        }

        public PartFormViewModel(Part part, bool useMetricValidation)
        {
            UseMetricValidation = useMetricValidation;
            FromModel(part);
        }

        public string? Id
        {
            get => _id;
            set
            {
                SetProperty(ref _id, value);
                // CanEditPartNumber is computed from Id, so it needs its own notification whenever
                // Id changes.
                RaisePropertyChanged("CanEditPartNumber");
            }
        }

        /// <summary>
        /// Part type name is the Part's TypeDefinition identifier. Editing
        /// it changes what type the Part belongs to.
        /// </summary>
        public string? Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public bool IsCopy { get; set; }

        public string? DisplayPartNumber
        {
            get => _displayPartNumber;
            set
            {
                // Mirrors legacy logic: user can append superfluous characters
                // but not change the underlying number without flagging IsCopy.
                if (value != null)
                {
                    // The pattern matches every run of non-alphanumeric characters. Example: with
                    // PartNumber AB12, entering AB-12 strips to AB12, passes, and is stored as
                    // AB-12. Entering AB13 throws unless IsCopy is set.
                    var warnings = new Regex(@"[^a-zA-Z0-9]+");
                    var strippedDisplayPartNumber = warnings.Replace(value, string.Empty);

                    if (!IsCopy && PartNumber != null && strippedDisplayPartNumber != PartNumber)
                    {
                        throw new ArgumentException("Only superfluous characters can be added.");
                    }

                    // Upper-casing happens after the comparison, so the comparison sees the text
                    // as typed.
                    value = value.ToUpper();
                }

                SetProperty(ref _displayPartNumber, value);
            }
        }

        public string? PartNumber
        {
            get => _partNumber;
            set => SetProperty(ref _partNumber, value);
        }

        /// <summary>
        /// Only a part with no Id may have its number edited.
        /// </summary>
        public bool CanEditPartNumber => Id == null;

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
                // Length depends on Handling — Length raises a validation
                // refresh so the View sees the new state.
                RaisePropertyChanged("Length");
                ValidatePropertyAndRaiseErrors("Length");
            }
        }

        public float Length
        {
            // With Count handling the length always reads 0, but _length keeps the stored value.
            // Example: _length 240 with Handling Count reads 0, switching back to Optimize reads
            // 240 again, and ToModel sends 0 while Count is selected.
            get => Handling == PartHandling.Count ? 0 : _length;
            set
            {
                SetProperty(ref _length, value);
                // Errors shown for Handling are recomputed with the new length.
                ValidatePropertyAndRaiseErrors("Handling");
            }
        }

        public float Multiplier
        {
            get => _multiplier;
            set => SetProperty(ref _multiplier, value);
        }

        public float Weight
        {
            get => _weight;
            set => SetProperty(ref _weight, value);
        }

        public int UnitsPerPackage
        {
            get => _unitsPerPackage;
            set => SetProperty(ref _unitsPerPackage, value);
        }

        public string? CatalogCode
        {
            get => _catalogCode;
            set => SetProperty(ref _catalogCode, value);
        }

        public string? CatalogPage
        {
            get => _catalogPage;
            set => SetProperty(ref _catalogPage, value);
        }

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

        // Pass-through fields so ToModel preserves them.
        public int? Version { get; set; }
        public IDictionary<string, object?>? ExData { get; set; }
        public bool IsObsolete { get; set; }
        public bool PriceByQuoteOnly { get; set; }
        public string? ReplaceWith { get; set; }
        public string? VendorId { get; set; }
        public string? DatasetId { get; set; }
        public DateTime? LastModified { get; set; }
        public DateTime? LastModifiedPrices { get; set; }
        public EngineeringDetail? EngineeringDetail { get; set; }
        public FendeVio.Models.FendeVioResourceName? Thumbnail { get; set; }

        /// <summary>
        /// Set only by the two-argument constructor, it picks the Metric or Imperial rule set for
        /// every validation.
        /// </summary>
        public bool UseMetricValidation { get; }

        protected override ValidationResult ValidateProperty(string propertyName)
        {
            var ruleSet = UseMetricValidation ? "Metric" : "Imperial";
            // A full Part is built from the current fields, and only rules for the named property
            // run, taken from the default rule set and the measurement one. The name must match a
            // Part member for any rule to apply.
            return _validator.Validate(ToModel(), [propertyName], ["default", ruleSet]);
        }

        protected override ValidationResult ValidateObject()
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";
            // Runs every property's rules from the same two rule sets for the whole-form check.
            return _validator.Validate(ToModel(), options =>
            {
                options.IncludeRuleSets("default", measurementValidation);
            });
        }

        /// <summary>
        /// Project an existing Part onto editable fields. Used when Edit is
        /// clicked with a row selected.
        /// </summary>
        public void FromModel(Part model)
        {
            // Id is set first so CanEditPartNumber is already current when the part number fields
            // load.
            Id = model.Id;
            Type = model.Type;
            // DisplayPartNumber is set before PartNumber, so its setter's check is skipped on
            // first load. On a later load the earlier PartNumber is cleared first so the check
            // is skipped as well.
            PartNumber = null;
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
            EngineeringDetail = model.EngineeringDetail;
            Thumbnail = model.Thumbnail;
        }

        public Part ToModel()
        {
            // VendorId goes to the Part constructor together with Id, and the editable fields come
            // from the properties, so Length is 0 for Count handling.
            var model = new Part(Id, VendorId)
            {
                Type = Type,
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
            };

            // The pass-through values are copied back unchanged, so a save keeps what FromModel
            // loaded.
            model.Version = Version;
            model.ExData = ExData;
            model.IsObsolete = IsObsolete;
            model.PriceByQuoteOnly = PriceByQuoteOnly;
            model.ReplaceWith = ReplaceWith;
            model.DatasetId = DatasetId;
            model.LastModified = LastModified;
            model.LastModifiedPrices = LastModifiedPrices;
            model.EngineeringDetail = EngineeringDetail;
            model.Thumbnail = Thumbnail;

            return model;
        }
    }
}
