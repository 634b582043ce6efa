/*
 * Backs a dialog that edits one door frame system and the parts assigned to each of its
 * components. OnDialogOpening must run first: it loads the door frame or creates a new one, builds
 * the part lookups, and creates one ComponentQuickViewModel per fixed component id. Each component
 * view model is also sorted into an optimized, measured or counted list. On Save and Close the
 * mapped entity is inserted or updated. The component parts are then stamped with the system id,
 * and each component view model is handed to SystemComponentUpdateService. Cancel and a successful
 * save both close the dialog through RequestClose.
 */
using AutoMapper;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FendeVio.Controls.Common;
using FendeVio.Controls.FramingSystems;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Utilities;
using static FendeVio.Controls.DoorFrames.EntranceEnums;

namespace FendeVio.Controls.DoorFrames
{
    /// <summary>
    /// Dialog view model for the door frame configurator. Services come from the constructor, and
    /// state is filled by OnDialogOpening. The view binds to the component properties below, which
    /// SaveSystem later reads back.
    /// </summary>
    public class DoorFrameConfiguratorViewModel : ConfiguratorBase, IDialogAware
    {
        #region Services

        private readonly Data.Services.MSAccess.IDoorFrameService doorFrameService;
        private readonly IMapper mapper;
        private readonly Data.Services.MSAccess.IJobPartService jobPartService;
        private readonly FramingSystems.SystemComponentUpdateService systemUpdateService;

        #endregion Services

        #region Fields
        /// <summary>
        /// Part lookup keyed by PartID, rebuilt on each OnDialogOpening. Component parts whose
        /// PartId has no entry here are left out of the component view models.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, Part> partsById;
        private ViewModels.DoorFrameViewModel _doorFrameViewModel;
        private ComponentDictionary _components;
        private RelayCommand _cancelCommand;
        private RelayCommand _OpenWebAddressCommand;
        private RelayCommand _saveAndCloseCommand;

        /// <summary>
        /// Backing fields for the component view models; InitComponentViewModels sets each one
        /// once, by component id.
        /// </summary>
        private FramingSystems.ComponentQuickViewModel _DoorFramePackageComponent;

        private FramingSystems.ComponentQuickViewModel _PerLeftJambComponent;


        private FramingSystems.ComponentQuickViewModel _PerRightJambComponent;


        private FramingSystems.ComponentQuickViewModel _PerHeadComponent;


        private FramingSystems.ComponentQuickViewModel _PerThresholdComponent;


        private FramingSystems.ComponentQuickViewModel _PerDoorFrameComponent;


        private FramingSystems.ComponentQuickViewModel _LeftJambComponent;


        private FramingSystems.ComponentQuickViewModel _RightJambComponent;


        private FramingSystems.ComponentQuickViewModel _DoorHeadComponent;


        private FramingSystems.ComponentQuickViewModel _TransomHeadComponent;


        private FramingSystems.ComponentQuickViewModel _ThresholdComponent;


        private FramingSystems.ComponentQuickViewModel _LeftJambDoorStopComponent;


        private FramingSystems.ComponentQuickViewModel _RightJambDoorStopComponent;


        private FramingSystems.ComponentQuickViewModel _DoorHeadStopComponent;


        private FramingSystems.ComponentQuickViewModel _HorizontalTransomGlassStopComponent;


        private FramingSystems.ComponentQuickViewModel _VerticalTransomGlassStopComponent;


        private FramingSystems.ComponentQuickViewModel _WeatherStrippingComponent;


        private FramingSystems.ComponentQuickViewModel _LeftJambSideliteFillerComponent;


        private FramingSystems.ComponentQuickViewModel _RightJambSideliteFillerComponent;


        private FramingSystems.ComponentQuickViewModel _LeftJambWallFillerComponent;


        private FramingSystems.ComponentQuickViewModel _RightJambWallFillerComponent;
        /// <summary>
        /// Each component view model is added to exactly one of these three lists when it is
        /// created. SaveSystem persists the optimized, measured and counted lists in that order, so
        /// a view model missing from all three would not be saved.
        /// </summary>
        private List<FramingSystems.ComponentQuickViewModel> OptimizedComponents { get; set; } = new List<FramingSystems.ComponentQuickViewModel>();
        private List<FramingSystems.ComponentQuickViewModel> MeasuredComponents { get; set; } = new List<FramingSystems.ComponentQuickViewModel>();
        private List<FramingSystems.ComponentQuickViewModel> CountedComponents { get; set; } = new List<FramingSystems.ComponentQuickViewModel>();
        #endregion Fields

        #region Constructors

        public DoorFrameConfiguratorViewModel(
            Data.Services.MSAccess.IDoorFrameService doorFrameService,
            IMapper mapper,
            IFormNavigationService formNavigationService,
            Data.Services.MSAccess.IPartService partService,
            Data.Services.MSAccess.IJobPartService jobPartService,
            IMessageDialog messageDialog,
            IFileService fileService,
            Controls.FramingSystems.SystemComponentUpdateService systemUpdateService
            )
            : base(formNavigationService, partService, messageDialog, fileService)
        {
            // Only the four services specific to this dialog are kept here; the shared services go
            // to ConfiguratorBase.
            this.doorFrameService = doorFrameService;
            this.mapper = mapper;
            this.jobPartService = jobPartService;
            this.systemUpdateService = systemUpdateService;
            // The constructor loads the full catalogue and sorts it by PartNumber for the Parts
            // collection. This is separate from the job-specific list that OnDialogOpening may
            // load for the lookups.
            var parts = partService.FindAll().ToList();
            parts.Sort((p1, p2) => p1.PartNumber.CompareTo(p2.PartNumber));
            Parts = new ObservableCollection<Part>(parts);
        }

        #endregion Constructors
        #region Events

        /// <summary>
        /// Raised with null on cancel and with the saved DoorFrame on a successful save, so the
        /// listener can tell the two apart by the argument.
        /// </summary>
        public event Action<object> RequestClose;

        #endregion Events

        #region Properties

        #region DialogAware properties
        /// <summary>
        /// Starts at a fixed caption; nothing in this class changes it after that.
        /// </summary>
        private string _Title = "Edit DoorFrame";

        public string Title
        {
            get { return _Title; }
            set { Set(ref _Title, value); }
        }

        /// <summary>
        /// Starts as true but is always overwritten in OnDialogOpening, before any save can read
        /// it.
        /// </summary>
        private bool _inEditMode = true;
        #endregion DialogAware properties

        public ViewModels.DoorFrameViewModel DoorFrameViewModel { 
            get {return _doorFrameViewModel;}
            set
            {
                Set(ref _doorFrameViewModel, value);
                // IsMasterSystem and IsCopyFromMaster are computed from DoorFrameViewModel and
                // have no setters, so their change notices must be raised here whenever the view
                // model is replaced.
                RaisePropertyChanged(nameof(IsMasterSystem)); 
                RaisePropertyChanged(nameof(IsCopyFromMaster)); 
            }
        }
        public ComponentDictionary Components
        {
            get { return _components; }
            set
            {
                Set(ref _components, value);
            }
        }
        
        public bool InEditMode
        {
            get { return _inEditMode; }
            set { Set(ref _inEditMode, value); }
        }
        /// <summary>
        /// A system with no view model, or with a null or zero JobId, counts as a master system.
        /// </summary>
        public bool IsMasterSystem { get { return (DoorFrameViewModel?.JobId ?? 0) == 0; } }
        /// <summary>
        /// True when OriginalId is set and nonzero; a null view model or null OriginalId gives
        /// false.
        /// </summary>
        public bool IsCopyFromMaster { get { return (DoorFrameViewModel?.OriginalId ?? 0) != 0; } }


        #endregion Properties

        #region Combobox lists

        /// <summary>
        /// The combo box lists return the shared lists from EntranceEnums, so every dialog instance
        /// binds to the same list objects.
        /// </summary>
        public List<ComboBoxStringItem> Hinges
        {
            get { return EntranceEnums.Hinges; }
        }
        public List<ComboBoxStringItem> SwingDirections
        {
            get { return EntranceEnums.SwingDirections; }
        }
        public List<ComboBoxStringItem> PivotTypes
        {
            get { return EntranceEnums.PivotTypes; }
        }
        public List<ComboBoxStringItem> ClosureTypes
        {
            get { return EntranceEnums.ClosureTypes; }
        }
        public List<ComboBoxStringItem> EntranceTypes
        {
            get { return EntranceEnums.EntranceTypes; }
        }
        public List<ComboBoxStringItem> BulkheadFillerHandlingOptions
        {
            get { return EntranceEnums.BulkheadFillerHandlingOptions; }
        }
        public List<ComboBoxStringItem> FrameStyles
        {
            get { return EntranceEnums.FrameStyles; }
        }
        #endregion Combobox lists
        #region Commands

        public RelayCommand CancelCommand
        {
            get
            {
                // Created lazily and cached, so the binding always gets the same command instance.
                return _cancelCommand ??
                    (_cancelCommand = new RelayCommand(ExecuteCancelCommand));
            }
        }
        private void ExecuteCancelCommand()
        {
            // Closes with a null result, which tells the caller that nothing was saved.
            RequestClose?.Invoke(null);
        }

        public RelayCommand OpenWebAddressCommand
        {
            get
            {
                return _OpenWebAddressCommand ??
                    (_OpenWebAddressCommand = new RelayCommand(ExecuteOpenWebAddressCommand));
            }
        }
        private void ExecuteOpenWebAddressCommand()
        {
            try
            {
                // Only absolute http or https URLs get through. A relative path, a file URI or
                // another scheme shows a message and never reaches Process.Start.
                if (!Uri.TryCreate(DoorFrameViewModel.Url, UriKind.Absolute, out var parsedUrl) ||
                    (parsedUrl.Scheme != Uri.UriSchemeHttp &&
                     parsedUrl.Scheme != Uri.UriSchemeHttps))
                {
                    messageDialog.ShowError("Invalid Web Address", "The web address does not appear to be a valid HTTP or HTTPS URL.");
                    return;
                }
                // The parsed Uri is passed as text to Process.Start, which hands it to the shell's
                // default handler for that scheme.
                Process.Start(parsedUrl.ToString());
            }
            catch (Exception ex)
            {
                // Any exception, including one from Process.Start, is shown to the user and not
                // rethrown, so the dialog stays open.
                messageDialog.ShowError("Error opening Web Address", ex);
            }
        }
        public RelayCommand SaveAndCloseCommand
        {
            get
            {
                return _saveAndCloseCommand ??
                    (_saveAndCloseCommand = new RelayCommand(ExecuteSaveAndCloseCommand));
            }
        }
        /// <summary>
        /// Validation runs first, and a failed check returns without closing. A save that throws
        /// shows the error and also leaves the dialog open, so the user can retry.
        /// </summary>
        private void ExecuteSaveAndCloseCommand()
        {
            try
            {
                if (!IsValidSystem())
                    return;
                var doorFrame = SaveSystem();
                RequestClose?.Invoke(doorFrame);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error saving and closing.", ex);
            }
        }

        /// <summary>
        /// Description is the only required field. Null, empty or whitespace-only text fails, for
        /// example "   ".
        /// </summary>
        private bool IsValidSystem()
        {
            if (string.IsNullOrWhiteSpace(DoorFrameViewModel.Description))
            {
                messageDialog.Show("Invalid Fields", "Description is required.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Maps the edited view model to a new DoorFrame and copies back the CAD detail fields of
        /// the four detail-bearing components. It then inserts or updates, stamps every component
        /// part with the system id and saves each component against a fresh copy of the system. The
        /// mapped entity is returned, not the reloaded one.
        /// </summary>
        private DoorFrame SaveSystem()
        {
            var system = mapper.Map<DoorFrame>(DoorFrameViewModel);
            // The CAD detail path and label live on the component view models while editing, so
            // they must be copied onto the entity before it is written. The value saved is
            // whatever the component holds, which is the path with DetailsDirectory removed by
            // SetCadDetailFieldsFromSystem, unless the user changed it.
            system.LeftJambDetailFilePath = LeftJambComponent.DetailFilePath;
            system.LeftJambDetailLabel = LeftJambComponent.DetailLabel;
            system.RightJambDetailFilePath = RightJambComponent.DetailFilePath;
            system.RightJambDetailLabel = RightJambComponent.DetailLabel;
            system.HeadDetailFilePath = DoorHeadComponent.DetailFilePath;
            system.HeadDetailLabel = DoorHeadComponent.DetailLabel;
            system.ThresholdDetailFilePath = ThresholdComponent.DetailFilePath;
            system.ThresholdDetailLabel = ThresholdComponent.DetailLabel;
            var componentVMs = new List<ComponentQuickViewModel>();
            componentVMs.AddRange(OptimizedComponents);
            componentVMs.AddRange(MeasuredComponents);
            componentVMs.AddRange(CountedComponents);

            // InEditMode chooses Update for an existing id and Insert for a new system, as set in
            // OnDialogOpening.
            if (InEditMode)
            {
                doorFrameService.Update(system);
            }
            else
            {
                doorFrameService.Insert(system);
            }
            // Parts are stamped with system.Id only after Insert or Update has run. This way a new
            // system's parts carry the id as it stands after the insert, not the id the mapped
            // view model started with.
            foreach (var CVM in componentVMs)
            {
                foreach (var componentPart in CVM.ComponentParts)
                {
                    componentPart.SystemId = system.Id;
                }
            }

            // The system is reloaded with the same flag used in OnDialogOpening, and each
            // component is saved against this stored copy rather than the mapped entity.
            var dbSystem = doorFrameService.FindOne(system.Id, true);
            foreach (var CVM in componentVMs)
            {
                systemUpdateService.SaveChangesToComponent(CVM, dbSystem);
            }

            return system;

        }
        /// <summary>
        /// Reads "doorFrameId" from the dialog parameters. An id of 0 creates a new door frame; any
        /// other id is loaded and edited. A missing record throws, so the dialog does not open with
        /// an empty model.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            // A positive id gives edit mode right away. A negative id first gives false here, then
            // falls into the lookup branch, which sets InEditMode to true.
            var systemId = parameters.GetValue<int>("doorFrameId");
            InEditMode = systemId > 0;
            DoorFrame doorFrame;
            if (systemId == 0)
            {
                InEditMode = false;
                doorFrame = new DoorFrame();
                // A new frame has its details directory set to a "Vendor Details" folder under the
                // service's vendor directory.
                doorFrame.DetailsDirectory = Path.Combine(doorFrameService.VendorDirectory, "Vendor Details");
            }
            else
            {
                InEditMode = true;
                doorFrame = doorFrameService.FindOne(systemId, true);
                if (doorFrame == null)
                    throw new InvalidOperationException($"The door frame system with ID '{systemId} could not be found.");
            }
            DoorFrameViewModel = mapper.Map<ViewModels.DoorFrameViewModel>(doorFrame);
            // SystemId and DetailsDirectory are set on the base class from the mapped view model,
            // so a new frame carries the default directory chosen above.
            SystemId = DoorFrameViewModel.Id;
            DetailsDirectory = DoorFrameViewModel.DetailsDirectory;
            IEnumerable<Part> parts = null;
            // A frame tied to a job (JobId > 0) looks up parts from that job's parts; a master
            // frame uses the full catalogue.
            if (doorFrame.JobId > 0)
            {
                parts = jobPartService.FindByJobId(doorFrame.JobId);
            }
            else
            {
                parts = partService.FindAll();
            }
            partsByPartNumber = new Dictionary<string, Part>();
            foreach (var p in parts)
            {
                // When part numbers repeat, only the first part seen for each number is kept, so
                // later duplicates do not throw.
                if (!partsByPartNumber.ContainsKey(p.PartNumber))
                    partsByPartNumber.Add(p.PartNumber, p);
            }
            // Unlike the part-number map, ToDictionary throws if two parts share a PartID, and
            // that exception leaves this method.
            partsById = parts.ToDictionary(p => p.PartID);
            Components = doorFrame.Components;
            // Must run last: building the component view models reads Components, partsById and
            // DoorFrameViewModel, all set above.
            InitComponentViewModels();
        }
        /// <summary>
        /// Creates one view model for each fixed component id used by a door frame: 14 optimized, 6
        /// counted and 1 measured, 21 in all. Each view model is assigned to its bound property and
        /// added to the matching category list. The numbers are the keys into Components.
        /// </summary>
        private void InitComponentViewModels()
        {
            //Optimized Components
            LeftJambComponent = InitOptimizedComponentViewModel(81);
            RightJambComponent = InitOptimizedComponentViewModel(84);
            DoorHeadComponent = InitOptimizedComponentViewModel(87);
            TransomHeadComponent = InitOptimizedComponentViewModel(89);
            ThresholdComponent = InitOptimizedComponentViewModel(94);
            LeftJambDoorStopComponent = InitOptimizedComponentViewModel(83);
            RightJambDoorStopComponent = InitOptimizedComponentViewModel(86);
            DoorHeadStopComponent = InitOptimizedComponentViewModel(88);
            HorizontalTransomGlassStopComponent = InitOptimizedComponentViewModel(93);
            VerticalTransomGlassStopComponent = InitOptimizedComponentViewModel(90);
            LeftJambSideliteFillerComponent = InitOptimizedComponentViewModel(82);
            RightJambSideliteFillerComponent = InitOptimizedComponentViewModel(85);
            LeftJambWallFillerComponent = InitOptimizedComponentViewModel(116);
            RightJambWallFillerComponent = InitOptimizedComponentViewModel(117);
            //Counted Components
            PerLeftJambComponent = InitCountedComponentViewModel(76);
            PerRightJambComponent = InitCountedComponentViewModel(77);
            PerDoorFrameComponent = InitCountedComponentViewModel(80);
            PerThresholdComponent = InitCountedComponentViewModel(79);
            PerHeadComponent = InitCountedComponentViewModel(78);
            DoorFramePackageComponent = InitCountedComponentViewModel(74);
            //Measured Components
            WeatherStrippingComponent = InitMeasuredComponentViewModel(115);
        }
        /// <summary>
        /// The three Init*ComponentViewModel helpers differ only in which category list gets the
        /// new view model. That list decides the group in which SaveSystem passes it on.
        /// </summary>
        private ComponentQuickViewModel InitOptimizedComponentViewModel(int componentId)
        {
            var componentVM = InitComponentViewModel(componentId);
            OptimizedComponents.Add(componentVM);
            return componentVM;
        }

        private ComponentQuickViewModel InitMeasuredComponentViewModel(int componentId)
        {
            var componentVM = InitComponentViewModel(componentId);
            MeasuredComponents.Add(componentVM);
            return componentVM;
        }
        private ComponentQuickViewModel InitCountedComponentViewModel(int componentId)
        {
            var componentVM = InitComponentViewModel(componentId);
            CountedComponents.Add(componentVM);
            return componentVM;
        }

        private ComponentQuickViewModel InitComponentViewModel(int componentId)
        {
            // The configurator passes itself as the parent of each component view model.
            var componentVM = new FramingSystems.ComponentQuickViewModel(this);
            componentVM.ComponentId = componentId;
            // Runs before the parts are attached; it only fills the CAD detail fields, and only
            // for four of the ids.
            SetCadDetailFieldsFromSystem(componentVM);

            ComponentPartList componentParts = null;
            // A component with no entry in Components still gets an empty, non-null parts
            // collection, so bindings and the save loops can iterate it safely.
            if (Components.ContainsKey(componentId))
            {
                componentParts = Components[componentId];
                var list = CreateSortedListOfComponentPartViewModels(componentId, componentParts, componentVM);
                componentVM.ComponentParts = new ObservableCollection<ComponentPartViewModel>(list);
            }
            else
            {
                componentVM.ComponentParts = new ObservableCollection<ComponentPartViewModel>();
            }
            return componentVM;
        }

        /// <summary>
        /// Only the left jamb, right jamb, head and threshold ids carry CAD detail fields; any
        /// other id is left unchanged. Every occurrence of DetailsDirectory is removed from the
        /// stored path. For example, with directory "D", the path "D\x.dwg" becomes "\x.dwg". A
        /// null path stays null because of the null-conditional call.
        /// </summary>
        private void SetCadDetailFieldsFromSystem(FramingSystems.ComponentQuickViewModel vm)
        {
            if (vm.ComponentId == 81)
            {
                vm.DetailFilePath = DoorFrameViewModel.LeftJambDetailFilePath?.Replace(DoorFrameViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorFrameViewModel.LeftJambDetailLabel;
            }
            else if (vm.ComponentId == 84)
            {
                vm.DetailFilePath = DoorFrameViewModel.RightJambDetailFilePath?.Replace(DoorFrameViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorFrameViewModel.RightJambDetailLabel;
            }
            else if (vm.ComponentId == 87)
            {
                vm.DetailFilePath = DoorFrameViewModel.HeadDetailFilePath?.Replace(DoorFrameViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorFrameViewModel.HeadDetailLabel;
            }
            else if (vm.ComponentId == 94)
            {
                vm.DetailFilePath = DoorFrameViewModel.ThresholdDetailFilePath?.Replace(DoorFrameViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorFrameViewModel.ThresholdDetailLabel;
            }
        }
        /// <summary>
        /// Builds part view models only for component parts whose PartId is found in partsById; the
        /// others are skipped silently. The list is then ordered by the stored Index and renumbered
        /// from 1.
        /// </summary>
        private List<ComponentPartViewModel> CreateSortedListOfComponentPartViewModels(
            int componentId,
            ComponentPartList componentParts,
            ComponentQuickViewModel componentVM)
        {
            var list = new List<ComponentPartViewModel>();
            foreach (var componentPart in componentParts)
            {
                if (partsById.ContainsKey(componentPart.PartId))
                {
                    var part = partsById[componentPart.PartId];
                    var vm = new ComponentPartViewModel(componentVM, componentPart, part);
                    // The component id is taken from the stored component part itself, not from
                    // the componentId argument.
                    vm.ComponentId = componentPart.ComponentId;
                    list.Add(vm);
                }
            }
            // List.Sort is not stable, so parts with equal Index values may come out in any order.
            // The renumbering then gives them distinct positions.
            list.Sort((cp1, cp2) => cp1.Index.CompareTo(cp2.Index));
            // Renumbering closes gaps and repeats in the stored indexes. For example, indexes 3,
            // 7, 7 become 1, 2, 3, and 0, 5 become 1, 2.
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Index = i + 1;
            }
            return list;
        }

        #endregion Commands
        #region CADDetail componentVMs

        /// <summary>
        /// The component properties raise change notices through Set. InitComponentViewModels
        /// assigns each one on opening, and SaveSystem reads the four detail-bearing ones back.
        /// </summary>
        public FramingSystems.ComponentQuickViewModel DoorFramePackageComponent
        {
            get { return _DoorFramePackageComponent; }
            set { Set(ref _DoorFramePackageComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel PerLeftJambComponent
        {
            get { return _PerLeftJambComponent; }
            set { Set(ref _PerLeftJambComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel PerRightJambComponent
        {
            get { return _PerRightJambComponent; }
            set { Set(ref _PerRightJambComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel PerHeadComponent
        {
            get { return _PerHeadComponent; }
            set { Set(ref _PerHeadComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel PerThresholdComponent
        {
            get { return _PerThresholdComponent; }
            set { Set(ref _PerThresholdComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel PerDoorFrameComponent
        {
            get { return _PerDoorFrameComponent; }
            set { Set(ref _PerDoorFrameComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel LeftJambComponent
        {
            get { return _LeftJambComponent; }
            set { Set(ref _LeftJambComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel RightJambComponent
        {
            get { return _RightJambComponent; }
            set { Set(ref _RightJambComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel DoorHeadComponent
        {
            get { return _DoorHeadComponent; }
            set { Set(ref _DoorHeadComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel TransomHeadComponent
        {
            get { return _TransomHeadComponent; }
            set { Set(ref _TransomHeadComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel ThresholdComponent
        {
            get { return _ThresholdComponent; }
            set { Set(ref _ThresholdComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel LeftJambDoorStopComponent
        {
            get { return _LeftJambDoorStopComponent; }
            set { Set(ref _LeftJambDoorStopComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel RightJambDoorStopComponent
        {
            get { return _RightJambDoorStopComponent; }
            set { Set(ref _RightJambDoorStopComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel DoorHeadStopComponent
        {
            get { return _DoorHeadStopComponent; }
            set { Set(ref _DoorHeadStopComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel HorizontalTransomGlassStopComponent
        {
            get { return _HorizontalTransomGlassStopComponent; }
            set { Set(ref _HorizontalTransomGlassStopComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel VerticalTransomGlassStopComponent
        {
            get { return _VerticalTransomGlassStopComponent; }
            set { Set(ref _VerticalTransomGlassStopComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel WeatherStrippingComponent
        {
            get { return _WeatherStrippingComponent; }
            set { Set(ref _WeatherStrippingComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel LeftJambSideliteFillerComponent
        {
            get { return _LeftJambSideliteFillerComponent; }
            set { Set(ref _LeftJambSideliteFillerComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel RightJambSideliteFillerComponent
        {
            get { return _RightJambSideliteFillerComponent; }
            set { Set(ref _RightJambSideliteFillerComponent, value); }
        }


        public FramingSystems.ComponentQuickViewModel LeftJambWallFillerComponent
        {
            get { return _LeftJambWallFillerComponent; }
            set { Set(ref _LeftJambWallFillerComponent, value); }
        }

        public FramingSystems.ComponentQuickViewModel RightJambWallFillerComponent
        {
            get { return _RightJambWallFillerComponent; }
            set { Set(ref _RightJambWallFillerComponent, value); }
        }
        #endregion CADDetail componentVMs

        /// <summary>
        /// Closing is never blocked; the dialog can always close, whatever has been edited.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

    }
}
