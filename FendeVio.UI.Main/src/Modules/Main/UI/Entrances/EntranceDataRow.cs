/*
 * Wraps an Entrance model as a bindable grid row: most setters write straight through to Model,
 * then raise change notifications and run the base class's ValidateProperty. Values taken from the
 * frame (closure, pivot, swing, size, hand, frame type) fall back to None, -1 or Undefined when no
 * frame is set. Setting DoorFrame or a leaf re-raises the dependent flags so the validity checks
 * and the handing acronym refresh. The handing convention lives on the row itself, not on the
 * model.
 */
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using FendeVio.Models;
using FendeVio.Processing;

namespace FendeVio.Modules.Main.UI.Entrances
{
    public sealed class EntranceDataRow : ValidatableBindableBase
    {
        /// <summary>
        /// Row-only state that feeds HandingAcronym; it starts at the enum's default value until
        /// the HandingConvention setter assigns it.
        /// </summary>
        private Models.HandingConvention _handingConvention;

        /// <param name="model">Backing property -> <seealso cref="FendeVio.Models.Entrance"/></param>
        /// <exception cref="ArgumentNullException"></exception>
        #nullable enable
        public EntranceDataRow(Models.Entrance model)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
        }
        #nullable disable

        /// <summary>
        /// Replacing Model through this setter raises no notifications, so bound views keep showing
        /// values from the old model until something else raises them.
        /// </summary>
        public Models.Entrance Model { get; set; }
        /// <summary>
        /// A row counts as predefined when its model carries no DatasetId.
        /// </summary>
        public bool IsPredefined => Model.DatasetId == null;

        public string Description 
        { 
            get => Model.Description; 
            set
            {
                Model.Description = value;
                RaisePropertyChanged(nameof(Description));
                ValidateProperty(nameof(Description), value);
            }
        }

        /// <summary>
        /// Shows the last six characters of Id, e.g. "ENT-00001234" gives "001234"; an Id shorter
        /// than six characters makes Substring throw ArgumentOutOfRangeException, and a null Id
        /// throws NullReferenceException.
        /// </summary>
        public string DisplayId => Id.ToString().Substring(Id.ToString().Length - 6);
        public string Id 
        { 
            get => Model.Id; 
            set
            {
                Model.Id = value;
                RaisePropertyChanged(nameof(Id));
                ValidateProperty(nameof(Id), value);
            }
        }
        public string DoorFrameDisplayId => DoorFrameId.ToString().Substring(DoorFrameId.ToString().Length - 6);
        [Required]
        public string DoorFrameId
        {
            get => Model.DoorFrameId;
            set
            {
                Model.DoorFrameId = value;
                RaisePropertyChanged(nameof(DoorFrameId));
                ValidateProperty(nameof(DoorFrameId), value);
            }
        }
        /// <summary>
        /// A missing first leaf gives an empty string here.
        /// </summary>
        public string DoorLeafDisplayId1 => DoorLeaf1Id != null
            ? DoorLeaf1Id.ToString().Substring(DoorLeaf1Id.ToString().Length - 6)
            : string.Empty;

        /// <summary>
        /// A missing second leaf gives null here rather than an empty string, because of the
        /// null-conditional call.
        /// </summary>
        public string DoorLeafDisplayId2 => DoorLeaf2Id?.ToString().Substring(DoorLeaf2Id.ToString().Length - 6);
        
        public string DoorLeaf1Id 
        { 
            get => Model.DoorLeaf1Id; 
            set
            {
                Model.DoorLeaf1Id = value;
                RaisePropertyChanged(nameof(DoorLeaf1Id));
                ValidateProperty(nameof(DoorLeaf1Id), value);
            }
        }

        public string DoorLeaf2Id
        {
            get => Model.DoorLeaf2Id;
            set
            {
                Model.DoorLeaf2Id = value;
                RaisePropertyChanged(nameof(DoorLeaf2Id));
                ValidateProperty(nameof(DoorLeaf2Id), value);
            }
        }

        public ClosureType Closure => Model.DoorFrame?.ClosureType ?? ClosureType.None;
        public Pivot Pivot => Model.DoorFrame?.Pivot ?? Pivot.None;
        public Swing Swing => Model.DoorFrame?.Swing ?? Swing.None;
        /// <summary>
        /// -1 stands for "no frame" in both Width and Height, so consumers must not treat it as a
        /// real size.
        /// </summary>
        public double Width => Model.DoorFrame?.Width ?? -1d;
        public double Height => Model.DoorFrame?.Height ?? -1d;
        public Hand Hand => Model.DoorFrame?.Hand ?? Hand.None;

        #region Validation

        /// <summary>
        /// The ternary gives three cases: no frame is invalid (even with no leaf), a frame without
        /// a first leaf is valid, and a frame with a first leaf is valid only when hand, frame
        /// width against leaf OpeningWidth and frame height against leaf OpeningHeight all match
        /// exactly. AllowedValues(true) turns a false result into the validation error. Doubles are
        /// compared with Equals, so 900.0 against 900.0001 counts as a mismatch.
        /// </summary>
        [Required]
        [AllowedValues(true, ErrorMessage = "Door frame and door leaf must have matching values for width, height, and hand")]
        public bool IsValid => Model.DoorFrame is null || Model.DoorLeaf1 is not null
            ? Model.DoorFrame != null
            && Model.DoorLeaf1 != null
            && Model.DoorFrame.Hand == Model.DoorLeaf1.Hand
            && Model.DoorFrame.Width.Equals(Model.DoorLeaf1.OpeningWidth)
            && Model.DoorFrame.Width.Equals(Model.DoorLeaf1.OpeningWidth)
            && Model.DoorFrame.Height.Equals(Model.DoorLeaf1.OpeningHeight)
            : true;

        /// <summary>
        /// Each of these three flags is false unless both frame and first leaf exist, so a row
        /// without a leaf never highlights a single field.
        /// </summary>
        public bool IsHandInvalid => Model.DoorFrame != null && Model.DoorLeaf1 is not null
            && Model.DoorFrame.Hand != Model.DoorLeaf1.Hand;

        public bool IsWidthInvalid => Model.DoorFrame != null && Model.DoorLeaf1 is not null
            && !Model.DoorFrame.Width.Equals(Model.DoorLeaf1.OpeningWidth);

        public bool IsHeightInvalid => Model.DoorFrame != null && Model.DoorLeaf1 is not null
            && !Model.DoorFrame.Height.Equals(Model.DoorLeaf1.OpeningHeight);

        #endregion

        /// <summary>
        /// Maps the frame type to its Description attribute text through GetEnumDescription.
        /// </summary>
        public string FrameType => GetEnumDescription(Model.DoorFrame?.FrameType ?? DoorFrameType.Undefined);

        /// <summary>
        /// Every value derived from the frame has to be re-raised here or the grid shows stale
        /// values. Hand, Swing, Width and Height are raised as well.
        /// </summary>
        public DoorFrame DoorFrame
        { 
            get => Model.DoorFrame; 
            set
            {
                Model.DoorFrame = value;
                RaisePropertyChanged(nameof(DoorFrame));
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(IsHandInvalid));
                RaisePropertyChanged(nameof(IsWidthInvalid));
                RaisePropertyChanged(nameof(IsHeightInvalid));
                RaisePropertyChanged(nameof(FrameType));
                RaisePropertyChanged(nameof(HandingAcronym));
                RaisePropertyChanged(nameof(Hand));
                RaisePropertyChanged(nameof(Swing));
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(Closure));
                RaisePropertyChanged(nameof(Pivot));
                RaisePropertyChanged(nameof(HandName));
                ValidateProperty(nameof(DoorFrame), value);
            }
        }

        public DoorLeaf DoorLeaf1
        {
            get => Model.DoorLeaf1;
            set
            {
                Model.DoorLeaf1 = value;
                // The validity flags read DoorLeaf1, so they are raised again here; the
                // frame-derived display values don't depend on the leaf and are not raised.
                RaisePropertyChanged(nameof(DoorLeaf1));
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(IsHandInvalid));
                RaisePropertyChanged(nameof(IsWidthInvalid));
                RaisePropertyChanged(nameof(IsHeightInvalid));
                ValidateProperty(nameof(DoorLeaf1), value);
            }
        }

        public DoorLeaf DoorLeaf2
        {
            get => Model.DoorLeaf2;
            set
            {
                Model.DoorLeaf2 = value;
                RaisePropertyChanged(nameof(DoorLeaf2));
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(IsHandInvalid));
                RaisePropertyChanged(nameof(IsWidthInvalid));
                RaisePropertyChanged(nameof(IsHeightInvalid));
                ValidateProperty(nameof(DoorLeaf2), value);
            }
        }

        /// <summary>
        /// Gives the enum member name, which is "None" when there is no frame.
        /// </summary>
        public string HandName => Hand.ToString();

        public Models.HandingConvention HandingConvention
        {
            get => _handingConvention;
            set
            {
                // HandingAcronym is raised only when SetProperty reports a change, so assigning
                // the same convention triggers no extra refresh.
                if (SetProperty(ref _handingConvention, value))
                {
                    RaisePropertyChanged(nameof(HandingAcronym));
                }
            }
        }
        
        /// <summary>
        /// Combines the row's convention with the frame's hand, swing and active leaf, treating a
        /// missing frame as ActiveLeaf.Both.
        /// </summary>
        public string HandingAcronym => DoorHanding.GetAcronym(HandingConvention, Hand, Swing, Model.DoorFrame?.ActiveLeaf ?? ActiveLeaf.Both);
                                        
        /// <summary>
        /// Looks up the enum member by name through reflection and returns the last Description
        /// attribute found, or "" when it has none; a value with no named member makes GetField
        /// return null and this throws NullReferenceException.
        /// </summary>
        public string GetEnumDescription(Enum enumVal)
        {
            var attributes = (DescriptionAttribute[])enumVal.GetType().GetField(enumVal.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            var description = "";
            for (var i = 0; i < attributes.Length; i++)
                description = attributes[i].Description;
            return description;
        }

        private bool _isPinned;
        public bool IsPinned
        {
            get => _isPinned;
            set
            {
                // Unlike HandingConvention, nothing checks for equality here, so assigning the
                // same value still raises the notification and runs validation again.
                _isPinned = value;
                RaisePropertyChanged(nameof(IsPinned));
                ValidateProperty(nameof(IsPinned), value);
            }
        }

    }

}
