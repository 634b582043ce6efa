/*
 * An editable form copy of a Part that raises change notifications and validates through
 * PartValidator. FromModel pushes a Part through the property setters. ToModel builds a fresh
 * Part, both for saving and for every validation call. Validation uses the "default" rule set plus
 * "Metric" or "Imperial", fixed at construction. DisplayPartNumber may differ from PartNumber only
 * by non-alphanumeric characters, unless IsCopy is set. Handling and Length notify and revalidate
 * each other, because the Length value shown depends on Handling.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Results;
using FendeVio.Modules.Main;
using FendeVio.Models;
using FendeVio.Models.Validators;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartFormViewModel : ValidatableObservable
    {
        private string _id;
        private string _type;
        private List<string> _series;
        private string _displayPartNumber;
        private string _partNumber;
        private string _description;
        private PartHandling _handling;
        private float _length;
        private float _multiplier;
        private float _weight;
        private int _unitsPerPackage;
        private string _catalogCode;
        private string _catalogPage;
        private string _notes;
        private bool _allowBreaksAnywhere;
        private bool _doNotCleanupEnds;

        #region Common MongoModel Properties
        public string Id
        {
            get => _id;
            set
            {
                SetProperty(ref _id, value);
                // CanEditPartNumber is computed from Id, so bindings must be told it changed too.
                RaisePropertyChanged(nameof(CanEditPartNumber));
            }
        }

        public int? Version { get; set; }
        public IDictionary<string, object> ExData { get; set; }
        #endregion

        #region Part Model Properties
        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public List<string> Series
        {
            get => _series;
            set
            {
                // SeriesText is notified only when the setter reports an actual change.
                if (SetProperty(ref _series, value))
                    RaisePropertyChanged(nameof(SeriesText));
            }
        }

        public string SeriesText
        {
            // The text form is derived from Series on every read; setting it parses the text and
            // goes through the Series setter, which raises both notifications.
            get => Part.SeriesToText(Series);
            set => Series = Part.SeriesFromText(value);
        }

        public bool IsCopy { get; set; }

        public string DisplayPartNumber
        {
            get => _displayPartNumber;
            set
            {
                string text;
                if (value != null)
                {
                    // Every run of characters other than ASCII letters and digits is removed
                    // before comparing. For example, "AB-12 C" becomes "AB12C".
                    var reg = new Regex(@"[^a-zA-Z0-9]+");
                    var input = reg.Replace(value, string.Empty);

                    // The comparison runs before upper-casing and is case-sensitive. With
                    // PartNumber "AB12", the value "AB-12" passes, but "ab-12" reduces to "ab12"
                    // and throws. The check is skipped for copies or while PartNumber is null.
                    if (!IsCopy && PartNumber != null && input != PartNumber) throw new ArgumentException("Only superfluous characters can be added.");

                    // Stored text keeps its separators but is upper-cased using the current
                    // culture.
                    text = value.ToUpper();
                }
                else
                {
                    text = value;
                }
                SetProperty(ref _displayPartNumber, text);
            }
        }

        public string PartNumber
        {
            get => _partNumber;
            set => SetProperty(ref _partNumber, value);
        }

        /// <summary>
        /// A null Id is taken as a part not yet saved, and only such a part allows its number to be
        /// edited.
        /// </summary>
        public bool CanEditPartNumber => Id == null;

        public string Description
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
                // The Length getter depends on Handling, so Length is re-announced and its errors
                // recomputed.
                RaisePropertyChanged(nameof(Length));
                ValidatePropertyAndRaiseErrors(nameof(Length));
            }
        }

        public bool IsObsolete { get; set; }

        public bool PriceByQuoteOnly { get; set; }

        public string ReplaceWith { get; set; }

        public float Length
        {
            // Count parts always report 0, but the stored _length is kept. Switching from Count
            // back to Measure restores the earlier value.
            get => Handling == PartHandling.Count ? 0f : _length;
            set
            {
                SetProperty(ref _length, value);
                // Handling's errors are recomputed after a Length change, mirroring how the
                // Handling setter revalidates Length.
                ValidatePropertyAndRaiseErrors(nameof(PartFormViewModel.Handling));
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

        public string VendorId { get; set; }

        public string DatasetId { get; set; }

        public string CatalogCode
        {
            get => _catalogCode;
            set => SetProperty(ref _catalogCode, value);
        }

        public string CatalogPage
        {
            get => _catalogPage;
            set => SetProperty(ref _catalogPage, value);
        }

        public string Notes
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

        public DateTime? LastModified { get; set; }

        public DateTime? LastModifiedPrices { get; set; }

        public EngineeringDetail EngineeringDetail { get; set; }

        public FendeVioResourceName Thumbnail { get; set; }
        #endregion

        /// <summary>
        /// This is set only by the two-argument constructor; the parameterless one leaves it false,
        /// which selects the "Imperial" rule set.
        /// </summary>
        public bool UseMetricValidation { get; }
        private PartValidator _validator = new PartValidator();

        public PartFormViewModel() { }

        public PartFormViewModel(Part part, bool useMetricValidation)
        {
            UseMetricValidation = useMetricValidation;
            FromModel(part);
        }

        protected override ValidationResult ValidateProperty(string propertyName)
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";
            // Only rules for the named property run, against a fresh ToModel snapshot, so the
            // form's property names must match Part's.
            return FluentValidation.ValidatorExtensions.Validate(_validator, ToModel(), [propertyName], ["default", measurementValidation]);
        }

        protected override ValidationResult ValidateObject()
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";
            // Whole-object validation runs the same two rule sets as single-property validation.
            return _validator.Validate(ToModel(), options => options.IncludeRuleSets("default", measurementValidation));
        }

        public void FromModel(Part model)
        {
            Id = model.Id;
            Type = model.Type;
            // The list is copied so form edits never change the source model's Series.
            Series = model.Series != null ? new List<string>(model.Series) : null;
            RaisePropertyChanged(nameof(SeriesText));
            // PartNumber is cleared first, so the superfluous-character check is skipped on a fresh
            // form and on a later load alike.
            PartNumber = null;
            DisplayPartNumber = model.DisplayPartNumber;
            PartNumber = model.PartNumber;
            Description = model.Description;
            // Setters here can trigger validation on a partly loaded form. Handling is set before
            // Length so that the Length getter already sees the loaded handling.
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
            // The remaining values are plain auto-properties and raise no notifications.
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
            var part = new Part(Id, VendorId)
            {
                Type = Type
            };
            // Series is copied again so the returned Part does not share the form's list.
            part.Series = Series != null ? new List<string>(Series) : null;
            part.DisplayPartNumber = DisplayPartNumber;
            part.Description = Description;
            part.Handling = Handling;
            // This reads through the Length getter, so a Count part is saved with length 0.
            part.Length = Length;
            part.Multiplier = Multiplier;
            part.Weight = Weight;
            part.UnitsPerPackage = UnitsPerPackage;
            part.CatalogCode = CatalogCode;
            part.CatalogPage = CatalogPage;
            part.Notes = Notes;
            part.AllowBreaksAnywhere = AllowBreaksAnywhere;
            part.DoNotCleanupEnds = DoNotCleanupEnds;
            part.Version = Version;
            part.ExData = ExData;
            part.IsObsolete = IsObsolete;
            part.PriceByQuoteOnly = PriceByQuoteOnly;
            part.ReplaceWith = ReplaceWith;
            part.DatasetId = DatasetId;
            part.LastModified = LastModified;
            part.LastModifiedPrices = LastModifiedPrices;
            part.EngineeringDetail = EngineeringDetail;
            part.Thumbnail = Thumbnail;

            return part;
        }
    }
}
