/*
 * Edits one DoorLeaf model through a WPF-style view model. Simple fields pass straight through to
 * Model with change notification. The model's assemblies, accessory lists and lineal components
 * are copied into view-model collections, split by type. The constructor fills those collections
 * through UpdateWrapperFromModel, and edits stay in them until UpdateModel writes them back into
 * Model. Mid-rail rows are the exception: they are written to Model.MidRails after every row
 * change, and when equal spacing is on, the mid-rail heights are recomputed whenever a
 * height-related value changes. Validation runs DoorLeafValidator against Model with the "default"
 * rule set plus either "Metric" or "Imperial", chosen by the vendor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.Modules.Main.UI.Accessories;
using System.Collections.ObjectModel;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Assemblies;
using System;
using FluentValidation;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.UI.LinealComponents;
using CalvaVex.MVVM.Dialogs;
using System.Windows.Controls;
using FendeVio.UI.Main.UI.DoorLeaves;
using CalvaVex.MVVM.Controls;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
    /// <summary>
    /// ValidatableObservable supplies SetProperty, SetModelProperty and the
    /// ValidateProperty/ValidateObject hooks, which are overridden at the bottom of the class.
    /// </summary>
    public class DoorLeafWrapper : ValidatableObservable
    {

        private bool _isPinned;
        private Vendor _vendor;
        /// <summary>
        /// Guard shared by LeftLeafWidth and RightLeafWidth, so that one setter can update the
        /// other without the second write bouncing back.
        /// </summary>
        private bool _lockLeafWidth;
        private bool _isPairDoorLeaf;
        private HandingConvention _handingConvention;
        /// <summary>
        /// Hand to restore when IsPair is switched off; it never holds Hand.Pair once IsPair has
        /// run, because a Pair value is replaced by Left.
        /// </summary>
        private Hand _lastSingleHand;
        /// <summary>
        /// Active leaf to restore when IsPair is switched back on; a None value is replaced by Left
        /// at that point.
        /// </summary>
        private ActiveLeaf _lastPairActiveLeaf;
        /// <summary>
        /// Non-null only while equal spacing is on and the last layout reported overflow;
        /// HasEquallySpacedOverflow is derived from it.
        /// </summary>
        private string? _equallySpacedOverflowMessage;
        private Prism.Commands.DelegateCommand? _addMidRailCommand;
        private Prism.Commands.DelegateCommand<MidRailRowViewModel>? _removeMidRailCommand;
        /// <summary>
        /// Re-entrancy flag for ApplyEquallySpacedPreview; it is set only for the duration of one
        /// layout pass.
        /// </summary>
        private bool _applyingEquallySpaced;
        /// <summary>
        /// Holds every assembly view model, while the per-type collections below hold the same
        /// instances filtered by AssemblyType; UpdateModelAssemblies rebuilds it from those
        /// per-type collections.
        /// </summary>
        private ObservableCollection<DoorLeafAssemblyViewModel> _assemblies;
        private ObservableCollection<DoorLeafAssemblyViewModel> _glassStopComponents;
        private ObservableCollection<DoorLeafAssemblyViewModel> _bottomRailComponents;
        private ObservableCollection<DoorLeafAssemblyViewModel> _topRailComponents;
        private ObservableCollection<DoorLeafAssemblyViewModel> _hingeStileComponents;
        private ObservableCollection<DoorLeafAssemblyViewModel> _lockStileComponents;
        private ObservableCollection<DoorLeafAssemblyViewModel> _meetingStileComponents;
        private ObservableCollection<DoorLeafAssemblyViewModel> _midRailComponents;
        private AccessoryListViewModel _perEntranceAccessories;
        private AccessoryListViewModel _perDoorLiteAccessories;
        private AccessoryListViewModel _perDoorLeafAccessories;
        private LinealComponentViewModel _glazingGasket;
        private List<AccessoryListViewModel> _accessoryLists;
        private List<LinealComponentViewModel> _linealComponents;
        /// <summary>
        /// Initialised here so MidRails is non-null even before BuildMidRailRows runs from the
        /// constructor.
        /// </summary>
        private ObservableCollection<MidRailRowViewModel> _midRails = new ObservableCollection<MidRailRowViewModel>();

        /// <summary>
        /// Handing memory must be seeded before UpdateWrapperFromModel, because the property
        /// setters it reaches can depend on it.
        /// </summary>
        public DoorLeafWrapper(DoorLeaf row, IEnumerable<Part>? parts, Vendor vendor)
        {
            // A null parts list becomes empty, and an empty lookup is what makes
            // UpdateAssembliesFromModel add default rails and stiles.
            parts ??= new List<Part>();

            Model = row;
            Validator = new DoorLeafValidator();
            _vendor = vendor;

            // Mirrors Model.Hand into the stored pair flag; the Hand and IsPair setters keep it in
            // sync later.
            IsPairDoorLeaf = Model.Hand == Hand.Pair;
            // Example: a model loaded as Pair starts with Left as the single hand, so switching
            // IsPair off yields a Left door.
            _lastSingleHand = Model.Hand == Hand.Pair ? Hand.Left : Model.Hand;
            _lastPairActiveLeaf = Model.ActiveLeaf == ActiveLeaf.None ? ActiveLeaf.Left : Model.ActiveLeaf;

            // ToDictionary throws ArgumentException if two parts share a PartNumber, so the list
            // passed in must have unique part numbers.
            UpdateWrapperFromModel(parts.ToDictionary(p => p.PartNumber, p => p));
        }

        public DoorLeaf Model { get; }

        #region ViewModel Properties

        public string? Id => Model.Id?.ToString();

        /// <summary>
        /// Rows without a DatasetId count as predefined.
        /// </summary>
        public bool IsPredefined => Model.DatasetId is null;

        public bool IsPinned
        {
            get => _isPinned;
            set => SetProperty(ref _isPinned, value);
        }

        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        public DateTime? LastModified => Model.LastModified;

        /// <summary>
        /// Converts the stored timestamp with ToLocalTime for display; null stays null.
        /// </summary>
        public DateTime? LastModifiedLocal => Model.LastModified?.ToLocalTime();

        /// <summary>
        /// SetModelProperty writes through the setter delegate and returns whether the value
        /// changed; the height-related setters below use that result.
        /// </summary>
        public string? Description {
            get => Model.Description;
            set => SetModelProperty(() => Model.Description, x => Model.Description = x, value);
        }

        /// <summary>
        /// Width and side-gap setters do not recompute the mid-rail layout; only the vertical
        /// values (opening height, threshold, top and bottom gap, default profile) do.
        /// </summary>
        public double OpeningWidth {
            get => Model.OpeningWidth;
            set => SetModelProperty(() => Model.OpeningWidth, x => Model.OpeningWidth = x, value);
        }

        public double OpeningHeight {
            get => Model.OpeningHeight;
            set
            {
                // The layout is recomputed only when the height actually changed, so setting the
                // same value twice costs nothing.
                if (SetModelProperty(() => Model.OpeningHeight, x => Model.OpeningHeight = x, value))
                    ApplyEquallySpacedPreview();
            }
        }

        public DoorLeafType LeafType {
            get => Model.LeafType;
            set
            {
                // Early return keeps the visibility properties from being re-raised when the type
                // is unchanged.
                if (Model.LeafType == value)
                    return;

                Model.LeafType = value;
                RaisePropertyChanged(nameof(LeafType));
                RaisePropertyChanged(nameof(LeafTypeName));
                // Each Show* property is derived from Model.UsesStiles/UsesRails/UsesGlass, which
                // follow from LeafType, so all of them are re-raised together.
                RaiseLeafTypeVisibility();
            }
        }

        /// <summary>True for types that use door stiles.</summary>
        public bool ShowStileAssemblies => Model.UsesStiles;

        /// <summary>True for types that use door stiles — same as ShowStileAssemblies.</summary>
        public bool ShowDoorStile => Model.UsesStiles;

        /// <summary>True for pair door leaves with door stiles; meeting stiles are relevant then.</summary>
        public bool ShowMeetingStileAssemblies => IsPairDoorLeaf && Model.UsesStiles;

        /// <summary>True for types that use horizontal rails.</summary>
        public bool ShowRailAssemblies => Model.UsesRails;

        /// <summary>True for types with a glass panel.</summary>
        public bool ShowGlassAssemblies => Model.UsesGlass;

        /// <summary>
        /// Writes straight to Model with no PropertyChanged, as do Hinge, PanicType and ClosureType
        /// below.
        /// </summary>
        public DoorStile DoorStile {
            get => Model.DoorStile;
            set => Model.DoorStile = value;
        }

        /// <summary>
        /// There is no equality check, so every assignment re-raises all handing-dependent
        /// properties.
        /// </summary>
        public Hand Hand {
            get => Model.Hand;
            set
            {
                Model.Hand = value;
                // Keeps the stored pair flag, and through it ShowMeetingStileAssemblies,
                // consistent with the new hand.
                IsPairDoorLeaf = value == Hand.Pair;
                RaiseHandingChanged();
            }
        }

        public Swing Swing {
            get => Model.Swing;
            set
            {
                Model.Swing = value;
                RaiseHandingChanged();
            }
        }

        public Pivot Hinge {
            get => Model.Hinge;
            set => Model.Hinge = value;
        }

        public PanicType PanicType {
            get => Model.PanicType;
            set => Model.PanicType = value;
        }

        public ClosureType ClosureType {
            get => Model.ClosureType;
            set => Model.ClosureType = value;
        }

        /// <summary>
        /// Returns false only when each of the top rail, hinge stile and lock stile collections is
        /// empty or has a first item whose Profile equals DefaultProfile. Example: default 3, top
        /// rail 3, hinge stile 3, lock stile 4 gives true. Bottom rails, meeting stiles and any
        /// item after the first are not checked.
        /// </summary>
        public bool DefaultProfileIsOverriden
        {
            get
            {
                if (!TopRailComponents.Any() || TopRailComponents[0].Profile == DefaultProfile)
                    if (!HingeStileComponents.Any() || HingeStileComponents[0].Profile == DefaultProfile)
                        if (!LockStileComponents.Any() || LockStileComponents[0].Profile == DefaultProfile)
                            return false;
                return true;
            }
        }

        public double DefaultProfile
        {
            get => Model.DefaultProfile;
            set
            {
                // The old value is captured before the write so the change from non-zero to zero
                // can be detected afterwards.
                double oldValue = Model.DefaultProfile;
                bool changed = SetModelProperty(() => Model.DefaultProfile, x => Model.DefaultProfile = x, value);

                // An unchanged value returns here, so no dialog appears and no layout runs.
                if (!changed)
                    return;

                // The dialog appears only on a change from non-zero to zero. For example, 3 to 0
                // shows it, while 0 to 2 and 2 to 5 do not.
                if (value == 0 && oldValue != 0)
                {
                    // Modal: this blocks inside the setter until the user closes the dialog.
                    var choice = ShowZeroProfileDialog();
                    ApplyZeroToDefaultComponents(choice);
                }
                // Raised after any zeroing, because both DefaultProfile and the component profiles
                // feed DefaultProfileIsOverriden.
                RaisePropertyChanged(nameof(DefaultProfileIsOverriden));
                ApplyEquallySpacedPreview();
            }
        }

        public string? Url {
            get => Model.Url;
            set => SetModelProperty(() => Model.Url, x => Model.Url = x, value);
        }

        public string? Notes {
            get => Model.Notes;
            set => SetModelProperty(() => Model.Notes, x => Model.Notes = x, value);
        }

        public double ThresholdHeight {
            get => Model.ThresholdHeight;
            set
            {
                // Threshold height changes re-run the mid-rail layout in the same way as opening
                // height.
                if (SetModelProperty(() => Model.ThresholdHeight, x => Model.ThresholdHeight = x, value))
                    ApplyEquallySpacedPreview();
            }
        }

        public double DefaultGlassBite {
            get => Model.DefaultGlassBite;
            set => SetModelProperty(() => Model.DefaultGlassBite, x => Model.DefaultGlassBite = x, value);
        }

        public double TopGap {
            get => Model.TopGap;
            set
            {
                if (SetModelProperty(() => Model.TopGap, x => Model.TopGap = x, value))
                    ApplyEquallySpacedPreview();
            }
        }

        public double BottomGap {
            get => Model.BottomGap;
            set
            {
                if (SetModelProperty(() => Model.BottomGap, x => Model.BottomGap = x, value))
                    ApplyEquallySpacedPreview();
            }
        }

        public double HingeSideGap {
            get => Model.HingeSideGap;
            set => SetModelProperty(() => Model.HingeSideGap, x => Model.HingeSideGap = x, value);
        }

        public double LatchSideGap {
            get => Model.LatchSideGap;
            set => SetModelProperty(() => Model.LatchSideGap, x => Model.LatchSideGap = x, value);
        }

        public bool IsShowroomDoors {
            get => Model.IsShowroomDoors;
            set => SetModelProperty(() => Model.IsShowroomDoors, x => Model.IsShowroomDoors = x, value);
        }

        public double LeftLeafWidth {
            get => Model.LeftLeafWidth;
            set
            {
                // Example with OpeningWidth 72: setting Left to 40 sets the lock and assigns Right
                // = 32. Right's setter sees the lock, clears it and does not touch Left again. If
                // Left is 72 or more, Right keeps its old value.
                SetModelProperty(() => Model.LeftLeafWidth, x => Model.LeftLeafWidth = x, value);
                // The strict greater-than means a left width equal to or larger than the opening
                // never drives the right width.
                if (!_lockLeafWidth && OpeningWidth > LeftLeafWidth) {
                    _lockLeafWidth = true;
                    RightLeafWidth = OpeningWidth - LeftLeafWidth;
                } else if (_lockLeafWidth) {
                    _lockLeafWidth = false;
                }
            }
        }

        /// <summary>
        /// Mirror of LeftLeafWidth: a right width smaller than the opening sets Left to
        /// OpeningWidth minus Right, with the same one-step lock.
        /// </summary>
        public double RightLeafWidth {
            get => Model.RightLeafWidth;
            set
            {
                SetModelProperty(() => Model.RightLeafWidth, x => Model.RightLeafWidth = x, value);
                if (!_lockLeafWidth && OpeningWidth > RightLeafWidth) {
                    _lockLeafWidth = true;
                    LeftLeafWidth = OpeningWidth - RightLeafWidth;
                } else if (_lockLeafWidth) {
                    _lockLeafWidth = false;
                }
            }
        }

        /// <summary>
        /// A stored flag rather than a value computed from Model.Hand; the Hand, IsPair and
        /// SelectedHanding setters assign it after changing the hand.
        /// </summary>
        public bool IsPairDoorLeaf
        {
            get => _isPairDoorLeaf;
            set {
                // ShowMeetingStileAssemblies depends on this flag, so it is re-raised only on a
                // real change.
                if (SetProperty(ref _isPairDoorLeaf, value))
                    RaisePropertyChanged(nameof(ShowMeetingStileAssemblies));
            }
        }
        /// <summary>
        /// String form of LeafType for binding; Enum.Parse throws ArgumentException for a name that
        /// is not a DoorLeafType member.
        /// </summary>
        public string LeafTypeName {
            get => Model.LeafType.ToString();
            set
            {
                SetModelProperty(
                    () => Model.LeafType.ToString(),
                    x => Model.LeafType = Enum.Parse<DoorLeafType>(value),
                    value);
                RaiseLeafTypeVisibility();
            }
        }

        /// <summary>
        /// The *Name properties below parse the bound string into the matching enum through
        /// SetModelProperty, and throw on names the enum lacks.
        /// </summary>
        public string DoorStileName {
            get => Model.DoorStile.ToString();
            set => SetModelProperty(() => Model.DoorStile.ToString(), x => Model.DoorStile = Enum.Parse<DoorStile>(value), value);
        }

        public string HandName {
            get => Model.Hand.ToString();
            set => SetModelProperty(() => Model.Hand.ToString(), x => Model.Hand = Enum.Parse<Hand>(value), value);
        }

        public string SwingName {
            get => Model.Swing.ToString();
            set => SetModelProperty(() => Model.Swing.ToString(), x => Model.Swing = Enum.Parse<Swing>(value), value);
        }

        public string HingeName {
            get => Model.Hinge.ToString();
            set => SetModelProperty(() => Model.Hinge.ToString(), x => Model.Hinge = Enum.Parse<Pivot>(value), value);
        }

        public string PanicTypeName {
            get => Model.PanicType.ToString();
            set => SetModelProperty(() => Model.PanicType.ToString(), x => Model.PanicType = Enum.Parse<PanicType>(value), value);
        }

        public string ClosureTypeName {
            get => Model.ClosureType.ToString();
            set => SetModelProperty(() => Model.ClosureType.ToString(), x => Model.ClosureType = Enum.Parse<ClosureType>(value), value);
        }

        public ActiveLeaf ActiveLeaf {
            get => Model.ActiveLeaf;
            set
            {
                // Like Hand and Swing, this has no equality check and always re-raises the handing
                // properties.
                Model.ActiveLeaf = value;
                RaiseHandingChanged();
            }
        }

        /// <summary>
        /// Stored only in the wrapper, not in Model. HandingOptions, SelectedHanding and
        /// HandingAcronym all depend on it, so a change re-raises them.
        /// </summary>
        public HandingConvention HandingConvention {
            get => _handingConvention;
            set
            {
                if (SetProperty(ref _handingConvention, value))
                    RaiseHandingChanged();
            }
        }

        /// <summary>True when Hand is Both (pair door leaf).</summary>
        public bool IsPair {
            get => Model.Hand == Hand.Pair;
            set
            {
                // Assigning the current state does nothing, so the remembered hand and active leaf
                // are not overwritten by themselves.
                if (value == (Model.Hand == Hand.Pair))
                    return;
                // Example: a Right door switched to pair remembers Right, becomes Pair, and takes
                // the last pair active leaf (Left the first time).
                if (value) {
                    _lastSingleHand = Model.Hand;
                    Model.Hand = Hand.Pair;
                    Model.ActiveLeaf = _lastPairActiveLeaf == ActiveLeaf.None ? ActiveLeaf.Left : _lastPairActiveLeaf;
                } else {
                    _lastPairActiveLeaf = Model.ActiveLeaf;
                    Model.Hand = _lastSingleHand == Hand.Pair ? Hand.Left : _lastSingleHand;
                    Model.ActiveLeaf = ActiveLeaf.None;
                }
                // Hand and ActiveLeaf were written straight to Model, so the pair flag and their
                // notifications are raised by hand here.
                IsPairDoorLeaf = Model.Hand == Hand.Pair;
                RaisePropertyChanged(nameof(Hand));
                RaisePropertyChanged(nameof(ActiveLeaf));
                RaisePropertyChanged(nameof(IsPair));
                RaiseHandingChanged();
            }
        }

        /// <summary>Handing options for the selected convention and for single or pair leaves.</summary>
        public IReadOnlyList<HandingOption> HandingOptions =>
            DoorHanding.GetOptions(HandingConvention, Model.Hand == Hand.Pair);

        /// <summary>Active leaf options for a pair door leaf.</summary>
        public IReadOnlyList<ActiveLeafOption> ActiveLeafOptions =>
            DoorHanding.GetPairActiveLeafOptions();

        /// <summary>Selected option for the handing dropdown. Set to change Hand and Swing.</summary>
        public HandingOption? SelectedHanding {
            // Resolves the combination of convention, hand, swing and active leaf to an option;
            // the result can be null, which is why the property is nullable.
            get => DoorHanding.Resolve(HandingConvention, Model.Hand, Model.Swing, Model.ActiveLeaf);
            set
            {
                // A null selection is ignored and the model keeps its current handing.
                if (value == null)
                    return;
                Model.Hand = value.Hand;
                Model.Swing = value.Swing;
                // Normalises ActiveLeaf to the chosen hand: a single leaf gets None, and a pair
                // with no active side gets Left, while an existing pair choice is kept.
                if (Model.Hand != Hand.Pair)
                    Model.ActiveLeaf = ActiveLeaf.None;
                else if (Model.ActiveLeaf == ActiveLeaf.None)
                    Model.ActiveLeaf = ActiveLeaf.Left;
                IsPairDoorLeaf = Model.Hand == Hand.Pair;
                RaisePropertyChanged(nameof(Hand));
                RaisePropertyChanged(nameof(Swing));
                RaisePropertyChanged(nameof(ActiveLeaf));
                RaiseHandingChanged();
            }
        }

        /// <summary>Acronym for display (e.g. LHRP).</summary>
        public string HandingAcronym => DoorHanding.GetAcronym(HandingConvention, Model.Hand, Model.Swing, Model.ActiveLeaf);

        /// <summary>
        /// Single place listing every property derived from hand, swing, active leaf or convention;
        /// a new handing-dependent property must be added here to refresh.
        /// </summary>
        private void RaiseHandingChanged()
        {
            RaisePropertyChanged(nameof(HandingOptions));
            RaisePropertyChanged(nameof(SelectedHanding));
            RaisePropertyChanged(nameof(HandingAcronym));
            RaisePropertyChanged(nameof(IsPair));
            RaisePropertyChanged(nameof(ActiveLeaf));
            RaisePropertyChanged(nameof(ShowMeetingStileAssemblies));
        }

        /// <summary>
        /// Every Show* flag is re-raised together, because each one is read from the model's
        /// leaf-type helpers.
        /// </summary>
        private void RaiseLeafTypeVisibility()
        {
            RaisePropertyChanged(nameof(ShowStileAssemblies));
            RaisePropertyChanged(nameof(ShowDoorStile));
            RaisePropertyChanged(nameof(ShowMeetingStileAssemblies));
            RaisePropertyChanged(nameof(ShowRailAssemblies));
            RaisePropertyChanged(nameof(ShowGlassAssemblies));
        }



        /// <summary>
        /// Counts the UI rows, not Model.MidRails; OnMidRailsChanged raises it after adds and
        /// removes.
        /// </summary>
        public bool HasMidRail => MidRails.Count > 0;

        public bool EquallySpacedMidRails
        {
            get => Model.EquallySpacedMidRails;
            set
            {
                // Only a real toggle recomputes the layout. Turning it off clears the overflow
                // message through ApplyEquallySpacedPreview.
                if (!SetModelProperty(() => Model.EquallySpacedMidRails, x => Model.EquallySpacedMidRails = x, value))
                    return;
                ApplyEquallySpacedPreview();
            }
        }

        /// <summary>
        /// Empty and null messages both count as no overflow.
        /// </summary>
        public bool HasEquallySpacedOverflow => !string.IsNullOrEmpty(EquallySpacedOverflowMessage);

        public string? EquallySpacedOverflowMessage
        {
            get => _equallySpacedOverflowMessage;
            private set
            {
                if (SetProperty(ref _equallySpacedOverflowMessage, value))
                    RaisePropertyChanged(nameof(HasEquallySpacedOverflow));
            }
        }

        public ObservableCollection<MidRailRowViewModel> MidRails
        {
            get => _midRails;
            set => SetProperty(ref _midRails, value);
        }

        /// <summary>
        /// Created on first access and cached, so the binding sees the same command instance every
        /// time.
        /// </summary>
        public Prism.Commands.DelegateCommand AddMidRailCommand =>
            _addMidRailCommand ??= new Prism.Commands.DelegateCommand(AddMidRail);

        public Prism.Commands.DelegateCommand<MidRailRowViewModel> RemoveMidRailCommand =>
            _removeMidRailCommand ??= new Prism.Commands.DelegateCommand<MidRailRowViewModel>(RemoveMidRail);

        /// <summary>
        /// Rebuilds the rows from Model.MidRails and assigns MidRails, which sets _midRails as the
        /// attribute promises to the compiler.
        /// </summary>
        [MemberNotNull(nameof(_midRails))]
        private void BuildMidRailRows()
        {
            var rows = new List<MidRailRowViewModel>();
            // A null Model.MidRails is treated as no mid rails and yields an empty collection.
            foreach (var midRail in Model.MidRails ?? new List<MidRail>())
            {
                // Each row is linked to the mid-rail component whose model Id matches the stored
                // AssemblyId. Otherwise it falls back to the first component, and to null when
                // MidRailComponents is empty.
                var assembly = MidRailComponents.FirstOrDefault(c => c.Model.Id == midRail.AssemblyId)
                    ?? MidRailComponents.FirstOrDefault();
                rows.Add(new MidRailRowViewModel(assembly, midRail.Height, OnMidRailRowChanged));
            }

            // Replaces the whole collection instead of editing it, so bindings to MidRails receive
            // a new instance.
            MidRails = new ObservableCollection<MidRailRowViewModel>(rows);
            // Runs after the rows exist, so equally spaced heights overwrite the loaded heights
            // when that option is on.
            ApplyEquallySpacedPreview();
        }

        /// <summary>
        /// Replaces Model.MidRails with a new list built from the rows in order. A row with no
        /// selected assembly stores a null AssemblyId.
        /// </summary>
        private void SyncMidRailsToModel()
        {
            Model.MidRails = MidRails
                .Select(row => new MidRail
                {
                    AssemblyId = row.SelectedAssembly?.Model.Id,
                    Height = row.Height
                })
                .ToList();
        }

        private void AddMidRail()
        {
            // With no mid-rail components, a placeholder is created so the new row has an assembly
            // to select. It goes only into MidRailComponents; UpdateModelAssemblies later copies
            // it into Assemblies and Model.
            if (MidRailComponents.Count == 0)
            {
                var placeholder = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(
                    AssemblyFactory.Create(AssemblyType.MidRail),
                    Vendor.IsMetric,
                    System.Array.Empty<Part>());
                placeholder.Name = "Default Mid Rail";
                // Uses DefaultProfile when positive and 3 otherwise, so a default profile of 0
                // still gives the placeholder a profile of 3.
                placeholder.Profile = DefaultProfile > 0 ? DefaultProfile : 3;
                MidRailComponents.Add(placeholder);
            }

            // New rows start at height 0 with the first mid-rail component; equal spacing, if on,
            // replaces the height right away in OnMidRailsChanged.
            MidRails.Add(new MidRailRowViewModel(
                MidRailComponents.FirstOrDefault(),
                0,
                OnMidRailRowChanged));
            OnMidRailsChanged();
        }

        private void RemoveMidRail(MidRailRowViewModel? row)
        {
            // A null command parameter does nothing.
            if (row is null)
                return;

            MidRails.Remove(row);
            OnMidRailsChanged();
        }

        /// <summary>
        /// Row callback for edits inside a row, so the count-dependent properties are not raised.
        /// </summary>
        private void OnMidRailRowChanged()
        {
            SyncMidRailsToModel();
            ApplyEquallySpacedPreview();
        }

        /// <summary>
        /// Used after adding or removing a row: it also raises HasMidRail and MidRails, because the
        /// count changed.
        /// </summary>
        private void OnMidRailsChanged()
        {
            SyncMidRailsToModel();
            ApplyEquallySpacedPreview();
            RaisePropertyChanged(nameof(HasMidRail));
            RaisePropertyChanged(nameof(MidRails));
        }

        /// <summary>
        /// Recomputes the mid-rail heights from the model when equal spacing is on, and writes them
        /// back to both the rows and Model.MidRails.
        /// </summary>
        private void ApplyEquallySpacedPreview()
        {
            // Callers such as row callbacks and height setters can reach this again while a pass
            // is running; the flag turns those nested calls into no-ops.
            if (_applyingEquallySpaced)
                return;

            // With spacing off, the rows keep their own heights and only the overflow message is
            // cleared.
            if (!Model.EquallySpacedMidRails)
            {
                EquallySpacedOverflowMessage = null;
                return;
            }

            _applyingEquallySpaced = true;
            try
            {
                // Sync UI rows to the model first so the layout calc works on the current midrails.
                SyncMidRailsToModel();

                // The layout works on Model, not on the rows, which is why the sync above must
                // come first.
                var layout = MidRailLayout.Resolve(Model);
                // Stops at the shorter of the drawn list and the row list. Example: with 4 rows
                // and 3 drawn, the fourth row keeps its previous height and HasOverflow carries
                // the message.
                for (int i = 0; i < layout.Drawn.Count && i < MidRails.Count; i++)
                    MidRails[i].SetHeightWithoutNotification(layout.Drawn[i].Height);

                // Second sync, so Model.MidRails holds the computed heights rather than the ones
                // from before the layout.
                SyncMidRailsToModel();
                EquallySpacedOverflowMessage = layout.HasOverflow
                    ? "Not all midrails fit in the glass opening. Extra midrails will not be drawn."
                    : null;
            }
            finally
            {
                // Cleared in finally, so an exception from the layout cannot leave later previews
                // permanently disabled.
                _applyingEquallySpaced = false;
            }
        }

        /// <summary>
        /// The per-type collection setters carry MemberNotNull, so assigning through the property
        /// satisfies the compiler's non-null analysis for the fields.
        /// </summary>
        public ObservableCollection<DoorLeafAssemblyViewModel> Assemblies
        {
            get => _assemblies;
            [MemberNotNull(nameof(_assemblies))]
            set => SetProperty(ref _assemblies, value);
        }

        public ObservableCollection<DoorLeafAssemblyViewModel> GlassStopComponents
        {
            get => _glassStopComponents;
            [MemberNotNull(nameof(_glassStopComponents))]
            set => SetProperty(ref _glassStopComponents, value);
        }

        public ObservableCollection<DoorLeafAssemblyViewModel> BottomRailComponents
        {
            get => _bottomRailComponents;
            [MemberNotNull(nameof(_bottomRailComponents))]
            set => SetProperty(ref _bottomRailComponents, value);
        }

        public ObservableCollection<DoorLeafAssemblyViewModel> TopRailComponents
        {
            get => _topRailComponents;
            [MemberNotNull(nameof(_topRailComponents))]
            set => SetProperty(ref _topRailComponents, value);
        }

        public ObservableCollection<DoorLeafAssemblyViewModel> HingeStileComponents
        {
            get => _hingeStileComponents;
            [MemberNotNull(nameof(_hingeStileComponents))]
            set => SetProperty(ref _hingeStileComponents, value);
        }

        public ObservableCollection<DoorLeafAssemblyViewModel> LockStileComponents
        {
            get => _lockStileComponents;
            [MemberNotNull(nameof(_lockStileComponents))]
            set => SetProperty(ref _lockStileComponents, value);
        }

        public ObservableCollection<DoorLeafAssemblyViewModel> MeetingStileComponents
        {
            get => _meetingStileComponents;
            [MemberNotNull(nameof(_meetingStileComponents))]
            set => SetProperty(ref _meetingStileComponents, value);
        }

        public ObservableCollection<DoorLeafAssemblyViewModel> MidRailComponents
        {
            get => _midRailComponents;
            [MemberNotNull(nameof(_midRailComponents))]
            set => SetProperty(ref _midRailComponents, value);
        }

        internal void AddAssembly(DoorLeafAssemblyViewModel assembly)
        {
            // Order becomes the number of existing assemblies of the same type. Example: two top
            // rails already present give the new top rail Order 2.
            assembly.Order = Assemblies.Where(a => a.Type == assembly.Type).Count();
            Assemblies.Add(assembly);
        }

        public AccessoryListViewModel PerEntranceAccessories
        {
            get => _perEntranceAccessories;
            [MemberNotNull(nameof(_perEntranceAccessories))]
            set => SetProperty(ref _perEntranceAccessories, value);
        }

        public AccessoryListViewModel PerDoorLiteAccessories
        {
            get => _perDoorLiteAccessories;
            [MemberNotNull(nameof(_perDoorLiteAccessories))]
            set => SetProperty(ref _perDoorLiteAccessories, value);
        }

        public AccessoryListViewModel PerDoorLeafAccessories
        {
            get => _perDoorLeafAccessories;
            [MemberNotNull(nameof(_perDoorLeafAccessories))]
            set => SetProperty(ref _perDoorLeafAccessories, value);
        }

        public LinealComponentViewModel GlazingGasketComponent
        {
            get => _glazingGasket;
            [MemberNotNull(nameof(_glazingGasket))]
            set => SetProperty(ref _glazingGasket, value);
        }

        public List<AccessoryListViewModel> AccessoryLists
        {
            get => _accessoryLists;
            [MemberNotNull(nameof(_accessoryLists))]
            set => SetProperty(ref _accessoryLists, value);
        }

        public List<LinealComponentViewModel> LinealComponents
        {
            get => _linealComponents;
            [MemberNotNull(nameof(_linealComponents))]
            set => SetProperty(ref _linealComponents, value);
        }


        [MemberNotNull(nameof(_assemblies))]
        [MemberNotNull(nameof(_glassStopComponents))]
        [MemberNotNull(nameof(_bottomRailComponents))]
        [MemberNotNull(nameof(_topRailComponents))]
        [MemberNotNull(nameof(_hingeStileComponents))]
        [MemberNotNull(nameof(_lockStileComponents))]
        [MemberNotNull(nameof(_meetingStileComponents))]
        [MemberNotNull(nameof(_midRailComponents))]
        [MemberNotNull(nameof(_midRails))]
        [MemberNotNull(nameof(_accessoryLists))]
        [MemberNotNull(nameof(_perDoorLeafAccessories))]
        [MemberNotNull(nameof(_perDoorLiteAccessories))]
        [MemberNotNull(nameof(_perEntranceAccessories))]
        [MemberNotNull(nameof(_linealComponents))]
        [MemberNotNull(nameof(_glazingGasket))]
        public void UpdateWrapperFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Order matters: BuildMidRailRows looks up MidRailComponents, which
            // UpdateAssembliesFromModel creates, so assemblies must be built first.
            UpdateAssembliesFromModel(partsByPartNumber);
            // Rebuilding rows replaces every MidRailRowViewModel, so references to old rows become
            // detached.
            BuildMidRailRows();
            UpdateAccessoriesFromModel(partsByPartNumber);
            UpdateLinealComponentsFromModel(partsByPartNumber);
        }

        [MemberNotNull(nameof(_assemblies))]
        [MemberNotNull(nameof(_glassStopComponents))]
        [MemberNotNull(nameof(_bottomRailComponents))]
        [MemberNotNull(nameof(_topRailComponents))]
        [MemberNotNull(nameof(_hingeStileComponents))]
        [MemberNotNull(nameof(_lockStileComponents))]
        [MemberNotNull(nameof(_meetingStileComponents))]
        [MemberNotNull(nameof(_midRailComponents))]
        private void UpdateAssembliesFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Every model assembly gets a new view model, and the full part list lets the factory
            // resolve parts.
            Assemblies = new ObservableCollection<DoorLeafAssemblyViewModel>(Model.Assemblies
                .Select(a =>
                    (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(
                        a, Vendor.IsMetric, partsByPartNumber.Values)));

            // Attaches Part objects to assembly parts before the type split; the per-type
            // collections share these same instances.
            UpdatePartDetailsOfAssemblyParts(partsByPartNumber);

            GlassStopComponents = new ObservableCollection<DoorLeafAssemblyViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.GlassStop));

            BottomRailComponents = new ObservableCollection<DoorLeafAssemblyViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.BottomRail));
            // Defaults are added only when no parts at all were supplied, and only when the model
            // has no assembly of that type; they go into the per-type collection but not into
            // Assemblies.
            if (BottomRailComponents.Count == 0 && partsByPartNumber.Count == 0)
            {
                var component = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(
                AssemblyFactory.Create(AssemblyType.BottomRail),
                Vendor.IsMetric,
                partsByPartNumber.Values);
                component.Name = "Default Bottom Rail";
                // Default bottom rail profile is 10; the top rail and both stiles below default to
                // 3.
                component.Profile = 10;
                BottomRailComponents.Add(component);
            }

            TopRailComponents = new ObservableCollection<DoorLeafAssemblyViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.TopRail));
            if (TopRailComponents.Count == 0 && partsByPartNumber.Count == 0)
            {
                var component = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(
                AssemblyFactory.Create(AssemblyType.TopRail),
                Vendor.IsMetric,
                partsByPartNumber.Values);
                component.Name = "Default Top Rail";
                component.Profile = 3;
                TopRailComponents.Add(component);
            }

            HingeStileComponents = new ObservableCollection<DoorLeafAssemblyViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.HingeStile));
            if (HingeStileComponents.Count == 0 && partsByPartNumber.Count == 0)
            {
                var component = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(
                AssemblyFactory.Create(AssemblyType.HingeStile),
                Vendor.IsMetric,
                partsByPartNumber.Values);
                component.Name = "Default Hinge Stile";
                component.Profile = 3;
                HingeStileComponents.Add(component);
            }

            LockStileComponents = new ObservableCollection<DoorLeafAssemblyViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.LockStile));
            if (LockStileComponents.Count == 0 && partsByPartNumber.Count == 0)
            {
                var component = (DoorLeafAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorLeafSystem(
                AssemblyFactory.Create(AssemblyType.LockStile),
                Vendor.IsMetric,
                partsByPartNumber.Values);
                component.Name = "Default Lock Stile";
                component.Profile = 3;
                LockStileComponents.Add(component);
            }

            // Meeting stiles and mid rails never get defaults here; AddMidRail creates its own
            // placeholder when needed.
            MeetingStileComponents = new ObservableCollection<DoorLeafAssemblyViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.MeetingStile));

            MidRailComponents = new ObservableCollection<DoorLeafAssemblyViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.MidRail));
        }

        /// <summary>
        /// Only assembly parts whose PartNumber is in the lookup are updated; unknown or null part
        /// numbers keep their current Part.
        /// </summary>
        public void UpdatePartDetailsOfAssemblyParts(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (var assembly in Assemblies)
            {
                foreach (var assemblyPart in assembly.AssemblyParts)
                {
                    if (assemblyPart.PartNumber is not null
                        && partsByPartNumber.TryGetValue(assemblyPart.PartNumber, out Part? part))
                        assemblyPart.Part = part;
                }
            }
        }


        [MemberNotNull(nameof(_accessoryLists))]
        [MemberNotNull(nameof(_perDoorLeafAccessories))]
        [MemberNotNull(nameof(_perDoorLiteAccessories))]
        [MemberNotNull(nameof(_perEntranceAccessories))]
        private void UpdateAccessoriesFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Wraps every model accessory list, but only the first list of each of the three types
            // below is used.
            AccessoryLists = Model.AccessoryLists.Select(al => new AccessoryListViewModel(al)).ToList();

            // A missing type gets a new empty list view model, which is not added to
            // AccessoryLists; UpdateModelAccessories still writes it to the model.
            PerDoorLeafAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerDoorLeaf)
                ?? new AccessoryListViewModel(AccessoryType.PerDoorLeaf);
            UpdateAccessoryComponentSelectedPartRefs(PerDoorLeafAccessories, partsByPartNumber);

            PerDoorLiteAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerDoorLite)
                ?? new AccessoryListViewModel(AccessoryType.PerDoorLite);
            UpdateAccessoryComponentSelectedPartRefs(PerDoorLiteAccessories, partsByPartNumber);

            PerEntranceAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerEntrance)
                ?? new AccessoryListViewModel(AccessoryType.PerEntrance);
            UpdateAccessoryComponentSelectedPartRefs(PerEntranceAccessories, partsByPartNumber);
        }

        private void UpdateAccessoryComponentSelectedPartRefs(AccessoryListViewModel component, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (var accessoryPart in component.AccessoryParts)
            {
                if (accessoryPart.PartNumber is not null)
                {
                    // TryGetValue leaves selectedPart null when the number is missing, so the
                    // check below keeps an existing Part in place.
                    partsByPartNumber.TryGetValue(accessoryPart.PartNumber, out Part? selectedPart);
                    if (selectedPart is not null)
                        accessoryPart.Part = selectedPart;
                }
            }
        }

        [MemberNotNull(nameof(_linealComponents))]
        [MemberNotNull(nameof(_glazingGasket))]
        private void UpdateLinealComponentsFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Fields are assigned directly here, so no PropertyChanged is raised for
            // LinealComponents or GlazingGasketComponent.
            _linealComponents = Model.LinealComponents.Select(lc => new LinealComponentViewModel(lc)).ToList();

            // Uses the first glazing gasket, or a new empty one if the model has none.
            _glazingGasket = LinealComponents.FirstOrDefault(lc => lc.Type == LinealComponentType.GlazingGasket)
                ?? new LinealComponentViewModel(LinealComponentType.GlazingGasket);
            UpdateLinealComponentSelectedPartRefs(GlazingGasketComponent, partsByPartNumber);
        }

        private void UpdateLinealComponentSelectedPartRefs(LinealComponentViewModel linealComponent, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (var linealComponentPart in linealComponent.Parts)
            {
                if (linealComponentPart.PartNumber is not null)
                {
                    partsByPartNumber.TryGetValue(linealComponentPart.PartNumber, out Part? selectedPart);
                    if (selectedPart is not null)
                        linealComponentPart.Part = selectedPart;
                }
            }
        }

        #endregion ViewModel Properties

        #region Update Model

        /// <summary>
        /// Writes all wrapper state back into Model: assemblies, then mid-rail rows, then
        /// accessories, then lineal components.
        /// </summary>
        public void UpdateModel()
        {
            UpdateModelAssemblies();
            SyncMidRailsToModel();
            UpdateModelAccessories();
            UpdateModelLinealComponents();
        }

        private void UpdateModelAssemblies()
        {
            // Assemblies is rebuilt from the per-type collections, so anything added only to
            // Assemblies and not to a type collection is dropped here.
            Assemblies.Clear();

            // Each type is renumbered from 0 in its current order before being appended. Example:
            // three hinge stiles get Order 0, 1, 2. The final order is glass stop, bottom rail,
            // top rail, hinge stile, lock stile, meeting stile, mid rail.
            UpdateOrderPropertiesOfAssembliesInCollection(GlassStopComponents);
            Assemblies.AddRange(GlassStopComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(BottomRailComponents);
            Assemblies.AddRange(BottomRailComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(TopRailComponents);
            Assemblies.AddRange(TopRailComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(HingeStileComponents);
            Assemblies.AddRange(HingeStileComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(LockStileComponents);
            Assemblies.AddRange(LockStileComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(MeetingStileComponents);
            Assemblies.AddRange(MeetingStileComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(MidRailComponents);
            Assemblies.AddRange(MidRailComponents);

            // Each view model writes its edits into its own model before those models are
            // collected.
            foreach (var assembly in Assemblies)
            {
                assembly.UpdateModel();
            }

            // Model.Assemblies is replaced in place with the view models' models, in the order
            // built above.
            Model.Assemblies.Clear();
            Model.Assemblies.AddRange(Assemblies.Select(a => a.Model));
        }

        private void UpdateModelAccessories()
        {
            // After this, Model.AccessoryLists holds exactly three lists, per door leaf, per door
            // lite and per entrance, in that order; any other lists in AccessoryLists are not
            // written back.
            Model.AccessoryLists.Clear();

            PerDoorLeafAccessories.UpdateModel();
            Model.AccessoryLists.Add(PerDoorLeafAccessories.Model);

            PerDoorLiteAccessories.UpdateModel();
            Model.AccessoryLists.Add(PerDoorLiteAccessories.Model);

            PerEntranceAccessories.UpdateModel();
            Model.AccessoryLists.Add(PerEntranceAccessories.Model);
        }

        /// <summary>
        /// Model.LinealComponents ends with only the glazing gasket; other wrapped lineal
        /// components are not written back.
        /// </summary>
        private void UpdateModelLinealComponents()
        {
            Model.LinealComponents.Clear();

            GlazingGasketComponent.UpdateModel();
            Model.LinealComponents.Add(GlazingGasketComponent.Model);
        }

        /// <summary>
        /// Order values follow the position in the given collection, starting at 0.
        /// </summary>
        private void UpdateOrderPropertiesOfAssembliesInCollection(IList<DoorLeafAssemblyViewModel> assemblies)
        {
            for (int i = 0; i < assemblies.Count; i++)
            {
                assemblies[i].Order = i;
            }
        }

        /// <summary>
        /// Replaces one assembly in Model.Assemblies (matched by id) with
        /// newAssembly's model, then rebuilds the UI collections from the updated model.
        /// </summary>
        internal bool ReplaceAssembly(
            DoorLeafAssemblyViewModel assemblyToEdit,
            DoorLeafAssemblyViewModel newAssembly,
            IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Finds the first model assembly whose Id equals the edited view model's Id.
            int replaceIndex = -1;
            for (int i = 0; i < Model.Assemblies.Count; i++)
            {
                if (Model.Assemblies[i].Id == assemblyToEdit.Id)
                {
                    replaceIndex = i;
                    break;
                }
            }
            // Returns false and changes nothing when no model assembly has that Id.
            if (replaceIndex < 0)
                return false;

            Model.Assemblies[replaceIndex] = newAssembly.Model;
            // Row heights and selections are saved first, because the rebuild below replaces both
            // the mid-rail components and the rows.
            SyncMidRailsToModel();
            // Every per-type collection is rebuilt from Model.Assemblies, so view models held
            // before the call are replaced by new instances.
            UpdateAssembliesFromModel(partsByPartNumber);
            // Rows re-link to the new mid-rail components by the AssemblyId saved above.
            BuildMidRailRows();
            return true;
        }

        #endregion Update Model

        #region Validation

        /// <summary>
        /// Set once in the constructor to a DoorLeafValidator; both validation overrides use it.
        /// </summary>
        IValidator<DoorLeaf> Validator
        {
            get;
            set;
        }

        private bool UseMetricValidation => Vendor.IsMetric;

        /// <summary>
        /// Validates only the named property of Model, with the "default" rule set plus "Metric" or
        /// "Imperial" as the vendor's IsMetric flag chooses.
        /// </summary>
        protected override ValidationResult ValidateProperty(string propertyName)
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";
            return Validator.Validate(
                Model,
                x => x.ValidateProperty(propertyName),
                x => x.IncludeRuleSets("default", measurementValidation));
        }

        /// <summary>
        /// Whole-model validation uses the same two rule sets as the per-property check.
        /// </summary>
        protected override ValidationResult ValidateObject()
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";
            return Validator.Validate(
                Model,
                options => options.IncludeRuleSets("default", measurementValidation));
        }

        #endregion Validation

        /// <summary>
        /// Builds a fixed-size, non-resizable themed window hosting ZeroProfileDialog.
        /// </summary>
        private ZeroProfileChoice ShowZeroProfileDialog()
        {
            var window = ThemedDialogWindow.Create(
                title: "Zero Out Door Leaf Component Profiles",
                width: 820,
                height: 520,
                resizeMode: System.Windows.ResizeMode.NoResize);

            var dialogControl = new ZeroProfileDialog(window);
            ThemedDialogWindow.SetDialogContent(window, dialogControl);
            // ShowDialog blocks until the window closes, so Result is read only after the user has
            // chosen.
            window.ShowDialog();

            return dialogControl.Result;
        }

        /// <summary>
        /// Applies the user's choice to the default components after DefaultProfile has become
        /// zero.
        /// </summary>
        private void ApplyZeroToDefaultComponents(ZeroProfileChoice choice)
        {
            switch (choice)
            {
                // Stiles only: hinge, lock and meeting stiles are zeroed, and the rails keep their
                // profiles.
                case ZeroProfileChoice.StilesOnly:
                    ZeroOutDefaultComponentsProfile(HingeStileComponents);
                    ZeroOutDefaultComponentsProfile(LockStileComponents);
                    ZeroOutDefaultComponentsProfile(MeetingStileComponents);
                    break;

                // All sides adds the top and bottom rails; mid rails and glass stops are never
                // zeroed by either choice.
                case ZeroProfileChoice.AllSides:
                    ZeroOutDefaultComponentsProfile(TopRailComponents);
                    ZeroOutDefaultComponentsProfile(BottomRailComponents);
                    ZeroOutDefaultComponentsProfile(HingeStileComponents);
                    ZeroOutDefaultComponentsProfile(LockStileComponents);
                    ZeroOutDefaultComponentsProfile(MeetingStileComponents);
                    break;

                // DoNothing leaves every component profile as it was; DefaultProfile is zero
                // regardless.
                case ZeroProfileChoice.DoNothing:
                    break;
            }
        }

        private void ZeroOutDefaultComponentsProfile(ObservableCollection<DoorLeafAssemblyViewModel> components)
        {
            // Only components flagged IsDefault are zeroed; the matching items are copied to a
            // list before their profiles are set.
            foreach (var component in components.Where(c => c.IsDefault).ToList())
                component.Profile = 0;
        }
    }
}
