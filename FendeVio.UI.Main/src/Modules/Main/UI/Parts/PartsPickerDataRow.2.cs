/*
 * Wraps one Part as a row in the parts picker grid. Most properties read and write straight
 * through to Model, then raise a change and revalidate that property with the part validator's
 * default rules. PartFinishes holds the row's finish price cells. ApplyDerivedPrices marks which
 * finishes take their price from another finish and links each cell to this row,
 * RefreshDerivedPrices recomputes those prices, and FinishesPriceToModel writes the typed prices
 * back into Model.Prices. A cell's typed edits reach RefreshDerivedPrices through its Owner, which
 * ApplyDerivedPrices sets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using FluentValidation;
using FluentValidation.Results;
using FendeVio.Models;
using FendeVio.Models.Validators;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartsPickerDataRow : ValidatableObservable
    {
        #region Fields

        private BitmapImage _thumbnailImage;
        private bool _isLoadingThumbnail;
        /// <summary>
        /// Copied from Model.Type at construction; the PartTypeName setter changes only this field,
        /// not Model.Type.
        /// </summary>
        private string _partTypeName;
        private bool _isPinned;

        private PartValidator _validator = new PartValidator();

        #endregion



        #region Properties

        public PartsPickerDataRow(Part part)
        {
            Model = part;
            _partTypeName = part.Type;
        }

        public Part Model { get; set; }

        public FendeVioResourceName Thumbnail => Model.Thumbnail;

        public bool HasImage => Thumbnail != null;

        /// <summary>
        /// Gets or sets the currently selected thumbnail image.
        /// </summary>
        public BitmapImage ThumbnailImage
        {
            get { return _thumbnailImage; }
            set { SetProperty(ref _thumbnailImage, value); }
        }

        /// <summary>
        /// Gets or sets whether the thumbnail is currently being loaded.
        /// </summary>
        public bool IsLoadingThumbnail
        {
            get { return _isLoadingThumbnail; }
            set { SetProperty(ref _isLoadingThumbnail, value); }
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
                RaisePropertyChanged("Description");
                ValidatePropertyAndRaiseErrors("Description");
            }
        }

        public float Multiplier
        {
            get => Model.Multiplier;

            set
            {
                Model.Multiplier = value;
                RaisePropertyChanged("Multiplier");
                ValidatePropertyAndRaiseErrors("Multiplier");
            }
        }
      
        public string? CatalogCode
        {
            get => Model.CatalogCode;

            set
            {
                Model.CatalogCode = value;
                RaisePropertyChanged("CatalogCode");
                ValidatePropertyAndRaiseErrors("CatalogCode");
            }
        }

        public string? CatalogPage
        {
            get => Model.CatalogPage;

            set
            {
                Model.CatalogPage = value;
                RaisePropertyChanged("CatalogPage");
                ValidatePropertyAndRaiseErrors("CatalogPage");
            }
        }

        public string? Notes
        {
            get => Model.Notes;

            set
            {
                Model.Notes = value;
                RaisePropertyChanged("Notes");
                ValidatePropertyAndRaiseErrors("Notes");
            }
        }

        /// <summary>
        /// Reads and writes Model.Length, but its notification and validation use the name
        /// StockLength.
        /// </summary>
        public float StockLength
        {
            get { return Model.Length; }

            set
            {
                Model.Length = value;
                RaisePropertyChanged("StockLength");
                ValidatePropertyAndRaiseErrors("StockLength");
            }
        }

        public string PartTypeName
        {
            get { return _partTypeName; }
            set
            {
                _partTypeName = value;
                RaisePropertyChanged("PartTypeName");
                ValidatePropertyAndRaiseErrors("PartTypeName");
            }
        }

        public string HandlingTypeName
        {
            get { return Model.Handling.ToString(); }
            set
            {
                // Enum.Parse is case-sensitive here and throws on a name that is not a
                // PartHandling member, leaving Model unchanged.
                Model.Handling = (FendeVio.Models.PartHandling) System.Enum.Parse(typeof(FendeVio.Models.PartHandling), value);
                RaisePropertyChanged("HandlingTypeName");
                ValidatePropertyAndRaiseErrors("HandlingTypeName");
            }
        }

        // hack
        public bool IsHandlingTypeMeasure
        {
            get { return Model.Handling == FendeVio.Models.PartHandling.Measure; }

            // The setter ignores its value; it only announces the property again so that bindings
            // re-read it from Model.Handling.
            set
            {
                RaisePropertyChanged("IsHandlingTypeMeasure");
                ValidatePropertyAndRaiseErrors("IsHandlingTypeMeasure");
            }
        }

        public int PackageQuantity
        {
            get => Model.UnitsPerPackage;

            set
            {
                Model.UnitsPerPackage = value;
                RaisePropertyChanged("PackageQuantity");
                ValidatePropertyAndRaiseErrors("PackageQuantity");
            }
        }

        public float Weight
        {
            get => Model.Weight;

            set
            {
                Model.Weight = value;
                RaisePropertyChanged("Weight");
                ValidatePropertyAndRaiseErrors("Weight");
            }
        }

        public bool IsObsolete
        {
            get => Model.IsObsolete;

            set
            {
                Model.IsObsolete = value;
                RaisePropertyChanged("IsObsolete");
                ValidatePropertyAndRaiseErrors("IsObsolete");
            }
        }

        public string? ReplaceWith
        {
            get => Model.ReplaceWith;

            set
            {
                Model.ReplaceWith = value;
                RaisePropertyChanged("ReplaceWith");
                ValidatePropertyAndRaiseErrors("ReplaceWith");
            }
        }

        /// <summary>
        /// Pinning lives only on the row and is not stored in Model.
        /// </summary>
        public bool IsPinned
        {
            get => _isPinned;

            set
            {
                _isPinned = value;
                RaisePropertyChanged("IsPinned");
                ValidatePropertyAndRaiseErrors("IsPinned");
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the finishes that are applicable to this part.
        /// This will be assigned based on the finishes supplied in the data grid.
        /// </summary>
        public List<PartFinishDataRow> PartFinishes { get; set; }

        /// <summary>
        /// Locks finish set prices into the price
        /// </summary>
        public void FinishesPriceToModel()
        {
            if (PartFinishes == null)
            {
                return;
            }

            // Stored prices for derived finishes are captured before Clear, since Clear would
            // otherwise lose them. Derived rows keep these stored entries instead of their
            // displayed values.
            var derivedFinishIds = PartFinishes
                .Where(finish => finish.IsPriceDerived)
                .Select(finish => finish.FinishId)
                .ToHashSet();
            var derivedSourcePrices = Model.Prices
                .Where(price => price.FinishId != null && derivedFinishIds.Contains(price.FinishId))
                .ToList();

            Model.Prices.Clear();

            // Example: finish A typed at 10, finish B derived from A with a stored entry of 12,
            // and finish C with no price give Model.Prices A 10 then B 12, and C is dropped.
            // Entries follow PartFinishes order.
            foreach (var finish in PartFinishes)
            {
                if (finish.IsPriceDerived)
                {
                    Model.Prices.AddRange(derivedSourcePrices.Where(price => price.FinishId == finish.FinishId));
                    continue;
                }

                if (finish.Price.HasValue)
                {
                    Model.Prices.Add(finish.ToModel());
                }
            }

            // Any positive stored price clears the quote-only flag; this method never sets it to
            // true.
            if (Model.HasPositivePrice())
            {
                Model.PriceByQuoteOnly = false;
            }
        }

        public void ApplyDerivedPrices(IReadOnlyList<Finish> finishes)
        {
            if (PartFinishes == null)
            {
                return;
            }

            // Rows and finishes are paired by position, so both lists must be in the same finish
            // order. Extra entries on the longer list are left untouched.
            for (int i = 0; i < PartFinishes.Count && i < finishes.Count; i++)
            {
                var row = PartFinishes[i];
                var finish = finishes[i];
                row.Owner = this;
                row.IsPriceDerived = !string.IsNullOrEmpty(finish.PriceSourceFinishId);
                row.PriceSourceFinishId = finish.PriceSourceFinishId;
                // A missing multiplier means 1, so the source price is copied unchanged.
                row.PriceMultiplier = finish.PriceMultiplier ?? 1;
            }

            RefreshDerivedPrices();
        }

        public void RefreshDerivedPrices()
        {
            if (PartFinishes == null)
            {
                return;
            }

            foreach (var derived in PartFinishes.Where(finish => finish.IsPriceDerived))
            {
                // Only a non-derived row can be a source, so a finish derived from another derived
                // finish gets no price.
                var source = PartFinishes.FirstOrDefault(row => row.FinishId == derived.PriceSourceFinishId && !row.IsPriceDerived);
                decimal? price = source?.Price;
                if (price.HasValue)
                {
                    // Example: a source of 20 with multiplier 1.25 gives 25. A missing or unpriced
                    // source gives null.
                    price *= derived.PriceMultiplier;
                }
                // SetDisplayPrice stops this write from calling back into RefreshDerivedPrices.
                derived.SetDisplayPrice(price);
            }
        }

        protected override ValidationResult ValidateProperty(string propertyName)
        {
            // Validates the whole Model but reports only the rules for the named property, from
            // the default rule set.
            return _validator.Validate(Model, opt =>
            {
                opt.IncludeProperties(propertyName);
            });
        }

        protected override ValidationResult ValidateObject()
        {
            return _validator.Validate(Model);
        }
    }
}
