/*
 * Drives a dialog that creates or edits a door system and its component part lists.
 * OnDialogOpening loads the door or builds a new one, maps it to DoorViewModel and builds part
 * lookups from the job's parts or from all parts. It then creates one ComponentQuickViewModel for
 * each of eleven fixed component IDs and files each one into an optimized, measured or counted
 * list. SaveAndCloseCommand validates, maps the view model back to a Door and inserts or updates
 * it, re-reads it with components, passes every component view model to
 * SystemComponentUpdateService, and raises RequestClose with the saved door. Cancel raises
 * RequestClose with null.
 */
using AutoMapper;
using GalaSoft.MvvmLight.CommandWpf;

using FendeVio.Controls.Common;
using FendeVio.Controls.FramingSystems;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;

namespace FendeVio.Controls.Doors
{
    public class DoorConfiguratorViewModel : ConfiguratorBase, IDialogAware
    {
        #region Fields
        private readonly IDoorService doorService;
        private readonly IMapper mapper;
        private readonly IJobPartService jobPartService;
        private readonly SystemComponentUpdateService systemUpdateService;
        /// <summary>
        /// These three lists group the component view models by kind as InitComponentViewModels
        /// creates them, and SaveSystem joins them so that every component is saved.
        /// </summary>
        List<ComponentQuickViewModel> OptimizedComponents { get; set; } = new List<ComponentQuickViewModel>();
        List<ComponentQuickViewModel> MeasuredComponents { get; set; } = new List<ComponentQuickViewModel>();
        List<ComponentQuickViewModel> CountedComponents { get; set; } = new List<ComponentQuickViewModel>();
        /// <summary>
        /// Parts keyed by PartID, rebuilt in OnDialogOpening from the same source as the
        /// part-number lookup; component parts whose PartId is missing here are left out of the
        /// view.
        /// </summary>
        Dictionary<int, Part> partsById;
 

        private string _Title = "Edit Door(s)";
        private DoorViewModel _doorViewModel;
        private ComponentDictionary _components;
        /// <summary>
        /// Overwritten in OnDialogOpening; it decides whether SaveSystem calls Update or Insert.
        /// </summary>
        private bool _inEditMode = true;
        private RelayCommand _cancelCommand;
        private RelayCommand _OpenWebAddressCommand;
        private RelayCommand _saveAndCloseCommand;
        private ComponentQuickViewModel _PerEntranceComponent;
        private ComponentQuickViewModel _PerDoorLeafComponent;
        private ComponentQuickViewModel _PerDoorLiteComponent;
        private ComponentQuickViewModel _TopRailComponent;
        private ComponentQuickViewModel _BottomRailComponent;
        private ComponentQuickViewModel _MidRailComponent;
        private ComponentQuickViewModel _HingeStileComponent;
        private ComponentQuickViewModel _LockStileComponent;
        private ComponentQuickViewModel _PairMeetingStileComponent;
        private ComponentQuickViewModel _DoorGlassStopComponent;
        private ComponentQuickViewModel _GlazingGasketComponent;

        #endregion Fields



        #region Constructors

        public DoorConfiguratorViewModel(IDoorService doorService, IMapper mapper, IFormNavigationService formNavigationService, IPartService partService, IJobPartService jobPartService, IMessageDialog messageDialog, IFileService fileService, SystemComponentUpdateService systemUpdateService)
            : base(formNavigationService, partService, messageDialog, fileService)
        {
            this.doorService = doorService;
            this.mapper = mapper;
            this.jobPartService = jobPartService;
            this.systemUpdateService = systemUpdateService;

            // Parts lists every part from partService, ordered by part number, whatever job the
            // door belongs to.
            List<Part> partList = partService.FindAll().ToList();
            //insert in alphabetical order
            partList.Sort((p1, p2) => p1.PartNumber.CompareTo(p2.PartNumber));


            this.Parts = new ObservableCollection<Part>(partList);
        }

        #endregion Constructors



        #region Events

        /// <summary>
        /// Raised with the saved Door after a successful save and with null on cancel.
        /// </summary>
        public event Action<object> RequestClose;

        #endregion Events



        #region Properties

        public string Title
        {
            get => _Title;
            set => Set(ref _Title, value);
        }

        public DoorViewModel DoorViewModel
        {
            get => _doorViewModel;
            set
            {
                // IsMasterSystem is computed from the door view model, so it is raised whenever a
                // new one is assigned.
                Set(ref _doorViewModel, value);
                RaisePropertyChanged(nameof(IsMasterSystem));
            }
        }


        public ComponentDictionary Components
        {
            get => _components;
            set => Set(ref _components, value);
        }


        public bool InEditMode
        {
            get => _inEditMode;
            set => Set(ref _inEditMode, value);
        }


        /// <summary>
        /// True when there is no door view model or its JobId is 0; a JobId of 7 gives false.
        /// </summary>
        public bool IsMasterSystem => (DoorViewModel?.JobId ?? 0) == 0;


        /// <summary>
        /// True when OriginalDoorId is non-zero; a null DoorViewModel gives false.
        /// </summary>
        public bool IsCopyFromMaster => (DoorViewModel?.OriginalDoorId ?? 0) != 0;
        
        #endregion Properties



        #region Public Methods

        public bool CanCloseDialog()
        {
            return true;
        }


        /// <summary>
        /// Reads the "doorId" parameter: 0 opens a new door, and any other value is looked up and
        /// must exist. The steps run in this order because component creation reads DoorViewModel,
        /// Components and partsById.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            var doorId = parameters.GetValue<int>("doorId");
            InEditMode = (doorId > 0);

            Door door;
            if (doorId == 0)
            {
                InEditMode = false;
                door = new Door();
                // A new door starts with its details folder set to a "Vendor Details" subfolder of
                // the vendor directory.
                door.DetailsDirectory = Path.Combine(doorService.VendorDirectory, "Vendor Details");
            }
            else
            {
                InEditMode = true;
                // A negative ID also takes this branch, so InEditMode ends up true for it.
                door = doorService.FindOne(doorId, includeComponents: true);

                if (door == null)
                {
                    throw new InvalidOperationException(string.Format("The door system with ID '{0} could not be found.", doorId));
                }

            }

            this.DoorViewModel = mapper.Map<DoorViewModel>(door);
            this.SystemId = DoorViewModel.Id; // required if a new component part is created



            this.DetailsDirectory = DoorViewModel.DetailsDirectory;

            IEnumerable<Part> partsForLookup = null;

            // A door tied to a job resolves parts from that job's part list; a JobId of 0 or less
            // uses the global part list.
            if (door.JobId > 0)
            {
                partsForLookup = jobPartService.FindByJobId(door.JobId);
            }
            else
            {
                partsForLookup = partService.FindAll();
            }

            // The first part seen for each part number is kept and later duplicates are skipped.
            this.partsByPartNumber = new Dictionary<string, Part>();

            foreach (Part part in partsForLookup)
            {
                if (!this.partsByPartNumber.ContainsKey(part.PartNumber))
                {
                    this.partsByPartNumber.Add(part.PartNumber, part);
                }
            }

            // ToDictionary throws an ArgumentException on a repeated PartID, unlike the
            // part-number map above, which skips repeats.
            this.partsById = partsForLookup.ToDictionary(p => p.PartID);

            this.Components = door.Components;

            // This must run after Components and partsById are set, since each component view
            // model reads both.
            InitComponentViewModels();
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the eleven component view models from fixed component IDs; the helper used for
        /// each one decides whether it lands in the optimized, measured or counted list.
        /// </summary>
        private void InitComponentViewModels()
        {
            TopRailComponent = InitOptimizedComponentViewModel(99);
            BottomRailComponent = InitOptimizedComponentViewModel(100);
            MidRailComponent = InitOptimizedComponentViewModel(103);
            HingeStileComponent = InitOptimizedComponentViewModel(101);
            LockStileComponent = InitOptimizedComponentViewModel(102);
            PairMeetingStileComponent = InitOptimizedComponentViewModel(112);
            PerEntranceComponent = InitCountedComponentViewModel(95);
            PerDoorLeafComponent = InitCountedComponentViewModel(96);
            PerDoorLiteComponent = InitCountedComponentViewModel(97);
            GlazingGasketComponent = InitMeasuredComponentViewModel(98);
            DoorGlassStopComponent = InitOptimizedComponentViewModel(107);
        }

        private ComponentQuickViewModel InitOptimizedComponentViewModel(int componentId)
        {
            ComponentQuickViewModel componentVM = InitComponentViewModel(componentId);
            this.OptimizedComponents.Add(componentVM);
            return componentVM;
        }

        private ComponentQuickViewModel InitMeasuredComponentViewModel(int componentId)
        {
            ComponentQuickViewModel componentVM = InitComponentViewModel(componentId);
            this.MeasuredComponents.Add(componentVM);
            return componentVM;
        }

        private ComponentQuickViewModel InitCountedComponentViewModel(int componentId)
        {
            ComponentQuickViewModel componentVM = InitComponentViewModel(componentId);
            this.CountedComponents.Add(componentVM);
            return componentVM;
        }

        /// <summary>
        /// Creates the view model, copies CAD detail fields for the IDs that have them, and fills
        /// its part list from Components; an ID absent from Components gets an empty part list.
        /// </summary>
        private ComponentQuickViewModel InitComponentViewModel(int componentId)
        {
            ComponentQuickViewModel componentVM = new ComponentQuickViewModel(this);
            componentVM.ComponentId = componentId;
            this.SetCadDetailFieldsFromSystem(componentVM);

            ComponentPartList componentParts = null;

            if (this.Components.ContainsKey(componentId))
            {
                componentParts = this.Components[componentId];
                List<ComponentPartViewModel> componentPartVMList = CreateSortedListOfComponentPartViewModels(componentId, componentParts, componentVM);
                componentVM.ComponentParts = new ObservableCollection<ComponentPartViewModel>(componentPartVMList);
            }
            else
            {
                componentVM.ComponentParts = new ObservableCollection<ComponentPartViewModel>();
            }

            return componentVM;
        }

        /// <summary>
        /// Only IDs 99, 100, 101, 103 and 112 carry CAD detail fields, and other IDs are left
        /// unchanged. Paths are made relative by removing every occurrence of DetailsDirectory, so
        /// with directory D a stored D\top.dwg becomes \top.dwg, and a null path stays null.
        /// </summary>
        private void SetCadDetailFieldsFromSystem(ComponentQuickViewModel vm)
        {
            if (vm.ComponentId == 100)
            {
                vm.DetailFilePath = DoorViewModel.BottomRailDetailFilePath?.Replace(DoorViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorViewModel.BottomRailDetailLabel;
            }
            else if (vm.ComponentId == 99)
            {
                vm.DetailFilePath = DoorViewModel.TopRailDetailFilePath?.Replace(DoorViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorViewModel.TopRailDetailLabel;
            }
            else if (vm.ComponentId == 103)
            {
                vm.DetailFilePath = DoorViewModel.MidRailDetailFilePath?.Replace(DoorViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorViewModel.MidRailDetailLabel;
            }
            else if (vm.ComponentId == 101)
            {
                vm.DetailFilePath = DoorViewModel.StileDetailFilePath?.Replace(DoorViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorViewModel.StileDetailLabel;
            }
            else if (vm.ComponentId == 112)
            {
                vm.DetailFilePath = DoorViewModel.PairCenterDetailFilePath?.Replace(DoorViewModel.DetailsDirectory, string.Empty);
                vm.DetailLabel = DoorViewModel.PairCenterDetailLabel;
            }
        }

        /// <summary>
        /// Wraps each component part whose PartId is found in partsById and drops the rest. It then
        /// sorts by the stored Index and renumbers from 1 so that gaps vanish: stored indexes 3, 7
        /// and 10 become 1, 2 and 3. Equal indexes have no guaranteed relative order.
        /// </summary>
        private List<ComponentPartViewModel> CreateSortedListOfComponentPartViewModels(int componentId, ComponentPartList componentParts, ComponentQuickViewModel componentVM)
        {
            List<ComponentPartViewModel> unsortedComponentParts = new List<ComponentPartViewModel>();

            foreach (ComponentPart componentPart in componentParts)
            {
                if (this.partsById.ContainsKey(componentPart.PartId))
                {
                    Part part = this.partsById[componentPart.PartId];

                    ComponentPartViewModel componentPartVM = new ComponentPartViewModel(componentVM, componentPart, part);
                    componentPartVM.ComponentId = componentPart.ComponentId;

                    unsortedComponentParts.Add(componentPartVM);
                }
            }

            // sort by the index
            unsortedComponentParts.Sort((cp1, cp2) => cp1.Index.CompareTo(cp2.Index));

            // set the sorted 1-based index values
            for (int i = 0; i < unsortedComponentParts.Count; i++)
            {
                unsortedComponentParts[i].Index = i + 1;
            }

            return unsortedComponentParts;
        }


        /// <summary>
        /// Each of these option lists is built anew on every read, so every binding gets fresh item
        /// objects.
        /// </summary>
        public List<ComboBoxStringItem> Stiles
        {
            get
            {
                return new List<ComboBoxStringItem>() { new ComboBoxStringItem("Narrow"), new ComboBoxStringItem("Medium"), new ComboBoxStringItem("Wide"), new ComboBoxStringItem("Other")};
            }
        }


        public List<ComboBoxStringItem> Hinges
        {
            get
            {
                return new List<ComboBoxStringItem>() { new ComboBoxStringItem("Pair"), new ComboBoxStringItem("Left"), new ComboBoxStringItem("Right"), new ComboBoxStringItem("Other") };
            }
        }


        public List<ComboBoxStringItem> SwingDirections
        {
            get
            {
                return new List<ComboBoxStringItem>() { new ComboBoxStringItem("Out"), new ComboBoxStringItem("Both Ways"), new ComboBoxStringItem("In"), new ComboBoxStringItem("Other") };
            }
        }


        public List<ComboBoxStringItem> PivotTypes
        {
            get
            {
                return new List<ComboBoxStringItem>() { new ComboBoxStringItem("Offset"), new ComboBoxStringItem("Center"), new ComboBoxStringItem("Butt Hung"), new ComboBoxStringItem("Continuous Gear"), new ComboBoxStringItem("Other")};
            }
        }
        public List<ComboBoxStringItem> ClosureTypes
        {
            get
            {
                return new List<ComboBoxStringItem>() { new ComboBoxStringItem("Surface Mount"), new ComboBoxStringItem("Overhead Concealed"), new ComboBoxStringItem("Bottom Concealed"), new ComboBoxStringItem("Other") };
            }
        }


        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand));

        private void ExecuteCancelCommand()
        {
            // Passing null tells a cancel apart from a save, which passes the saved door.
            this.RequestClose?.Invoke(null);
        }

        public RelayCommand OpenWebAddressCommand => _OpenWebAddressCommand ?? (_OpenWebAddressCommand = new RelayCommand(ExecuteOpenWebAddressCommand));

        private void ExecuteOpenWebAddressCommand()
        {
            try
            {
                Uri url;
                // Only absolute http or https addresses are opened; a null, relative or
                // other-scheme address gets an error message instead.
                if (!Uri.TryCreate(DoorViewModel.Url, UriKind.Absolute, out url) ||
                    !(url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
                {
                    base.messageDialog.ShowError("Invalid Web Address", "The web address does not appear to be a valid HTTP or HTTPS URL.");
                    return;
                }

                // Any failure from starting the process is caught below and shown as an error.
                Process.Start(url.ToString());
            }
            catch (Exception ex)
            {
                base.messageDialog.ShowError("Error opening Web Address", ex);
            }
        }

        public RelayCommand SaveAndCloseCommand => _saveAndCloseCommand ?? (_saveAndCloseCommand = new RelayCommand(ExecuteSaveAndCloseCommand));

        private void ExecuteSaveAndCloseCommand()
        {
            try
            {
                // A failed check has already shown a message, and the dialog stays open.
                if (!IsValidSystem())
                {
                    return;
                }


                Door savedDoor = this.SaveSystem();
                RequestClose?.Invoke(savedDoor);
            }
            catch (Exception ex)
            {
                // RequestClose is never raised on this path, so the dialog stays open after the
                // error.
                base.messageDialog.ShowError("Error saving and closing.", ex);
            }

        }

        /// <summary>
        /// Persists the door and all of its component parts. The order matters: the door is written
        /// first, its Id is then stamped on every component part, and the door is re-read so that
        /// component changes are saved against the stored component records. Returns the door
        /// mapped from the view model, not the re-read one.
        /// </summary>
        private Door SaveSystem()
        {
            // map the door itself

            Door door = mapper.Map<Door>(DoorViewModel);

            // map CAD detail fields

            door.TopRailDetailFilePath = TopRailComponent.DetailFilePath;
            // CAD fields come from the component view models and override whatever the mapper
            // copied from DoorViewModel; the hinge stile feeds the shared stile fields and the
            // pair meeting stile feeds the pair center fields.
            door.TopRailDetailLabel = TopRailComponent.DetailLabel;

            door.BottomRailDetailFilePath = BottomRailComponent.DetailFilePath;
            door.BottomRailDetailLabel = BottomRailComponent.DetailLabel;

            door.MidRailDetailFilePath = MidRailComponent.DetailFilePath;
            door.MidRailDetailLabel = MidRailComponent.DetailLabel;

            door.StileDetailFilePath = HingeStileComponent.DetailFilePath;
            door.StileDetailLabel = HingeStileComponent.DetailLabel;

            door.PairCenterDetailFilePath = PairMeetingStileComponent.DetailFilePath;
            door.PairCenterDetailLabel = PairMeetingStileComponent.DetailLabel;

            // write the door back to the database

            List<ComponentQuickViewModel> allComponentVMs = new List<ComponentQuickViewModel>();
            // Optimized, measured and counted components are saved together, and the order of
            // these three lists is the order of the save calls below.
            allComponentVMs.AddRange(OptimizedComponents);
            allComponentVMs.AddRange(MeasuredComponents);
            allComponentVMs.AddRange(CountedComponents);

            // InEditMode was fixed when the dialog opened: true for an existing door ID, false for
            // 0.
            if (InEditMode)
            {
                doorService.Update(door);
            }
            else
            {
                doorService.Insert(door);
            }

            // set the system ID for any component part that is a new insert & save all component parts

            foreach (ComponentQuickViewModel componentVM in allComponentVMs)
            {
                foreach (ComponentPartViewModel componentPartVM in componentVM.ComponentParts)
                {
                    // door.Id is read after the Update or Insert call, so any Id the insert sets
                    // reaches every component part.
                    componentPartVM.SystemId = door.Id;
                }
            }

            // NOTE: We have to re-query in order to get the db-generated ComponentID's
            //       for any newly-inserted components, so we can set the ComponentId automatically
            //       to match the correct current known value for all types, new parts or not.
            Door freshDoor = doorService.FindOne(door.Id, includeComponents: true);

            // reset all component part's foreign keys for components

            foreach (ComponentQuickViewModel componentVM in allComponentVMs)
            {
                // Each component view model, including empty ones, is handed to the update service
                // together with the re-read door.
                this.systemUpdateService.SaveChangesToComponent(componentVM, freshDoor);
            }


            return door;
        }

        private bool IsValidSystem()
        {
            // Description is the only required field, and whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(DoorViewModel.Description))
            {
                messageDialog.Show("Invalid Fields", "Description is required.");

                return false;
            }

            return true;
        }

        #endregion Private Methods


        /// <summary>
        /// Counted component with ID 95; like the other component properties, it is set on each
        /// opening by InitComponentViewModels.
        /// </summary>
        public ComponentQuickViewModel PerEntranceComponent
        {
            get => _PerEntranceComponent;
            set => Set(ref _PerEntranceComponent, value);
        }



        /// <summary>
        /// Counted component with ID 96.
        /// </summary>
        public ComponentQuickViewModel PerDoorLeafComponent
        {
            get => _PerDoorLeafComponent; 
            set => Set(ref _PerDoorLeafComponent, value);
        }



        /// <summary>
        /// Counted component with ID 97.
        /// </summary>
        public ComponentQuickViewModel PerDoorLiteComponent
        {
            get => _PerDoorLiteComponent; 
            set => Set(ref _PerDoorLiteComponent, value);
        }



        /// <summary>
        /// Optimized component with ID 99; its CAD fields map to the door's top rail detail fields.
        /// </summary>
        public ComponentQuickViewModel TopRailComponent 
        {
            get => _TopRailComponent; 
            set => Set(ref _TopRailComponent, value);
        }



        /// <summary>
        /// Optimized component with ID 100, tied to the bottom rail detail fields.
        /// </summary>
        public ComponentQuickViewModel BottomRailComponent 
        {
            get => _BottomRailComponent; 
            set => Set(ref _BottomRailComponent, value);
        }



        /// <summary>
        /// Optimized component with ID 103, tied to the mid rail detail fields.
        /// </summary>
        public ComponentQuickViewModel MidRailComponent 
        {
            get => _MidRailComponent;
            set => Set(ref _MidRailComponent, value);
        }



        /// <summary>
        /// Optimized component with ID 101, whose CAD fields are the door's shared stile detail
        /// fields.
        /// </summary>
        public ComponentQuickViewModel HingeStileComponent 
        {
            get => _HingeStileComponent; 
            set => Set(ref _HingeStileComponent, value);
        }



        /// <summary>
        /// Optimized component with ID 102; it has no CAD detail fields of its own.
        /// </summary>
        public ComponentQuickViewModel LockStileComponent 
        {
            get => _LockStileComponent; 
            set => Set(ref _LockStileComponent, value);
        }



        /// <summary>
        /// Optimized component with ID 112, tied to the pair center detail fields.
        /// </summary>
        public ComponentQuickViewModel PairMeetingStileComponent 
        {
            get => _PairMeetingStileComponent; 
            set => Set(ref _PairMeetingStileComponent, value);
        }



        /// <summary>
        /// Optimized component with ID 107, without CAD detail fields.
        /// </summary>
        public ComponentQuickViewModel DoorGlassStopComponent 
        {
            get => _DoorGlassStopComponent;
            set => Set(ref _DoorGlassStopComponent, value);
        }



        /// <summary>
        /// The only measured component, with ID 98.
        /// </summary>
        public ComponentQuickViewModel GlazingGasketComponent
        {
            get => _GlazingGasketComponent;
            set => Set(ref _GlazingGasketComponent, value);
        }
    }
}
