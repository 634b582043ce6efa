/*
 * Wraps a Part as an editable parts picker row. Most setters write straight to Model, raise a
 * notification and validate just that property against Model with PartValidator. The row also
 * holds the part's finish price rows. ApplyDerivedPrices marks which finishes take their price
 * from another finish and by what multiplier. RefreshDerivedPrices recomputes those prices from
 * their source rows, and FinishesPriceToModel writes the prices back into Model.Prices. A
 * PartFinishDataRow whose own price is edited asks its owner to refresh, so derived prices follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using FendeVio.Modules.Main;
using FendeVio.Models;
using FendeVio.Models.Validators;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartsPickerDataRow : ValidatableObservable
    {
        private PartValidator _validator = new PartValidator();

        public PartsPickerDataRow(Part part)
        {
            Model = part;
            // PartTypeName starts as a copy of Model.Type; its setter only changes this local
            // field and never writes back to Model.
            _partTypeName = part.Type;
        }

        public Part Model { get; set; }

        /// <summary>
        /// These read-only views read Model on every access and raise no notification of their own.
        /// </summary>
        public FendeVioResourceName Thumbnail => Model.Thumbnail;

        public bool HasImage => Model.Thumbnail != null;
        /// <summary>
        /// Thumbnail image and loading state are view-only and are set from outside; they are never
        /// stored on Model.
        /// </summary>
        private BitmapImage _thumbnailImage;
        public BitmapImage ThumbnailImage
        {
            get => _thumbnailImage;
            set => SetProperty(ref _thumbnailImage, value);
        }
        private bool _isLoadingThumbnail;
        public bool IsLoadingThumbnail
        {
            get => _isLoadingThumbnail;
            set => SetProperty(ref _isLoadingThumbnail, value);
        }

        public string Id => Model.Id;
        public string PartNumber => Model.PartNumber;
        public string DisplayPartNumber => Model.DisplayPartNumber;

        public string Description
        {
            get => Model.Description;
            set
            {
                Model.Description = value;
                RaisePropertyChanged(nameof(Description));
                ValidatePropertyAndRaiseErrors(nameof(Description));
            }
        }

        public float Multiplier
        {
            get => Model.Multiplier;
            set
            {
                Model.Multiplier = value;
                RaisePropertyChanged(nameof(Multiplier));
                ValidatePropertyAndRaiseErrors(nameof(Multiplier));
            }
        }

        public string CatalogCode
        {
            get => Model.CatalogCode;
            set
            {
                Model.CatalogCode = value;
                RaisePropertyChanged(nameof(CatalogCode));
                ValidatePropertyAndRaiseErrors(nameof(CatalogCode));
            }
        }

        public string CatalogPage
        {
            get => Model.CatalogPage;
            set
            {
                Model.CatalogPage = value;
                RaisePropertyChanged(nameof(CatalogPage));
                ValidatePropertyAndRaiseErrors(nameof(CatalogPage));
            }
        }

        public string Notes
        {
            get => Model.Notes;
            set
            {
                Model.Notes = value;
                RaisePropertyChanged(nameof(Notes));
                ValidatePropertyAndRaiseErrors(nameof(Notes));
            }
        }

        public float StockLength
        {
            get => Model.Length;
            set
            {
                Model.Length = value;
                RaisePropertyChanged(nameof(StockLength));
                ValidatePropertyAndRaiseErrors(nameof(StockLength));
            }
        }

        private string _partTypeName;
        public string PartTypeName
        {
            get => _partTypeName;
            set
            {
                _partTypeName = value;
                RaisePropertyChanged(nameof(PartTypeName));
                ValidatePropertyAndRaiseErrors(nameof(PartTypeName));
            }
        }

        public List<string> Series
        {
            get => Model.Series;
            set
            {
                Model.Series = value;
                RaisePropertyChanged(nameof(Series));
                RaisePropertyChanged(nameof(SeriesText));
            }
        }

        public string SeriesText
        {
            get => Part.SeriesToText(Model.Series);
            set
            {
                Model.Series = Part.SeriesFromText(value);
                RaisePropertyChanged(nameof(SeriesText));
                RaisePropertyChanged(nameof(Series));
            }
        }

        public string HandlingTypeName
        {
            get => Model.Handling.ToString();
            set
            {
                // Enum.Parse is case-sensitive and throws on text that names no PartHandling
                // member; for example, "Measure" parses, but "measure" throws.
                Model.Handling = (PartHandling)Enum.Parse(typeof(PartHandling), value);
                RaisePropertyChanged(nameof(HandlingTypeName));
                ValidatePropertyAndRaiseErrors(nameof(HandlingTypeName));
            }
        }

        public bool IsHandlingTypeMeasure
        {
            get => Model.Handling == PartHandling.Measure;
            set
            {
                // The assigned value is ignored; the setter only re-announces and revalidates the
                // value computed from Model.Handling.
                RaisePropertyChanged(nameof(IsHandlingTypeMeasure));
                ValidatePropertyAndRaiseErrors(nameof(IsHandlingTypeMeasure));
            }
        }

        public int PackageQuantity
        {
            get => Model.UnitsPerPackage;
            set
            {
                Model.UnitsPerPackage = value;
                RaisePropertyChanged(nameof(PackageQuantity));
                ValidatePropertyAndRaiseErrors(nameof(PackageQuantity));
            }
        }

        public float Weight
        {
            get => Model.Weight;
            set
            {
                Model.Weight = value;
                RaisePropertyChanged(nameof(Weight));
                ValidatePropertyAndRaiseErrors(nameof(Weight));
            }
        }

        public bool IsObsolete
        {
            get => Model.IsObsolete;
            set
            {
                Model.IsObsolete = value;
                RaisePropertyChanged(nameof(IsObsolete));
                ValidatePropertyAndRaiseErrors(nameof(IsObsolete));
            }
        }

        public string ReplaceWith
        {
            get => Model.ReplaceWith;
            set
            {
                Model.ReplaceWith = value;
                RaisePropertyChanged(nameof(ReplaceWith));
                ValidatePropertyAndRaiseErrors(nameof(ReplaceWith));
            }
        }

        private bool _isPinned;
        public bool IsPinned
        {
            get => _isPinned;
            set
            {
                // Pinning is row state only and is not stored on Model.
                _isPinned = value;
                RaisePropertyChanged(nameof(IsPinned));
                ValidatePropertyAndRaiseErrors(nameof(IsPinned));
            }
        }

        #region Finish Prices
        public List<PartFinishDataRow> PartFinishes { get; set; }

        public void FinishesPriceToModel()
        {
            // Without loaded finish rows, Model.Prices is left exactly as it was.
            if (PartFinishes == null) return;

            var derivedFinishIds = PartFinishes
                .Where(finish => finish.IsPriceDerived)
                .Select(finish => finish.FinishId)
                .ToHashSet();

            // Prices for derived finishes are taken from the model's current list before it is
            // cleared. Derived finishes therefore keep their stored entries, not the computed
            // display price.
            var derivedPrices = Model.Prices
                .Where(price => price.FinishId != null && derivedFinishIds.Contains(price.FinishId))
                .ToList();

            // Prices are rebuilt in PartFinishes order. For example, with rows A priced at 10, B
            // derived from A and C without a price, Prices becomes A's new entry of 10 followed by
            // B's previously stored entries; C adds nothing.
            Model.Prices.Clear();
            foreach (var finish in PartFinishes)
            {
                if (finish.IsPriceDerived)
                {
                    Model.Prices.AddRange(derivedPrices.Where(price => price.FinishId == finish.FinishId));
                    continue;
                }

                if (finish.Price.HasValue)
                    Model.Prices.Add(finish.ToModel());
            }

            // The quote-only flag is cleared once the model reports a positive price; nothing here
            // ever sets it back to true.
            if (Model.HasPositivePrice())
                Model.PriceByQuoteOnly = false;
        }

        public void ApplyDerivedPrices(IReadOnlyList<Finish> finishes)
        {
            if (PartFinishes == null) return;

            // Rows and finishes are paired by index, so both lists must be in the same order.
            // Extra items on the longer side are skipped.
            for (var i = 0; i < PartFinishes.Count && i < finishes.Count; i++)
            {
                var row = PartFinishes[i];
                var finish = finishes[i];
                // Setting Owner lets later price edits on source rows call back into
                // RefreshDerivedPrices.
                row.Owner = this;
                row.IsPriceDerived = !string.IsNullOrEmpty(finish.PriceSourceFinishId);
                row.PriceSourceFinishId = finish.PriceSourceFinishId;
                // A finish without a multiplier derives its price at 1:1.
                row.PriceMultiplier = finish.PriceMultiplier ?? 1m;
            }

            RefreshDerivedPrices();
        }

        public void RefreshDerivedPrices()
        {
            if (PartFinishes == null) return;

            foreach (var derived in PartFinishes)
            {
                if (!derived.IsPriceDerived) continue;

                // The source must be a non-derived row with the matching finish id, so chains of
                // derived finishes are not followed. With no source, the price becomes null.
                var source = PartFinishes.FirstOrDefault(row => row.FinishId == derived.PriceSourceFinishId && !row.IsPriceDerived);
                decimal? price = source?.Price;
                if (price.HasValue)
                    price = price.Value * derived.PriceMultiplier;

                // SetDisplayPrice updates the price without letting the setter start another
                // refresh.
                derived.SetDisplayPrice(price);
            }
        }
        #endregion

        protected override ValidationResult ValidateProperty(string propertyName)
        {
            // Unlike the form view model, this validates Model in place, limited to rules on the
            // given property name, with no rule sets named.
            return _validator.Validate(Model, opt => opt.IncludeProperties(propertyName));
        }

        protected override ValidationResult ValidateObject()
        {
            return _validator.Validate(Model);
        }
    }

    /// <summary>
    /// Holds one finish's price for a part. It notifies bindings when the price changes and lets
    /// its owning row recompute derived prices.
    /// </summary>
    public class PartFinishDataRow : System.ComponentModel.INotifyPropertyChanged
    {
        public PartFinishDataRow(string partId, string finishId)
        {
            PartId = partId;
            FinishId = finishId;
        }

        public PartFinishDataRow(PartFinish pf, string partId)
        {
            // FromModel overwrites FinishId right away; Owner is still unset, so the price loaded
            // there triggers no refresh.
            FinishId = null;
            FromModel(pf);
            PartId = partId;
        }

        public string FinishId { get; set; }
        public string PartId { get; set; }
        public string Id { get; set; }
        public bool IsPriceDerived { get; set; }
        public string PriceSourceFinishId { get; set; }
        public decimal PriceMultiplier { get; set; } = 1m;
        public PartsPickerDataRow Owner { get; set; }

        private decimal? _price;
        public decimal? Price
        {
            get => _price;
            set
            {
                // Assigning an equal value changes nothing and raises no notification or refresh.
                if (_price == value) return;
                _price = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Price)));
                // Only a direct edit to a non-derived row triggers a refresh. Display updates and
                // rows without an Owner do not.
                if (!_settingDisplayPrice && !IsPriceDerived)
                    Owner?.RefreshDerivedPrices();
            }
        }

        private bool _settingDisplayPrice;

        public void SetDisplayPrice(decimal? price)
        {
            // The flag is cleared in finally, so an exception thrown by a PropertyChanged handler
            // cannot leave the row refusing to refresh.
            _settingDisplayPrice = true;
            try
            {
                Price = price;
            }
            finally
            {
                _settingDisplayPrice = false;
            }
        }
        public string PartNumber { get; set; }

        /// <summary>
        /// Only FinishId, Price and PartNumber go into the model; Id, PartId and the derivation
        /// settings stay on the row.
        /// </summary>
        public PartFinish ToModel()
        {
            PartFinish pf = new PartFinish(FinishId)
            {
                Price = Price,
                PartNumber = PartNumber
            };

            return pf;
        }

        public void FromModel(PartFinish pf)
        {
            // A null finish id becomes an empty string, so ToModel never passes null to the
            // PartFinish constructor.
            FinishId = pf.FinishId ?? string.Empty;
            Price = pf.Price;
            PartNumber = pf.PartNumber;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
