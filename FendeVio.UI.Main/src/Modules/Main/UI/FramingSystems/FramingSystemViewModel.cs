/*
 * Wraps a FramingSystem model for editing in a WPF screen, exposing its scalar settings, its
 * assemblies split into per-type collections, its accessory lists, lineal components, glazing
 * options, stop adapter options and joint assemblies as bindable view models. The constructor
 * calls UpdateViewModelFromModel, which builds every sub-view-model from the model and resolves
 * part references through a dictionary keyed by part number. Edits stay in the view model until
 * UpdateModel copies them back into the same Model instance, step by step in a fixed order,
 * rebuilding the model's lists from the bound collections. ReplaceAssembly writes one assembly
 * into the model and then rebuilds the view-model side for that assembly's type. Validation runs
 * FluentValidation rules against Model after first copying the scalar properties into it, choosing
 * a metric or imperial rule set from the flag given at construction.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using FendeVio.Api.Validators;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.LinealComponents;
using FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;
using FendeVio.UI.Common.Extensions;
using FluentValidation;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Holds a reference to the model, not a copy: UpdateModel, ReplaceAssembly and every
    /// validation call write straight into Model, and the load steps also replace null option lists
    /// on it with empty ones.
    /// </summary>
    public class FramingSystemViewModel : ValidatableObservable
    {

        /// <summary>
        /// Becomes true as the constructor's last step, after all loading has run.
        /// </summary>
        private bool _doneInitilizing = false;

        #region --Lists--
        /// <summary>
        /// The two glazing option collections keep the same instance for the life of the view
        /// model; loading and the add and remove commands change their contents in place, so
        /// anything bound to them stays attached.
        /// </summary>
        public ObservableCollection<GlazingOptionViewModel> GlazingOptions { get; set; } = new ObservableCollection<GlazingOptionViewModel>();
        public ObservableCollection<GlazingOptionViewModel> SsgGlazingOptions { get; set; } = new ObservableCollection<GlazingOptionViewModel>();
        /// <summary>
        /// Replaced wholesale by UpdateJointPartMappingsFromModel on each load; as a plain
        /// auto-property the swap raises no property-change notification.
        /// </summary>
        public ObservableCollection<JointAssemblyViewModel> JointAssemblies { get; set; } = new ObservableCollection<JointAssemblyViewModel>();
        /// <summary>
        /// These three door jamb filler collections are plain auto-properties filled only by
        /// UpdateAssembliesFromModel; UpdateAssembliesFromModelByType does not refresh them and
        /// UpdateModelAssemblies does not read them.
        /// </summary>
        public ObservableCollection<IFramingSystemAssemblyViewModel> LeftDoorJambFillerAssemblies { get; set; } = new ObservableCollection<IFramingSystemAssemblyViewModel>();
        public ObservableCollection<IFramingSystemAssemblyViewModel> RightDoorJambFillerAssemblies { get; set; } = new ObservableCollection<IFramingSystemAssemblyViewModel>();
        public ObservableCollection<IFramingSystemAssemblyViewModel> FlatDoorJambFillerAssemblies { get; set; } = new ObservableCollection<IFramingSystemAssemblyViewModel>();
        #endregion
        #region --Properties--
        
        /// <summary>
        /// One validator per view model, shared by ValidateProperty and ValidateObject; it always
        /// validates Model, never the view-model fields directly.
        /// </summary>
        private FramingSystemValidator _validator = new FramingSystemValidator();
        private string? _description;
        private bool _isBetaEnabled;
        private string? _series;
        private FrameCategory _category;
        private string? _type;
        private double _glassThickness;
        private double _depth;
        private bool _hasFaceCovers;
        private bool _hasPressurePlates;
        private bool _stopsOnAllLites;
        private string _horizontalStopId;
        private string _verticalStopId;
        private bool _horizontalsContinuousIsChecked;
        private bool _verticalsContinuousIsChecked;
        private double _profile;
        private double _topCaulkJoint;
        private double _leftCaulkJoint;
        private double _bottomCaulkJoint;
        private double _rightCaulkJoint;
        private string? _glazingMethod;
        private SsgTypesEnum _ssgType;
        private string? _glassPosition;
        private double _defaultVerticalGlassBite;
        private double _defaultHorizontalGlassBite;
        private bool _hasContinuousHead;
        private bool _hasContinuousSill;
        private bool _doorJambsInterruptContinuousHead;
        private bool _doorJambsInterruptContinuousSill;
        private bool _wallJambsInterruptContinuousHead;
        private bool _wallJambsInterruptContinuousSill;
        private bool _wallJambsInterruptHead;
        private bool _wallJambsInterruptSill;
        private bool _subframeAdjacentVerticalsDoNotInterruptPerimeterCaulk;
        private string? _notes;
        private string? _url;
        /// <summary>
        /// used for displaying in datagrid, combined head/sill vert/horizontal and jamb lists
        /// </summary>
        private ObservableCollection<IFramingSystemAssemblyViewModel> _assemblies;
        private List<AccessoryListViewModel> _accessoryLists;
        private List<LinealComponentViewModel> _linealComponents;
        private GlazingOptionViewModel _newGlazingOption;
        private GlazingOptionViewModel _newSsgGlazingOption;
        private StopAdapterOptionViewModel? _selectedStopAdapterOption;
        private double _verticalAdaptorATD;
        private double _horizontalAdaptorATD;
        private double _verticalGasketATD;
        private double _horizontalGasketATD;
        private double _gasketAllowance;
        private bool _isVerticalAdaptorContinuous;
        private bool _verticalSsgAdaptorIsFullWidth;
        #endregion
        #region --Model--
        /// <summary>
        /// Assigning Model directly does not reload anything; UpdateViewModelFromModel has to be
        /// called afterwards for the bound properties and collections to reflect the new model.
        /// </summary>
        public FramingSystem Model { get; set; }
        /// <summary>
        /// Fixed at construction; it selects the "Metric" or "Imperial" rule set during validation
        /// and is passed to every assembly and joint assembly view model built here.
        /// </summary>
        public bool UseMetricValidation { get; }
        /// <summary>
        /// partsByPartNumber is used only while loading and is not stored, so later calls such as
        /// ReplaceAssembly and UpdatePartDetailsOfAssemblyParts need the dictionary passed again.
        /// </summary>
        public FramingSystemViewModel(FramingSystem framingSystem, IReadOnlyDictionary<string, Part> partsByPartNumber, bool useMetricValidation)
        {
            Model = framingSystem;
            UseMetricValidation = useMetricValidation;
            // These blank options are the objects AddGlazingOption and AddSsgGlazingOption later
            // append, so they must exist before the view is bound.
            _newGlazingOption = new GlazingOptionViewModel();
            _newSsgGlazingOption = new GlazingOptionViewModel();
            // StopAdapterOptions has to exist before UpdateViewModelFromModel runs, because both
            // the glazing and the stop adapter load steps add to it rather than creating it.
            _stopAdapterOptions = new ObservableCollection<StopAdapterOptionViewModel>();
            UpdateViewModelFromModel(partsByPartNumber);
            // When there is no running Application the null-conditional yields null, and when the
            // resource is not a bool the pattern fails; in both cases the beta flag stays false.
            if (System.Windows.Application.Current?.Resources["BetaEnabled"] is bool isBetaEnabled)
            {
                _isBetaEnabled = isBetaEnabled;
            }
            _doneInitilizing = true;
        }
        /// <summary>
        /// Writes one edited assembly into Model.Assemblies and refreshes the view-model
        /// collections from the model; the parts dictionary is needed again because the assembly
        /// view models are rebuilt.
        /// </summary>
        internal void ReplaceAssembly(IFramingSystemAssemblyViewModel assemblyToEdit, IFramingSystemAssemblyViewModel newAssembly, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // The cast throws InvalidCastException when the new assembly's model is not a
            // FramingSystemAssembly, before the model list is touched.
            var newFramingAssemblyToEdit = (FramingSystemAssembly)newAssembly.Model;

            // Matching is by Id only: the first model assembly with the old view model's Id is
            // overwritten at its existing index, keeping its place in the list; with no match the
            // new assembly is appended at the end.
            var framingSystemAssemblyToEdit = Model.Assemblies.FirstOrDefault(a => a.Id == assemblyToEdit.Id);
            if (framingSystemAssemblyToEdit != null)
            {
                var index = Model.Assemblies.IndexOf(framingSystemAssemblyToEdit);
                Model.Assemblies[index] = newFramingAssemblyToEdit;
            }
            else
            {
                Model.Assemblies.Add(newFramingAssemblyToEdit);
            }

            // Assemblies is rebuilt from the whole model but only the typed collection for
            // newAssembly.Type is refreshed, so the other typed collections keep their earlier
            // view-model instances, which are no longer the objects held in Assemblies.
            UpdateAssembliesFromModelByType(partsByPartNumber, newAssembly.Type);
        }
        #endregion
        /// <summary>
        /// Reads through to the model on every access, so it has no backing field and raises no
        /// change notification of its own.
        /// </summary>
        public string? Id => Model.Id;
        /// <summary>
        /// Set only from Model.Version while loading and written back unchanged by
        /// UpdateModelProperties; nothing in this class changes it otherwise.
        /// </summary>
        public int? Version { get; private set; }
        #region --Properties--
        public string? Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
        public string? Series
        {
            get => _series;
            set => SetProperty(ref _series, value);
        }
        public FrameCategory Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }
        public string? Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }
        public double GlassThickness
        {
            get => _glassThickness;
            set => SetProperty(ref _glassThickness, value);
        }
        public double Depth
        {
            get => _depth;
            set => SetProperty(ref _depth, value);
        }
        public bool HasFaceCovers
        {
            get => _hasFaceCovers;
            set => SetProperty(ref _hasFaceCovers, value);
        }
        public bool HasPressurePlates
        {
            get => _hasPressurePlates;
            set => SetProperty(ref _hasPressurePlates, value);
        }
        /// <summary>
        /// Still loaded from and saved to the model. Turning it off forces
        /// HorizontalsContinuousIsChecked on; turning it on leaves both continuous flags as they
        /// are.
        /// </summary>
        [System.Obsolete("Now a part of the Stop Adapter Option")]
        public bool StopsOnAllLites
        {
            get => _stopsOnAllLites;
            set
            {
                SetProperty(ref _stopsOnAllLites, value);
                if (!value)
                {
                    HorizontalsContinuousIsChecked = true;
                }
            }
        }
        [System.Obsolete("Now a part of the Stop Adapter Option")]
        public string HorizontalStopId
        {
            get => _horizontalStopId;
            set => SetProperty(ref _horizontalStopId, value);
        }
        [System.Obsolete("Now a part of the Stop Adapter Option")]
        public string VerticalStopId
        {
            get => _verticalStopId;
            set => SetProperty(ref _verticalStopId, value);
        }
        /// <summary>
        /// The setter ignores false, so this flag can only go from false to true and then stays
        /// true for the life of the view model. UpdateModelProperties turns it into
        /// Model.ContinuousType, Horizontal when true and Vertical otherwise.
        /// </summary>
        [System.Obsolete("Now a part of the Stop Adapter Option")]
        public bool HorizontalsContinuousIsChecked
        {
            get => _horizontalsContinuousIsChecked;
            set
            {
                if (!value) return;
                SetProperty(ref _horizontalsContinuousIsChecked, value);
            }
        }
        /// <summary>
        /// Same one-way rule as HorizontalsContinuousIsChecked. It is set on load, but
        /// UpdateModelProperties does not read it, since ContinuousType is derived from the
        /// horizontal flag alone.
        /// </summary>
        [System.Obsolete("Now a part of the Stop Adapter Option")]
        public bool VerticalsContinuousIsChecked
        {
            get => _verticalsContinuousIsChecked;
            set
            {
                if (!value) return;
                SetProperty(ref _verticalsContinuousIsChecked, value);
            }
        }

        public double Profile
        {
            get => _profile;
            set => SetProperty(ref _profile, value);
        }

        public double TopCaulkJoint
        {
            get => _topCaulkJoint;
            set => SetProperty(ref _topCaulkJoint, value);
        }
        public double LeftCaulkJoint
        {
            get => _leftCaulkJoint;
            set => SetProperty(ref _leftCaulkJoint, value);
        }
        public double BottomCaulkJoint
        {
            get => _bottomCaulkJoint;
            set => SetProperty(ref _bottomCaulkJoint, value);
        }
        public double RightCaulkJoint
        {
            get => _rightCaulkJoint;
            set => SetProperty(ref _rightCaulkJoint, value);
        }

        public string? GlazingMethod
        {
            get => _glazingMethod;
            set => SetProperty(ref _glazingMethod, value);
        }
        /// <summary>
        /// IsSsgSystem is computed from SsgType, so its change is raised by hand here; it is raised
        /// on every set, even when SetProperty found the value unchanged.
        /// </summary>
        public SsgTypesEnum SsgType
        {
            get => _ssgType;
            set
            {
                SetProperty(ref _ssgType, value);
                RaisePropertyChanged("IsSsgSystem");
            }
        }
        public bool IsSsgSystem => SsgType != SsgTypesEnum.None;
        /// <summary>
        /// Reading the property rewrites a stored "Flush" to "Front" and raises a change for it,
        /// bypassing SetProperty. UpdateModelProperties reads through this getter, so "Flush" never
        /// goes back to the model: a model value "Flush" is loaded, the first read turns the field
        /// into "Front", and the next save stores "Front".
        /// </summary>
        public string? GlassPosition
        {
            get
            {
                if (_glassPosition == "Flush")
                {
                    _glassPosition = "Front";
                    RaisePropertyChanged(nameof(GlassPosition));
                }
                return _glassPosition;
            }
            set => SetProperty(ref _glassPosition, value);
        }
        /// <summary>
        /// The setter walks Assemblies, so that collection has to be built first;
        /// UpdateViewModelFromModel loads assemblies before UpdatePropertiesFromModel, and the
        /// loaded bite then reaches each freshly built assembly model whenever it differs from the
        /// previous field value.
        /// </summary>
        public double DefaultVerticalGlassBite
        {
            get => _defaultVerticalGlassBite;
            set
            {
                // The value is pushed to the assemblies only when it actually changed. Only those
                // items in Assemblies whose model is a FramingSystemAssembly receive it.
                if (SetProperty(ref _defaultVerticalGlassBite, value))
                {
                    foreach (FramingSystemAssembly assembly in Assemblies.Select(a => a.Model).OfType<FramingSystemAssembly>())
                    {
                        assembly.DefaultVerticalGlassBite = value;
                    }
                }
            }
        }
        /// <summary>
        /// Works like DefaultVerticalGlassBite for the horizontal bite. Example: setting 0.5 when
        /// the field holds 0.25 writes 0.5 into each FramingSystemAssembly model in Assemblies;
        /// setting 0.5 again writes nothing because SetProperty returns false.
        /// </summary>
        public double DefaultHorizontalGlassBite
        {
            get => _defaultHorizontalGlassBite;
            set
            {
                if (SetProperty(ref _defaultHorizontalGlassBite, value))
                {
                    foreach (FramingSystemAssembly assembly in Assemblies.Select(a => a.Model).OfType<FramingSystemAssembly>())
                    {
                        assembly.DefaultHorizontalGlassBite = value;
                    }
                }
            }
        }
        public bool HasContinuousHead
        {
            get => _hasContinuousHead;
            set => SetProperty(ref _hasContinuousHead, value);
        }
        public bool HasContinuousSill
        {
            get => _hasContinuousSill;
            set => SetProperty(ref _hasContinuousSill, value);
        }
        public bool DoorJambsInterruptContinuousHead
        {
            get => _doorJambsInterruptContinuousHead;
            set => SetProperty(ref _doorJambsInterruptContinuousHead, value);
        }
        public bool DoorJambsInterruptContinuousSill
        {
            get => _doorJambsInterruptContinuousSill;
            set => SetProperty(ref _doorJambsInterruptContinuousSill, value);
        }
        /// <summary>
        /// The head flags keep one rule: WallJambsInterruptContinuousHead true implies
        /// WallJambsInterruptHead true. Turning the continuous flag on turns the plain flag on, and
        /// turning the plain flag off turns the continuous flag off; each cascade fires only on a
        /// real change, so the two setters cannot call each other endlessly.
        /// </summary>
        public bool WallJambsInterruptContinuousHead
        {
            get => _wallJambsInterruptContinuousHead;
            set
            {
                if (SetProperty(ref _wallJambsInterruptContinuousHead, value) && value)
                {
                    WallJambsInterruptHead = true;
                }
            }
        }
        /// <summary>
        /// Same pairing as for the head: turning this flag on forces WallJambsInterruptSill on, and
        /// turning WallJambsInterruptSill off forces this one off.
        /// </summary>
        public bool WallJambsInterruptContinuousSill
        {
            get => _wallJambsInterruptContinuousSill;
            set
            {
                if (SetProperty(ref _wallJambsInterruptContinuousSill, value) && value)
                {
                    WallJambsInterruptSill = true;
                }
            }
        }
        /// <summary>
        /// Load order matters because UpdatePropertiesFromModel sets the continuous flag first.
        /// Example: a model with WallJambsInterruptContinuousHead true and WallJambsInterruptHead
        /// false loads the continuous flag as true, which forces this flag true; this flag is then
        /// set false, which clears the continuous flag, leaving both false.
        /// </summary>
        public bool WallJambsInterruptHead
        {
            get => _wallJambsInterruptHead;
            set
            {
                if (SetProperty(ref _wallJambsInterruptHead, value) && !value)
                {
                    WallJambsInterruptContinuousHead = false;
                }
            }
        }
        public bool WallJambsInterruptSill
        {
            get => _wallJambsInterruptSill;
            set
            {
                if (SetProperty(ref _wallJambsInterruptSill, value) && !value)
                {
                    WallJambsInterruptContinuousSill = false;
                }
            }
        }
        public bool SubframeAdjacentVerticalsDoNotInterruptPerimeterCaulk
        {
            get => _subframeAdjacentVerticalsDoNotInterruptPerimeterCaulk;
            set => SetProperty(ref _subframeAdjacentVerticalsDoNotInterruptPerimeterCaulk, value);
        }
        public string? Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }
        /// <summary>
        /// Plain auto-property with no change notification; neither the load steps nor
        /// UpdateModelProperties touch it.
        /// </summary>
        public string? CadFilePath { get; set; }
        public string? Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }
        /// <summary>
        /// all assemblies
        /// </summary>
        public ObservableCollection<IFramingSystemAssemblyViewModel> Assemblies
        {
            // Replaced by UpdateAssembliesFromModel and UpdateAssembliesFromModelByType, and
            // cleared and refilled in place by UpdateModelAssemblies. After a full load its items
            // are the same instances as those in the typed collections. The MemberNotNull
            // attribute on the setter tells nullable analysis the field is assigned once the
            // setter has run.
            get => _assemblies; [MemberNotNull(nameof(_assemblies))]
            set => SetProperty(ref _assemblies, value);
        }
        public List<AccessoryListViewModel> AccessoryLists { get => _accessoryLists; [MemberNotNull(nameof(_accessoryLists))]
            set => SetProperty(ref _accessoryLists, value); }
        public List<LinealComponentViewModel> LinealComponents { get => _linealComponents; [MemberNotNull(nameof(_linealComponents))]
            set => SetProperty(ref _linealComponents, value); }
        /// <summary>
        /// AddGlazingOption appends this same instance and then puts a fresh blank one here, so
        /// edits made after adding no longer reach the added option; NewSsgGlazingOption behaves
        /// the same way for the Ssg list.
        /// </summary>
        public GlazingOptionViewModel NewGlazingOption { get => _newGlazingOption; set => SetProperty(ref _newGlazingOption, value); }
        public GlazingOptionViewModel NewSsgGlazingOption { get => _newSsgGlazingOption; set => SetProperty(ref _newSsgGlazingOption, value); }
        /// <summary>
        /// SA* - Used to set SA fields on json save
        /// </summary>
        public StopAdapterOptionViewModel? SelectedStopAdapterOption
        {
            get => _selectedStopAdapterOption; set => SetProperty(ref _selectedStopAdapterOption, value);
        }
        /// <summary>
        /// These ATD, allowance and adaptor values are plain numbers and flags loaded in
        /// UpdateGlazingOptionsFromModel and written back in UpdateModelGlazingOptions;
        /// VerticalAdatporATD maps to the model property of the same name.
        /// </summary>
        public double VerticalAdatporATD { get => _verticalAdaptorATD; set => SetProperty(ref _verticalAdaptorATD, value); }
        public double HorizontalAdaptorATD { get => _horizontalAdaptorATD; set => SetProperty(ref _horizontalAdaptorATD, value); }
        public double VerticalGasketATD { get => _verticalGasketATD; set => SetProperty(ref _verticalGasketATD, value); }
        public double HorizontalGasketATD { get => _horizontalGasketATD; set => SetProperty(ref _horizontalGasketATD, value); }
        public double GasketAllowance { get => _gasketAllowance; set => SetProperty(ref _gasketAllowance, value); }
        public bool IsVerticalAdaptorContinuous { get => _isVerticalAdaptorContinuous; set => SetProperty(ref _isVerticalAdaptorContinuous, value); }
        public bool VerticalSsgAdaptorIsFullWidth { get => _verticalSsgAdaptorIsFullWidth; set => SetProperty(ref _verticalSsgAdaptorIsFullWidth, value); }

        #region --Assembly Lists--
        /// <summary>
        /// Each typed collection holds the assemblies of one AssemblyType, filtered from Assemblies
        /// on load. When saving they are what counts, since UpdateModelAssemblies rebuilds
        /// Assemblies from them.
        /// </summary>
        private ObservableCollection<IFramingSystemAssemblyViewModel> _headAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _sillAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _verticalAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _leftJambAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _rightJambAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _horizontalAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _stopAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _operableWindowAdapterAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _continuousHeadAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _continuousSillAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _headFaceCoverAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _horizontalFaceCoverAssemblies;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _sillFaceCoverAssemblies;
        // These fields are probably not necessary but having them as properties will allow us to 
        // easily bind two different data grids to the individual type of assemblies 
        // instead of filter them when we set up the bindings in the xaml file.
        public ObservableCollection<IFramingSystemAssemblyViewModel> HeadAssemblies
        {
            get => _headAssemblies; [MemberNotNull(nameof(_headAssemblies))]
            set => SetProperty(ref _headAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> SillAssemblies
        {
            get => _sillAssemblies; [MemberNotNull(nameof(_sillAssemblies))]
            set => SetProperty(ref _sillAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> VerticalAssemblies
        {
            get => _verticalAssemblies; [MemberNotNull(nameof(_verticalAssemblies))]
             set => SetProperty(ref _verticalAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> LeftJambAssemblies
        {
            get => _leftJambAssemblies; [MemberNotNull(nameof(_leftJambAssemblies))]
            set => SetProperty(ref _leftJambAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> RightJambAssemblies
        {
            get => _rightJambAssemblies; [MemberNotNull(nameof(_rightJambAssemblies))]
            set => SetProperty(ref _rightJambAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> HorizontalAssemblies
        {
            get => _horizontalAssemblies; [MemberNotNull(nameof(_horizontalAssemblies))]
            set => SetProperty(ref _horizontalAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> StopAssemblies
        {

            get => _stopAssemblies; [MemberNotNull(nameof(_stopAssemblies))]
            set => SetProperty(ref _stopAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> OperableWindowAdapterAssemblies
        {

            get => _operableWindowAdapterAssemblies; [MemberNotNull(nameof(_operableWindowAdapterAssemblies))]
            set => SetProperty(ref _operableWindowAdapterAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> ContinuousHeadAssemblies
        {
            get => _continuousHeadAssemblies; [MemberNotNull(nameof(_continuousHeadAssemblies))]
             set => SetProperty(ref _continuousHeadAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> ContinuousSillAssemblies
        {
            get => _continuousSillAssemblies; [MemberNotNull(nameof(_continuousSillAssemblies))]
             set => SetProperty(ref _continuousSillAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> HeadFaceCoverAssemblies
        {
            get => _headFaceCoverAssemblies; [MemberNotNull(nameof(_headFaceCoverAssemblies))]
            set => SetProperty(ref _headFaceCoverAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> HorizontalFaceCoverAssemblies
        {
            get => _horizontalFaceCoverAssemblies; [MemberNotNull(nameof(_horizontalFaceCoverAssemblies))]
            set => SetProperty(ref _horizontalFaceCoverAssemblies, value);
        }
        public ObservableCollection<IFramingSystemAssemblyViewModel> SillFaceCoverAssemblies
        {
            get => _sillFaceCoverAssemblies; [MemberNotNull(nameof(_sillFaceCoverAssemblies))]
            set => SetProperty(ref _sillFaceCoverAssemblies, value);
        }

        #endregion
        #region --Accessories--
        /// <summary>
        /// The four accessory lists are picked out of AccessoryLists by type on load; a type
        /// missing from the model gets a new empty list.
        /// </summary>
        private AccessoryListViewModel _perLiteAccessories;
        private AccessoryListViewModel _waterDamsAccessories;
        private AccessoryListViewModel _zoneBridgesAccessories;
        public AccessoryListViewModel WaterDamsAccessories
        {
            get => _waterDamsAccessories; [MemberNotNull(nameof(_waterDamsAccessories))] 
            set => SetProperty(ref _waterDamsAccessories, value);
        }
        public AccessoryListViewModel ZoneBridgesAccessories {
            get => _zoneBridgesAccessories; [MemberNotNull(nameof(_zoneBridgesAccessories))] 
            set => SetProperty(ref _zoneBridgesAccessories, value); 
        }
        public AccessoryListViewModel PerLiteAccessories
        {
            get => _perLiteAccessories; [MemberNotNull(nameof(_perLiteAccessories))] 
            set => SetProperty(ref _perLiteAccessories, value);
        }
        #endregion
        #region --Lineal Components--
        /// <summary>
        /// GlazingGasketComponent and FramePerimeter are the only lineal components saved back to
        /// the model; a type missing from the model is created empty on load.
        /// </summary>
        private LinealComponentViewModel _glazingGasketComponent;
        private LinealComponentViewModel _framePerimeter;
        public LinealComponentViewModel GlazingGasketComponent
        {
            get => _glazingGasketComponent; [MemberNotNull(nameof(_glazingGasketComponent))] 
            set => SetProperty(ref _glazingGasketComponent, value);
        }
        public LinealComponentViewModel FramePerimeter
        {
            get => _framePerimeter; [MemberNotNull(nameof(_framePerimeter))] 
            set => SetProperty(ref _framePerimeter, value);
        }
        #endregion
        #region --Per Elevation Accesories--
        private AccessoryListViewModel _perElevationAccessories;

        public AccessoryListViewModel PerElevationAccessories
        {
            get => _perElevationAccessories; [MemberNotNull(nameof(_perElevationAccessories))] 
            set => SetProperty(ref _perElevationAccessories, value);
        }
        #endregion



        private ObservableCollection<StopAdapterOptionViewModel> _stopAdapterOptions;
        #endregion

        /// <summary>
        /// Filled on load with one view model per model option, each given this view model as its
        /// parent; UpdateStopAdaptorOptions turns them back into models with ToModel.
        /// </summary>
        public ObservableCollection<StopAdapterOptionViewModel> StopAdapterOptions { get => _stopAdapterOptions; set => SetProperty(ref _stopAdapterOptions, value); }

        /// <summary>
        /// Order matters: UpdateModelProperties must run before UpdateModelAccessories, which
        /// decides whether to keep the water dam and zone bridge lists from Model.SsgType, the
        /// value just copied in. Calling with no JointMappingView leaves Model.JointAssemblies as
        /// it was.
        /// </summary>
        public void UpdateModel(JointMappingView jointMappingView = null)
        {

            UpdateModelProperties();
            UpdateModelAssemblies();
            UpdateModelAccessories();
            UpdateModelLinealComponents();
            UpdateModelGlazingOptions();
            UpdateStopAdaptorOptions();
            UpdateModelJointAssemblies(jointMappingView);
        }

        /// <summary>
        /// Also called by both validation overrides, so the model's scalar fields are overwritten
        /// with the current view-model values each time validation runs, not only on save. Nulls
        /// are replaced: Description with an empty string, Type and GlazingMethod with "Other",
        /// GlassPosition with "Center"; Series, Notes and Url are copied as they are.
        /// </summary>
        private void UpdateModelProperties()
        {
            Model.Series = Series;
            Model.Description = Description ?? string.Empty;
            Model.Category = Category;
            Model.Type = Type ?? "Other";
            Model.GlassThickness = GlassThickness;
            Model.Depth = Depth;
            Model.HasFaceCovers = HasFaceCovers;
            Model.HasPressurePlates = HasPressurePlates;
            Model.StopsOnAllLites = StopsOnAllLites;
            Model.HorizontalStopId = HorizontalStopId;
            Model.VerticalStopId = VerticalStopId;
            // Only the horizontal flag decides: true gives ContinuousType.Horizontal, false gives
            // Vertical.
            Model.ContinuousType = HorizontalsContinuousIsChecked ? ContinuousType.Horizontal : ContinuousType.Vertical;
            Model.Profile = Profile;
            Model.TopCaulkJoint = TopCaulkJoint;
            Model.LeftCaulkJoint = LeftCaulkJoint;
            Model.BottomCaulkJoint = BottomCaulkJoint;
            Model.RightCaulkJoint = RightCaulkJoint;
            Model.GlazingMethod = GlazingMethod ?? "Other";
            Model.SsgType = SsgType;
            Model.GlassPosition = GlassPosition ?? "Center";
            Model.DefaultVerticalGlassBite = DefaultVerticalGlassBite;
            Model.DefaultHorizontalGlassBite = DefaultHorizontalGlassBite;
            Model.HasContinuousHead = HasContinuousHead;
            Model.HasContinuousSill = HasContinuousSill;
            Model.DoorJambsInterruptContinuousHead = DoorJambsInterruptContinuousHead;
            Model.DoorJambsInterruptContinuousSill = DoorJambsInterruptContinuousSill;
            Model.WallJambsInterruptContinuousHead = WallJambsInterruptContinuousHead;
            Model.WallJambsInterruptContinuousSill = WallJambsInterruptContinuousSill;
            Model.WallJambsInterruptHead = WallJambsInterruptHead;
            Model.WallJambsInterruptSill = WallJambsInterruptSill;
            Model.SubframeAdjacentVerticalsDoNotInterruptPerimeterCaulk = SubframeAdjacentVerticalsDoNotInterruptPerimeterCaulk;
            Model.Notes = Notes;
            Model.Url = Url;
            Model.Version = Version;
        }

        /// <summary>
        /// Sets through the public setters, so their cascades run during load: a false
        /// StopsOnAllLites forces HorizontalsContinuousIsChecked on before the continuous type is
        /// applied, the wall jamb flags affect each other, and the glass bite setters push into
        /// Assemblies, which must already be built.
        /// </summary>
        private void UpdatePropertiesFromModel()
        {
            Series = Model.Series;
            Category = Model.Category;
            Description = Model.Description;
            Type = Model.Type;
            GlassThickness = Model.GlassThickness;
            Depth = Model.Depth;
            HasFaceCovers = Model.HasFaceCovers;
            HasPressurePlates = Model.HasPressurePlates;
            StopsOnAllLites = Model.StopsOnAllLites;
            HorizontalStopId = Model.HorizontalStopId;
            VerticalStopId = Model.VerticalStopId;
            // Because these setters ignore false, only the flag matching the model's type changes:
            // with ContinuousType.Vertical the horizontal flag keeps whatever it holds, which may
            // be true from the StopsOnAllLites step above.
            HorizontalsContinuousIsChecked = Model.ContinuousType == ContinuousType.Horizontal;
            VerticalsContinuousIsChecked = Model.ContinuousType == ContinuousType.Vertical;
            Profile = Model.Profile;
            TopCaulkJoint = Model.TopCaulkJoint;
            LeftCaulkJoint = Model.LeftCaulkJoint;
            BottomCaulkJoint = Model.BottomCaulkJoint;
            RightCaulkJoint = Model.RightCaulkJoint;
            GlazingMethod = Model.GlazingMethod;
            SsgType = Model.SsgType;
            GlassPosition = Model.GlassPosition;
            DefaultVerticalGlassBite = Model.DefaultVerticalGlassBite;
            DefaultHorizontalGlassBite = Model.DefaultHorizontalGlassBite;
            HasContinuousHead = Model.HasContinuousHead;
            HasContinuousSill = Model.HasContinuousSill;
            DoorJambsInterruptContinuousHead = Model.DoorJambsInterruptContinuousHead;
            DoorJambsInterruptContinuousSill = Model.DoorJambsInterruptContinuousSill;
            WallJambsInterruptContinuousHead = Model.WallJambsInterruptContinuousHead;
            WallJambsInterruptContinuousSill = Model.WallJambsInterruptContinuousSill;
            WallJambsInterruptHead = Model.WallJambsInterruptHead;
            WallJambsInterruptSill = Model.WallJambsInterruptSill;
            SubframeAdjacentVerticalsDoNotInterruptPerimeterCaulk = Model.SubframeAdjacentVerticalsDoNotInterruptPerimeterCaulk;
            Notes = Model.Notes;
            Url = Model.Url;
            Version = Model.Version;
        }
        #region Update Stop Adapter Options
        /// <summary>
        /// Replaces the model's option list wholesale, so an option removed from StopAdapterOptions
        /// is gone from the model after saving.
        /// </summary>
        private void UpdateStopAdaptorOptions()
        {
            // The option models are copied into a list, so Model.StopAdaptorOptions reflects the
            // option view models as they are at this moment.
            var updatedOptionModels = StopAdapterOptions.Select(o => o.ToModel()).ToList();
            Model.StopAdaptorOptions = updatedOptionModels;
        }
        #endregion
        /// <summary>
        /// Model.JointAssemblies changes only when a JointMappingView is passed, and then holds
        /// whatever GetValidJointAssemblies returns.
        /// </summary>
        private void UpdateModelJointAssemblies(JointMappingView jointMappingView)
        {
            if(jointMappingView != null)
            {
                var assemblies = jointMappingView.GetValidJointAssemblies();
                Model.JointAssemblies = assemblies;
            }
        }
        #region Update Glazing Options
        private void UpdateModelGlazingOptions()
        {
            // These are copies of the option view models taken at this moment.
            Model.GlazingOptions = GlazingOptions.Select(go => go.ToModel()).ToList();
            Model.SsgGlazingOptions = SsgGlazingOptions.Select(go => go.ToModel()).ToList();
            // The ATD, allowance and adaptor values are copied as plain numbers and flags with no
            // unit conversion.
            Model.VerticalAdatporATD = VerticalAdatporATD;
            Model.VerticalGasketATD = VerticalGasketATD;
            Model.HorizontalAdaptorATD = HorizontalAdaptorATD;
            Model.HorizontalGasketATD = HorizontalGasketATD;
            Model.GasketAllowance = GasketAllowance;
            Model.IsVerticalAdaptorContinuous = IsVerticalAdaptorContinuous;
            Model.VerticalSsgAdaptorIsFullWidth = VerticalSsgAdaptorIsFullWidth;
        }
        #endregion
        #region UpdateModel Assemplies
        /// <summary>
        /// The typed collections drive the save: Assemblies is emptied and refilled from them in a
        /// fixed sequence, head first and operable window adapters last, so Model.Assemblies ends
        /// up grouped by type in that sequence and holds exactly the items of these thirteen
        /// collections.
        /// </summary>
        private void UpdateModelAssemblies()
        {
            Assemblies.Clear();
            // Order restarts at zero in each collection. Example: three head assemblies get Order
            // 0, 1 and 2, and the first sill assembly gets 0 again, its position within its own
            // collection.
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
            UpdateOrderPropertiesOfAssembliesInCollection(OperableWindowAdapterAssemblies);
            Assemblies.AddRange(OperableWindowAdapterAssemblies);

            // Each assembly view model writes its edits into its own model first, so the models
            // gathered below carry the current values.
            foreach (var assembly in Assemblies)
            {
                assembly.UpdateModel();
            }
            // Model.Assemblies is cleared and refilled rather than replaced, keeping the same list
            // instance; the cast throws if any assembly's model is not a FramingSystemAssembly.
            Model.Assemblies.Clear();
            Model.Assemblies.AddRange(Assemblies.Select(a => (FramingSystemAssembly)a.Model));
        }
        #endregion
        #region Update Model Accessories
        /// <summary>
        /// Model.AccessoryLists is rebuilt on each save. Example: with SsgType None it ends with
        /// two lists, PerLite then PerElevation; with any other SsgType it holds four, WaterDams,
        /// ZoneBridges, PerLite, PerElevation. Any other lists loaded into AccessoryLists are not
        /// written back.
        /// </summary>
        private void UpdateModelAccessories()
        {
            Model.AccessoryLists.Clear();
            // only do this for Glazing Convertors
            if (Model.SsgType != SsgTypesEnum.None)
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
        #endregion
        #region Update Model Lineal Components
        /// <summary>
        /// Model.LinealComponents ends up with exactly two entries, glazing gasket then frame
        /// perimeter, each taken after its view model has written its edits into its own model.
        /// </summary>
        private void UpdateModelLinealComponents()
        {
            Model.LinealComponents.Clear();
            GlazingGasketComponent.UpdateModel();
            Model.LinealComponents.Add(GlazingGasketComponent.Model);

            FramePerimeter.UpdateModel();
            Model.LinealComponents.Add(FramePerimeter.Model);
        }
        #endregion




        /// <summary>
        /// UpdateViewModelFromModel: This is used to initially set up the properties of the view model based on the model
        /// values we are passed when this view model is made. We need to create view models of sub-view models and set the collections
        /// of those respective types too to make databinding easier.
        /// </summary>
        /// <param name="parts"></param>
        [MemberNotNull(nameof(_assemblies))]
        [MemberNotNull(nameof(_headAssemblies))]
        [MemberNotNull(nameof(_sillAssemblies))]
        [MemberNotNull(nameof(_verticalAssemblies))]
        [MemberNotNull(nameof(_leftJambAssemblies))]
        [MemberNotNull(nameof(_rightJambAssemblies))]
        [MemberNotNull(nameof(_horizontalAssemblies))]
        [MemberNotNull(nameof(_continuousSillAssemblies))]
        [MemberNotNull(nameof(_continuousHeadAssemblies))]
        [MemberNotNull(nameof(_headFaceCoverAssemblies))]
        [MemberNotNull(nameof(_horizontalFaceCoverAssemblies))]
        [MemberNotNull(nameof(_sillFaceCoverAssemblies))]
        [MemberNotNull(nameof(_stopAssemblies))]
        [MemberNotNull(nameof(_operableWindowAdapterAssemblies))]
        [MemberNotNull(nameof(_zoneBridgesAccessories))]
        [MemberNotNull(nameof(_waterDamsAccessories))]
        [MemberNotNull(nameof(_perLiteAccessories))]
        [MemberNotNull(nameof(_perElevationAccessories))]
        [MemberNotNull(nameof(_accessoryLists))]
        [MemberNotNull(nameof(_linealComponents))]
        [MemberNotNull(nameof(_glazingGasketComponent))]
        [MemberNotNull(nameof(_framePerimeter))]
        public void UpdateViewModelFromModel(IReadOnlyDictionary<string, Part> parts)
        {
            // Temporarily disable temporary property validations to prevent
            // extra validation from firing needlessly. Re-enable when finished.
            ValidatePropertiesWhenSet = false;
            // The finally block restores the flag even when a load step throws, so a failed load
            // does not leave property validation switched off.
            try
            {
                // Assemblies are built before UpdatePropertiesFromModel because the glass bite
                // setters iterate Assemblies; joint assemblies come last and only need the model
                // and the parts dictionary.
                UpdateAssembliesFromModel(parts);
                UpdateAccessoriesFromModel(parts);
                UpdateLinealComponentsFromModel(parts);
                UpdateGlazingOptionsFromModel(parts);
                UpdateStopAdapterOptionsFromModel();
                UpdatePropertiesFromModel();
                UpdateJointPartMappingsFromModel(parts);
            }
            finally
            {
                ValidatePropertiesWhenSet = true;
            }
        }

        /// <summary>
        /// Builds a new collection on each load; every JointAssemblyViewModel gets the full parts
        /// dictionary and the unit flag.
        /// </summary>
        private void UpdateJointPartMappingsFromModel(IReadOnlyDictionary<string, Part> parts)
        {

            JointAssemblies = new ObservableCollection<JointAssemblyViewModel>(Model
                .JointAssemblies
                .Select(p => new JointAssemblyViewModel(p, parts, UseMetricValidation)));
        }

        /// <summary>
        /// A null option list on the model is replaced with an empty one, which changes the model
        /// itself. StopAdapterOptions is cleared first, so each load ends with one view model per
        /// model option.
        /// </summary>
        private void UpdateStopAdapterOptionsFromModel()
        {
            StopAdapterOptions.Clear();
            if (Model.StopAdaptorOptions == null) Model.StopAdaptorOptions = new List<StopAdapterOption>();
            foreach (var option in Model.StopAdaptorOptions)
            {
                StopAdapterOptions.Add(new StopAdapterOptionViewModel(option, this));
            }
        }

        /// <summary>
        /// Both glazing lists are cleared and refilled in place, and each option resolves its own
        /// parts through UpdateFromModel. A null list on the model becomes an empty list in the
        /// model.
        /// </summary>
        private void UpdateGlazingOptionsFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            GlazingOptions.Clear();
            if (Model.GlazingOptions == null) Model.GlazingOptions = new List<GlazingOption>();

            foreach (var option in Model.GlazingOptions)
            {
                var go = new GlazingOptionViewModel();
                go.UpdateFromModel(option, partsByPartNumber);
                GlazingOptions.Add(go);
            }
            SsgGlazingOptions.Clear();
            if (Model.SsgGlazingOptions == null) Model.SsgGlazingOptions = new List<GlazingOption>();
            foreach (var option in Model.SsgGlazingOptions)
            {
                var go = new GlazingOptionViewModel();
                go.UpdateFromModel(option, partsByPartNumber);
                SsgGlazingOptions.Add(go);
            }
            // Adds to StopAdapterOptions without clearing it; within UpdateViewModelFromModel
            // these entries are cleared again by UpdateStopAdapterOptionsFromModel, which runs
            // right after this step.
            if (Model.StopAdaptorOptions != null)
            {
                foreach (var option in Model.StopAdaptorOptions)
                {
                    var sao = new StopAdapterOptionViewModel(option, this);
                    StopAdapterOptions.Add(sao);
                }
            }
            VerticalAdatporATD = Model.VerticalAdatporATD;
            VerticalGasketATD = Model.VerticalGasketATD;
            HorizontalAdaptorATD = Model.HorizontalAdaptorATD;
            HorizontalGasketATD = Model.HorizontalGasketATD;
            GasketAllowance = Model.GasketAllowance;
            IsVerticalAdaptorContinuous = Model.IsVerticalAdaptorContinuous;
            VerticalSsgAdaptorIsFullWidth = Model.VerticalSsgAdaptorIsFullWidth;
        }

        /// <summary>
        /// Converts the given model list into different types of assemblies in the view model 
        /// and overwrites the generic assemblies variable with the correct types
        /// </summary>
        /// <param name="parts"></param>
        [MemberNotNull(nameof(_assemblies))]
        [MemberNotNull(nameof(_headAssemblies))]
        [MemberNotNull(nameof(_sillAssemblies))]
        [MemberNotNull(nameof(_verticalAssemblies))]
        [MemberNotNull(nameof(_leftJambAssemblies))]
        [MemberNotNull(nameof(_rightJambAssemblies))]
        [MemberNotNull(nameof(_horizontalAssemblies))]
        [MemberNotNull(nameof(_continuousSillAssemblies))]
        [MemberNotNull(nameof(_continuousHeadAssemblies))]
        [MemberNotNull(nameof(_headFaceCoverAssemblies))]
        [MemberNotNull(nameof(_horizontalFaceCoverAssemblies))]
        [MemberNotNull(nameof(_sillFaceCoverAssemblies))]
        [MemberNotNull(nameof(_stopAssemblies))]
        [MemberNotNull(nameof(_operableWindowAdapterAssemblies))]
        private void UpdateAssembliesFromModel(IReadOnlyDictionary<string, Part> parts)
        {
            // Convert the model to an observable collection type, this way we can easily update the GUI when this list is modified
            var newAssemblies = Model.Assemblies.Select(a => AssemblyViewModelFactory.CreateForFramingSystem(a, this, UseMetricValidation, parts.Values.ToList())).ToList();
            // The factory chooses the view model for each model assembly and receives the full
            // part list, built again from the dictionary for each assembly. This replaces the
            // Assemblies instance rather than refilling it.
            Assemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(newAssemblies);
            // Parts are resolved before the typed collections are filtered out; since those
            // collections share the same instances, they see the resolved parts as well.
            UpdatePartDetailsOfAssemblyParts(parts);

            // Shard this list into all of the specific assembly types, this will make it easier to data bind 
            // seperate lists into different DataGrids on the GUI
            HeadAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.Head));
            SillAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.Sill));
            VerticalAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.Vertical));
            LeftJambAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.LeftJamb));
            RightJambAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RightJamb));
            // ExtentionMember assemblies go to HorizontalAssemblies and ExtentionMemberFaceCover
            // to HorizontalFaceCoverAssemblies. An assembly whose Type matches none of these
            // sixteen filters appears only in Assemblies.
            HorizontalAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ExtentionMember));
            ContinuousSillAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ContinuousSill));
            ContinuousHeadAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ContinuousHead));
            HeadFaceCoverAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.HeadFaceCover));
            HorizontalFaceCoverAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ExtentionMemberFaceCover));
            SillFaceCoverAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.SillFaceCover));
            StopAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.StopAssembly));
            OperableWindowAdapterAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.OperableWindowAdapterAssembly));
            LeftDoorJambFillerAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.LeftDoorJambFillerAssembly));
            RightDoorJambFillerAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RightDoorJambFillerAssembly));
            FlatDoorJambFillerAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.FlatDoorJambFillerAssembly));
        }
        /// <summary>
        /// UpdateAssembliesFromModelByType: Used to rebuild the assemblies collection from the model and reset
        /// the collection of the given assembly type.
        /// </summary>
        /// <param name="parts"></param>
        /// <param name="assemblyType"></param>
        [MemberNotNull(nameof(_assemblies))]
        [MemberNotNull(nameof(_headAssemblies))]
        [MemberNotNull(nameof(_sillAssemblies))]
        [MemberNotNull(nameof(_verticalAssemblies))]
        [MemberNotNull(nameof(_leftJambAssemblies))]
        [MemberNotNull(nameof(_rightJambAssemblies))]
        [MemberNotNull(nameof(_horizontalAssemblies))]
        [MemberNotNull(nameof(_continuousSillAssemblies))]
        [MemberNotNull(nameof(_continuousHeadAssemblies))]
        [MemberNotNull(nameof(_headFaceCoverAssemblies))]
        [MemberNotNull(nameof(_horizontalFaceCoverAssemblies))]
        [MemberNotNull(nameof(_sillFaceCoverAssemblies))]
        [MemberNotNull(nameof(_stopAssemblies))]
        [MemberNotNull(nameof(_operableWindowAdapterAssemblies))]
        private void UpdateAssembliesFromModelByType(IReadOnlyDictionary<string, Part> parts, AssemblyType assemblyType)
        {
            // Convert the model to an observable collection type, this way we can easily update the GUI when this list is modified
            var newAssemblies = Model.Assemblies.Select(a => AssemblyViewModelFactory.CreateForFramingSystem(a, this, UseMetricValidation, parts.Values.ToList())).ToList();
            Assemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(newAssemblies);
            UpdatePartDetailsOfAssemblyParts(parts);
            // Only the collection for the given type is rebuilt from the new Assemblies; thirteen
            // types have a case.
            switch (assemblyType)
            {
                case AssemblyType.Head:
                    HeadAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.Head));
                    return;

                case AssemblyType.Sill:
                    SillAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.Sill));
                    return;

                case AssemblyType.Vertical:
                    VerticalAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.Vertical));
                    return;

                case AssemblyType.LeftJamb:
                    LeftJambAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.LeftJamb));
                    return;

                case AssemblyType.RightJamb:
                    RightJambAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.RightJamb));
                    return;
                case AssemblyType.ExtentionMember:
                    HorizontalAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ExtentionMember));
                    return;
                case AssemblyType.ContinuousSill:
                    ContinuousSillAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ContinuousSill));
                    return;
                case AssemblyType.ContinuousHead:
                    ContinuousHeadAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ContinuousHead));
                    return;
                case AssemblyType.HeadFaceCover:
                    HeadFaceCoverAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.HeadFaceCover));
                    return;
                case AssemblyType.ExtentionMemberFaceCover:
                    HorizontalFaceCoverAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.ExtentionMemberFaceCover));
                    return;
                case AssemblyType.SillFaceCover:
                    SillFaceCoverAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.SillFaceCover));
                    return;
                case AssemblyType.StopAssembly:
                    StopAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.StopAssembly));
                    return;
                case AssemblyType.OperableWindowAdapterAssembly:
                    OperableWindowAdapterAssemblies = new ObservableCollection<IFramingSystemAssemblyViewModel>(Assemblies.Where(fs => fs.Type == AssemblyType.OperableWindowAdapterAssembly));
                    return;
                // The three door jamb filler types, and any other value, end here; by then
                // Model.Assemblies and Assemblies have already been replaced, so the exception
                // leaves those changes in place.
                default:
                    throw new ArgumentOutOfRangeException(nameof(assemblyType), assemblyType, null);
            }
        }
        /// <summary>
        /// UpdateLinealComponentsFromModel: Used to create view model version of each item in the model's lineal component list
        /// and pick out the components needed to databind.
        /// </summary>
        /// <param name="partsByPartNumber"></param>
        [MemberNotNull(nameof(_linealComponents))]
        [MemberNotNull(nameof(_glazingGasketComponent))]
        [MemberNotNull(nameof(_framePerimeter))]
        private void UpdateLinealComponentsFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // Convert the model list to an observable list of view models.
            LinealComponents = Model.LinealComponents.Select(lc => new LinealComponentViewModel(lc)).ToList();

            // The first component of each type is taken; a second one of the same type stays in
            // LinealComponents but is not picked. A missing type gets a new empty view model that
            // is not added to LinealComponents.
            GlazingGasketComponent = LinealComponents.FirstOrDefault(lc => lc.Type == LinealComponentType.GlazingGasket) ?? new LinealComponentViewModel(LinealComponentType.GlazingGasket);
            UpdateLinealComponentSelectedPartRefs(GlazingGasketComponent, partsByPartNumber);

            FramePerimeter = LinealComponents.FirstOrDefault(lc => lc.Type == LinealComponentType.FramePerimeter) ?? new LinealComponentViewModel(LinealComponentType.FramePerimeter);
            UpdateLinealComponentSelectedPartRefs(FramePerimeter, partsByPartNumber);
        }

        /// <summary>
        /// Unlike UpdatePartDetailsOfAssemblyParts, a part number not found in the dictionary
        /// leaves the existing Part untouched, and a null part number is skipped.
        /// </summary>
        private void UpdateLinealComponentSelectedPartRefs(LinealComponentViewModel linealComponent, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (var linealComponentPart in linealComponent.Parts)
            {
                if(linealComponentPart.PartNumber != null)
                {
                    // TryGetValue leaves part null when the key is absent, which the null check
                    // below relies on.
                    partsByPartNumber.TryGetValue(linealComponentPart.PartNumber, out Part part);
                    if(part != null)
                    {
                        linealComponentPart.Part = part;
                    }
                }
            }
        }

        /// <summary>
        /// UpdateAccessoriesFromModel: Used to create view model version of each item in the model's accessory list
        /// and pick out the accessory lists needed to databind.
        /// </summary>
        /// <param name="partsByPartNumber"></param>
        [MemberNotNull(nameof(_accessoryLists))]
        [MemberNotNull(nameof(_zoneBridgesAccessories))]
        [MemberNotNull(nameof(_waterDamsAccessories))]
        [MemberNotNull(nameof(_perLiteAccessories))]
        [MemberNotNull(nameof(_perElevationAccessories))]
        private void UpdateAccessoriesFromModel(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            // One view model per model list; the four typed properties below are picked from these
            // by AccessoryType.
            AccessoryLists = Model.AccessoryLists.Select(al => new AccessoryListViewModel(al)).ToList();


            // The first list of each type wins. A missing type gets a new empty list that is not
            // added to AccessoryLists, yet UpdateModelAccessories still saves it.
            WaterDamsAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.WaterDams) ?? new AccessoryListViewModel(AccessoryType.WaterDams);
            UpdateAccessoryComponentSelectedPartRefs(WaterDamsAccessories, partsByPartNumber);

            ZoneBridgesAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.ZoneBridges) ?? new AccessoryListViewModel(AccessoryType.ZoneBridges);
            UpdateAccessoryComponentSelectedPartRefs(ZoneBridgesAccessories, partsByPartNumber);

            PerLiteAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerLite) ?? new AccessoryListViewModel(AccessoryType.PerLite);
            UpdateAccessoryComponentSelectedPartRefs(PerLiteAccessories, partsByPartNumber);

            PerElevationAccessories = AccessoryLists.FirstOrDefault(fs => fs.Type == AccessoryType.PerElevation) ?? new AccessoryListViewModel(AccessoryType.PerElevation);
            UpdateAccessoryComponentSelectedPartRefs(PerElevationAccessories, partsByPartNumber);
        }

        /// <summary>
        /// Called for all four accessory lists with the same rule as for lineal components: found
        /// parts are assigned, and a missing part number leaves Part as it was.
        /// </summary>
        private void UpdateAccessoryComponentSelectedPartRefs(AccessoryListViewModel zoneBridgesAccessories, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            foreach (var accessoryPart in zoneBridgesAccessories.AccessoryParts)
            {
                if (accessoryPart.PartNumber != null)
                {
                    partsByPartNumber.TryGetValue(accessoryPart.PartNumber, out Part part);
                    if (part != null)
                    {
                        accessoryPart.Part = part;
                    }
                }
            }
        }

        /// <summary>
        /// A null dictionary makes this do nothing, and assembly parts without a part number are
        /// skipped.
        /// </summary>
        public void UpdatePartDetailsOfAssemblyParts(IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            if (partsByPartNumber != null)
            {
                foreach (var assembly in Assemblies)
                {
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
                                // A part number missing from the dictionary gets an empty Part
                                // rather than keeping its old one, so afterwards every assembly
                                // part with a part number has a non-null Part.
                                assemblyPart.Part = new Part(null, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each item its index as Order, from 0 to Count − 1; an empty collection is left
        /// unchanged.
        /// </summary>
        private void UpdateOrderPropertiesOfAssembliesInCollection(IList<IFramingSystemAssemblyViewModel> assemblies)
        {
            for (int i = 0; i < assemblies.Count; i++)
            {
                assemblies[i].Order = i;
            }
        }

        private DelegateCommand _addGlazingOptionCommand;
        /// <summary>
        /// The command is created on first access and cached in the field, so every binding gets
        /// the same instance.
        /// </summary>
        public DelegateCommand AddGlazingOptionCommand => _addGlazingOptionCommand ?? (_addGlazingOptionCommand = new DelegateCommand(AddGlazingOption));
        private void AddGlazingOption()
        {
            // The current NewGlazingOption object itself is appended; swapping in a new one
            // afterwards gives the next add a blank option.
            GlazingOptions.Add(NewGlazingOption);
            NewGlazingOption = new GlazingOptionViewModel();
        }

        private DelegateCommand _addSsgGlazingOptionCommand;
        public DelegateCommand AddSsgGlazingOptionCommand => _addSsgGlazingOptionCommand ?? (_addSsgGlazingOptionCommand = new DelegateCommand(AddSsgGlazingOption));
        private void AddSsgGlazingOption()
        {
            // Same pattern as AddGlazingOption, but for the Ssg glazing list.
            SsgGlazingOptions.Add(NewSsgGlazingOption);
            NewSsgGlazingOption = new GlazingOptionViewModel();
        }

        private DelegateCommand<GlazingOptionViewModel> _removeCapturedGlazingOptionCommand;
        public DelegateCommand<GlazingOptionViewModel> RemoveCapturedGlazingOptionCommand => _removeCapturedGlazingOptionCommand ?? (_removeCapturedGlazingOptionCommand = new DelegateCommand<GlazingOptionViewModel>(RemoveCapturedGlazingOption));

        private void RemoveCapturedGlazingOption(GlazingOptionViewModel govm)
        {
            // An option not in the list, including null, leaves the list unchanged.
            GlazingOptions.Remove(govm);
        }
        private DelegateCommand<GlazingOptionViewModel> _removeSsgGlazingOptionCommand;
        public DelegateCommand<GlazingOptionViewModel> RemoveSsgGlazingOptionCommand => _removeSsgGlazingOptionCommand ?? (_removeSsgGlazingOptionCommand = new DelegateCommand<GlazingOptionViewModel>(RemoveSsgGlazingOption));

        private void RemoveSsgGlazingOption(GlazingOptionViewModel govm)
        {
            SsgGlazingOptions.Remove(govm);
        }


        /// <summary>
        /// Every single-property validation first copies all scalar properties into Model, then
        /// runs the "default" rule set plus "Metric" or "Imperial", narrowed by propertyName
        /// through the first delegate.
        /// </summary>
        protected override FluentValidation.Results.ValidationResult ValidateProperty(string propertyName)
        {
            var measurementValidation = UseMetricValidation ? "Metric" : "Imperial";

            UpdateModelProperties();
            return _validator.Validate(Model, ruleSet => ruleSet.ForProperty(propertyName), options => options.IncludeRuleSets("default", measurementValidation));
        }
        /// <summary>
        /// Runs every rule in "default" and in the chosen unit rule set. Only the scalar properties
        /// are refreshed in Model first; assemblies, accessories and options are checked as they
        /// stood after the last load or UpdateModel.
        /// </summary>
        protected override FluentValidation.Results.ValidationResult ValidateObject()
        {
            string measurementValidation = UseMetricValidation ? "Metric" : "Imperial";

            UpdateModelProperties();
            return _validator.Validate(Model, options => options.IncludeRuleSets("default", measurementValidation));
        }
    }
}
