/*
 * Models one row of the final parts list. It wraps a Part and its misc part list item, sums its
 * adjustments' quantities into UnitsNeeded, and derives packages to order, unit price, totals,
 * weight and part numbers from them. Setters for Part, StockLength, UnitsNeeded, Multiplier and
 * PackagePrice raise notifications for the computed properties that depend on them, since those
 * have no backing fields. Adding, removing or resetting adjustments ends in RefreshUnitsNeeded,
 * which also sets State. A FluentValidation validator for the misc part edit form sits alongside.
 */
using FluentValidation;
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.Core.Processing;
using FendeVio.Models;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class FinalPartViewModel : ValidatableBindableBase
    {
        /// <summary>
        /// Fixed at construction; it selects how ComputeFullPartNumber builds the number.
        /// </summary>
        private readonly PartSuffixStyle _partSuffixStyle;
        private Part _part;
        private ExpandedMiscPartListItem _miscPartListItem;
        public Part Part
        {
            get { return _part; }
            set
            {
                // While no part is held, the value is stored without notifications; replacing an
                // existing part resets both cached part numbers so they are recomputed on the next
                // read.
                if (_part == null) _part = value;
                else
                {
                    _part = value;
                    _fullPartNumber = null;
                    _altFinishPartNumber = null;
                    RaisePropertyChanged(nameof(this.PartNumber));
                    RaisePropertyChanged(nameof(this.Description));
                    RaisePropertyChanged(nameof(this.PartTypeName));
                    RaisePropertyChanged(nameof(this.UnitsPerPackage));
                    RaisePropertyChanged(nameof(this.PackagesToOrder));
                    RaisePropertyChanged(nameof(this.Multiplier));
                    RaisePropertyChanged(nameof(this.PackagePrice));
                    RaisePropertyChanged(nameof(this.Weight));
                    // FullPartNumber and AltFinishPartNumber are cached on first read; their caches
                    // are cleared above, so the grid rereads freshly computed text.
                    RaisePropertyChanged(nameof(this.FullPartNumber));
                    RaisePropertyChanged(nameof(this.AltFinishPartNumber));
                }
            }
        }

        public ExpandedMiscPartListItem MiscPartListItem
        {
            get => _miscPartListItem;
            private set
            {
                _miscPartListItem = value;
                RaisePropertyChanged(nameof(Adjustments));
                RaisePropertyChanged(nameof(FinishName));
            }
        }


        /// <summary>
        /// MiscPartListItem is non-null from the constructor, so only a missing Finish yields null.
        /// </summary>
        public string FinishId => MiscPartListItem.Finish?.Id;
        public ObservableCollection<FinalPartAdjustment> Adjustments { get; set; }

        /// <summary>
        /// Reads and writes Part.Length directly, so edits change the Part object itself. The
        /// setter notifies, runs ValidateProperty against the Range, and then refreshes packages,
        /// total weight and total.
        /// </summary>
        [Range(0d, 360000d)]
        public float StockLength
        {
            get { return Part.Length; }
            set
            {
                Part.Length = value;
                RaisePropertyChanged(nameof(this.StockLength));
                ValidateProperty(nameof(this.StockLength), value);
                RaisePropertyChanged(nameof(this.PackagesToOrder));
                RaisePropertyChanged(nameof(this.TotalWeight));
                RaisePropertyChanged(nameof(this.Total));
            }
        }


        private int _unitsNeeded;
        public int UnitsNeeded
        {
            get => _unitsNeeded;
            set
            {
                // Dependents are notified only when the value actually changes.
                if (SetProperty(ref _unitsNeeded, value))
                {
                    RaisePropertyChanged(nameof(this.QuantityInFeet));
                    RaisePropertyChanged(nameof(this.PackagesToOrder));
                    RaisePropertyChanged(nameof(this.Total));
                    RaisePropertyChanged(nameof(this.TotalByUnits));
                }
            }
        }

        /// <summary>
        /// Rounds UnitsNeeded / 12 to a whole number with Math.Round's default to-even rule: 30
        /// gives 2.5, shown as 2, and 42 gives 3.5, shown as 4. The setter ignores a value equal to
        /// the current rounded figure, so entering 2 while UnitsNeeded is 30 keeps 30, and entering
        /// 3 sets 36.
        /// </summary>
        public double QuantityInFeet
        {
            get { return (int)Math.Round(UnitsNeeded / 12d); }
            set
            {
                var currentValue = (int)Math.Round(UnitsNeeded / 12d);
                if (value == currentValue) return;
                UnitsNeeded = (int)Math.Round(value * 12);
            }
        }

        public float Weight => Part.Weight;

        /// <summary>
        /// Weight per package times packages to order, or 0 when there is no part.
        /// </summary>
        public float TotalWeight
        {
            get
            {
                if (Part == null) return 0;
                return Weight * PackagesToOrder;
            }
        }

        public string PartNumber => Part?.PartNumber;
        private string _fullPartNumber;
        /// <summary>
        /// Cached on first read and reset when Part changes, but not when the finish changes.
        /// </summary>
        public string FullPartNumber => _fullPartNumber ?? (_fullPartNumber = ComputeFullPartNumber());
        private string _altFinishPartNumber;
        /// <summary>
        /// A null AlternatePartNumber is not cached, so it is read again on each access.
        /// </summary>
        public string AltFinishPartNumber => _altFinishPartNumber ?? (_altFinishPartNumber = GetFinishPartNumber());
        public string PartSuffix => MiscPartListItem.Finish?.PartSuffix;
        public string Description => Part?.Description;
        public string PartTypeName => Part?.Type;
        /// <summary>
        /// With no part, handling defaults to Count and UnitsPerPackage to 1.
        /// </summary>
        public PartHandling Handling => Part?.Handling ?? PartHandling.Count;
        

        [Range(0, 10000)]
        public int UnitsPerPackage => Part?.UnitsPerPackage ?? 1;

        private float _multiplier;
        /// <summary>
        /// Allowed range is 0.001 to 10; Total and TotalByUnits are scaled by it.
        /// </summary>
        [Range(0.001, 10)]
        public float Multiplier
        {
            get { return _multiplier; }
            set
            {
                SetProperty(ref _multiplier, value);
                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(TotalByUnits));
            }
        }

        public string FinishName => MiscPartListItem.Finish?.Name;

        private decimal _packagePrice;
        public decimal PackagePrice
        {
            get
            {
                return _packagePrice;
            }
            set
            {
                SetProperty(ref _packagePrice, value);
                RaisePropertyChanged(nameof(UnitPrice));
                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(TotalByUnits));
            }
        }

        /// <summary>
        /// For Measure handling, the package price is divided by the stock length over 12 and then
        /// by units per package: PackagePrice 24, Length 144 and UnitsPerPackage 2 give 24 / 12 / 2
        /// = 1. Otherwise it is PackagePrice / UnitsPerPackage. Decimal division by zero throws, so
        /// a zero length or zero units per package throws here.
        /// </summary>
        public decimal UnitPrice
        {
            get
            {
                if (Part.Handling == PartHandling.Measure)
                {
                    return ((PackagePrice / ((decimal)Part.Length / 12.0m)) / UnitsPerPackage);
                }
                else
                {
                    return PackagePrice / UnitsPerPackage;
                }
            }
        }

        /// <summary>
        /// Rounds away from zero: ceiling for a non-negative need, floor for a negative one. Count
        /// example: 7 needed at 5 per package gives 1.4, so 2, and -7 gives -2. Measure divides by
        /// stock length first: 300 needed with length 144 and 1 per package gives about 2.08, so 3.
        /// </summary>
        public int PackagesToOrder
        {
            get
            {
                double unitsNeeded;
                if (Part.Handling == PartHandling.Measure)
                {
                    unitsNeeded = UnitsNeeded / (double)Part.Length / UnitsPerPackage;
                    if (UnitsNeeded < 0)
                    {
                        return (int)Math.Floor(unitsNeeded);
                    }
                    else
                    {
                        return (int)Math.Ceiling(unitsNeeded);
                    }
                }
                unitsNeeded = UnitsNeeded / (double)UnitsPerPackage;
                if (UnitsNeeded < 0)
                {
                    return (int)Math.Floor(unitsNeeded);
                }
                else
                {
                    return (int)Math.Ceiling(unitsNeeded);
                }
            }

        }

        /// <summary>
        /// Negative package counts clamp to 0, and the result is truncated, not rounded, to cents:
        /// 10.99 × 3 × 1.1 = 36.267 becomes 36.26.
        /// </summary>
        public decimal Total
        {
            get
            {
                if (Part == null) return 0m;
                return Math.Truncate(100 * PackagePrice * Math.Max(0, PackagesToOrder) * (decimal)Multiplier) / 100;
            }
        }

        /// <summary>
        /// Prices from UnitsNeeded rather than whole packages, clamped at 0 and truncated to cents.
        /// Math.Max promotes the int to decimal, so dividing by 12 keeps the fraction: 30 needed
        /// becomes 2.5 before multiplying.
        /// </summary>
        public decimal TotalByUnits
        {
            get
            {
                if (Part == null) return 0m;
                if (Part.Handling == PartHandling.Measure)
                {
                    return Math.Truncate(100 * (Math.Max(0m, UnitsNeeded) / 12) * UnitPrice * (decimal)Multiplier) / 100;
                }
                else
                {
                    return Math.Truncate(100 * (Math.Max(0m, UnitsNeeded)) * UnitPrice * (decimal)Multiplier) / 100;
                }
            }
        }

        /// <summary>
        /// Holds either Generated or Modified, set by RefreshUnitsNeeded and ResetAdjustments.
        /// </summary>
        private string _state;
        public string State
        {
            get => _state;
            private set => SetProperty(ref _state, value);
        }


        /// <summary>
        /// Throws when the item or its Part is null. _part is assigned directly, which skips the
        /// Part setter's notifications. PackagePrice and Multiplier come from the item and its
        /// part, and then the item itself becomes the first adjustment, so Adjustments must be
        /// created before that call.
        /// </summary>
        public FinalPartViewModel(ExpandedMiscPartListItem miscPartListItem, PartSuffixStyle partSuffixStyle)
        {
            _miscPartListItem = miscPartListItem ?? throw new ArgumentNullException(nameof(miscPartListItem));
            _partSuffixStyle = partSuffixStyle;
            _part = miscPartListItem.Part ?? throw new ArgumentNullException(nameof(miscPartListItem.Part));

            Adjustments = new ObservableCollection<FinalPartAdjustment>();
            PackagePrice = miscPartListItem.PackagePrice;
            Multiplier = miscPartListItem.Part.Multiplier;
            AddAdjustment(miscPartListItem);
            RefreshUnitsNeeded();
        }

        public void RefreshUnitsNeeded()
        {
            // Signed sum of all adjustment quantities: 10 and -3 give 7.
            UnitsNeeded = Adjustments?.Sum(a => a.Quantity) ?? 0;
            // Any adjustment added by the user marks the row as Modified; otherwise it is
            // Generated.
            State = Adjustments?.Any(a => a.Source == MiscPartSource.UserAdded) == true ? "Modified" : "Generated";
        }


        public void AddAdjustment(FinalPartAdjustment adjustment)
        {
            // Parent links the adjustment back to this row before it joins the collection.
            adjustment.Parent = this;
            Adjustments.Add(adjustment);
            RefreshUnitsNeeded();
        }
        /// <summary>
        /// The (int) cast drops any fractional part of the item's Quantity, and a null Reason
        /// becomes an empty string.
        /// </summary>
        public FinalPartAdjustment AddAdjustment(ExpandedMiscPartListItem miscPartListItem)
        {
            FinalPartAdjustment adjustment = new FinalPartAdjustment
            {
                Id = miscPartListItem.Id,
                Quantity = (int)miscPartListItem.Quantity,
                Source = miscPartListItem.Source,
                Reason = miscPartListItem.Reason ?? string.Empty,
            };
            AddAdjustment(adjustment);
            return adjustment;

        }

        /// <summary>
        /// Removing an adjustment that is not in the collection changes nothing, but the totals are
        /// still refreshed.
        /// </summary>
        public void RemoveAdjustment(FinalPartAdjustment adjustment)
        {
            Adjustments.Remove(adjustment);
            RefreshUnitsNeeded();
        }


        /// <summary>
        /// Only Optimize-handled parts get the finish suffix. Under ObeFinishAndLength they also
        /// get a length code unless Length is 291: two-digit feet, then inches, so 150 gives 12 and
        /// 6, appended as 126, and 30 gives 02 and 6, appended as 026. A missing finish adds
        /// nothing, since concatenating null yields empty text. Every other case returns
        /// DisplayPartNumber unchanged.
        /// </summary>
        private  string ComputeFullPartNumber()
        {
            if (_partSuffixStyle == PartSuffixStyle.ObeFinishAndLength)
            {
                if (Part.Handling == PartHandling.Optimize)
                {
                    if (Part.Length != 291)
                    {
                        var feet = ((int)Math.Floor(Part.Length / 12d)).ToString("00");
                        var inches = (Part.Length % 12d).ToString("0");
                        return Part.DisplayPartNumber + MiscPartListItem.Finish?.PartSuffix + feet + inches;
                    }
                    return Part.DisplayPartNumber + MiscPartListItem.Finish?.PartSuffix;

                }
               
                return Part.DisplayPartNumber;
            }
            if (_partSuffixStyle == PartSuffixStyle.SazFinishOnlyAfterNumeric)
            {
                if (Part.Handling == PartHandling.Optimize)
                {
                    return Part.DisplayPartNumber + MiscPartListItem.Finish?.PartSuffix;
                }               
                return Part.DisplayPartNumber;
            }            
            return Part.DisplayPartNumber;        
        }

        /// <summary>
        /// Returns the item's alternate number as is; AltFinishPartNumber caches the result.
        /// </summary>
        private  string GetFinishPartNumber()
        {
            return MiscPartListItem.AlternatePartNumber;
        }

        
        internal void ResetAdjustments()
        {
            // Drops every adjustment added by the user and keeps the rest, so the quantity falls
            // back to the generated total.
            Adjustments.RemoveAll(a => a.Source == MiscPartSource.UserAdded);
            State = "Generated";
            RaisePropertyChanged(nameof(State));
            // Recomputes UnitsNeeded from the adjustments that remain; State stays Generated
            // because no user-added entry is left.
            RefreshUnitsNeeded();
        }
    }

    /// <summary>
    /// Validates the misc part edit form rather than this class: quantity above 0, a part and a
    /// finish present, and a reason of at most 50 characters.
    /// </summary>
    public class MiscPartListItemValidator : AbstractValidator<EditMiscPartViewModel>
    {
        public MiscPartListItemValidator()
        {
            RuleFor(x => x.Quantity).GreaterThan(0);
            RuleFor(x => x.Part).NotEmpty().WithMessage("Part Number must be a valid part.");
            RuleFor(x => x.Finish).NotEmpty().WithMessage("A finish must be selected.");
            RuleFor(x => x.Reason).MaximumLength(50);
        }
    }
}
