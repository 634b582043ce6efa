/*
 * Wraps one DoorFrame model as an editable row in a picker list. Most properties read and write
 * the model directly. The private SetProperty overload writes through a setter delegate, raises
 * change notification and then runs the ValidatableBindableBase validation against annotations
 * such as Required on Description and Range on Width and Height. IsPinned, HandingConvention and
 * the two transom flags live only on the row; the transom flags are derived from FrameType.
 * HandingAcronym and ActiveLeafDescription are computed on each read, so the Hand, Swing,
 * ActiveLeaf and HandingConvention setters raise notification for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    /// <summary>
    /// Editable picker-list row that writes straight through to the wrapped DoorFrame model and
    /// validates each change.
    /// </summary>
    public sealed class DoorFramePickerRow : ValidatableBindableBase
    {
        public DoorFramePickerRow(DoorFrame doorFrame)
        {
            // This is the only null guard; every property below dereferences Model without a
            // check.
            this.Model = doorFrame ?? throw new ArgumentNullException(nameof(doorFrame));
            // Tuboflex and FourCornerTuboflex always have a transom, and only FourCornerTuboflex
            // has a transom header. The FrameType setter keeps the same rule.
            if (FrameType == DoorFrameType.Tuboflex || FrameType == DoorFrameType.FourCornerTuboflex)
                HasTransom = true;

            // The constructor only ever sets the flags to true, so other frame types keep the
            // false field defaults. For example, a Tuboflex frame gives HasTransom true and
            // HasTransomHeader false.
            if (FrameType == DoorFrameType.FourCornerTuboflex)
                HasTransomHeader = true;
        }

        /// <summary>
        /// Edits through this row mutate the caller's DoorFrame instance itself, because every
        /// setter writes straight into it.
        /// </summary>
        public DoorFrame Model { get; }

        /// <summary>
        /// Rows with no dataset id are the predefined ones.
        /// </summary>
        public bool IsPredefined => this.Model.DatasetId == null;
        
        private bool _isPinned;
        /// <summary>
        /// Row-only state that is never written to the model. Unlike the SetProperty overload, it
        /// notifies and validates even when the value is unchanged.
        /// </summary>
        public bool IsPinned
        {
            get => _isPinned;
            set
            {
                _isPinned = value;
                this.RaisePropertyChanged(nameof(IsPinned));
                ValidateProperty(nameof(IsPinned), value);
            }
        }

        public string Id => this.Model.Id;

        [Required]
        public string Description
        {
            get => this.Model.Description;
            // Because of Required, validation flags a null, empty or whitespace-only description
            // after each change.
            set => SetProperty(this.Model.Description, value, x => this.Model.Description = x);
        }

        public double GlassBiteTop
        {
            get => this.Model.GlassBiteTop;
            set => SetProperty(this.Model.GlassBiteTop, value, x => this.Model.GlassBiteTop = x);
        }

        public double GlassBiteBottom
        {
            get => this.Model.GlassBiteBottom;
            set => SetProperty(this.Model.GlassBiteBottom, value, x => this.Model.GlassBiteBottom = x);
        }
        
        public double GlassBiteLeft
        {
            get => this.Model.GlassBiteLeft;
            set => SetProperty(this.Model.GlassBiteLeft, value, x => this.Model.GlassBiteLeft = x);
        }

        public double GlassBiteRight
        {
            get => this.Model.GlassBiteRight;
            set => SetProperty(this.Model.GlassBiteRight, value, x => this.Model.GlassBiteRight = x);
        }

        public string TransomGlassPosition
        {
            get => this.Model.TransomGlassPosition;
            set => SetProperty(this.Model.TransomGlassPosition, value, x => this.Model.TransomGlassPosition = x);
        }

        public string TransomStopIdLeft
        {
            get => this.Model.TransomStopIdLeft;
            set => SetProperty(this.Model.TransomStopIdLeft, value, x => this.Model.TransomStopIdLeft = x);
        }

        public string TransomStopIdTop
        {
            get => this.Model.TransomStopIdTop;
            set => SetProperty(this.Model.TransomStopIdTop, value, x => this.Model.TransomStopIdTop = x);
        }

        public string TransomStopIdRight
        {
            get => this.Model.TransomStopIdRight;
            set => SetProperty(this.Model.TransomStopIdRight, value, x => this.Model.TransomStopIdRight = x);
        }

        public string TransomStopIdBottom
        {
            get => this.Model.TransomStopIdBottom;
            set => SetProperty(this.Model.TransomStopIdBottom, value, x => this.Model.TransomStopIdBottom = x);
        }

        public string SideLiteStopId
        {
            get => this.Model.SideLiteStopId;
            set => SetProperty(this.Model.SideLiteStopId, value, x => this.Model.SideLiteStopId = x);
        }

        public DoorFrameType FrameType
        {
            get => this.Model.FrameType;
            set
            {
                // The model is written first so that the FrameType reads below see the new value.
                this.Model.FrameType = value;
                // Both transom flags are recomputed on every change. No change notification is
                // raised for FrameType itself.
                this.HasTransomHeader = this.FrameType == DoorFrameType.FourCornerTuboflex;
                if (this.FrameType == DoorFrameType.Tuboflex || this.FrameType == DoorFrameType.FourCornerTuboflex)
                    this.HasTransom = true;
                else
                    this.HasTransom = false;
            }
        }

        public Hand Hand
        {
            get => this.Model.Hand;
            // Written without validation; HandingAcronym and ActiveLeafDescription are notified too.
            set
            {
                Model.Hand = value;
                RaisePropertyChanged(nameof(Hand));
                RaisePropertyChanged(nameof(HandingAcronym));
                RaisePropertyChanged(nameof(ActiveLeafDescription));
            }
        }

        public Swing Swing
        {
            get => this.Model.Swing;
            set
            {
                Model.Swing = value;
                RaisePropertyChanged(nameof(Swing));
                RaisePropertyChanged(nameof(HandingAcronym));
            }
        }

        public ActiveLeaf ActiveLeaf
        {
            get => this.Model.ActiveLeaf;
            set
            {
                Model.ActiveLeaf = value;
                RaisePropertyChanged(nameof(ActiveLeaf));
                RaisePropertyChanged(nameof(HandingAcronym));
                RaisePropertyChanged(nameof(ActiveLeafDescription));
            }
        }

        private HandingConvention _handingConvention;
        /// <summary>
        /// Held on the row rather than the model, and it starts at the enum default. HandingAcronym
        /// is re-notified only when SetProperty reports an actual change.
        /// </summary>
        public HandingConvention HandingConvention
        {
            get => _handingConvention;
            set
            {
                if (SetProperty(ref _handingConvention, value))
                    RaisePropertyChanged(nameof(HandingAcronym));
            }
        }

        /// <summary>
        /// Not cached; it is rebuilt from the model on every read, so it stays current only because
        /// the Hand, Swing, ActiveLeaf and HandingConvention setters raise notification for it.
        /// </summary>
        public string HandingAcronym => DoorHanding.GetAcronym(this.HandingConvention, this.Model.Hand, this.Model.Swing, this.Model.ActiveLeaf);

        public string ActiveLeafDescription
        {
            get
            {
                // Empty unless the door is a pair with a chosen active leaf.
                if (Model.Hand != Hand.Pair || Model.ActiveLeaf == ActiveLeaf.None)
                    return string.Empty;

                // For example, a pair with a chosen active leaf returns that leaf's description,
                // while a single door always returns an empty string.
                return Model.ActiveLeaf.GetDescription();
            }
        }

        /// <summary>
        /// Pivot, ClosureType and PanicType write the model with no notification and no validation,
        /// so a bound view is not told when code changes them.
        /// </summary>
        public Pivot Pivot
        {
            get => this.Model.Pivot;
            set => this.Model.Pivot = value;
        }

        public ClosureType ClosureType
        {
            get => this.Model.ClosureType;
            set => this.Model.ClosureType = value;
        }

        public PanicType PanicType
        {
            get => this.Model.PanicType;
            set => this.Model.PanicType = value;
        }

        /// <summary>
        /// double.Epsilon as the lower bound rejects zero and negatives while allowing any positive
        /// size.
        /// </summary>
        [Range(double.Epsilon, double.MaxValue)]
        public double Width
        {
            get => this.Model.Width;
            set => SetProperty(this.Model.Width, value, x => this.Model.Width = x);
        }

        [Range(double.Epsilon, double.MaxValue)]
        public double Height
        {
            get => this.Model.Height;
            set => SetProperty(this.Model.Height, value, x => this.Model.Height = x);
        }

        /// <summary>
        /// It has no Range attribute, so zero or negative values pass validation, unlike Width and
        /// Height.
        /// </summary>
        public double DefaultProfile
        {
            get => this.Model.DefaultProfile;
            set => SetProperty(this.Model.DefaultProfile, value, x => this.Model.DefaultProfile = x);
        }

        public string Notes
        {
            get => this.Model.Notes;
            set
            {
                // Notifies and validates even if the new text equals the old one.
                this.Model.Notes = value;
                this.RaisePropertyChanged(nameof(Notes));
                ValidateProperty(nameof(Notes), value);
            }
        }

        public FillerAlongBulkheadSettings FillerAlongBulkheadSetting
        {
            get => this.Model.FillerAlongBulkheadSetting;
            set
            {
                this.Model.FillerAlongBulkheadSetting = value;
                this.RaisePropertyChanged(nameof(FillerAlongBulkheadSetting));
                ValidateProperty(nameof(FillerAlongBulkheadSetting), value);
            }
        }

        /// <summary>
        /// Link follows the same write, notify and validate pattern, with no equality check.
        /// </summary>
        public string Link
        {
            get => this.Model.Link;
            set
            {
                this.Model.Link = value;
                this.RaisePropertyChanged(nameof(Link));
                ValidateProperty(nameof(Link), value);
            }
        }

        private bool _hasTransom;
        /// <summary>
        /// Not stored on the model. Any value set here is overwritten the next time FrameType is
        /// assigned.
        /// </summary>
        public bool HasTransom
        {
            get => _hasTransom;
            set => SetProperty(ref _hasTransom, value);
        }

        private bool _hasTransomHeader;
        public bool HasTransomHeader
        {
            get => _hasTransomHeader;
            set => SetProperty(ref _hasTransomHeader, value);
        }

        /// <summary>
        /// Skips equal values, so an unchanged edit raises no notification and runs no validation.
        /// Otherwise it writes the model, then notifies, then validates.
        /// </summary>
        private void SetProperty<T>(T oldValue, T newValue, Action<T> set, [CallerMemberName] string propertyName = null)
        {
            // With doubles, setting Width from 36 to 36 is a no-op. Because EqualityComparer uses
            // Equals, NaN also equals NaN, so a repeated NaN is skipped as well.
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
                return;

            set(newValue);
            RaisePropertyChanged(propertyName);
            // Validation receives the incoming value directly rather than reading the property
            // back.
            ValidateProperty(propertyName, newValue);
        }

        public DateTime? LastModified => this.Model.LastModified;

        /// <summary>
        /// A null timestamp stays null. For a value whose Kind is Unspecified, ToLocalTime treats
        /// it as UTC before converting.
        /// </summary>
        public DateTime? LastModifiedLocal => this.Model.LastModified?.ToLocalTime();

        private string _partNumbersSearchText;

        /// <summary>
        /// Built once from the model's referenced part numbers and cached. Later part changes on
        /// the model are not reflected.
        /// </summary>
        public string PartNumbersSearchText
        {
            get
            {
                // Null marks the value as not yet built. A model with no referenced part numbers
                // joins to an empty string, which is not null, so that result is cached as well
                // and never rebuilt.
                if (this._partNumbersSearchText == null)
                    this._partNumbersSearchText = string.Join("\n", this.Model.GetReferencedPartNumbers());

                return _partNumbersSearchText;
            }
        }
    }
}
