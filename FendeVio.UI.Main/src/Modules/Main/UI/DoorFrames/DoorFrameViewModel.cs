/*
 * Wraps one DoorFrame model for editing: scalar properties read and write the model directly,
 * while handing, transom flags and component collections are view-model state derived from it. The
 * constructor builds the master assembly list from the model's assemblies and splits it by
 * AssemblyType into per-type collections that the grids bind to. UpdateModel reverses that flow,
 * renumbering and concatenating the per-type collections into the model. ReplaceAssembly and
 * AddAssembly edit the master list and the model in place, keeping their positions aligned.
 * Validation runs the FluentValidation DoorFrameValidator against the model with a "default" rule
 * set plus a metric or imperial one.
 */
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    /// <summary>
    /// Editable wrapper around a single DoorFrame; the model is fixed at construction and all
    /// model-backed properties write straight into it.
    /// </summary>
    public sealed class DoorFrameViewModel : ValidatableObservable
    {
        /// <summary>
        /// Optional; every use goes through a null-conditional call, so a view model built without
        /// a logger simply skips reporting fallbacks.
        /// </summary>
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// Backing field for a view-only flag; it is never copied into the model by UpdateModel.
        /// </summary>
        private bool _isPinned;

        #region Filter Properties (Not part of DoorFrame model)
        /// <summary>
        /// View-only pin flag, raised through SetProperty rather than SetModelProperty because
        /// there is no model field behind it.
        /// </summary>
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                SetProperty(ref _isPinned, value);
            }
        }

        #endregion

        /// <summary>
        /// Part numbers in parts must be unique, since ToDictionary throws on a duplicate key;
        /// every later part lookup in this class uses that dictionary.
        /// </summary>
        public DoorFrameViewModel(DoorFrame row, IEnumerable<Part> parts, bool useMetricValidation, IErrorLogger? errorLogger = null)
        {
            Model = row;
            _errorLogger = errorLogger;
            UseMetricValidation = useMetricValidation;
            Validator = new DoorFrameValidator();
            // Seeds the single-hand stash: a frame loaded as a pair has no single hand to
            // remember, so Left is used, and turning IsPair off later restores Left.
            _lastSingleHand = Model.Hand == Hand.Pair ? Hand.Left : Model.Hand;
            // Seeds the pair-leaf stash: a single door loaded with ActiveLeaf None would otherwise
            // restore None on becoming a pair, so Both is used instead.
            _lastPairActiveLeaf = Model.ActiveLeaf == ActiveLeaf.None ? ActiveLeaf.Both : Model.ActiveLeaf;

            // Both transom flags start from the loaded FrameType because the FrameType setter,
            // which normally keeps them in step, does not run during construction.
            if (FrameType == DoorFrameType.FrameWithTransomHeader)
            {
                HasTransom = true;
            }

            if (FrameType == DoorFrameType.FrameWithTransomHeader)
            {
                HasTransomHeader = true;
            }
            // Runs last so the MemberNotNull contract of UpdateViewModelFromModel sets every
            // collection field before the constructor returns.
            UpdateViewModelFromModel(parts.ToDictionary(x => x.PartNumber));
        }

        /// <summary>
        /// The wrapped model; the view model never replaces it, so callers holding this reference
        /// see every edit made here.
        /// </summary>
        public DoorFrame Model { get; }

        /// <summary>
        /// True when this frame comes from the predefined catalog dataset (i.e. it
        /// has no dataset-specific DatasetId assigned).
        /// </summary>
        public bool IsPredefined => Model.DatasetId == null;

        /// <summary>
        /// Identity used by ReplaceAssembly-style lookups elsewhere comes from the model, so it
        /// cannot diverge from what is saved.
        /// </summary>
        public string Id => Model.Id;

        public string Description
        {
            get => Model.Description;
            // SetModelProperty takes a getter and setter on the model so the value lives only in
            // DoorFrame; the same pattern repeats for each scalar property below.
            set => SetModelProperty(() => Model.Description, x => Model.Description = x, value);
        }

        public double GlassBiteTop
        {
            get => Model.GlassBiteTop;
            set => SetModelProperty(() => Model.GlassBiteTop, x => Model.GlassBiteTop = x, value);
        }

        public double GlassBiteBottom
        {
            get => Model.GlassBiteBottom;
            set => SetModelProperty(() => Model.GlassBiteBottom, x => Model.GlassBiteBottom = x, value);
        }

        public double GlassBiteLeft
        {
            get => Model.GlassBiteLeft;
            set => SetModelProperty(() => Model.GlassBiteLeft, x => Model.GlassBiteLeft = x, value);
        }

        public double GlassBiteRight
        {
            get => Model.GlassBiteRight;
            set => SetModelProperty(() => Model.GlassBiteRight, x => Model.GlassBiteRight = x, value);
        }

        public string TransomGlassPosition
        {
            get => Model.TransomGlassPosition;
            set => SetModelProperty(() => Model.TransomGlassPosition, x => Model.TransomGlassPosition = x, value);
        }

        public string TransomStopIdLeft
        {
            get => Model.TransomStopIdLeft;
            set => SetModelProperty(() => Model.TransomStopIdLeft, x => Model.TransomStopIdLeft = x, value);
        }

        public string TransomStopIdTop
        {
            get => Model.TransomStopIdTop;
            set => SetModelProperty(() => Model.TransomStopIdTop, x => Model.TransomStopIdTop = x, value);
        }

        public string TransomStopIdRight
        {
            get => Model.TransomStopIdRight;
            set => SetModelProperty(() => Model.TransomStopIdRight, x => Model.TransomStopIdRight = x, value);
        }

        public string TransomStopIdBottom
        {
            get => Model.TransomStopIdBottom;
            set => SetModelProperty(() => Model.TransomStopIdBottom, x => Model.TransomStopIdBottom = x, value);
        }

        public string SideLiteStopId
        {
            get => Model.SideLiteStopId;
            set => SetModelProperty(() => Model.SideLiteStopId, x => Model.SideLiteStopId = x, value);
        }

        /// <summary>
        /// Nullable caulk widths: null is passed through to the model unchanged rather than coerced
        /// to zero.
        /// </summary>
        public double? CaulkBetweenSubFrameLeft
        {
            get => Model.CaulkBetweenSubFrameLeft;
            set => SetModelProperty(() => Model.CaulkBetweenSubFrameLeft, x => Model.CaulkBetweenSubFrameLeft = x, value);
        }

        public double? CaulkBetweenSubFrameTop
        {
            get => Model.CaulkBetweenSubFrameTop;
            set => SetModelProperty(() => Model.CaulkBetweenSubFrameTop, x => Model.CaulkBetweenSubFrameTop = x, value);
        }


        public double? CaulkBetweenSubFrameRight
        {
            get => Model.CaulkBetweenSubFrameRight;
            set => SetModelProperty(() => Model.CaulkBetweenSubFrameRight, x => Model.CaulkBetweenSubFrameRight = x, value);
        }

        /// <summary>
        /// Setting FrameType also recomputes both transom flags, so switching away from the
        /// transom-header type clears them and switching back sets them again.
        /// </summary>
        public DoorFrameType FrameType
        {
            get => Model.FrameType;
            set
            {
                // The flags are derived from FrameType after the write, so they always reflect the
                // value the model now holds.
                SetModelProperty(() => Model.FrameType, x => Model.FrameType = x, value);

                // Only the Transom (w/ Transom Header) type has a transom header and transom stops.
                HasTransomHeader = FrameType == DoorFrameType.FrameWithTransomHeader;
                if (FrameType == DoorFrameType.FrameWithTransomHeader)
                {
                    HasTransom = true;
                }
                else
                {
                    HasTransom = false;
                }
            }
        }

        /// <summary>
        /// Any change to hand, swing or active leaf can alter the resolved option, the acronym and
        /// the pair state, so each setter ends with RaiseHandingChanged.
        /// </summary>
        public Hand Hand
        {
            get => Model.Hand;
            set
            {
                SetModelProperty(() => Model.Hand, x => Model.Hand = x, value);
                RaiseHandingChanged();
            }
        }

        public Swing Swing
        {
            get => Model.Swing;
            set
            {
                SetModelProperty(() => Model.Swing, x => Model.Swing = x, value);
                RaiseHandingChanged();
            }
        }

        public ActiveLeaf ActiveLeaf
        {
            get => Model.ActiveLeaf;
            set
            {
                SetModelProperty(() => Model.ActiveLeaf, x => Model.ActiveLeaf = x, value);
                RaiseHandingChanged();
            }
        }

        /// <summary>
        /// Handing convention is held only on the view model; it is not written to the model and
        /// only feeds the DoorHanding lookups.
        /// </summary>
        private HandingConvention _handingConvention;
        public HandingConvention HandingConvention
        {
            get => _handingConvention;
            set
            {
                // SetProperty returns false when the value is unchanged, so the derived handing
                // properties are re-raised only on a real change.
                if (SetProperty(ref _handingConvention, value))
                {
                    RaiseHandingChanged();
                }
            }
        }

        // Stashed values for switching between single and pair without losing
        // the other side's previous selection.
        private Hand _lastSingleHand;
        /// <summary>
        /// Stash of the active leaf the pair last had, restored when IsPair is switched back on.
        /// </summary>
        private ActiveLeaf _lastPairActiveLeaf;

        /// <summary>Pair vs single toggle — orthogonal to swing and active leaf.</summary>
        public bool IsPair
        {
            // Derived from the model on every read; there is no separate pair field, so Hand is
            // the single source of truth.
            get => Model.Hand == Hand.Pair;
            set
            {
                // Setting the current state again returns early, which keeps the stashes from
                // being overwritten by a repeated set.
                if (value == (Model.Hand == Hand.Pair)) return;

                if (value)
                {
                    // Example: Hand Left, ActiveLeaf None, IsPair set true: Left is stashed, Hand
                    // becomes Pair and ActiveLeaf takes the stashed leaf, or Both if that is None.
                    _lastSingleHand = Model.Hand;
                    Model.Hand = Hand.Pair;
                    Model.ActiveLeaf = _lastPairActiveLeaf == ActiveLeaf.None ? ActiveLeaf.Both : _lastPairActiveLeaf;
                }
                else
                {
                    // Example going back: the pair's leaf, say Left, is stashed, Hand returns to
                    // the stashed single hand, and ActiveLeaf is cleared to None because single
                    // doors carry no active leaf.
                    _lastPairActiveLeaf = Model.ActiveLeaf;
                    // A stashed Pair cannot be restored as a single hand, so it falls back to
                    // Left.
                    Model.Hand = _lastSingleHand == Hand.Pair ? Hand.Left : _lastSingleHand;
                    Model.ActiveLeaf = ActiveLeaf.None;
                }

                // The model was written directly, bypassing SetModelProperty, so the bound Hand,
                // ActiveLeaf and IsPair properties are raised by hand here.
                RaisePropertyChanged(nameof(Hand));
                RaisePropertyChanged(nameof(ActiveLeaf));
                RaisePropertyChanged(nameof(IsPair));
                RaiseHandingChanged();
            }
        }

        /// <summary>
        /// Recomputed on every read from the convention and the pair state, so a pair sees pair
        /// options and a single door sees single ones.
        /// </summary>
        public IReadOnlyList<HandingOption> HandingOptions =>
            DoorHanding.GetOptions(HandingConvention, Model.Hand == Hand.Pair);

        public IReadOnlyList<ActiveLeafOption> ActiveLeafOptions => DoorHanding.GetPairActiveLeafOptions();

        public HandingOption SelectedHanding
        {
            // The getter resolves an option from the three model values each time, so it stays
            // correct after Hand, Swing or ActiveLeaf change by any route.
            get => DoorHanding.Resolve(HandingConvention, Model.Hand, Model.Swing, Model.ActiveLeaf);
            set
            {
                // A null selection leaves the model unchanged.
                if (value is null) return;

                // Hand and Swing are written directly to the model, so the matching property
                // notifications are raised explicitly below.
                Model.Hand = value.Hand;
                Model.Swing = value.Swing;
                // Keeps the leaf rule consistent: a single door always ends with ActiveLeaf None,
                // and a pair keeps its current leaf unless it was None, in which case Both is set.
                if (Model.Hand != Hand.Pair)
                {
                    Model.ActiveLeaf = ActiveLeaf.None;
                }
                else if (Model.ActiveLeaf == ActiveLeaf.None)
                {
                    Model.ActiveLeaf = ActiveLeaf.Both;
                }
                RaisePropertyChanged(nameof(Hand));
                RaisePropertyChanged(nameof(Swing));
                RaisePropertyChanged(nameof(ActiveLeaf));
                RaiseHandingChanged();
            }
        }

        /// <summary>
        /// Like SelectedHanding, the acronym is derived on every read from the convention and model
        /// values.
        /// </summary>
        public string HandingAcronym => DoorHanding.GetAcronym(HandingConvention, Model.Hand, Model.Swing, Model.ActiveLeaf);

        /// <summary>
        /// Raises every property that depends on hand, swing, leaf or convention; IsPair and
        /// ShowRemovableMullionOptions are included because a Hand change can flip pair state.
        /// </summary>
        private void RaiseHandingChanged()
        {
            RaisePropertyChanged(nameof(HandingOptions));
            RaisePropertyChanged(nameof(SelectedHanding));
            RaisePropertyChanged(nameof(HandingAcronym));
            RaisePropertyChanged(nameof(IsPair));
            RaisePropertyChanged(nameof(ActiveLeaf));
            RaisePropertyChanged(nameof(ShowRemovableMullionOptions));
        }

        public Pivot Pivot
        {
            get => Model.Pivot;
            set => SetModelProperty(() => Model.Pivot, x => Model.Pivot = x, value);
        }

        public PanicType PanicType
        {
            get => Model.PanicType;
            set => SetModelProperty(() => Model.PanicType, x => Model.PanicType = x, value);
        }

        public ClosureType ClosureType
        {
            get => Model.ClosureType;
            set => SetModelProperty(() => Model.ClosureType, x => Model.ClosureType = x, value);
        }



        public double Width
        {
            get => Model.Width;
            set => SetModelProperty(() => Model.Width, x => Model.Width = x, value);
        }

        public double Height
        {
            get => Model.Height;
            set => SetModelProperty(() => Model.Height, x => Model.Height = x, value);
        }

        public double DefaultProfile
        {
            get => Model.DefaultProfile;
            set => SetModelProperty(() => Model.DefaultProfile, x => Model.DefaultProfile = x, value);
        }

        public string Notes
        {
            get => Model.Notes;
            set => SetModelProperty(() => Model.Notes, x => Model.Notes = x, value);
        }

        public FillerAlongBulkheadSettings FillerAlongBulkheadSetting
        {
            get => Model.FillerAlongBulkheadSetting;
            set => SetModelProperty(() => Model.FillerAlongBulkheadSetting, x => Model.FillerAlongBulkheadSetting = x, value);
        }

        public string Link
        {
            get => Model.Link;
            set => SetModelProperty(() => Model.Link, x => Model.Link = x, value);
        }

        /// <summary>
        /// View-only flag, true only when FrameType is FrameWithTransomHeader; set in the
        /// constructor and the FrameType setter.
        /// </summary>
        private bool _hasTransom;
        public bool HasTransom
        {
            get => _hasTransom;
            set => SetProperty(ref _hasTransom, value);
        }

        private bool _hasTransomHeader;
        /// <summary>
        /// View-only flag with the same rule as HasTransom, set from FrameType in the same two
        /// places.
        /// </summary>
        public bool HasTransomHeader
        {
            get => _hasTransomHeader;
            set => SetProperty(ref _hasTransomHeader, value);
        }

        public bool JambsAreClosedBack
        {
            get => Model.JambsAreClosedBack;
            set => SetModelProperty(() => Model.JambsAreClosedBack, x => Model.JambsAreClosedBack = x, value);
        }

        public bool IsRemovableMullionHinge
        {
            get => Model.IsRemovableMullionHinge;
            set => SetModelProperty(() => Model.IsRemovableMullionHinge, x => Model.IsRemovableMullionHinge = x, value);
        }

        public bool HasRemovableMullion
        {
            get => Model.HasRemovableMullion;
            set
            {
                // SetModelProperty reports whether the value changed; the dependent visibility
                // property is raised only then.
                if (SetModelProperty(() => Model.HasRemovableMullion, x => Model.HasRemovableMullion = x, value))
                {
                    // Controls the visibility of the hinge/latch and jamb-size sub-options.
                    RaisePropertyChanged(nameof(ShowRemovableMullionOptions));
                }
            }
        }

        /// <summary>
        /// The removable-mullion hinge/latch and jamb-size options only apply to a
        /// pair — a single door has no pair meeting edge to carry a mullion on.
        /// </summary>
        public bool ShowRemovableMullionOptions => IsPair && HasRemovableMullion;

        /// <summary>
        /// Rebuilds all view-model collections from the model: assemblies first, then accessories.
        /// The MemberNotNull list is the union of what the two helpers guarantee, so after this
        /// call no collection field is null.
        /// </summary>
        [MemberNotNull(nameof(_assemblies))]
        [MemberNotNull(nameof(_rightDoorJambComponents))]
        [MemberNotNull(nameof(_leftDoorJambComponents))]
        [MemberNotNull(nameof(_doorHeaderComponents))]
        [MemberNotNull(nameof(_transomHeaderComponents))]
        [MemberNotNull(nameof(_transomStopComponents))]
        [MemberNotNull(nameof(_leftJambDoorStopComponents))]
        [MemberNotNull(nameof(_rightJambDoorStopComponents))]
        [MemberNotNull(nameof(_headerDoorStopComponents))]
        [MemberNotNull(nameof(_rightDoorJambFillerComponents))]
        [MemberNotNull(nameof(_leftDoorJambFillerComponents))]
        [MemberNotNull(nameof(_doorWallJambFillerComponents))]
        [MemberNotNull(nameof(_thresholdComponents))]
        [MemberNotNull(nameof(_removableMullionComponents))]
        [MemberNotNull(nameof(_accessoryLists))]
        [MemberNotNull(nameof(_perEntranceAccessories))]
        public void UpdateViewModelFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            UpdateAssembliesFromModel(partsByPartNumber);
            UpdateAccessoriesFromModel(partsByPartNumber);
        }

        [MemberNotNull(nameof(_assemblies))]
        [MemberNotNull(nameof(_rightDoorJambComponents))]
        [MemberNotNull(nameof(_leftDoorJambComponents))]
        [MemberNotNull(nameof(_doorHeaderComponents))]
        [MemberNotNull(nameof(_transomHeaderComponents))]
        [MemberNotNull(nameof(_transomStopComponents))]
        [MemberNotNull(nameof(_leftJambDoorStopComponents))]
        [MemberNotNull(nameof(_rightJambDoorStopComponents))]
        [MemberNotNull(nameof(_headerDoorStopComponents))]
        [MemberNotNull(nameof(_rightDoorJambFillerComponents))]
        [MemberNotNull(nameof(_leftDoorJambFillerComponents))]
        [MemberNotNull(nameof(_doorWallJambFillerComponents))]
        [MemberNotNull(nameof(_thresholdComponents))]
        [MemberNotNull(nameof(_removableMullionComponents))]
        private void UpdateAssembliesFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Each model assembly becomes a view model through the factory, which gets every known
            // part; the result is cast to DoorFrameAssemblyViewModel, and the list keeps the
            // model's order, so index i here matches Model.Assemblies[i].
            var assemblies = Model.Assemblies.Select(a => (DoorFrameAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorFrameSystem(a, UseMetricValidation, partsByPartNumber.Values)).ToList();
            // Assigned to the field directly, so no change notification is raised for Assemblies
            // itself; the typed collections below go through their setters and do notify.
            _assemblies = new ObservableCollection<DoorFrameAssemblyViewModel>(assemblies);
            // Must run after _assemblies is set, because it walks Assemblies to attach Part
            // objects to each assembly part.
            UpdatePartDetailsOfAssemblyParts(partsByPartNumber);

            // Profile-bearing types are filtered by AssemblyType and then by OfType, so an entry
            // of that type that is not a DoorFrameComponentWithProfileViewModel stays in the
            // master list but not in its grid collection.
            var leftDoorJambComponents = Assemblies.Where(fs => fs.Type == AssemblyType.LeftDoorJamb).ToList();
            if (leftDoorJambComponents.Count > 0)
            {
                LeftDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(leftDoorJambComponents.OfType<DoorFrameComponentWithProfileViewModel>());
            }
            else
            {
                // An empty match still gets a fresh empty collection, never null, as the
                // MemberNotNull contract requires.
                LeftDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var rightDoorJambComponents = Assemblies.Where(fs => fs.Type == AssemblyType.RightDoorJamb).ToList();
            if (rightDoorJambComponents.Count > 0)
            {
                RightDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(rightDoorJambComponents.OfType<DoorFrameComponentWithProfileViewModel>());
            }
            else
            {
                RightDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var doorHeaderComponents = Assemblies.Where(fs => fs.Type == AssemblyType.DoorHeader).ToList();
            if (doorHeaderComponents.Count > 0)
            {
                DoorHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(doorHeaderComponents.OfType<DoorFrameComponentWithProfileViewModel>());
            }
            else
            {
                DoorHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var transomHeaderComponents = Assemblies.Where(fs => fs.Type == AssemblyType.TransomHeader).ToList();
            if (transomHeaderComponents.Count > 0)
            {
                TransomHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(transomHeaderComponents.OfType<DoorFrameComponentWithProfileViewModel>());
            }
            else
            {
                TransomHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var transomStopComponents = Assemblies.Where(fs => fs.Type == AssemblyType.TransomStop).ToList();
            if (transomStopComponents.Count > 0)
            {
                TransomStopComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(transomStopComponents.OfType<DoorFrameComponentWithProfileViewModel>());
            }
            else
            {
                TransomStopComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }


            // Stop, filler and threshold types use the base view-model type, so every assembly of
            // the type is kept without an OfType filter.
            LeftJambDoorStopComponents = new ObservableCollection<DoorFrameAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.LeftJambDoorStop));
            RightJambDoorStopComponents = new ObservableCollection<DoorFrameAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RightJambDoorStop));
            HeaderDoorStopComponents = new ObservableCollection<DoorFrameAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.HeaderDoorStop));
            RightDoorJambFillerComponents = new ObservableCollection<DoorFrameAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RightDoorJambFiller));
            LeftDoorJambFillerComponents = new ObservableCollection<DoorFrameAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.LeftDoorJambFiller));
            DoorWallJambFillerComponents = new ObservableCollection<DoorFrameAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.DoorWallJambFiller));
            ThresholdComponents = new ObservableCollection<DoorFrameAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.Threshold));

            // Removable mullions follow the same profile-bearing pattern as the jambs and headers.
            var removableMullionComponents = Assemblies.Where(fs => fs.Type == AssemblyType.RemovableMullion).ToList();
            if (removableMullionComponents.Count > 0)
            {
                RemovableMullionComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(removableMullionComponents.OfType<DoorFrameComponentWithProfileViewModel>());
            }
            else
            {
                RemovableMullionComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }
        }

        /// <summary>
        /// Null part numbers are skipped; a number missing from the dictionary makes the indexer
        /// throw KeyNotFoundException, unlike the accessory path, which leaves unknown numbers
        /// alone.
        /// </summary>
        public void UpdatePartDetailsOfAssemblyParts(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (var assembly in Assemblies)
            {
                foreach (AssemblyPartViewModel assemblyPart in assembly.AssemblyParts)
                {
                    if (assemblyPart.PartNumber != null)
                    {
                        assemblyPart.Part = partsByPartNumber[assemblyPart.PartNumber];
                    }
                }
            }
        }

        /// <summary>
        /// Writes the editable state back into the model: assemblies first, then accessories. Call
        /// this before saving, since edits in the typed collections reach the model only here.
        /// </summary>
        public void UpdateModel()
        {
            UpdateModelAssemblies();
            UpdateModelAccessories();
        }

        /// <summary>
        /// The master list is rebuilt solely from the typed collections, in a fixed type order
        /// (jambs, door header, transom header and stops, door stops, fillers, threshold, mullion),
        /// which also becomes the order of Model.Assemblies.
        /// </summary>
        private void UpdateModelAssemblies()
        {
            Assemblies.Clear();
            // Order is renumbered from 0 within each type before appending; a left-jamb grid
            // holding B then A gives B Order 0 and A Order 1.
            UpdateOrderPropertiesOfAssembliesInCollection(LeftDoorJambComponents);
            Assemblies.AddRange(LeftDoorJambComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(RightDoorJambComponents);
            Assemblies.AddRange(RightDoorJambComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(DoorHeaderComponents);
            Assemblies.AddRange(DoorHeaderComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(TransomHeaderComponents);
            Assemblies.AddRange(TransomHeaderComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(TransomStopComponents);
            Assemblies.AddRange(TransomStopComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(LeftJambDoorStopComponents);
            Assemblies.AddRange(LeftJambDoorStopComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(RightJambDoorStopComponents);
            Assemblies.AddRange(RightJambDoorStopComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(HeaderDoorStopComponents);
            Assemblies.AddRange(HeaderDoorStopComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(RightDoorJambFillerComponents);
            Assemblies.AddRange(RightDoorJambFillerComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(LeftDoorJambFillerComponents);
            Assemblies.AddRange(LeftDoorJambFillerComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(DoorWallJambFillerComponents);
            Assemblies.AddRange(DoorWallJambFillerComponents);
            UpdateOrderPropertiesOfAssembliesInCollection(ThresholdComponents);
            Assemblies.AddRange(ThresholdComponents);

            UpdateOrderPropertiesOfAssembliesInCollection(RemovableMullionComponents);
            Assemblies.AddRange(RemovableMullionComponents);

            // Each assembly writes its own fields into its model before the model list is
            // replaced, so the model list receives up-to-date assembly models.
            foreach (var assembly in Assemblies)
            {
                assembly.UpdateModel();
            }
            // Clearing and refilling keeps Model.Assemblies position-aligned with Assemblies,
            // which ReplaceAssembly relies on.
            Model.Assemblies.Clear();
            Model.Assemblies.AddRange(Assemblies.Select(a => a.Model));
        }

        /// <summary>
        /// Overload for the profile-bearing collections; the plain collections resolve to the IList
        /// overload further down.
        /// </summary>
        private void UpdateOrderPropertiesOfAssembliesInCollection(ObservableCollection<DoorFrameComponentWithProfileViewModel> assemblies)
        {
            for (int i = 0; i < assemblies.Count; i++)
            {
                assemblies[i].Order = i;
            }
        }

        /// <summary>
        /// After saving, the model holds exactly one accessory list, the per-entrance one; other
        /// lists loaded into AccessoryLists are not written back.
        /// </summary>
        private void UpdateModelAccessories()
        {
            Model.AccessoryLists.Clear();
            PerEntranceAccessories.UpdateModel();
            Model.AccessoryLists.Add(PerEntranceAccessories.Model);
        }

        [MemberNotNull(nameof(_accessoryLists))]
        [MemberNotNull(nameof(_perEntranceAccessories))]
        private void UpdateAccessoriesFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // One view model per model accessory list, in model order.
            AccessoryLists = Model.AccessoryLists.Select(al => new AccessoryListViewModel(al)).ToList();
            // FirstOrDefault takes the first per-entrance list if there are several; when there is
            // none, a new empty per-entrance list is created, and that one is not added to
            // AccessoryLists.
            PerEntranceAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerEntrance) ?? new AccessoryListViewModel(AccessoryType.PerEntrance);
            UpdateAccessoryComponentSelectedPartRefs(PerEntranceAccessories, partsByPartNumber);
        }


        /// <summary>
        /// Attaches Part objects to accessory parts by number; TryGetValue means an unknown number
        /// leaves the accessory's existing Part untouched instead of throwing.
        /// </summary>
        private void UpdateAccessoryComponentSelectedPartRefs(AccessoryListViewModel component, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (AccessoryListPartViewModel accessoryPart in component.AccessoryParts)
            {
                if (accessoryPart.PartNumber != null)
                {
                    partsByPartNumber.TryGetValue(accessoryPart.PartNumber, out var partNumber);

                    if (partNumber != null)
                    {
                        accessoryPart.Part = partNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Overload for the plain assembly collections; same renumbering from 0 by position.
        /// </summary>
        private void UpdateOrderPropertiesOfAssembliesInCollection(IList<DoorFrameAssemblyViewModel> assemblies)
        {
            for (int i = 0; i < assemblies.Count; i++)
            {
                assemblies[i].Order = i;
            }
        }

        /// <summary>
        /// Order is the count of same-type assemblies already present, so with two door headers
        /// listed the new one gets Order 2. It appends only to the master list and the model; the
        /// typed grid collections are left as they are.
        /// </summary>
        internal void AddAssembly(DoorFrameAssemblyViewModel assembly)
        {
            assembly.Order = Assemblies.Where(a => a.Type == assembly.Type).Count();
            Assemblies.Add(assembly);
            Model.Assemblies.Add(assembly.Model);
        }

        #region ViewModel Properties

        /// <summary>
        /// Master list of every assembly view model; its positions match Model.Assemblies, which
        /// lets ReplaceAssembly use one index for both.
        /// </summary>
        private ObservableCollection<DoorFrameAssemblyViewModel> _assemblies;
        public ObservableCollection<DoorFrameAssemblyViewModel> Assemblies
        {
            get { return _assemblies; }
            [MemberNotNull(nameof(_assemblies))]
            set { SetProperty(ref _assemblies, value); }
        }

        /// <summary>
        /// The accessory list that UpdateModelAccessories writes back to the model.
        /// </summary>
        private AccessoryListViewModel _perEntranceAccessories;
        public AccessoryListViewModel PerEntranceAccessories
        {
            get { return _perEntranceAccessories; }
            [MemberNotNull(nameof(_perEntranceAccessories))]
            set { SetProperty(ref _perEntranceAccessories, value); }
        }

        /// <summary>
        /// Per-type collections filtered from the master list; UpdateModelAssemblies rebuilds the
        /// master list from these, so their contents and order are what gets saved.
        /// </summary>
        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _leftDoorJambComponents;
        public ObservableCollection<DoorFrameComponentWithProfileViewModel> LeftDoorJambComponents
        {
            get { return _leftDoorJambComponents; }
            [MemberNotNull(nameof(_leftDoorJambComponents))]
            set { SetProperty(ref _leftDoorJambComponents, value); }
        }

        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _rightDoorJambComponents;
        public ObservableCollection<DoorFrameComponentWithProfileViewModel> RightDoorJambComponents
        {
            get { return _rightDoorJambComponents; }
            [MemberNotNull(nameof(_rightDoorJambComponents))]
            set { SetProperty(ref _rightDoorJambComponents, value); }
        }

        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _doorHeaderComponents;
        public ObservableCollection<DoorFrameComponentWithProfileViewModel> DoorHeaderComponents
        {
            get { return _doorHeaderComponents; }
            [MemberNotNull(nameof(_doorHeaderComponents))]
            set { SetProperty(ref _doorHeaderComponents, value); }
        }

        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _transomHeaderComponents;
        public ObservableCollection<DoorFrameComponentWithProfileViewModel> TransomHeaderComponents
        {
            get { return _transomHeaderComponents; }
            [MemberNotNull(nameof(_transomHeaderComponents))]
            set { SetProperty(ref _transomHeaderComponents, value); }
        }

        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _transomStopComponents;
        public ObservableCollection<DoorFrameComponentWithProfileViewModel> TransomStopComponents
        {
            get { return _transomStopComponents; }
            [MemberNotNull(nameof(_transomStopComponents))]
            set { SetProperty(ref _transomStopComponents, value); }
        }

        private ObservableCollection<DoorFrameAssemblyViewModel> _leftJambDoorStopComponents;
        public ObservableCollection<DoorFrameAssemblyViewModel> LeftJambDoorStopComponents
        {
            get { return _leftJambDoorStopComponents; }
            [MemberNotNull(nameof(_leftJambDoorStopComponents))]
            set { SetProperty(ref _leftJambDoorStopComponents, value); }
        }

        private ObservableCollection<DoorFrameAssemblyViewModel> _rightJambDoorStopComponents;
        public ObservableCollection<DoorFrameAssemblyViewModel> RightJambDoorStopComponents
        {
            get { return _rightJambDoorStopComponents; }
            [MemberNotNull(nameof(_rightJambDoorStopComponents))]
            set { SetProperty(ref _rightJambDoorStopComponents, value); }
        }

        private ObservableCollection<DoorFrameAssemblyViewModel> _headerDoorStopComponents;
        public ObservableCollection<DoorFrameAssemblyViewModel> HeaderDoorStopComponents
        {
            get { return _headerDoorStopComponents; }
            [MemberNotNull(nameof(_headerDoorStopComponents))]
            set { SetProperty(ref _headerDoorStopComponents, value); }
        }

        private ObservableCollection<DoorFrameAssemblyViewModel> _rightDoorJambFillerComponents;
        public ObservableCollection<DoorFrameAssemblyViewModel> RightDoorJambFillerComponents
        {
            get { return _rightDoorJambFillerComponents; }
            [MemberNotNull(nameof(_rightDoorJambFillerComponents))]
            set { SetProperty(ref _rightDoorJambFillerComponents, value); }
        }

        private ObservableCollection<DoorFrameAssemblyViewModel> _leftDoorJambFillerComponents;
        public ObservableCollection<DoorFrameAssemblyViewModel> LeftDoorJambFillerComponents
        {
            get { return _leftDoorJambFillerComponents; }
            [MemberNotNull(nameof(_leftDoorJambFillerComponents))]
            set { SetProperty(ref _leftDoorJambFillerComponents, value); }
        }

        private ObservableCollection<DoorFrameAssemblyViewModel> _doorWallJambFillerComponents;
        public ObservableCollection<DoorFrameAssemblyViewModel> DoorWallJambFillerComponents
        {
            get { return _doorWallJambFillerComponents; }
            [MemberNotNull(nameof(_doorWallJambFillerComponents))]
            set { SetProperty(ref _doorWallJambFillerComponents, value); }
        }

        private ObservableCollection<DoorFrameAssemblyViewModel> _thresholdComponents;
        public ObservableCollection<DoorFrameAssemblyViewModel> ThresholdComponents
        {
            get { return _thresholdComponents; }
            [MemberNotNull(nameof(_thresholdComponents))]
            set { SetProperty(ref _thresholdComponents, value); }
        }

        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _removableMullionComponents;
        public ObservableCollection<DoorFrameComponentWithProfileViewModel> RemovableMullionComponents
        {
            get { return _removableMullionComponents; }
            [MemberNotNull(nameof(_removableMullionComponents))]
            set { SetProperty(ref _removableMullionComponents, value); }
        }

        /// <summary>
        /// All accessory lists found in the model at load time, each wrapped in a view model.
        /// </summary>
        private List<AccessoryListViewModel> _accessoryLists;
        public List<AccessoryListViewModel> AccessoryLists
        {
            get { return _accessoryLists; }
            [MemberNotNull(nameof(_accessoryLists))]
            set { SetProperty(ref _accessoryLists, value); }
        }

        public DateTime? LastModified => Model.LastModified;
        /// <summary>
        /// DateTime.ToLocalTime treats a value of unspecified kind as UTC and leaves a local value
        /// unchanged; null stays null.
        /// </summary>
        public DateTime? LastModifiedLocal => Model.LastModified?.ToLocalTime();
        #endregion

        /// <summary>
        /// Swaps an edited assembly into place and returns the boxed index it occupied, or -1 when
        /// its Id was not in the master list.
        /// </summary>
        internal object ReplaceAssembly(DoorFrameAssemblyViewModel assemblyToEdit, DoorFrameAssemblyViewModel newAssembly, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            var index = -1;

            // Linear search by Id; the first match wins.
            for (var i = 0; i < Assemblies.Count; i++)
            {
                if (Assemblies[i].Id == assemblyToEdit.Id)
                {
                    index = i;
                    break;
                }
            }

            // The model is untouched on this path, so the rebuilt lists show the model as it was
            // before the edit.
            if (index < 0)
            {
                _errorLogger?.Catch2(new InvalidOperationException($"ReplaceAssembly fell back to a full rebuild: assembly id '{assemblyToEdit.Id}' (type '{assemblyToEdit.Type}') was not found in the master Assemblies list."));
                UpdateAssembliesFromModel(partsByPartNumber);
                return index;
            }

            // Snapshots the frame's transom and side-lite stop ids so the values after the call
            // equal those before it, whatever the swap and part refresh touch in between.
            var preservedTransomStopIdLeft = Model.TransomStopIdLeft;
            var preservedTransomStopIdTop = Model.TransomStopIdTop;
            var preservedTransomStopIdRight = Model.TransomStopIdRight;
            var preservedTransomStopIdBottom = Model.TransomStopIdBottom;
            var preservedSideLiteStopId = Model.SideLiteStopId;

            // The replacement inherits the old Order so its position within its type is unchanged.
            newAssembly.Order = assemblyToEdit.Order;
            // The model is updated before the typed swap, so even if the swap fails, the full
            // rebuild below reads a model that already contains the edited assembly.
            Model.Assemblies[index] = newAssembly.Model;

            if (!TryReplaceInTypedCollection(assemblyToEdit.Type, assemblyToEdit.Id, newAssembly))
            {
                // The typed collections are the source of the grid's ItemsSource, so a
                // failed in-place swap leaves the master list and the grids out of sync -
                // fall back to a full rebuild.
                _errorLogger?.Catch2(new InvalidOperationException($"ReplaceAssembly fell back to a full rebuild: in-place replace failed for assembly id '{assemblyToEdit.Id}' (type '{assemblyToEdit.Type}') - no matching typed collection entry."));
                UpdateAssembliesFromModel(partsByPartNumber);
                return index;
            }

            // The master list is updated only after the typed swap succeeds, so on success both
            // views and the model hold the new assembly at the same index.
            Assemblies[index] = newAssembly;

            // Re-attaches parts to every assembly, including the new one, using the same throwing
            // lookup as at load.
            UpdatePartDetailsOfAssemblyParts(partsByPartNumber);

            Model.TransomStopIdLeft = preservedTransomStopIdLeft;
            Model.TransomStopIdTop = preservedTransomStopIdTop;
            Model.TransomStopIdRight = preservedTransomStopIdRight;
            Model.TransomStopIdBottom = preservedTransomStopIdBottom;
            Model.SideLiteStopId = preservedSideLiteStopId;
            // The ids were written directly to the model, so bound views are notified explicitly.
            RaisePropertyChanged(nameof(TransomStopIdLeft));
            RaisePropertyChanged(nameof(TransomStopIdTop));
            RaisePropertyChanged(nameof(TransomStopIdRight));
            RaisePropertyChanged(nameof(TransomStopIdBottom));
            RaisePropertyChanged(nameof(SideLiteStopId));

            return index;
        }

        /// <summary>
        /// Swaps the entry matching <paramref name="oldId"/> in the typed grid collection
        /// for its edited replacement. First match is replaced in place; returns whether
        /// a match existed.
        /// </summary>
        private bool TryReplaceInTypedCollection(AssemblyType type, string oldId, DoorFrameAssemblyViewModel newAssembly)
        {
            // Profile-bearing types require the new assembly to be a
            // DoorFrameComponentWithProfileViewModel; a different type fails the pattern check and
            // returns false, which sends the caller to a full rebuild.
            switch (type)
            {
                case AssemblyType.LeftDoorJamb:
                    return newAssembly is DoorFrameComponentWithProfileViewModel left
                        && ReplaceById(LeftDoorJambComponents, oldId, left);

                case AssemblyType.RightDoorJamb:
                    return newAssembly is DoorFrameComponentWithProfileViewModel right
                        && ReplaceById(RightDoorJambComponents, oldId, right);

                case AssemblyType.DoorHeader:
                    return newAssembly is DoorFrameComponentWithProfileViewModel header
                        && ReplaceById(DoorHeaderComponents, oldId, header);

                case AssemblyType.TransomHeader:
                    return newAssembly is DoorFrameComponentWithProfileViewModel transom
                        && ReplaceById(TransomHeaderComponents, oldId, transom);

                case AssemblyType.TransomStop:
                    return newAssembly is DoorFrameComponentWithProfileViewModel transomStop
                        && ReplaceById(TransomStopComponents, oldId, transomStop);

                // Plain collections accept any DoorFrameAssemblyViewModel, so only a missing Id
                // can make these fail.
                case AssemblyType.LeftJambDoorStop: return ReplaceById(LeftJambDoorStopComponents, oldId, newAssembly);
                case AssemblyType.RightJambDoorStop: return ReplaceById(RightJambDoorStopComponents, oldId, newAssembly);
                case AssemblyType.HeaderDoorStop: return ReplaceById(HeaderDoorStopComponents, oldId, newAssembly);
                case AssemblyType.RightDoorJambFiller: return ReplaceById(RightDoorJambFillerComponents, oldId, newAssembly);
                case AssemblyType.LeftDoorJambFiller: return ReplaceById(LeftDoorJambFillerComponents, oldId, newAssembly);
                case AssemblyType.DoorWallJambFiller: return ReplaceById(DoorWallJambFillerComponents, oldId, newAssembly);
                case AssemblyType.Threshold: return ReplaceById(ThresholdComponents, oldId, newAssembly);

                case AssemblyType.RemovableMullion:
                    return newAssembly is DoorFrameComponentWithProfileViewModel mullion
                        && ReplaceById(RemovableMullionComponents, oldId, mullion);

                // A type with no typed collection reports failure, so the caller rebuilds from the
                // model.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Replaces only the first entry whose Id equals id using ordinal string equality;
        /// assigning through the indexer replaces the element in place in the ObservableCollection.
        /// </summary>
        internal static bool ReplaceById<T>(ObservableCollection<T> collection, string id, T replacement) where T : DoorFrameAssemblyViewModel
        {
            for (var i = 0; i < collection.Count; i++)
            {
                if (collection[i].Id == id)
                {
                    collection[i] = replacement;
                    return true;
                }
            }

            return false;
        }

        #region Validation

        /// <summary>
        /// Validator for the DoorFrame model; it validates Model, not this view model, so property
        /// names passed in must match DoorFrame's names.
        /// </summary>
        private IValidator<DoorFrame> Validator { get; set; }
        /// <summary>
        /// Fixed at construction; picks which measurement rule set runs alongside "default".
        /// </summary>
        private bool UseMetricValidation { get; set; }

        /// <summary>
        /// Validates one property: IncludeProperties limits the run to rules for that name, and
        /// IncludeRuleSets adds "default" plus "Metric" or "Imperial".
        /// </summary>
        protected override ValidationResult ValidateProperty(string propertyName)
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";
            return Validator.Validate(Model, options =>
                {
                    options.IncludeProperties(propertyName);
                    options.IncludeRuleSets("default", measurementValidation);
                });
        }


        /// <summary>
        /// Whole-object validation with the same two rule sets but no property filter, so every
        /// rule in them runs.
        /// </summary>
        protected override ValidationResult ValidateObject()
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";
            return Validator.Validate(Model, options =>
                {
                    options.IncludeRuleSets("default", measurementValidation);
                });
        }

        #endregion
    }
}
