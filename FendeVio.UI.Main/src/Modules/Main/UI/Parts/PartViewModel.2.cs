/*
 * Holds an editable copy of a Part for data binding. FromModel copies a Part's values into the
 * properties, and ToModel builds a new Part from them, so edits stay in this object until ToModel
 * is called. The data annotation attributes declare each field's limits. Some setters also raise
 * change notices for dependent properties: Handling for Length and Id for CanEditPartNumber.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartViewModel : Prism.Mvvm.ValidatableBindableBase
    {
        private string _id;
        private string _type;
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

        public PartViewModel()
        {
        }

        /// <summary>
        /// The properties are filled through their setters, so change notices are raised during
        /// construction as well.
        /// </summary>
        public PartViewModel(Part model)
        {
            FromModel(model);
        }

        public string Id
        {
            get { return this._id; }
            // CanEditPartNumber is derived from Id, so its change is raised by hand after every Id
            // assignment.
            set { SetProperty(ref _id, value); RaisePropertyChanged(nameof(this.CanEditPartNumber)); }
        }

        public string Type
        {
            get { return this._type; }
            set { SetProperty(ref _type, value); }
        }

        /// <summary>
        /// The pattern must match the whole value. An empty value passes it and is rejected by
        /// Required instead, which, with AllowEmptyStrings false, also rejects whitespace-only
        /// text.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "A Part Number is required.")]
        [RegularExpression("[0-9A-Za-z-]*", ErrorMessage = "Valid characters are 0-9, Uppercase letters, and -")]
        public string DisplayPartNumber
        {
            get { return this._displayPartNumber; }
            set { SetProperty(ref _displayPartNumber, value); }
        }

        public string PartNumber
        {
            get { return this._partNumber; }
            set { SetProperty(ref _partNumber, value); }
        }

        public bool CanEditPartNumber
        {
            // True only while Id is null; an empty string counts as set.
            get { return this.Id == null; }
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "A Description is required.")]
        public string Description
        {
            get { return this._description; }
            set { SetProperty(ref _description, value); }
        }
        public PartHandling Handling
        {
            get { return this._handling; }
            // The Length getter depends on Handling, so a Handling change also notifies Length.
            set { SetProperty(ref _handling, value); RaisePropertyChanged(nameof(this.Length)); }
        }

        [Range(0d, 120000d)]
        public float Length
        {
            // With Unit handling, Length reads as 0 but the stored value is kept, so switching
            // Handling away from Unit brings the earlier length back. ToModel reads this getter,
            // so a Unit part is saved with a length of 0.
            get { return Handling == PartHandling.Unit ? 0 : this._length; }
            set { SetProperty(ref _length, value); }
        }

        [Range(0d, 9d)]
        public float Multiplier
        {
            get { return this._multiplier; }
            set { SetProperty(ref _multiplier, value); }
        }

        [Range(0d, 10000d)]
        public float Weight
        {
            get { return this._weight; }
            set { SetProperty(ref _weight, value); }
        }

        /// <summary>
        /// Ranges are inclusive, so 0 and 10000 are both accepted here.
        /// </summary>
        [Range(0, 10000)]
        public int UnitsPerPackage
        {
            get { return this._unitsPerPackage; }
            set { SetProperty(ref _unitsPerPackage, value); }
        }

        /// <summary>
        /// MaxLength counts characters and accepts null.
        /// </summary>
        [MaxLength(20)]
        public string CatalogCode
        {
            get { return this._catalogCode; }
            set { SetProperty(ref _catalogCode, value); }
        }

        [MaxLength(20)]
        public string CatalogPage
        {
            get { return this._catalogPage; }
            set { SetProperty(ref _catalogPage, value); }
        }

        [MaxLength(500)]
        public string Notes
        {
            get { return this._notes; }
            set { SetProperty(ref _notes, value); }
        }

        public bool AllowBreaksAnywhere
        {
            get { return this._allowBreaksAnywhere; }
            set { this.SetProperty(ref this._allowBreaksAnywhere, value); }
        }

        public bool DoNotCleanupEnds
        {
            get { return this._doNotCleanupEnds; }
            set { this.SetProperty(ref this._doNotCleanupEnds, value); }
        }

        /// <summary>
        /// These are plain auto-properties with no change notice, so changes made to them from code
        /// are not reported to bindings.
        /// </summary>
        public int? Version { get; set; }
        public IDictionary<string, object> ExData { get; set; }
        public bool IsObsolete { get; set; }
        public bool PriceByQuoteOnly { get; set; }
        public string ReplaceWith { get; set; }
        public string VendorId { get; set; }
        public string DatasetId { get; set; }
        public DateTime? LastModified { get; set; }
        public DateTime? LastModifiedPrices { get; set; }


        /// <summary>
        /// Handling is assigned before Length, but the order does not change the stored length,
        /// because the Length setter writes the field regardless of Handling.
        /// </summary>
        public void FromModel(Part model)
        {
            this.Id = model.Id;
            this.Type = model.Type;
            this.DisplayPartNumber = model.DisplayPartNumber;
            this.PartNumber = model.PartNumber;
            this.Description = model.Description;
            this.Handling = model.Handling;
            this.Length = model.Length;
            this.Multiplier = model.Multiplier;
            this.Weight = model.Weight;
            this.UnitsPerPackage = model.UnitsPerPackage;
            this.CatalogCode = model.CatalogCode;
            this.CatalogPage = model.CatalogPage;
            this.Notes = model.Notes;
            this.AllowBreaksAnywhere = model.AllowBreaksAnywhere;
            this.DoNotCleanupEnds = model.DoNotCleanupEnds;
            this.Version = model.Version;
            // The dictionary reference is assigned, so the view-model and the Part share one
            // dictionary.
            this.ExData = model.ExData;
            this.IsObsolete = model.IsObsolete;
            this.PriceByQuoteOnly = model.PriceByQuoteOnly;
            this.ReplaceWith = model.ReplaceWith;
            this.VendorId = model.VendorId;
            this.DatasetId = model.DatasetId;
            this.LastModified = model.LastModified;
            this.LastModifiedPrices = model.LastModifiedPrices;
        }

        public Part ToModel()
        {
            // Id and VendorId go through the Part constructor; the initializer sets the remaining
            // values.
            return new Part(this.Id, this.VendorId)
            {
                Type = this.Type,
                DisplayPartNumber = this.DisplayPartNumber,
                Description = this.Description,
                Handling = this.Handling,
                Length = this.Length,
                Multiplier = this.Multiplier,
                Weight = this.Weight,
                UnitsPerPackage = this.UnitsPerPackage,
                CatalogCode = this.CatalogCode,
                CatalogPage = this.CatalogPage,
                Notes = this.Notes,
                AllowBreaksAnywhere = this.AllowBreaksAnywhere,
                DoNotCleanupEnds = this.DoNotCleanupEnds,
                Version = this.Version,
                ExData = this.ExData,
                IsObsolete = this.IsObsolete,
                PriceByQuoteOnly = this.PriceByQuoteOnly,
                ReplaceWith = this.ReplaceWith,
                DatasetId = this.DatasetId,
                LastModified = this.LastModified,
                LastModifiedPrices = this.LastModifiedPrices
            };
        }
    }
}
