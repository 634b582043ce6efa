/*
 * Wraps a DoorFrame model for data binding and validation. Scalar properties read and write the
 * model directly, while the frame's assemblies and accessory lists are copied into view-model
 * collections and written back on demand. Loading runs through UpdateWrapperFromModel: it wraps
 * every model assembly, resolves part references from the supplied parts, and splits the
 * assemblies by AssemblyType into twelve per-position collections. It also wraps the accessory
 * lists and picks the per-entrance list. Saving runs through UpdateModel, which renumbers each
 * per-position collection, rebuilds Assemblies from them in a fixed order, and replaces the
 * model's assembly and accessory lists; it relies on collections built by a prior load.
 */
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    /// <summary>
    /// Bindable, validatable view model over one DoorFrame, which it holds in Model for its whole
    /// lifetime; edits to scalar properties reach that instance at once, while collection edits
    /// reach it only through UpdateModel.
    /// </summary>
    public sealed class DoorFrameWrapper : ValidatableBindableBase
    {
        /// <summary>
        /// Pin state lives only in the wrapper and is not written to the model.
        /// </summary>
        private bool _isPinned;
        /// <summary>
        /// Both transom flags are derived from FrameType and kept in the wrapper, not the model.
        /// </summary>
        private bool _hasTransom;
        private bool _hasTransomHeader;
        /// <summary>
        /// Flat list of every wrapped assembly; it is rebuilt from the per-position collections on
        /// save, so edits made directly to it are overwritten by UpdateModel.
        /// </summary>
        private ObservableCollection<DoorFrameComponentViewModel> _assemblies;
        private AccessoryListViewModel _perEntranceAccessories;
        /// <summary>
        /// Per-position collections filled by UpdateAssembliesFromModel from the entries of
        /// Assemblies with a matching AssemblyType; these, not Assemblies, are the source of truth
        /// when saving.
        /// </summary>
        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _leftDoorJambComponents;
        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _rightDoorJambComponents;
        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _doorHeaderComponents;
        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _transomHeaderComponents;
        private ObservableCollection<DoorFrameComponentWithProfileViewModel> _transomStopComponents;
        private ObservableCollection<DoorFrameComponentViewModel> _leftJambDoorStopComponents;
        private ObservableCollection<DoorFrameComponentViewModel> _rightJambDoorStopComponents;
        private ObservableCollection<DoorFrameComponentViewModel> _headerDoorStopComponents;
        private ObservableCollection<DoorFrameComponentViewModel> _rightDoorJambFillerComponents;
        private ObservableCollection<DoorFrameComponentViewModel> _leftDoorJambFillerComponents;
        private ObservableCollection<DoorFrameComponentViewModel> _doorWallJambFillerComponents;
        private ObservableCollection<DoorFrameComponentViewModel> _thresholdComponents;
        /// <summary>
        /// Every accessory list of the model wrapped on load, although only the per-entrance one is
        /// written back by UpdateModelAccessories.
        /// </summary>
        private List<AccessoryListViewModel> _accessoryLists;

        public DoorFrame Model { get; }

        /// <summary>
        /// A frame counts as predefined when its model has no DatasetId.
        /// </summary>
        public bool IsPredefined
        {
            get
            {
                return Model.DatasetId == null;
            }
        }

        public bool IsPinned
        {
            get
            {
                return _isPinned;
            }
            set
            {
                // Unlike the properties routed through the private SetProperty helper, this setter
                // raises change notification and revalidates on every assignment, even when the
                // value is unchanged.
                _isPinned = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(IsPinned), value);
            }
        }

        public string Id => Model.Id;

        /// <summary>
        /// RequiredAttribute makes validation fail for a null, empty or whitespace-only
        /// description.
        /// </summary>
        [Required]
        public string Description
        {
            get { return Model.Description; }
            set
            {
                SetProperty(
                    Model.Description,
                    value,
                    x => Model.Description = x);
            }
        }

        /// <summary>
        /// Routed through the private SetProperty helper, so assigning the current value does
        /// nothing, and a new value is written to the model, announced and validated in that order.
        /// </summary>
        public double GlassBiteTop
        {
            get { return Model.GlassBiteTop; }
            set
            {
                SetProperty(
                    Model.GlassBiteTop,
                    value,
                    x => Model.GlassBiteTop = x);
            }
        }

        public double GlassBiteBottom
        {
            get { return Model.GlassBiteBottom; }
            set
            {
                SetProperty(
                    Model.GlassBiteBottom,
                    value,
                    x => Model.GlassBiteBottom = x);
            }
        }

        public double GlassBiteLeft
        {
            get { return Model.GlassBiteLeft; }
            set
            {
                SetProperty(
                    Model.GlassBiteLeft,
                    value,
                    x => Model.GlassBiteLeft = x);
            }
        }

        public double GlassBiteRight
        {
            get { return Model.GlassBiteRight; }
            set
            {
                SetProperty(
                    Model.GlassBiteRight,
                    value,
                    x => Model.GlassBiteRight = x);
            }
        }

        /// <summary>
        /// The four transom stop identifiers and the side lite stop identifier are stored as plain
        /// strings on the model and follow the same write, notify and validate path as the other
        /// helper-backed properties.
        /// </summary>
        public string TransomStopIdLeft
        {
            get { return Model.TransomStopIdLeft; }
            set
            {
                SetProperty(
                    Model.TransomStopIdLeft,
                    value,
                    x => Model.TransomStopIdLeft = x);
            }
        }

        public string TransomStopIdTop
        {
            get { return Model.TransomStopIdTop; }
            set
            {
                SetProperty(
                    Model.TransomStopIdTop,
                    value,
                    x => Model.TransomStopIdTop = x);
            }
        }

        public string TransomStopIdRight
        {
            get { return Model.TransomStopIdRight; }
            set
            {
                SetProperty(
                    Model.TransomStopIdRight,
                    value,
                    x => Model.TransomStopIdRight = x);
            }
        }

        public string TransomStopIdBottom
        {
            get { return Model.TransomStopIdBottom; }
            set
            {
                SetProperty(
                    Model.TransomStopIdBottom,
                    value,
                    x => Model.TransomStopIdBottom = x);
            }
        }

        public string SideLiteStopId
        {
            get { return Model.SideLiteStopId; }
            set
            {
                SetProperty(
                    Model.SideLiteStopId,
                    value,
                    x => Model.SideLiteStopId = x);
            }
        }

        /// <summary>
        /// Writes the model directly, then recomputes the two transom flags, whose own setters
        /// raise change notification when they change.
        /// </summary>
        public DoorFrameType FrameType
        {
            get { return Model.FrameType; }
            set
            {
                Model.FrameType = value;

                // Worked cases: FrameWithTransomHeader sets both flags true, TransomSidelite sets
                // HasTransom true and HasTransomHeader false, and any other type sets both false.
                HasTransomHeader = FrameType == DoorFrameType.FrameWithTransomHeader;

                if (FrameType == DoorFrameType.FrameWithTransomHeader || FrameType == DoorFrameType.TransomSidelite)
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
        /// Hand, Swing, Pivot and ClosureType write straight to the model without the helper, so
        /// they raise no change notification and run no validation.
        /// </summary>
        public Hand Hand
        {
            get { return Model.Hand; }
            set { Model.Hand = value; }
        }

        public Swing Swing
        {
            get { return Model.Swing; }
            set { Model.Swing = value; }
        }

        public Pivot Pivot
        {
            get { return Model.Pivot; }
            set { Model.Pivot = value; }
        }

        public ClosureType ClosureType
        {
            get { return Model.ClosureType; }
            set { Model.ClosureType = value; }
        }

        /// <summary>
        /// The range accepts any positive width from double.Epsilon upward, so zero or a negative
        /// value fails validation while still being written to the model.
        /// </summary>
        [Range(double.Epsilon, double.MaxValue)]
        public double Width
        {
            get { return Model.Width; }
            set
            {
                SetProperty(
                    Model.Width,
                    value,
                    x => Model.Width = x);
            }
        }

        [Range(double.Epsilon, double.MaxValue)]
        public double Height
        {
            get { return Model.Height; }
            set
            {
                SetProperty(
                    Model.Height,
                    value,
                    x => Model.Height = x);
            }
        }

        public double DefaultProfile
        {
            get { return Model.DefaultProfile; }
            set
            {
                SetProperty(
                    Model.DefaultProfile,
                    value,
                    x => Model.DefaultProfile = x);
            }
        }

        public string Notes
        {
            get { return Model.Notes; }
            set
            {
                // Notes, FillerAlongBulkheadSetting and Link assign the model first and then
                // notify and validate on every set, whether or not the value changed.
                Model.Notes = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Notes), value);
            }
        }

        public FillerAlongBulkheadSettings FillerAlongBulkheadSetting
        {
            get { return Model.FillerAlongBulkheadSetting; }
            set
            {
                Model.FillerAlongBulkheadSetting = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(FillerAlongBulkheadSetting), value);
            }
        }

        public string Link
        {
            get { return Model.Link; }
            set
            {
                Model.Link = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Link), value);
            }
        }

        /// <summary>
        /// Uses the inherited field-based SetProperty, so a change notification is raised only when
        /// the flag actually changes.
        /// </summary>
        public bool HasTransom
        {
            get { return _hasTransom; }
            set { SetProperty(ref _hasTransom, value); }
        }

        public bool HasTransomHeader
        {
            get { return _hasTransomHeader; }
            set { SetProperty(ref _hasTransomHeader, value); }
        }

        /// <summary>
        /// Builds only the wrapper state: no collections or accessory lists exist until
        /// UpdateWrapperFromModel is called. A null frame is rejected here.
        /// </summary>
        public DoorFrameWrapper(DoorFrame doorFrame)
        {
            Model = doorFrame ?? throw new ArgumentNullException(nameof(doorFrame));

            // The flags start false, so only the transom frame types need to set them; they mirror
            // the rules in the FrameType setter.
            if (FrameType == DoorFrameType.FrameWithTransomHeader || FrameType == DoorFrameType.TransomSidelite)
            {
                HasTransom = true;
            }

            if (FrameType == DoorFrameType.FrameWithTransomHeader)
            {
                HasTransomHeader = true;
            }
        }

        /// <summary>
        /// Sets up the transom flags like the other constructor and then loads assemblies and
        /// accessories from the given parts, so the wrapper is ready for UpdateModel afterwards.
        /// </summary>
        public DoorFrameWrapper(DoorFrame row, IEnumerable<Part> parts)
        {
            Model = row;

            if (FrameType == DoorFrameType.FrameWithTransomHeader || FrameType == DoorFrameType.TransomSidelite)
            {
                HasTransom = true;
            }

            if (FrameType == DoorFrameType.FrameWithTransomHeader)
            {
                HasTransomHeader = true;
            }

            UpdateWrapperFromModel(parts);
        }

        /// <summary>
        /// Reloads all collection state from the model, replacing every previously built
        /// collection; the parts sequence is enumerated more than once, so it should be a
        /// materialised collection.
        /// </summary>
        public void UpdateWrapperFromModel(IEnumerable<Part> parts)
        {
            UpdateAssembliesFromModel(parts);
            // ToDictionary throws on a null parts argument and on two parts with the same
            // PartNumber, so the part numbers must be unique.
            UpdateAccessoriesFromModel(parts.ToDictionary(p => p.PartNumber));
        }

        /// <summary>
        /// Rebuilds Assemblies from the model, resolves their part references, and then distributes
        /// them by type into the per-position collections.
        /// </summary>
        private void UpdateAssembliesFromModel(IEnumerable<Part> parts)
        {
            // Each assembly produced by the factory must be a DoorFrameComponentViewModel;
            // otherwise the cast throws.
            var assemblies = Model.Assemblies
                .Select(a => (DoorFrameComponentViewModel)AssemblyViewModelFactory.Create(a))
                .ToList();

            // A new collection instance is assigned rather than refilled, so bindings see a
            // property change for Assemblies.
            Assemblies = new ObservableCollection<DoorFrameComponentViewModel>(assemblies);

            // Update the bill of material part references.
            UpdatePartDetailsOfAssemblyParts(parts);

            // Each assembly lands in at most one per-position collection because the twelve types
            // are distinct. An assembly whose type matches none of them stays in Assemblies only
            // until the next UpdateModel, which rebuilds from these collections.
            var leftDoorJambComponents = Assemblies.Where(fs => fs.Type == AssemblyType.DoorLeftJambWithProfile).ToList();

            if (leftDoorJambComponents.Count > 0)
            {
                // The as cast yields a null entry for any matching assembly whose view model is
                // not a DoorFrameComponentWithProfileViewModel; both branches produce an
                // empty-or-filled collection of the same type.
                LeftDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(leftDoorJambComponents.Select(x => x as DoorFrameComponentWithProfileViewModel));
            }
            else
            {
                LeftDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var rightDoorJambComponents = Assemblies.Where(fs => fs.Type == AssemblyType.DoorRightJambWithProfile).ToList();

            if (rightDoorJambComponents.Count > 0)
            {
                RightDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(rightDoorJambComponents.Select(x => x as DoorFrameComponentWithProfileViewModel));
            }
            else
            {
                RightDoorJambComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var doorHeaderComponents = Assemblies.Where(fs => fs.Type == AssemblyType.DoorHeaderWithProfile).ToList();

            if (doorHeaderComponents.Count > 0)
            {
                DoorHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(doorHeaderComponents.Select(x => x as DoorFrameComponentWithProfileViewModel));
            }
            else
            {
                DoorHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var transomHeaderComponents = Assemblies.Where(fs => fs.Type == AssemblyType.TransomHeader).ToList();

            if (transomHeaderComponents.Count > 0)
            {
                TransomHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(transomHeaderComponents.Select(x => x as DoorFrameComponentWithProfileViewModel));
            }
            else
            {
                TransomHeaderComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            var transomStopComponents = Assemblies.Where(fs => fs.Type == AssemblyType.TransomStop).ToList();

            if (transomStopComponents.Count > 0)
            {
                TransomStopComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>(transomStopComponents.Select(x => x as DoorFrameComponentWithProfileViewModel));
            }
            else
            {
                TransomStopComponents = new ObservableCollection<DoorFrameComponentWithProfileViewModel>();
            }

            // The stop, reveal and threshold collections keep the base view-model type, so they
            // are built straight from the filtered sequence without a cast, and an empty match
            // gives an empty collection.
            LeftJambDoorStopComponents = new ObservableCollection<DoorFrameComponentViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.DoorStopLeftJamb));

            RightJambDoorStopComponents = new ObservableCollection<DoorFrameComponentViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.DoorStopRightJamb));

            HeaderDoorStopComponents = new ObservableCollection<DoorFrameComponentViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.DoorStopHeader));

            RightDoorJambFillerComponents = new ObservableCollection<DoorFrameComponentViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RevealJambRight));

            LeftDoorJambFillerComponents = new ObservableCollection<DoorFrameComponentViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RevealJambLeft));

            DoorWallJambFillerComponents = new ObservableCollection<DoorFrameComponentViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RevealSoffit));

            ThresholdComponents = new ObservableCollection<DoorFrameComponentViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.DoorThresholdWithProfile));
        }

        /// <summary>
        /// Links each assembly part to its Part object by part number. A null parts argument leaves
        /// existing references untouched; Assemblies must already be built.
        /// </summary>
        public void UpdatePartDetailsOfAssemblyParts(IEnumerable<Part> parts)
        {
            if (parts != null)
            {
                // ToDictionary throws if two parts share a PartNumber.
                var partsByPartNumber = parts.ToDictionary(p => p.PartNumber);

                foreach (var component in Assemblies)
                {
                    foreach (var assemblyPart in component.AssemblyParts)
                    {
                        // Assembly parts with no part number are skipped and keep whatever Part
                        // they had.
                        if (assemblyPart.PartNumber != null)
                        {
                            // The indexer throws if a part number is absent from parts, whereas
                            // accessory lookups in UpdateAccessoryComponentSelectedPartRefs skip
                            // unknown numbers.
                            assemblyPart.Part = partsByPartNumber[assemblyPart.PartNumber];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the collection state back into the model. It needs the per-position collections
        /// and PerEntranceAccessories built by UpdateWrapperFromModel; scalar properties need no
        /// step here because they already write to the model.
        /// </summary>
        public void UpdateModel()
        {
            UpdateModelAssemblies();
            UpdateModelAccessories();
        }

        private void UpdateModelAssemblies()
        {
            //Assemblies
            Assemblies.Clear();

            // Order restarts at zero inside each group, and groups are appended in a fixed
            // sequence. Example: two left jambs and one right jamb get orders 0, 1, 0 and appear
            // in Assemblies as left, left, right.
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

            // The model's assembly list is replaced wholesale with the underlying models, cast to
            // DoorFrameAssembly through the DoorFrameComponent alias; each view model's Model must
            // be of that type.
            Model.Assemblies.Clear();
            Model.Assemblies.AddRange(Assemblies.Select(a => (DoorFrameComponent)a.Model));
        }

        /// <summary>
        /// A separate overload is needed because an ObservableCollection of the derived profile
        /// view model does not convert to IList of the base view model. Each entry must be non-null
        /// for the Order assignment.
        /// </summary>
        void UpdateOrderPropertiesOfAssembliesInCollection(ObservableCollection<DoorFrameComponentWithProfileViewModel> assemblies)
        {
            for (var i = 0; i < assemblies.Count; i++)
            {

                assemblies[i].Order = i;
            }
        }

        /// <summary>
        /// Replaces the model's accessory lists with the per-entrance list alone; any other lists
        /// loaded into AccessoryLists are not written back.
        /// </summary>
        private void UpdateModelAccessories()
        {
            //Accessories
            Model.AccessoryLists.Clear();

            // The per-entrance list writes its own edits into its model first, so the instance
            // added below is up to date.
            PerEntranceAccessories.UpdateModel();
            Model.AccessoryLists.Add(PerEntranceAccessories.Model);
        }

        /// <summary>
        /// Wraps every model accessory list and selects the per-entrance one, then resolves its
        /// part references from the dictionary built by UpdateWrapperFromModel.
        /// </summary>
        private void UpdateAccessoriesFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {

            AccessoryLists = Model.AccessoryLists
                .Select(al => new AccessoryListViewModel(al)).ToList();

            // Takes the first per-entrance list when the model has several. With none, a fresh
            // empty per-entrance list is created; it is not added to AccessoryLists but is still
            // written into the model by UpdateModelAccessories.
            PerEntranceAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerEntrance) ??
                                                                                          new AccessoryListViewModel(AccessoryType.PerEntrance);

            UpdateAccessoryComponentSelectedPartRefs(PerEntranceAccessories, partsByPartNumber);

        }


        /// <summary>
        /// Resolves part references for one accessory list; unknown or null part numbers leave an
        /// accessory's existing Part unchanged instead of throwing.
        /// </summary>
        void UpdateAccessoryComponentSelectedPartRefs(AccessoryListViewModel component, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (var accessory in component.AccessoryParts)
            {
                if (accessory.PartNumber != null)
                {
                    Part part;
                    // TryGetValue leaves part null when the number is missing, which the check
                    // below relies on.
                    partsByPartNumber.TryGetValue(accessory.PartNumber, out part);

                    if (part != null)
                    {
                        accessory.Part = part;
                    }
                }
            }
        }

        /// <summary>
        /// Base-typed overload for the stop, reveal and threshold collections; Order becomes the
        /// zero-based position within the given collection.
        /// </summary>
        void UpdateOrderPropertiesOfAssembliesInCollection(IList<DoorFrameComponentViewModel> assemblies)
        {
            for (var i = 0; i < assemblies.Count; i++)
            {
                assemblies[i].Order = i;
            }
        }

        /// <summary>
        /// Null until the first load; replaced on load and refilled in place on save.
        /// </summary>
        public ObservableCollection<DoorFrameComponentViewModel> Assemblies
        {
            get
            {
                return _assemblies;
            }
            set
            {
                SetProperty(ref _assemblies, value);
            }
        }

        public AccessoryListViewModel PerEntranceAccessories
        {
            get
            {
                return _perEntranceAccessories;
            }
            set
            {
                SetProperty(ref _perEntranceAccessories, value);
            }
        }

        public ObservableCollection<DoorFrameComponentWithProfileViewModel> LeftDoorJambComponents
        {
            get
            {
                return _leftDoorJambComponents;
            }
            set
            {
                SetProperty(ref _leftDoorJambComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentWithProfileViewModel> RightDoorJambComponents
        {
            get
            {
                return _rightDoorJambComponents;
            }
            set
            {
                SetProperty(ref _rightDoorJambComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentWithProfileViewModel> DoorHeaderComponents
        {
            get
            {
                return _doorHeaderComponents;
            }
            set
            {
                SetProperty(ref _doorHeaderComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentWithProfileViewModel> TransomHeaderComponents
        {
            get
            {
                return _transomHeaderComponents;
            }
            set
            {
                SetProperty(ref _transomHeaderComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentWithProfileViewModel> TransomStopComponents
        {
            get
            {
                return _transomStopComponents;
            }
            set
            {
                SetProperty(ref _transomStopComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentViewModel> LeftJambDoorStopComponents
        {
            get
            {
                return _leftJambDoorStopComponents;
            }
            set
            {
                SetProperty(ref _leftJambDoorStopComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentViewModel> RightJambDoorStopComponents
        {
            get
            {
                return _rightJambDoorStopComponents;
            }
            set
            {
                SetProperty(ref _rightJambDoorStopComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentViewModel> HeaderDoorStopComponents
        {
            get
            {
                return _headerDoorStopComponents;
            }
            set
            {
                SetProperty(ref _headerDoorStopComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentViewModel> RightDoorJambFillerComponents
        {
            get
            {
                return _rightDoorJambFillerComponents;
            }
            set
            {
                SetProperty(ref _rightDoorJambFillerComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentViewModel> LeftDoorJambFillerComponents
        {
            get
            {
                return _leftDoorJambFillerComponents;
            }
            set
            {
                SetProperty(ref _leftDoorJambFillerComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentViewModel> DoorWallJambFillerComponents
        {
            get
            {
                return _doorWallJambFillerComponents;
            }
            set
            {
                SetProperty(ref _doorWallJambFillerComponents, value);
            }
        }

        public ObservableCollection<DoorFrameComponentViewModel> ThresholdComponents
        {
            get
            {
                return _thresholdComponents;
            }
            set
            {
                SetProperty(ref _thresholdComponents, value);
            }
        }


        /// <summary>
        /// Holds all wrapped accessory lists from the last load; PerEntranceAccessories is either
        /// one of these or a new list outside it.
        /// </summary>
        public List<AccessoryListViewModel> AccessoryLists
        {
            get
            {
                return _accessoryLists;
            }
            set
            {
                SetProperty(ref _accessoryLists, value);
            }
        }

        /// <summary>
        /// Field-less counterpart of the inherited SetProperty for values stored on the model: it
        /// receives the current model value and a setter delegate, and CallerMemberName supplies
        /// the calling property's name, for example "Width".
        /// </summary>
        private void SetProperty<T>(T oldValue, T newValue, Action<T> set, [CallerMemberName]string propertyName = null)
        {
            // object.Equals compares the boxed values, so assigning an equal value skips the
            // write, the notification and the validation.
            if (Equals(oldValue, newValue))
            {
                return;
            }

            set(newValue);
            // Notification and validation run only after the model has been updated, so handlers
            // and validators read the new value through the getter.
            RaisePropertyChanged(propertyName);
            ValidateProperty(propertyName, newValue);
        }
    }
}
