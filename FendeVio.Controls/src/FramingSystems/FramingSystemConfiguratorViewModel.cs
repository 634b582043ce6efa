/*
 * Drives a dialog that creates or edits one framing system. OnDialogOpening loads the system by
 * id, or starts a new one with defaults when the id is 0, and maps it to a FramingSystemViewModel.
 * It also builds part lookups from the job's parts or the full part list, and creates one
 * ComponentQuickViewModel per component id, filing each into an optimized, measured or counted
 * list. SaveFramingSystem reverses this: it writes the system first, then stamps every listed
 * component's parts with the system id and passes each component to SystemComponentUpdateService.
 * OnDialogOpening has to run before the commands, since they read FramingSystem, the component
 * properties and partsById, which it sets up.
 */
using AutoMapper;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using FendeVio.Controls.Common;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.ViewModels;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Exposed to COM only through IFramingSystemConfiguratorViewModel. ClassInterfaceType.None
    /// generates no class interface, and the fixed Guid keeps the COM class id the same across
    /// builds.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("A44CE26D-1438-49A3-A2A4-672E333B00FD")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IFramingSystemConfiguratorViewModel))]
    public class FramingSystemConfiguratorViewModel : ConfiguratorBase, IFramingSystemConfiguratorViewModel, IDialogAware
    {
        private readonly IFramingSystemService framingSystemService;
        private readonly IFramingComponentPartService framingComponentPartService;
        private readonly IFramingSystemCopyService framingSystemCopyService;
        private readonly IJobPartService jobPartService;
        private readonly IMapper mapper;
        private readonly ILaborFrameTypeService frameTypeService;
        private readonly IAppService appService;
        private readonly IJobService jobService;
        /// <summary>
        /// Performs the per-component save; SaveFramingSystem hands it each component view model
        /// together with a freshly loaded copy of the system.
        /// </summary>
        private readonly SystemComponentUpdateService framingSystemUpdateService;

        /// <summary>
        /// Built in OnDialogOpening. CreateSortedListOfComponentPartViewModels drops any component
        /// part whose PartId is not a key here.
        /// </summary>
        private Dictionary<int, Part> partsById;

        /// <summary>
        /// Raised with FramingSystem.Id by the cancel and save-and-close commands.
        /// </summary>
        public event Action<object> RequestClose;

        /// <summary>
        /// Written only in SaveFramingSystem, and only when it is already non-null: it then gets
        /// Saved set to true and the saved entity's id. When null, the save still happens but
        /// nothing is recorded.
        /// </summary>
        public FramingSystemConfiguratorResult Result { get; private set; }

        /// <summary>
        /// Filled by the three Init*ComponentViewModel helpers and read in this class only by
        /// SaveFramingSystem, which combines them in this order. They are appended to and never
        /// reset, so they hold every view model created since construction.
        /// </summary>
        private List<ComponentQuickViewModel> OptimizedComponents { get; set; } = new List<ComponentQuickViewModel>();
        private List<ComponentQuickViewModel> MeasuredComponents { get; set; } = new List<ComponentQuickViewModel>();
        private List<ComponentQuickViewModel> CountedComponents { get; set; } = new List<ComponentQuickViewModel>();

        #region Constructors

        /// <summary>
        /// Loads the full part list once for Parts, independent of the job-specific lookups that
        /// OnDialogOpening builds later. FrameTypes is also loaded here; OnDialogOpening needs it
        /// to be non-empty when creating a new system.
        /// </summary>
        public FramingSystemConfiguratorViewModel(
            IFramingSystemService framingSystemService,
            IFramingComponentPartService framingComponentPartService,
            IFramingSystemCopyService framingSystemCopyService,
            IJobPartService jobPartService,
            IPartService partService,
            IMapper mapper,
            ILaborFrameTypeService frameTypeService,
            IFileService fileService,
            IFormNavigationService formNavigationService,
            IMessageDialog messageDialog,
            IJobService jobService,
            IAppService appService,
            SystemComponentUpdateService framingSystemUpdateService) : base(formNavigationService, partService, messageDialog, fileService)
        {
            this.framingSystemService = framingSystemService;
            this.framingComponentPartService = framingComponentPartService;
            this.framingSystemCopyService = framingSystemCopyService;
            this.jobPartService = jobPartService;
            this.mapper = mapper;
            this.frameTypeService = frameTypeService;
            this.jobService = jobService;
            this.appService = appService;
            this.framingSystemUpdateService = framingSystemUpdateService;

            var parts = partService.FindAll().ToList();
            // string.CompareTo compares as culture-aware text, not as numbers, so "10" sorts
            // before "9".
            parts.Sort((p1, p2) => p1.PartNumber.CompareTo(p2.PartNumber));
            this.Parts = new ObservableCollection<Part>(parts);

            // Lists for the selection controls; OnDialogOpening takes the first entry of each as
            // the default for a new system.
            GlazingMethods = new GlazingMethods();
            GlassPositions = new GlassPositions();
            FrameTypes = frameTypeService.FindAll().ToList();
        }
        #endregion

        #region Properties

        private string _Title = "Edit Framing System";
        public string Title
        {
            get => _Title;
            set => Set(ref _Title, value);
        }

        public List<LaborFrameType> FrameTypes { get; set; }
        public GlazingMethods GlazingMethods { get; set; }
        public GlassPositions GlassPositions { get; set; }

        private FramingSystemViewModel _framingSystem;
        public FramingSystemViewModel FramingSystem
        {
            get => _framingSystem;
            set
            {
                Set(() => FramingSystem, ref _framingSystem, value);
                // Both flags are computed from the system and have no fields of their own, so a
                // new system must notify them too.
                RaisePropertyChanged(nameof(IsMasterSystem));
                RaisePropertyChanged(nameof(IsCopyFromMaster));
            }
        }

        private ComponentDictionary _components;
        /// <summary>
        /// The id-keyed part lists of the loaded entity. InitComponentViewModel reads from it,
        /// while saving works from the component view models instead.
        /// </summary>
        public ComponentDictionary Components
        {
            get => _components;
            set => Set(() => Components, ref _components, value);
        }

        /// <summary>
        /// Starts true; OnDialogOpening sets it false for id 0, which makes SaveFramingSystem call
        /// Insert instead of Update.
        /// </summary>
        private bool _inEditMode = true;
        public bool InEditMode
        {
            get => _inEditMode;
            set => Set(() => InEditMode, ref _inEditMode, value);
        }

        /// <summary>
        /// True when the system has no job (JobId 0) and also while no system is loaded. A master
        /// system skips the job timestamp update on save, and SaveToMasterCommand does nothing for
        /// it.
        /// </summary>
        public bool IsMasterSystem
        {
            get => (FramingSystem?.JobId ?? 0) == 0;
        }
        public bool IsCopyFromMaster
        {
            // True when OriginalFrameId is non-zero. False when there is no system yet.
            get => (FramingSystem?.OriginalFrameId ?? 0) != 0;
        }
        #endregion

        #region Commands

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            // Each command is created on first access and then reused.
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand)); }
        }
        /// <summary>
        /// Closes without saving, so edits held in the view models are not written.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            RequestClose(FramingSystem.Id);
        }

        private RelayCommand _saveAndCloseCommand;
        public RelayCommand SaveAndCloseCommand
        {
            get { return _saveAndCloseCommand ?? (_saveAndCloseCommand = new RelayCommand(ExecuteSaveAndCloseCommand)); }
        }
        /// <summary>
        /// A validation failure shows its own message and returns without closing. Any exception is
        /// shown in a message box, and RequestClose is not raised, so the dialog stays open.
        /// </summary>
        private void ExecuteSaveAndCloseCommand()
        {
            try
            {
                if (!IsValidFramingSystem())
                    return;

                SaveFramingSystem();

                RequestClose(FramingSystem.Id);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Maps the view model to a new FramingSystem entity, copies the detail path and label from
        /// the eight components that carry them, writes the system, then saves each component
        /// against a reloaded copy. The order matters: the system is written before the parts are
        /// stamped with item.Id, and it is reloaded after the write so the component saves see the
        /// stored state.
        /// </summary>
        private void SaveFramingSystem()
        {
            var item = mapper.Map<FramingSystem>(FramingSystem);

            // The detail fields live on the component view models while editing, so they are
            // copied back here. DetailFilePath is written as held, and on load every occurrence of
            // DetailsDirectory was removed from it.
            item.HeadDetailFilePath = HeadComponent.DetailFilePath;
            item.HeadDetailLabel = HeadComponent.DetailLabel;

            item.HorizontalDetailFilePath = HorizontalComponent.DetailFilePath;
            item.HorizontalDetailLabel = HorizontalComponent.DetailLabel;

            item.Horizontal2DetailFilePath = Horizontal2Component.DetailFilePath;
            item.Horizontal2DetailLabel = Horizontal2Component.DetailLabel;

            item.SillDetailFilePath = SillComponent.DetailFilePath;
            item.SillDetailLabel = SillComponent.DetailLabel;

            item.LeftWallJambDetailFilePath = LeftWallJambComponent.DetailFilePath;
            item.LeftWallJambDetailLabel = LeftWallJambComponent.DetailLabel;

            item.VerticalDetailFilePath = VerticalComponent.DetailFilePath;
            item.VerticalDetailLabel = VerticalComponent.DetailLabel;

            item.RightWallJambDetailFilePath = RightWallJambComponent.DetailFilePath;
            item.RightWallJambDetailLabel = RightWallJambComponent.DetailLabel;

            item.SystemDetailFilePath = SystemComponent.DetailFilePath;
            item.SystemDetailLabel = SystemComponent.DetailLabel;


            // SystemComponent is in none of these lists, so only its detail fields reach the
            // entity here.
            var componentVMs = new List<ComponentQuickViewModel>();
            componentVMs.AddRange(OptimizedComponents);
            componentVMs.AddRange(MeasuredComponents);
            componentVMs.AddRange(CountedComponents);

            if (InEditMode)
                framingSystemService.Update(item);
            else
                framingSystemService.Insert(item);

            // A job system also bumps the current job's LastModified, using
            // appService.CurrentJob.Id rather than the system's JobId.
            if (!IsMasterSystem)
                appService.CurrentJob.LastModified = jobService.UpdateLastModified(appService.CurrentJob.Id);

            // Runs after Insert or Update, so item.Id is read after the service has written the
            // system.
            foreach (var compVM in componentVMs)
            {
                foreach (var partVM in compVM.ComponentParts)
                {   // Ensure that the new framingSystemId is set on the entity.
                    partVM.SystemId = item.Id;
                }
            }

            var newFramingSystem = framingSystemService.FindOne(item.Id, true); //Need fresh copy after saving the system.

            foreach (ComponentQuickViewModel vm in componentVMs)
            {   // Set the Lineal amount from the component. Column name does not match SystemType.
                // Component 41 (PerLinealAmountComponent) keeps its amount in
                // FramingSystem.LinealComponentSpacing, not per part, so each part carries that
                // value only for the save. For example, a spacing of 24 with two parts saves both
                // with Quantity 24, and InitComponentViewModel later reads 24 back from the first
                // part.
                if (vm.ComponentId == 41)
                {
                    foreach (var partVM in vm.ComponentParts)
                        partVM.Quantity = FramingSystem.LinealComponentSpacing;
                }

                // Called for every component in the combined list, including those with no parts.
                framingSystemUpdateService.SaveChangesToComponent(vm, newFramingSystem);

                if (vm.ComponentId == 41)
                {   // Reset back to default so that user does not
                    // have to set it again if the configurator remains open.
                    foreach (var partVM in vm.ComponentParts)
                        partVM.Quantity = 1;
                }
            }

            if (Result != null)
            {
                Result.Saved = true;
                Result.FramingSystemId = item.Id;
            }
        }

        /// <summary>
        /// Checks the four required text fields in a fixed order and reports only the first one
        /// that is empty or whitespace. For example, a blank Description and a blank FrameType
        /// produce only the Description message.
        /// </summary>
        private bool IsValidFramingSystem()
        {
            if (string.IsNullOrWhiteSpace(FramingSystem.Description))
            {
                MessageBox.Show("Description is required.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(FramingSystem.FrameType))
            {
                MessageBox.Show("FrameType is required.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(FramingSystem.GlazingMethod))
            {
                MessageBox.Show("GlazingMethod is required.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(FramingSystem.GlassPosition))
            {
                MessageBox.Show("GlassPosition is required.");
                return false;
            }

            return true;
        }

        private RelayCommand _OpenWebAddressCommand;
        public RelayCommand OpenWebAddressCommand
        {
            get { return _OpenWebAddressCommand ?? (_OpenWebAddressCommand = new RelayCommand(ExecuteOpenWebAddressCommand)); }
        }
        /// <summary>
        /// Any exception from Process.Start, such as one for an empty WebAddress, is shown in a
        /// message box instead of propagating.
        /// </summary>
        private void ExecuteOpenWebAddressCommand()
        {
            try
            {
                Process.Start(FramingSystem.WebAddress);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private RelayCommand _SaveToMasterCommand;
        public RelayCommand SaveToMasterCommand
        {
            get { return _SaveToMasterCommand ?? (_SaveToMasterCommand = new RelayCommand(ExecuteSaveToMasterCommand)); }
        }
        /// <summary>
        /// Only job systems can be copied. Validation runs on the view model, but the system passed
        /// to CopyJobSystemToMaster is the one FindOne returns for the current id, not the
        /// in-memory view model.
        /// </summary>
        private void ExecuteSaveToMasterCommand()
        {
            try
            {
                if (IsMasterSystem)
                    return;

                if (!IsValidFramingSystem())
                    return;

                FramingSystem system = framingSystemService.FindOne(FramingSystem.Id, true);

                framingSystemCopyService.CopyJobSystemToMaster(system);
                MessageBox.Show("Successfully copied the system to the Master list.");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private RelayCommand _OpenCanSystemHelpCommand;
        public RelayCommand OpenCanSystemHelpCommand
        {
            get { return _OpenCanSystemHelpCommand ?? (_OpenCanSystemHelpCommand = new RelayCommand(ExecuteOpenCanSystemHelpCommand)); }
        }
        /// <summary>
        /// Opens a fixed help address.
        /// </summary>
        private void ExecuteOpenCanSystemHelpCommand()
        {
            try
            {
                Process.Start("https://vendor-help.example/can-system");
            }
            catch
            {   // Ignore any errors here.
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// InitComponentViewModels assigns each component property below once per OnDialogOpening.
        /// Setting one raises PropertyChanged but does not add it to the save lists.
        /// </summary>
        private ComponentQuickViewModel _sillComponent;
        public ComponentQuickViewModel SillComponent
        {
            get => _sillComponent;
            set => Set(() => SillComponent, ref _sillComponent, value);
        }

        private ComponentQuickViewModel _horizontalComponent;
        public ComponentQuickViewModel HorizontalComponent
        {
            get => _horizontalComponent;
            set => Set(() => HorizontalComponent, ref _horizontalComponent, value);
        }

        private ComponentQuickViewModel _headComponent;
        public ComponentQuickViewModel HeadComponent
        {
            get => _headComponent;
            set => Set(() => HeadComponent, ref _headComponent, value);
        }

        private ComponentQuickViewModel _leftWallJambComponent;
        public ComponentQuickViewModel LeftWallJambComponent
        {
            get => _leftWallJambComponent;
            set => Set(() => LeftWallJambComponent, ref _leftWallJambComponent, value);
        }

        private ComponentQuickViewModel _rightWallJambComponent;
        public ComponentQuickViewModel RightWallJambComponent
        {
            get => _rightWallJambComponent;
            set => Set(() => RightWallJambComponent, ref _rightWallJambComponent, value);
        }

        private ComponentQuickViewModel _verticalComponent;
        public ComponentQuickViewModel VerticalComponent
        {
            get => _verticalComponent;
            set => Set(() => VerticalComponent, ref _verticalComponent, value);
        }


        /// <summary>
        /// Horizontal2 (id 104) is one of the eight components whose detail path and label are read
        /// on load and written on save.
        /// </summary>
        private ComponentQuickViewModel _Horizontal2Component;
        public ComponentQuickViewModel Horizontal2Component
        {
            get => _Horizontal2Component;
            set => Set(() => Horizontal2Component, ref _Horizontal2Component, value);
        }

        private ComponentQuickViewModel _Horizontal3Component;
        public ComponentQuickViewModel Horizontal3Component
        {
            get => _Horizontal3Component;
            set => Set(() => Horizontal3Component, ref _Horizontal3Component, value);
        }

        private ComponentQuickViewModel _Horizontal4Component;
        public ComponentQuickViewModel Horizontal4Component
        {
            get => _Horizontal4Component;
            set => Set(() => Horizontal4Component, ref _Horizontal4Component, value);
        }

        private ComponentQuickViewModel _HeadCoverComponent;
        public ComponentQuickViewModel HeadCoverComponent
        {
            get => _HeadCoverComponent;
            set => Set(() => HeadCoverComponent, ref _HeadCoverComponent, value);
        }

        private ComponentQuickViewModel _HorizontalCoverComponent;
        public ComponentQuickViewModel HorizontalCoverComponent
        {
            get => _HorizontalCoverComponent;
            set => Set(() => HorizontalCoverComponent, ref _HorizontalCoverComponent, value);
        }

        private ComponentQuickViewModel _SillCoverComponent;
        public ComponentQuickViewModel SillCoverComponent
        {
            get => _SillCoverComponent;
            set => Set(() => SillCoverComponent, ref _SillCoverComponent, value);
        }

        private ComponentQuickViewModel _HeadReceptorComponent;
        public ComponentQuickViewModel HeadReceptorComponent
        {
            get => _HeadReceptorComponent;
            set => Set(() => HeadReceptorComponent, ref _HeadReceptorComponent, value);
        }

        private ComponentQuickViewModel _SillReceptorComponent;
        public ComponentQuickViewModel SillReceptorComponent
        {
            get => _SillReceptorComponent;
            set => Set(() => SillReceptorComponent, ref _SillReceptorComponent, value);
        }

        private ComponentQuickViewModel _GlazingAdapterComponent;
        public ComponentQuickViewModel GlazingAdapterComponent
        {
            get => _GlazingAdapterComponent;
            set => Set(() => GlazingAdapterComponent, ref _GlazingAdapterComponent, value);
        }

        private ComponentQuickViewModel _HorizontalStopComponent;
        public ComponentQuickViewModel HorizontalStopComponent
        {
            get => _HorizontalStopComponent;
            set => Set(() => HorizontalStopComponent, ref _HorizontalStopComponent, value);
        }

        private ComponentQuickViewModel _VerticalStopComponent;
        public ComponentQuickViewModel VerticalStopComponent
        {
            get => _VerticalStopComponent;
            set => Set(() => VerticalStopComponent, ref _VerticalStopComponent, value);
        }


        /// <summary>
        /// Uses component id 0 and is built by InitComponentViewModel directly. Its parts are
        /// therefore never passed to the component save, only its detail fields.
        /// </summary>
        private ComponentQuickViewModel _SystemComponent;
        public ComponentQuickViewModel SystemComponent
        {
            get => _SystemComponent;
            set => Set(() => SystemComponent, ref _SystemComponent, value);
        }


        private ComponentQuickViewModel _HeadGasketComponent;
        public ComponentQuickViewModel HeadGasketComponent
        {
            get => _HeadGasketComponent;
            set => Set(() => HeadGasketComponent, ref _HeadGasketComponent, value);
        }

        private ComponentQuickViewModel _HorizontalGasketComponent;
        public ComponentQuickViewModel HorizontalGasketComponent
        {
            get => _HorizontalGasketComponent;
            set => Set(() => HorizontalGasketComponent, ref _HorizontalGasketComponent, value);
        }

        private ComponentQuickViewModel _SillGasketComponent;
        public ComponentQuickViewModel SillGasketComponent
        {
            get => _SillGasketComponent;
            set => Set(() => SillGasketComponent, ref _SillGasketComponent, value);
        }

        private ComponentQuickViewModel _LeftWallJambGasketComponent;
        public ComponentQuickViewModel LeftWallJambGasketComponent
        {
            get => _LeftWallJambGasketComponent;
            set => Set(() => LeftWallJambGasketComponent, ref _LeftWallJambGasketComponent, value);
        }

        private ComponentQuickViewModel _VerticalGasketComponent;
        public ComponentQuickViewModel VerticalGasketComponent
        {
            get => _VerticalGasketComponent;
            set => Set(() => VerticalGasketComponent, ref _VerticalGasketComponent, value);
        }

        private ComponentQuickViewModel _RightWallJambGasketComponent;
        public ComponentQuickViewModel RightWallJambGasketComponent
        {
            get => _RightWallJambGasketComponent;
            set => Set(() => RightWallJambGasketComponent, ref _RightWallJambGasketComponent, value);
        }

        private ComponentQuickViewModel _HorizontalFaceCoverGasketComponent;
        public ComponentQuickViewModel HorizontalFaceCoverGasketComponent
        {
            get => _HorizontalFaceCoverGasketComponent;
            set => Set(() => HorizontalFaceCoverGasketComponent, ref _HorizontalFaceCoverGasketComponent, value);
        }

        private ComponentQuickViewModel _LeftDoorJambGasketComponent;
        public ComponentQuickViewModel LeftDoorJambGasketComponent
        {
            get => _LeftDoorJambGasketComponent;
            set => Set(() => LeftDoorJambGasketComponent, ref _LeftDoorJambGasketComponent, value);
        }

        private ComponentQuickViewModel _RightDoorJambGasketComponent;
        public ComponentQuickViewModel RightDoorJambGasketComponent
        {
            get => _RightDoorJambGasketComponent;
            set => Set(() => RightDoorJambGasketComponent, ref _RightDoorJambGasketComponent, value);
        }

        private ComponentQuickViewModel _GlazingGasketComponent;
        public ComponentQuickViewModel GlazingGasketComponent
        {
            get => _GlazingGasketComponent;
            set => Set(() => GlazingGasketComponent, ref _GlazingGasketComponent, value);
        }

        private ComponentQuickViewModel _PerimeterCaulkingComponent;
        public ComponentQuickViewModel PerimeterCaulkingComponent
        {
            get => _PerimeterCaulkingComponent;
            set => Set(() => PerimeterCaulkingComponent, ref _PerimeterCaulkingComponent, value);
        }

        private ComponentQuickViewModel _PerElevationComponent;
        public ComponentQuickViewModel PerElevationComponent
        {
            get => _PerElevationComponent;
            set => Set(() => PerElevationComponent, ref _PerElevationComponent, value);
        }

        private ComponentQuickViewModel _PerHeadComponent;
        public ComponentQuickViewModel PerHeadComponent
        {
            get => _PerHeadComponent;
            set => Set(() => PerHeadComponent, ref _PerHeadComponent, value);
        }

        private ComponentQuickViewModel _PerHorizontalComponent;
        public ComponentQuickViewModel PerHorizontalComponent
        {
            get => _PerHorizontalComponent;
            set => Set(() => PerHorizontalComponent, ref _PerHorizontalComponent, value);
        }

        private ComponentQuickViewModel _PerSillComponent;
        public ComponentQuickViewModel PerSillComponent
        {
            get => _PerSillComponent;
            set => Set(() => PerSillComponent, ref _PerSillComponent, value);
        }

        private ComponentQuickViewModel _PerLeftWallJambComponent;
        public ComponentQuickViewModel PerLeftWallJambComponent
        {
            get => _PerLeftWallJambComponent;
            set => Set(() => PerLeftWallJambComponent, ref _PerLeftWallJambComponent, value);
        }

        private ComponentQuickViewModel _PerVerticalComponent;
        public ComponentQuickViewModel PerVerticalComponent
        {
            get => _PerVerticalComponent;
            set => Set(() => PerVerticalComponent, ref _PerVerticalComponent, value);
        }

        private ComponentQuickViewModel _PerRightWallJambComponent;
        public ComponentQuickViewModel PerRightWallJambComponent
        {
            get => _PerRightWallJambComponent;
            set => Set(() => PerRightWallJambComponent, ref _PerRightWallJambComponent, value);
        }

        private ComponentQuickViewModel _PerHeadReceptorComponent;
        public ComponentQuickViewModel PerHeadReceptorComponent
        {
            get => _PerHeadReceptorComponent;
            set => Set(() => PerHeadReceptorComponent, ref _PerHeadReceptorComponent, value);
        }

        private ComponentQuickViewModel _PerSillReceptorComponent;
        public ComponentQuickViewModel PerSillReceptorComponent
        {
            get => _PerSillReceptorComponent;
            set => Set(() => PerSillReceptorComponent, ref _PerSillReceptorComponent, value);
        }

        private ComponentQuickViewModel _PerLiteComponent;
        public ComponentQuickViewModel PerLiteComponent
        {
            get => _PerLiteComponent;
            set => Set(() => PerLiteComponent, ref _PerLiteComponent, value);
        }

        private ComponentQuickViewModel _PerHorizontal2Component;
        public ComponentQuickViewModel PerHorizontal2Component
        {
            get => _PerHorizontal2Component;
            set => Set(() => PerHorizontal2Component, ref _PerHorizontal2Component, value);
        }

        
        private ComponentQuickViewModel _PerHorizontal34Component;
        public ComponentQuickViewModel PerHorizontal34Component
        {
            get => _PerHorizontal34Component;
            set => Set(() => PerHorizontal34Component, ref _PerHorizontal34Component, value);
        }

        private ComponentQuickViewModel _PerLiteAtHeadComponent;
        public ComponentQuickViewModel PerLiteAtHeadComponent
        {
            get => _PerLiteAtHeadComponent;
            set => Set(() => PerLiteAtHeadComponent, ref _PerLiteAtHeadComponent, value);
        }

        private ComponentQuickViewModel _PerLiteAtSillComponent;
        public ComponentQuickViewModel PerLiteAtSillComponent
        {
            get => _PerLiteAtSillComponent;
            set => Set(() => PerLiteAtSillComponent, ref _PerLiteAtSillComponent, value);
        }

        private ComponentQuickViewModel _PerJointComponent;
        public ComponentQuickViewModel PerJointComponent
        {
            get => _PerJointComponent;
            set => Set(() => PerJointComponent, ref _PerJointComponent, value);
        }

        private ComponentQuickViewModel _PerEntranceComponent;
        public ComponentQuickViewModel PerEntranceComponent
        {
            get => _PerEntranceComponent;
            set => Set(() => PerEntranceComponent, ref _PerEntranceComponent, value);
        }

        /// <summary>
        /// Its parts show Quantity 1 in the grid. The amount actually saved per part is
        /// FramingSystem.LinealComponentSpacing, applied only during SaveFramingSystem.
        /// </summary>
        private ComponentQuickViewModel _PerLinealAmountComponent;
        public ComponentQuickViewModel PerLinealAmountComponent
        {
            get => _PerLinealAmountComponent;
            set => Set(() => PerLinealAmountComponent, ref _PerLinealAmountComponent, value);
        }

        private ComponentQuickViewModel _PerSpliceAtWallJambComponent;
        public ComponentQuickViewModel PerSpliceAtWallJambComponent
        {
            get => _PerSpliceAtWallJambComponent;
            set => Set(() => PerSpliceAtWallJambComponent, ref _PerSpliceAtWallJambComponent, value);
        }

        private ComponentQuickViewModel _PerSpliceAtVerticalComponent;
        public ComponentQuickViewModel PerSpliceAtVerticalComponent
        {
            get => _PerSpliceAtVerticalComponent;
            set => Set(() => PerSpliceAtVerticalComponent, ref _PerSpliceAtVerticalComponent, value);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reads the "id" parameter: 0 starts a new system with defaults, and any other value loads
        /// that system or throws InvalidOperationException when FindOne returns null. FramingSystem
        /// must be set before InitComponentViewModels reads detail fields and writes
        /// LinealComponentSpacing, and partsById must be built before component parts are matched
        /// against it.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            int id = parameters.GetValue<int>("id");

            FramingSystem fs;
            if (id == 0)
            {
                // False selects Insert instead of Update in SaveFramingSystem.
                InEditMode = false;

                fs = new FramingSystem();
                // First() throws on an empty sequence, so a new system needs at least one glazing
                // method, glass position and frame type.
                fs.GlazingMethod = this.GlazingMethods.First().Method;
                fs.GlassPosition = this.GlassPositions.First().Position;
                fs.FrameType = this.FrameTypes.First().FrameType;
                // A new system gets a "Vendor Details" folder under the service's VendorDirectory
                // as its details directory.
                fs.DetailsDirectory = Path.Combine(framingSystemService.VendorDirectory, "Vendor Details");
            }
            else
            {
                InEditMode = true;

                fs = framingSystemService.FindOne(id, true);

                if (fs == null)
                {
                    throw new InvalidOperationException(
                        string.Format("The framing system with ID '{0}' could not be found.",
                        id));
                }
            }

            FramingSystem = mapper.Map<FramingSystemViewModel>(fs);
            // DetailsDirectory and SystemId are taken from the mapped view model so that they
            // match what the dialog edits.
            DetailsDirectory = FramingSystem.DetailsDirectory;
            SystemId = FramingSystem.Id;

            // partsByPartNumber & partsById are passed to various methods and referenced to allow
            // a little flexibility in case the job is using different parts.
            IEnumerable<Part> parts = null;
            // A job system looks up parts in that job's part list; JobId 0 or below uses the full
            // part table.
            if (fs.JobId > 0)
                parts = jobPartService.FindByJobId(fs.JobId);
            else
                parts = partService.FindAll();

            // Keeps the first part seen for each part number, so later duplicates are skipped
            // instead of throwing.
            partsByPartNumber = new Dictionary<string, Part>();
            foreach (Part part in parts)
            {
                if (!partsByPartNumber.ContainsKey(part.PartNumber))
                    partsByPartNumber.Add(part.PartNumber, part);
            }

            // Unlike the part-number map, this requires every PartID in the list to be unique,
            // because ToDictionary throws ArgumentException on a repeated key.
            partsById = parts.ToDictionary(p => p.PartID);

            // Components must be assigned before InitComponentViewModels, which looks up every
            // component id in it.
            Components = fs.Components;
            InitComponentViewModels();
        }

        /// <summary>
        /// Creates one view model per component id and files it by kind: 17 optimized, 11 measured
        /// and 19 counted. SystemComponent (id 0) sits outside all three lists. The lists are
        /// appended to here, not reset.
        /// </summary>
        public void InitComponentViewModels()
        {
            // Optimized
            SillComponent = InitOptimizedComponentViewModel(2);
            HorizontalComponent = InitOptimizedComponentViewModel(3);
            HeadComponent = InitOptimizedComponentViewModel(1);
            LeftWallJambComponent = InitOptimizedComponentViewModel(5);
            VerticalComponent = InitOptimizedComponentViewModel(4);
            RightWallJambComponent = InitOptimizedComponentViewModel(6);
            Horizontal2Component = InitOptimizedComponentViewModel(104);
            Horizontal3Component = InitOptimizedComponentViewModel(105);
            Horizontal4Component = InitOptimizedComponentViewModel(106);
            HeadCoverComponent = InitOptimizedComponentViewModel(7);
            HorizontalCoverComponent = InitOptimizedComponentViewModel(11);
            SillCoverComponent = InitOptimizedComponentViewModel(9);
            HeadReceptorComponent = InitOptimizedComponentViewModel(8);
            SillReceptorComponent = InitOptimizedComponentViewModel(10);
          
            GlazingAdapterComponent = InitOptimizedComponentViewModel(12);
            HorizontalStopComponent = InitOptimizedComponentViewModel(13);
            VerticalStopComponent = InitOptimizedComponentViewModel(14);

            SystemComponent = InitComponentViewModel(0);

            // Measured
            HeadGasketComponent = InitMeasuredComponentViewModel(15);
            HorizontalGasketComponent = InitMeasuredComponentViewModel(17);
            SillGasketComponent = InitMeasuredComponentViewModel(16);
            LeftWallJambGasketComponent = InitMeasuredComponentViewModel(19);
            VerticalGasketComponent = InitMeasuredComponentViewModel(18);
            RightWallJambGasketComponent = InitMeasuredComponentViewModel(20);
            HorizontalFaceCoverGasketComponent = InitMeasuredComponentViewModel(21);
            LeftDoorJambGasketComponent = InitMeasuredComponentViewModel(22);
            RightDoorJambGasketComponent = InitMeasuredComponentViewModel(23);
            GlazingGasketComponent = InitMeasuredComponentViewModel(24);

            PerimeterCaulkingComponent = InitMeasuredComponentViewModel(25);


            // Counted
            PerElevationComponent = InitCountedComponentViewModel(26);
            PerHeadComponent = InitCountedComponentViewModel(27);
            PerHorizontalComponent = InitCountedComponentViewModel(29);
            PerSillComponent = InitCountedComponentViewModel(28);
            PerLeftWallJambComponent = InitCountedComponentViewModel(31);
            PerVerticalComponent = InitCountedComponentViewModel(30);
            PerRightWallJambComponent = InitCountedComponentViewModel(32);
            PerHeadReceptorComponent = InitCountedComponentViewModel(33);
            PerSillReceptorComponent = InitCountedComponentViewModel(34);
            PerLiteComponent = InitCountedComponentViewModel(35);
            PerHorizontal2Component = InitCountedComponentViewModel(113);
            PerHorizontal34Component = InitCountedComponentViewModel(114);
            PerLiteAtHeadComponent = InitCountedComponentViewModel(36);
            PerLiteAtSillComponent = InitCountedComponentViewModel(37);
            PerJointComponent = InitCountedComponentViewModel(40);
            PerEntranceComponent = InitCountedComponentViewModel(42);
            PerLinealAmountComponent = InitCountedComponentViewModel(41);


            PerSpliceAtWallJambComponent = InitCountedComponentViewModel(108);
            PerSpliceAtVerticalComponent = InitCountedComponentViewModel(109);
        }

        /// <summary>
        /// The three wrappers differ only in which list receives the new view model, and that list
        /// only decides whether SaveFramingSystem includes it.
        /// </summary>
        private ComponentQuickViewModel InitOptimizedComponentViewModel(int componentId)
        {
            var vm = InitComponentViewModel(componentId);
            OptimizedComponents.Add(vm);
            return vm;
        }

        private ComponentQuickViewModel InitMeasuredComponentViewModel(int componentId)
        {
            var vm = InitComponentViewModel(componentId);
            MeasuredComponents.Add(vm);
            return vm;
        }

        private ComponentQuickViewModel InitCountedComponentViewModel(int componentId)
        {
            var vm = InitComponentViewModel(componentId);
            CountedComponents.Add(vm);
            return vm;
        }

        /// <summary>
        /// Builds a view model for one component id. Detail fields are set first; the parts come
        /// from Components when the id is present, and otherwise the collection is empty, so
        /// bindings always have a list.
        /// </summary>
        private ComponentQuickViewModel InitComponentViewModel(int componentId)
        {
            var vm = new ComponentQuickViewModel(this);
            vm.ComponentId = componentId;

            SetCadDetailFieldsFromSystem(vm);

            ComponentPartList componentParts = null;
            if (Components.ContainsKey(componentId))
            {
                componentParts = Components[componentId];

                // Populate Lineal fields if it is the Lineal component
                if (componentId == 41)
                {   // Assume that all parts have the same quantity
                    // An empty part list gives 0. When id 41 is absent from Components, the mapped
                    // spacing is left unchanged.
                    FramingSystem.LinealComponentSpacing = componentParts.FirstOrDefault()?.Quantity ?? 0;
                }

                var cpVMs = CreateSortedListOfComponentPartViewModels(componentId, componentParts, vm);

                // The collection takes the sorted list's order, so display order matches Index.
                vm.ComponentParts = new ObservableCollection<ComponentPartViewModel>(cpVMs);
            }
            else
            {
                vm.ComponentParts = new ObservableCollection<ComponentPartViewModel>();
            }

            return vm;
        }

        /// <summary>
        /// Only ids 1, 3, 2, 5, 4, 6, 104 and 0 receive a detail path and label; other components
        /// keep their defaults. Replace removes every occurrence of DetailsDirectory: with
        /// C:\Details, the path C:\Details\head.dwg becomes \head.dwg. A null path stays null.
        /// </summary>
        private void SetCadDetailFieldsFromSystem(ComponentQuickViewModel vm)
        {
            if (vm.ComponentId == 1)
            {
                vm.DetailFilePath = FramingSystem.HeadDetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.HeadDetailLabel;
            }
            else if (vm.ComponentId == 3)
            {
                vm.DetailFilePath = FramingSystem.HorizontalDetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.HorizontalDetailLabel;
            }
            else if (vm.ComponentId == 2)
            {
                vm.DetailFilePath = FramingSystem.SillDetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.SillDetailLabel;
            }
            else if (vm.ComponentId == 5)
            {
                vm.DetailFilePath = FramingSystem.LeftWallJambDetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.LeftWallJambDetailLabel;
            }
            else if (vm.ComponentId == 4)
            {
                vm.DetailFilePath = FramingSystem.VerticalDetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.VerticalDetailLabel;
            }
            else if (vm.ComponentId == 6)
            {
                vm.DetailFilePath = FramingSystem.RightWallJambDetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.RightWallJambDetailLabel;
            }
            else if (vm.ComponentId == 104)
            {
                vm.DetailFilePath = FramingSystem.Horizontal2DetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.Horizontal2DetailLabel;
            }
            else if (vm.ComponentId == 0)
            {
                vm.DetailFilePath = FramingSystem.SystemDetailFilePath?.Replace(FramingSystem.DetailsDirectory, string.Empty);
                vm.DetailLabel = FramingSystem.SystemDetailLabel;
            }
        }

        /// <summary>
        /// Wraps each ComponentPart whose PartId is in partsById in a ComponentPartViewModel. Parts
        /// that are not found are dropped without any message.
        /// </summary>
        private List<ComponentPartViewModel> CreateSortedListOfComponentPartViewModels(
            int componentId,
            ComponentPartList componentParts,
            ComponentQuickViewModel componentVM)
        {   // Create ComponentPartViewModel objects for all the parts for a given component
            var cpVMs = new List<ComponentPartViewModel>();
            foreach (ComponentPart cp in componentParts)
            {   // Check to ensure that the part still exists in the (job's) database.
                // If not, then it cannot be added to the returned list of view models.
                if (partsById.ContainsKey(cp.PartId))
                {
                    Part p = partsById[cp.PartId];

                    // ComponentId is then set from the stored ComponentPart, not from the
                    // componentId argument.
                    ComponentPartViewModel cpvm = new ComponentPartViewModel(componentVM, cp, p);
                    cpvm.ComponentId = cp.ComponentId;

                    if (componentId == 41)  // Lineal inventory item
                        cpvm.Quantity = 1;  // This is just for initial display in the grid. It is set to the user entered value before being saved.

                    cpVMs.Add(cpvm);
                }
            }

            // Orders by the existing Index and renumbers from 1 with no gaps: indexes 3, 7 and 5
            // are ordered 3, 5, 7 and become 1, 2, 3. List.Sort is not stable, so two equal
            // indexes may come out in either order.
            cpVMs.Sort((cp1, cp2) => cp1.Index.CompareTo(cp2.Index));
            for (int i = 0; i < cpVMs.Count; i++)
                cpVMs[i].Index = (i + 1);

            return cpVMs;
        }

        /// <summary>
        /// Returns a new fixed list of seven frame types, with only FrameType set on each.
        /// </summary>
        private List<LaborFrameType> LoadDefaultFrameTypes()
        {
            return new List<LaborFrameType>
            {
                new LaborFrameType { FrameType = "Butt Glazed" },
                new LaborFrameType { FrameType = "Can/Stick" },
                new LaborFrameType { FrameType = "Curtain/Pressure Wall" },
                new LaborFrameType { FrameType = "Screw Spline"},
                new LaborFrameType { FrameType = "Shear Block"},
                new LaborFrameType { FrameType = "Impact System"},
                new LaborFrameType { FrameType = "Other" }
            };
        }

        /// <summary>
        /// Closing is never blocked.
        /// </summary>
        public bool CanCloseDialog() => true;
        #endregion
    }
}
