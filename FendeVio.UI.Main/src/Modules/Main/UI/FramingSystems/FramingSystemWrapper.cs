/*
 * Exposes a FramingSystem model for data binding and validation, and converts between the model's
 * flat lists and the per-type collections the UI edits. Scalar properties read and write straight
 * through to Model, raising change notification and then calling ValidateProperty. Collections
 * work differently. UpdateWrapperFromModel builds view models from Model: it splits assemblies by
 * type, picks accessory and lineal lists by type, copies glazing options and resolves part numbers
 * against a parts dictionary. Edits stay in those view models until UpdateModel flattens them back
 * into Model. UpdateModel must therefore run before Model reflects collection edits, and
 * UpdateWrapperFromModel replaces every collection the wrapper held.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Prism.Mvvm;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.LinealComponents;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Setters that write to Model assign the value before calling ValidateProperty, so a value
    /// that breaks an attribute such as Range or StringLength is already stored in Model when it is
    /// flagged.
    /// </summary>
    public class FramingSystemWrapper : ValidatableBindableBase
    {
        private List<AccessoryListViewModel> _accessoryLists;
        private ObservableCollection<FramingSystemComponentViewModel> _assemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _continuousHeadAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _continuousSillAssemblies;
        private LinealComponentViewModel _framePerimeter;
        private LinealComponentViewModel _glazingGasket;
        private ObservableCollection<FramingSystemComponentViewModel> _headAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _headFaceCoverAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _horizontalAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _stopAssemblies;

        private ObservableCollection<FramingSystemComponentViewModel> _horizontalFaceCoverAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _leftJambAssemblies;
        private List<LinealComponentViewModel> _linealComponents;
        private AccessoryListViewModel _perLiteAccessories;
        private ObservableCollection<FramingSystemComponentViewModel> _rightJambAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _sillAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _sillFaceCoverAssemblies;
        private ObservableCollection<FramingSystemComponentViewModel> _verticalAssemblies;
        private AccessoryListViewModel _waterDamsAccessories;
        private AccessoryListViewModel _zoneBridgesAccessories;
        private GlazingOptionViewModel _newGlazingOption;
        private GlazingOptionViewModel _newSsgGlazingOption;
        /// <summary>
        /// The four ATD values, the gasket allowance and the two adaptor flags live in the wrapper,
        /// not in Model. They are copied in by UpdateGlazingOptionsFromModel and copied out only by
        /// UpdateModelGlazingOptions, so edits reach Model only through UpdateModel.
        /// </summary>
        private double _verticalAdaptorATD;
        private double _horizontalAdaptorATD;
        private double _verticalGasketATD;
        private double _horizontalGasketATD;
        private double _gasketAllowance;
        private bool _isVerticalAdaptorContinuous;
        private bool _verticalSsgAdaptorIsFullWidth;
        private AccessoryListViewModel _perElevationAccessories;
        /// <summary>
        /// Backing fields for the commands in the Commands region; each stays null until its
        /// command property is first read.
        /// </summary>
        private Prism.Commands.DelegateCommand _addGlazingOptionCommand;
        private Prism.Commands.DelegateCommand _addSsgGlazingOptionCommand;
        private Prism.Commands.DelegateCommand<GlazingOptionViewModel> _removeCapturedGlazingOptionCommand;
        private Prism.Commands.DelegateCommand<GlazingOptionViewModel> _removeSsgGlazingOptionCommand;

        /// <summary>
        /// Builds a wrapper over a new FramingSystem with a null parts dictionary.
        /// UpdatePartDetailsOfAssemblyParts checks for null, but the accessory and lineal lookups
        /// call the dictionary whenever a part carries a PartNumber.
        /// </summary>
        public FramingSystemWrapper() : this(new FramingSystem(), null)
        {
            // Runs after the chained constructor has loaded the model, and sets
            // Model.ContinuousType to Horizontal so a new system starts with one direction chosen.
            HorizontalsContinuousIsChecked = true;
        }

        /// <summary>
        /// Property initializers run before the constructor body, so both option collections exist
        /// when UpdateGlazingOptionsFromModel clears them during construction.
        /// </summary>
        public ObservableCollection<GlazingOptionViewModel> GlazingOptions { get; set; } =
            new ObservableCollection<GlazingOptionViewModel>();

        public ObservableCollection<GlazingOptionViewModel> SsgGlazingOptions { get; set; } =
            new ObservableCollection<GlazingOptionViewModel>();

        /// <summary>
        /// The two blank option view models back the add forms. UpdateWrapperFromModel then fills
        /// every collection from framingSystem and attaches Part objects found in
        /// partsByPartNumber.
        /// </summary>
        public FramingSystemWrapper(FramingSystem framingSystem, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            Model = framingSystem;
            NewGlazingOption = new GlazingOptionViewModel();
            NewSsgGlazingOption = new GlazingOptionViewModel();
            UpdateWrapperFromModel(partsByPartNumber);
        }

        public FramingSystem Model { get; set; }
        public string Id => Model.Id;

        /// <summary>
        /// The wrapper keeps no copy of these scalar values; Model is the only store. A change made
        /// to Model directly is seen on the next read, but no PropertyChanged is raised for it.
        /// </summary>
        [Required]
        public string Description
        {
            get => Model.Description;
            set
            {
                Model.Description = value;
                RaisePropertyChanged("Description");
                ValidateProperty(nameof(Description), value);
            }
        }

        [Required]
        [StringLength(16, ErrorMessage = "The Series name cannot be longer than 16 characters.")]
        public string Series
        {
            get => Model.Series;
            set
            {
                Model.Series = value;
                RaisePropertyChanged("Series");
                ValidateProperty(nameof(Series), value);
            }
        }

        [Required]
        public FrameCategory Category
        {
            get => Model.Category;
            set
            {
                Model.Category = value;
                RaisePropertyChanged("Category");
                ValidateProperty(nameof(Category), value);
            }
        }

        [Required]
        public string Type
        {
            get => Model.Type;
            set
            {
                Model.Type = value;
                RaisePropertyChanged("Type");
                ValidateProperty(nameof(Type), value);
            }
        }

        public bool IncludeVerticalJointsAtSillAndHead
        {
            get => Model.IncludeVerticalJointsAtSillAndHead;
            set
            {
                Model.IncludeVerticalJointsAtSillAndHead = value;
                RaisePropertyChanged("IncludeVerticalJointsAtSillAndHead");
                ValidateProperty(nameof(IncludeVerticalJointsAtSillAndHead), value);
            }
        }

        /// <summary>
        /// The bounds are in inches, with 0.0625 being 1/16". Writing 0.05 stores 0.05 in Model,
        /// and the error comes only from the validation call afterward.
        /// </summary>
        [Range(0.0625, 3, ErrorMessage="The glass thickness must be between 1/16\" and 3\".")]
        public double GlassThickness
        {
            get => Model.GlassThickness;
            set
            {
                Model.GlassThickness = value;
                RaisePropertyChanged("GlassThickness");
                ValidateProperty(nameof(GlassThickness), value);
            }
        }

        public double Depth
        {
            get => Model.Depth;
            set
            {
                Model.Depth = value;
                RaisePropertyChanged("Depth");
                ValidateProperty(nameof(Depth), value);
            }
        }

        public bool HasFaceCovers
        {
            get => Model.HasFaceCovers;
            set
            {
                Model.HasFaceCovers = value;
                RaisePropertyChanged("HasFaceCovers");
                ValidateProperty(nameof(HasFaceCovers), value);
            }
        }

        public bool HasPressurePlates
        {
            get => Model.HasPressurePlates;
            set
            {
                Model.HasPressurePlates = value;
                RaisePropertyChanged("HasPressurePlates");
                ValidateProperty(nameof(HasPressurePlates), value);
            }
        }

        public bool StopsOnAllLites
        {
            get => Model.StopsOnAllLites;
            set
            {
                Model.StopsOnAllLites = value;

                // Turning stops off forces horizontals to be the continuous direction; turning
                // them on leaves ContinuousType as it was.
                if (!value)
                {
                    HorizontalsContinuousIsChecked = true;
                }

                RaisePropertyChanged("StopsOnAllLites");
                ValidateProperty(nameof(StopsOnAllLites), value);
            }
        }

        /// <summary>
        /// This and VerticalsContinuousIsChecked read as a radio pair over the single
        /// Model.ContinuousType. One is true when the type is Horizontal or Vertical, and both read
        /// false for any other value.
        /// </summary>
        public bool HorizontalsContinuousIsChecked
        {
            get => Model.ContinuousType == ContinuousType.Horizontal;
            set
            {
                // A false write is ignored. Only a true write changes ContinuousType, so these
                // properties can switch the direction but can never clear it.
                if (!value)
                {
                    return;
                }

                Model.ContinuousType = ContinuousType.Horizontal;
                // Only this property's name is raised here, even though
                // VerticalsContinuousIsChecked now reads differently too.
                RaisePropertyChanged("HorizontalsContinuousIsChecked");
                ValidateProperty(nameof(HorizontalsContinuousIsChecked), value);
            }
        }

        public bool VerticalsContinuousIsChecked
        {
            get => Model.ContinuousType == ContinuousType.Vertical;
            set
            {
                if (!value)
                {
                    return;
                }

                Model.ContinuousType = ContinuousType.Vertical;
                RaisePropertyChanged("VerticalsContinuousIsChecked");
                ValidateProperty(nameof(VerticalsContinuousIsChecked), value);
            }
        }

        [Range(0, 10)]
        public double Profile
        {
            get => Model.Profile;
            set
            {
                Model.Profile = value;
                RaisePropertyChanged("Profile");
                ValidateProperty(nameof(Profile), value);
            }
        }

        [Range(0, 2)]
        public double TopCaulkJoint
        {
            get => Model.TopCaulkJoint;
            set
            {
                Model.TopCaulkJoint = value;
                RaisePropertyChanged("TopCaulkJoint");
                ValidateProperty(nameof(TopCaulkJoint), value);
            }
        }

        [Range(0, 2)]
        public double LeftCaulkJoint
        {
            get => Model.LeftCaulkJoint;
            set
            {
                Model.LeftCaulkJoint = value;
                RaisePropertyChanged("LeftCaulkJoint");
                ValidateProperty(nameof(LeftCaulkJoint), value);
            }
        }

        [Range(0, 2)]
        public double BottomCaulkJoint
        {
            get => Model.BottomCaulkJoint;
            set
            {
                Model.BottomCaulkJoint = value;
                RaisePropertyChanged("BottomCaulkJoint");
                ValidateProperty(nameof(BottomCaulkJoint), value);
            }
        }

        [Range(0, 2)]
        public double RightCaulkJoint
        {
            get => Model.RightCaulkJoint;
            set
            {
                Model.RightCaulkJoint = value;
                RaisePropertyChanged("RightCaulkJoint");
                ValidateProperty(nameof(RightCaulkJoint), value);
            }
        }

        [Required]
        public string GlazingMethod
        {
            get => Model.GlazingMethod;
            set
            {
                Model.GlazingMethod = value;
                RaisePropertyChanged("GlazingMethod");
                ValidateProperty(nameof(GlazingMethod), value);
            }
        }

        public SsgTypesEnum SsgType
        {
            get => Model.SsgType;
            set
            {
                Model.SsgType = value;
                RaisePropertyChanged("SsgType");
                // IsSsgSystem has no setter and is computed from SsgType, so its change is raised
                // here. Without this, bindings on it would keep the old value.
                RaisePropertyChanged("IsSsgSystem");
                ValidateProperty(nameof(SsgType), value);
            }
        }

        public bool IsSsgSystem => SsgType != SsgTypesEnum.None;

        [Required]
        public string GlassPosition
        {
            get
            {
                // Reading this property changes Model: a stored "Flush" becomes "Front" and a
                // change is raised. The getter therefore has a side effect, which fires on the
                // first read after loading such a model.
                if (Model.GlassPosition == "Flush")
                {
                    Model.GlassPosition = "Front";//This should not exist anywhere in the system

                    RaisePropertyChanged("GlassPosition");
                }

                return Model.GlassPosition;
            }
            set
            {
                Model.GlassPosition = value;
                RaisePropertyChanged("GlassPosition");
                ValidateProperty(nameof(GlassPosition), value);
            }
        }

        [Range(0, 2)]
        public double DefaultVerticalGlassBite
        {
            get => Model.DefaultVerticalGlassBite;
            set
            {
                // The equality guard stops an unchanged value from rewriting every assembly. A new
                // value is pushed to each view model in Assemblies. After loading, these are the
                // same instances the per-type collections hold, so each type list sees the new
                // value.
                if (Model.DefaultVerticalGlassBite != value)
                {
                    Model.DefaultVerticalGlassBite = value;
                    foreach (var assembly in Assemblies)
                    {
                        assembly.DefaultVerticalGlassBite = value;
                    }

                    RaisePropertyChanged("DefaultVerticalGlassBite");
                    ValidateProperty(nameof(DefaultVerticalGlassBite), value);
                }
            }
        }

        [Range(0, 2)]
        public double DefaultHorizontalGlassBite
        {
            get => Model.DefaultHorizontalGlassBite;
            set
            {
                // Same guard and push as DefaultVerticalGlassBite, applied to the horizontal bite.
                if (Model.DefaultHorizontalGlassBite != value)
                {
                    Model.DefaultHorizontalGlassBite = value;
                    foreach (var assembly in Assemblies)
                    {
                        assembly.DefaultHorizontalGlassBite = value;
                    }

                    RaisePropertyChanged("DefaultHorizontalGlassBite");
                    ValidateProperty(nameof(DefaultHorizontalGlassBite), value);
                }
            }
        }

        public bool HasContinuousHead
        {
            get => Model.HasContinuousHead;
            set
            {
                Model.HasContinuousHead = value;
                RaisePropertyChanged("HasContinuousHead");
                ValidateProperty(nameof(HasContinuousHead), value);
            }
        }

        public bool HasContinuousSill
        {
            get => Model.HasContinuousSill;
            set
            {
                Model.HasContinuousSill = value;
                RaisePropertyChanged("HasContinuousSill");
                ValidateProperty(nameof(HasContinuousSill), value);
            }
        }

        public bool DoorJambsInterruptContinuousHead
        {
            get => Model.DoorJambsInterruptContinuousHead;
            set
            {
                Model.DoorJambsInterruptContinuousHead = value;
                RaisePropertyChanged("DoorJambsInterruptContinuousHead");
                ValidateProperty(nameof(DoorJambsInterruptContinuousHead), value);
            }
        }

        public bool DoorJambsInterruptContinuousSill
        {
            get => Model.DoorJambsInterruptContinuousSill;
            set
            {
                Model.DoorJambsInterruptContinuousSill = value;
                RaisePropertyChanged("DoorJambsInterruptContinuousSill");
                ValidateProperty(nameof(DoorJambsInterruptContinuousSill), value);
            }
        }

        public bool WallJambsInterruptContinuousHead
        {
            get => Model.WallJambsInterruptContinuousHead;
            set
            {
                Model.WallJambsInterruptContinuousHead = value;
                // Continuous interruption implies plain interruption, so true here also sets
                // WallJambsInterruptHead true. That setter calls back here only on false, so the
                // chain stops: true here, then WallJambsInterruptHead = true, then no further
                // call.
                if (value)
                {
                    WallJambsInterruptHead = true;
                }

                RaisePropertyChanged("WallJambsInterruptContinuousHead");
                ValidateProperty(nameof(WallJambsInterruptContinuousHead), value);
            }
        }

        public bool WallJambsInterruptContinuousSill
        {
            get => Model.WallJambsInterruptContinuousSill;
            set
            {
                Model.WallJambsInterruptContinuousSill = value;
                // Same rule as the head pair: true here also sets WallJambsInterruptSill true, and
                // that setter only calls back on false, so there is no recursion.
                if (value)
                {
                    WallJambsInterruptSill = true;
                }

                RaisePropertyChanged("WallJambsInterruptContinuousSill");
                ValidateProperty(nameof(WallJambsInterruptContinuousSill), value);
            }
        }

        public bool WallJambsInterruptHead
        {
            get => Model.WallJambsInterruptHead;
            set
            {
                Model.WallJambsInterruptHead = value;
                // This is the reverse rule: clearing plain interruption also clears the continuous
                // one. WallJambsInterruptContinuousHead calls back only on true, so false here
                // ends after one call. Setting this true leaves the continuous flag unchanged.
                if (!value)
                {
                    WallJambsInterruptContinuousHead = false;
                }

                RaisePropertyChanged("WallJambsInterruptHead");
                ValidateProperty(nameof(WallJambsInterruptHead), value);
            }
        }

        public bool WallJambsInterruptSill
        {
            get => Model.WallJambsInterruptSill;
            set
            {
                Model.WallJambsInterruptSill = value;
                // Same reverse rule for the sill: false here clears
                // WallJambsInterruptContinuousSill, and that setter does not call back on false.
                if (!value)
                {
                    WallJambsInterruptContinuousSill = false;
                }

                RaisePropertyChanged("WallJambsInterruptSill");
                ValidateProperty(nameof(WallJambsInterruptSill), value);
            }
        }

        [StringLength(2048)]
        public string Notes
        {
            get => Model.Notes;
            set
            {
                Model.Notes = value;
                RaisePropertyChanged("Notes");
                ValidateProperty(nameof(Notes), value);
            }
        }

        /// <summary>
        /// CadFilePath and Version are plain auto-properties. They raise no notification, and
        /// nothing in this class copies them to or from Model.
        /// </summary>
        public string CadFilePath { get; set; }

        [StringLength(256)]
        public string Url
        {
            get => Model.Url;
            set
            {
                // The guard skips notification and validation when the URL is unchanged. Most
                // other setters here raise on every write, equal or not.
                if (Model.Url != value)
                {
                    Model.Url = value;
                    RaisePropertyChanged("Url");
                    ValidateProperty(nameof(Url), value);
                }
            }
        }

        /// <summary>
        /// Flat list of every assembly view model. UpdateModelAssemblies clears it and rebuilds it
        /// from the per-type collections, so an item added only here is dropped on the next
        /// UpdateModel.
        /// </summary>
        public ObservableCollection<FramingSystemComponentViewModel> Assemblies
        {
            get => _assemblies;
            set => SetProperty(ref _assemblies, value);
        }

        /// <summary>
        /// Holds every accessory list loaded from Model. The four typed properties below are picked
        /// from it, and only those four are written back.
        /// </summary>
        public List<AccessoryListViewModel> AccessoryLists
        {
            get => _accessoryLists;
            set => SetProperty(ref _accessoryLists, value);
        }

        public List<LinealComponentViewModel> LinealComponents
        {
            get => _linealComponents;
            set => SetProperty(ref _linealComponents, value);
        }

        /// <summary>
        /// The option being filled in on the form. AddGlazingOption moves this exact instance into
        /// GlazingOptions and replaces it with a blank one.
        /// </summary>
        public GlazingOptionViewModel NewGlazingOption
        {
            get => _newGlazingOption;
            set => SetProperty(ref _newGlazingOption, value);
        }

        public GlazingOptionViewModel NewSsgGlazingOption
        {
            get => _newSsgGlazingOption;
            set => SetProperty(ref _newSsgGlazingOption, value);
        }

        public double VerticalAdatporATD
        {
            get => _verticalAdaptorATD;
            set => SetProperty(ref _verticalAdaptorATD, value);
        }

        public double HorizontalAdaptorATD
        {
            get => _horizontalAdaptorATD;
            set => SetProperty(ref _horizontalAdaptorATD, value);
        }

        public double VerticalGasketATD
        {
            get => _verticalGasketATD;
            set => SetProperty(ref _verticalGasketATD, value);
        }

        public double HorizontalGasketATD
        {
            get => _horizontalGasketATD;
            set => SetProperty(ref _horizontalGasketATD, value);
        }

        public double GasketAllowance
        {
            get => _gasketAllowance;
            set => SetProperty(ref _gasketAllowance, value);
        }

        public bool IsVerticalAdaptorContinuous
        {
            get => _isVerticalAdaptorContinuous;
            set => SetProperty(ref _isVerticalAdaptorContinuous, value);
        }

        public bool VerticalSsgAdaptorIsFullWidth
        {
            get => _verticalSsgAdaptorIsFullWidth;
            set => SetProperty(ref _verticalSsgAdaptorIsFullWidth, value);
        }

        public string Version { get; set; }
        /// <summary>
        /// Each per-type collection is a filtered copy built in UpdateAssembliesFromModel. Items
        /// added or removed here decide what UpdateModelAssemblies writes, and an item's position
        /// in its list becomes its Order.
        /// </summary>
        public ObservableCollection<FramingSystemComponentViewModel> HeadAssemblies
        {
            get => _headAssemblies;
            set => SetProperty(ref _headAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> SillAssemblies
        {
            get => _sillAssemblies;
            set => SetProperty(ref _sillAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> VerticalAssemblies
        {
            get => _verticalAssemblies;
            set => SetProperty(ref _verticalAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> LeftJambAssemblies
        {
            get => _leftJambAssemblies;
            set => SetProperty(ref _leftJambAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> RightJambAssemblies
        {
            get => _rightJambAssemblies;
            set => SetProperty(ref _rightJambAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> HorizontalAssemblies
        {
            get => _horizontalAssemblies;
            set => SetProperty(ref _horizontalAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> StopAssemblies
        {
            get => _stopAssemblies;
            set => SetProperty(ref _stopAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> ContinuousHeadAssemblies
        {
            get => _continuousHeadAssemblies;
            set => SetProperty(ref _continuousHeadAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> ContinuousSillAssemblies
        {
            get => _continuousSillAssemblies;
            set => SetProperty(ref _continuousSillAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> HeadFaceCoverAssemblies
        {
            get => _headFaceCoverAssemblies;
            set => SetProperty(ref _headFaceCoverAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> HorizontalFaceCoverAssemblies
        {
            get => _horizontalFaceCoverAssemblies;
            set => SetProperty(ref _horizontalFaceCoverAssemblies, value);
        }

        public ObservableCollection<FramingSystemComponentViewModel> SillFaceCoverAssemblies
        {
            get => _sillFaceCoverAssemblies;
            set => SetProperty(ref _sillFaceCoverAssemblies, value);
        }

        /// <summary>
        /// Water dams and zone bridges are loaded for any system, but UpdateModelAccessories writes
        /// them to Model only when SsgType is non-zero.
        /// </summary>
        public AccessoryListViewModel WaterDamsAccessories
        {
            get => _waterDamsAccessories;
            set => SetProperty(ref _waterDamsAccessories, value);
        }

        public AccessoryListViewModel ZoneBridgesAccessories
        {
            get => _zoneBridgesAccessories;
            set => SetProperty(ref _zoneBridgesAccessories, value);
        }

        public AccessoryListViewModel PerLiteAccessories
        {
            get => _perLiteAccessories;
            set => SetProperty(ref _perLiteAccessories, value);
        }

        /// <summary>
        /// This and FramePerimeter are non-null after loading, because
        /// UpdateLinealComponentsFromModel creates an empty component of the type when Model has
        /// none. UpdateModelLinealComponents depends on that.
        /// </summary>
        public LinealComponentViewModel GlazingGasketComponent
        {
            get => _glazingGasket;
            set => SetProperty(ref _glazingGasket, value);
        }

        public LinealComponentViewModel FramePerimeter
        {
            get => _framePerimeter;
            set => SetProperty(ref _framePerimeter, value);
        }

        public AccessoryListViewModel PerElevationAccessories { get => _perElevationAccessories; set => SetProperty(ref _perElevationAccessories, value); }

        /// <summary>
        /// Only scalar properties write through to Model immediately. Collection, accessory, lineal
        /// and glazing-option edits, along with the ATD values, reach Model only here. Each step
        /// clears its Model list and refills it from the wrapper.
        /// </summary>
        public void UpdateModel()
        {
            UpdateModelAssemblies();
            UpdateModelAccessories();
            UpdateModelLinealComponents();
            UpdateModelGlazingOptions();
        }

        /// <summary>
        /// GlazingOptions is stored as a list built here, so ToModel runs once, at this call.
        /// </summary>
        private void UpdateModelGlazingOptions()
        {
            Model.GlazingOptions = GlazingOptions.Select(go => go.ToModel()).ToList();
            Model.SsgGlazingOptions = SsgGlazingOptions.Select(go => go.ToModel()).ToList();
            Model.VerticalAdatporATD = VerticalAdatporATD;
            Model.VerticalGasketATD = VerticalGasketATD;
            Model.HorizontalAdaptorATD = HorizontalAdaptorATD;
            Model.HorizontalGasketATD = HorizontalGasketATD;
            Model.GasketAllowance = GasketAllowance;
            Model.IsVerticalAdaptorContinuous = IsVerticalAdaptorContinuous;
            Model.VerticalSsgAdaptorIsFullWidth = VerticalSsgAdaptorIsFullWidth;
        }

        private void UpdateModelAssemblies()
        {
            Assemblies.Clear();

            // Order restarts in each collection rather than running across Assemblies. With two
            // heads and three sills, the heads get 0 and 1 and the sills get 0, 1 and 2. The
            // AddRange sequence fixes Model.Assemblies order: heads, sills, verticals, jambs,
            // horizontals, continuous, face covers, then stops.
            UpdateOrderPropertiesOfAssembliesInCollection(HeadAssemblies);
            Assemblies.AddRange(HeadAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(SillAssemblies);
            Assemblies.AddRange(SillAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(VerticalAssemblies);
            Assemblies.AddRange(VerticalAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(LeftJambAssemblies);
            Assemblies.AddRange(LeftJambAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(RightJambAssemblies);
            Assemblies.AddRange(RightJambAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(HorizontalAssemblies);
            Assemblies.AddRange(HorizontalAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(ContinuousHeadAssemblies);
            Assemblies.AddRange(ContinuousHeadAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(ContinuousSillAssemblies);
            Assemblies.AddRange(ContinuousSillAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(HeadFaceCoverAssemblies);
            Assemblies.AddRange(HeadFaceCoverAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(HorizontalFaceCoverAssemblies);
            Assemblies.AddRange(HorizontalFaceCoverAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(SillFaceCoverAssemblies);
            Assemblies.AddRange(SillFaceCoverAssemblies);

            UpdateOrderPropertiesOfAssembliesInCollection(StopAssemblies);
            Assemblies.AddRange(StopAssemblies);

            Model.Assemblies.Clear();
            // Each view model's Model is cast to FramingSystemAssembly through the alias. A Model
            // of any other type throws InvalidCastException at this point.
            Model.Assemblies.AddRange(Assemblies.Select(a => (FramingSystemComponent)a.Model));
        }

        private void UpdateModelAccessories()
        {
            Model.AccessoryLists.Clear();
            // Water dams and zone bridges are written only when SsgType is not its enum's zero
            // value; otherwise they are left out of Model even if they were loaded. The output
            // order is water dams, zone bridges, per-lite, then per-elevation, each after its own
            // UpdateModel.
            if (Model.SsgType != 0)
            {
                WaterDamsAccessories.UpdateModel();
                Model.AccessoryLists.Add(WaterDamsAccessories.Model);

                ZoneBridgesAccessories.UpdateModel();
                Model.AccessoryLists.Add(ZoneBridgesAccessories.Model);
            }

            PerLiteAccessories.UpdateModel();
            PerElevationAccessories.UpdateModel();
            Model.AccessoryLists.Add(PerLiteAccessories.Model);
            Model.AccessoryLists.Add(PerElevationAccessories.Model);
        }

        private void UpdateModelLinealComponents()
        {
            // Only the glazing gasket and frame perimeter are written back. Any other component in
            // LinealComponents, and any second component of either type, is not re-added to Model.
            Model.LinealComponents.Clear();

            GlazingGasketComponent.UpdateModel();
            Model.LinealComponents.Add(GlazingGasketComponent.Model);

            FramePerimeter.UpdateModel();
            Model.LinealComponents.Add(FramePerimeter.Model);
        }


        /// <summary>
        /// Rebuilds every collection and typed view model from Model, so unsaved edits held in the
        /// wrapper are discarded. The parts dictionary maps part numbers to Part objects, which are
        /// attached to loaded parts.
        /// </summary>
        public void UpdateWrapperFromModel(IReadOnlyDictionary<string, Part> parts)
        {
            UpdateAssembliesFromModel(parts);
            UpdateAccessoriesFromModel(parts);
            UpdateLinealComponentsFromModel(parts);
            UpdateGlazingOptionsFromModel(parts);
        }


        private void UpdateGlazingOptionsFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            GlazingOptions.Clear();

            if (Model.GlazingOptions == null)
            {
                // A null list is replaced in Model itself with an empty one. The loop below then
                // has a list to iterate, and Model no longer holds null.
                Model.GlazingOptions = new List<GlazingOption>();
            }

            foreach (var go in Model.GlazingOptions)
            {
                // Each stored option gets a new view model. View models from an earlier load were
                // dropped by the Clear above.
                var glazingOptionViewModel = new GlazingOptionViewModel();
                glazingOptionViewModel.UpdateFromModel(go, partsByPartNumber);
                GlazingOptions.Add(glazingOptionViewModel);
            }

            SsgGlazingOptions.Clear();

            if (Model.SsgGlazingOptions == null)
            {
                Model.SsgGlazingOptions = new List<GlazingOption>();
            }

            foreach (var go in Model.SsgGlazingOptions)
            {
                var glazingOptionViewModel = new GlazingOptionViewModel();
                glazingOptionViewModel.UpdateFromModel(go, partsByPartNumber);
                SsgGlazingOptions.Add(glazingOptionViewModel);
            }

            // These assignments go through the wrapper's own SetProperty setters, so each one
            // raises a change when its value differs.
            VerticalAdatporATD = Model.VerticalAdatporATD;
            VerticalGasketATD = Model.VerticalGasketATD;
            HorizontalAdaptorATD = Model.HorizontalAdaptorATD;
            HorizontalGasketATD = Model.HorizontalGasketATD;
            GasketAllowance = Model.GasketAllowance;
            IsVerticalAdaptorContinuous = Model.IsVerticalAdaptorContinuous;
            VerticalSsgAdaptorIsFullWidth = Model.VerticalSsgAdaptorIsFullWidth;
        }

        private void UpdateAssembliesFromModel(IReadOnlyDictionary<string, Part> parts)
        {
            // The factory's result is cast to FramingSystemComponentViewModel, so a result of any
            // other type throws here.
            var assemblies = Model.Assemblies
                .Select(a => (FramingSystemComponentViewModel)AssemblyViewModelFactory.Create(a)).ToList();

            Assemblies = new ObservableCollection<FramingSystemComponentViewModel>(assemblies);
            // Parts are resolved on the flat list before it is split. The split copies references,
            // so each per-type collection gets the same instances with parts already attached.
            UpdatePartDetailsOfAssemblyParts(parts);

            // Each filter keeps load order within its type. An assembly whose Type matches none of
            // these twelve filters stays only in Assemblies. Since UpdateModelAssemblies rebuilds
            // Assemblies from these lists, such an assembly is not written back.
            HeadAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.Head));

            SillAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.Sill));

            VerticalAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.VerticalMullion));

            LeftJambAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.JambLeft));

            RightJambAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.JambRight));

            HorizontalAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.HorizontalMullion));

            ContinuousSillAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.ContinuousSill));

            ContinuousHeadAssemblies =
               new ObservableCollection<FramingSystemComponentViewModel>(
               Assemblies.Where(fs => fs.Type == AssemblyType.ContinuousHead));

            HeadFaceCoverAssemblies =
               new ObservableCollection<FramingSystemComponentViewModel>(
               Assemblies.Where(fs => fs.Type == AssemblyType.HeadFaceCover));

            HorizontalFaceCoverAssemblies =
               new ObservableCollection<FramingSystemComponentViewModel>(
               Assemblies.Where(fs => fs.Type == AssemblyType.HorizontalFaceCover));

            SillFaceCoverAssemblies =
               new ObservableCollection<FramingSystemComponentViewModel>(
               Assemblies.Where(fs => fs.Type == AssemblyType.SillFaceCover));

            StopAssemblies =
                new ObservableCollection<FramingSystemComponentViewModel>(
                Assemblies.Where(fs => fs.Type == AssemblyType.Stop));
        }

        private void UpdateLinealComponentsFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Wraps every stored lineal component, then takes the first one of each needed type.
            // Later duplicates of that type remain only in LinealComponents.
            LinealComponents = Model.LinealComponents
                .Select(lc => new LinealComponentViewModel(lc))
                .ToList();

            // When Model has no glazing gasket, a new empty one is created. It is not added to
            // LinealComponents and reaches Model only through UpdateModelLinealComponents.
            GlazingGasketComponent =
               LinealComponents.FirstOrDefault(lc => lc.Type == LinealComponentType.GlazingGasket) ??
               new LinealComponentViewModel(LinealComponentType.GlazingGasket);

            UpdateLinealComponentSelectedPartRefs(GlazingGasketComponent, partsByPartNumber);


            FramePerimeter =
                LinealComponents.FirstOrDefault(lc => lc.Type == LinealComponentType.FramePerimeter) ??
                new LinealComponentViewModel(LinealComponentType.FramePerimeter);

            UpdateLinealComponentSelectedPartRefs(FramePerimeter, partsByPartNumber);
        }

        private void UpdateLinealComponentSelectedPartRefs(LinealComponentViewModel linealComponent, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Attaches Part objects by part number. Unlike UpdatePartDetailsOfAssemblyParts, an
            // unmatched number leaves the existing Part untouched instead of setting a
            // placeholder. The dictionary must be non-null whenever any part has a PartNumber.
            foreach (var part in linealComponent.Parts)
            {
                if (part.PartNumber != null)
                {
                    // On a miss, TryGetValue leaves the variable null, and the next line tests for
                    // that.
                    partsByPartNumber.TryGetValue(part.PartNumber, out var Part);
                    if (Part != null) part.Part = Part;
                }
            }
        }

        private void UpdateAccessoriesFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Same pattern as the lineal components: wrap every list, take the first of each of
            // four types, and create an empty list when a type is missing. All four typed
            // properties are non-null afterward.
            AccessoryLists = Model.AccessoryLists
                .Select(a => new AccessoryListViewModel(a)).ToList();

            WaterDamsAccessories =
               AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.WaterDams) ??
               new AccessoryListViewModel(AccessoryType.WaterDams);

            UpdateAccessoryComponentSelectedPartRefs(WaterDamsAccessories, partsByPartNumber);


            ZoneBridgesAccessories =
                AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.ZoneBridges) ??
                new AccessoryListViewModel(AccessoryType.ZoneBridges);

            UpdateAccessoryComponentSelectedPartRefs(ZoneBridgesAccessories, partsByPartNumber);


            PerLiteAccessories =
               AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerLite) ??
               new AccessoryListViewModel(AccessoryType.PerLite);

            UpdateAccessoryComponentSelectedPartRefs(PerLiteAccessories, partsByPartNumber);


            PerElevationAccessories =
                AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerElevation) ??
                new AccessoryListViewModel(AccessoryType.PerElevation);

            UpdateAccessoryComponentSelectedPartRefs(PerElevationAccessories, partsByPartNumber);
        }

        private void UpdateAccessoryComponentSelectedPartRefs(AccessoryListViewModel component, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Same lookup rules as UpdateLinealComponentSelectedPartRefs, applied to
            // AccessoryParts.
            foreach (var part in component.AccessoryParts)
            {
                if (part.PartNumber != null)
                {
                    partsByPartNumber.TryGetValue(part.PartNumber, out var Part);
                    if (Part != null) part.Part = Part;
                }
            }
        }

        public void UpdatePartDetailsOfAssemblyParts(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // A null dictionary skips resolution entirely, which is how the parameterless
            // constructor loads. Parts with a null PartNumber are left as they are.
            if (partsByPartNumber != null)
            {
                foreach (var assembly in Assemblies)
                {
                    // Dictionary lookup for each assembly part is O(1) and therefore near instantaneous
                    foreach (var assemblyPart in assembly.AssemblyParts)
                    {
                        if (assemblyPart.PartNumber != null)
                        {
                            Part part = null;
                            if (partsByPartNumber.TryGetValue(assemblyPart.PartNumber, out part))
                            {
                                assemblyPart.Part = part;
                            }
                            else
                            {
                                // A number missing from the dictionary gets a placeholder
                                // Part(null, null), so the part does not keep a Part from an
                                // earlier resolution.
                                assemblyPart.Part = new Part(null, null);
                            }
                        }
                    }
                }
            }
        }

        private void UpdateOrderPropertiesOfAssembliesInCollection(IList<FramingSystemComponentViewModel> assemblies)
        {
            // Writes each item's zero-based list position into Order. An empty collection changes
            // nothing, and a null one throws on Count.
            for (var i = 0; i < assemblies.Count; i++)
            {
                assemblies[i].Order = i;
            }
        }

        #region Commands

        /// <summary>
        /// Each command is created on first read and cached by the ?? operator, so every binding
        /// gets the same instance.
        /// </summary>
        public Prism.Commands.DelegateCommand AddGlazingOptionCommand =>
            _addGlazingOptionCommand ??
            (_addGlazingOptionCommand = new Prism.Commands.DelegateCommand(AddGlazingOption));


        public Prism.Commands.DelegateCommand AddSsgGlazingOptionCommand =>
            _addSsgGlazingOptionCommand ??
            (_addSsgGlazingOptionCommand = new Prism.Commands.DelegateCommand(AddSsgGlazingOption));
        
        public Prism.Commands.DelegateCommand<GlazingOptionViewModel> RemoveCapturedGlazingOptionCommand =>
            _removeCapturedGlazingOptionCommand ?? (_removeCapturedGlazingOptionCommand =
                new Prism.Commands.DelegateCommand<GlazingOptionViewModel>(RemoveCapturedGlazingOption));

        public Prism.Commands.DelegateCommand<GlazingOptionViewModel> RemoveSsgGlazingOptionCommand =>
            _removeSsgGlazingOptionCommand ?? (_removeSsgGlazingOptionCommand =
                new Prism.Commands.DelegateCommand<GlazingOptionViewModel>(RemoveSsgGlazingOption));

        private void AddGlazingOption()
        {
            // Adds the form's instance itself, with no validation or duplicate check. A fresh
            // instance then replaces it, so later form edits don't alter the added option, and the
            // setter's change notification shows a blank form.
            GlazingOptions.Add(NewGlazingOption);
            NewGlazingOption = new GlazingOptionViewModel();
        }

        private void AddSsgGlazingOption()
        {
            // Same as AddGlazingOption, but for the SSG list and its own form instance.
            SsgGlazingOptions.Add(NewSsgGlazingOption);
            NewSsgGlazingOption = new GlazingOptionViewModel();
        }

        private void RemoveCapturedGlazingOption(GlazingOptionViewModel govm)
        {
            // Remove returns false and changes nothing when govm is not in the list, including
            // when it is null.
            GlazingOptions.Remove(govm);
        }
        private void RemoveSsgGlazingOption(GlazingOptionViewModel govm)
        {
            // Touches only the SSG list; an equal option in GlazingOptions stays.
            SsgGlazingOptions.Remove(govm);
        }

        #endregion
    }
}
