/*
 * Backs the screen that creates or edits one framing system, either in a vendor catalog or in the
 * active job. On navigation it resolves the vendor and loads a new, copied or stored frame, then
 * loads the vendor's parts and finishes. It wraps the frame in a FramingSystemViewModel and
 * serializes it as a baseline for detecting unsaved changes. Assembly commands open the assembly
 * detail dialog, keep the view-model assembly list and FramingSystem.Model.Assemblies in step, and
 * reload the parts caches afterwards. Save validates parts and the frame, merges edits with the
 * latest stored copy, and writes to the catalog API or the job cache. Sync pushes a job system
 * into the vendor catalog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FluentValidation.Results;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.CommonModels;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Json;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Accessories;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.LinealComponents;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;
using FendeVio.UI.Main.UI.Feedback;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Modules.Main.UI.Common;


namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Because IsNavigationTarget returns false, Prism builds a fresh instance for every
    /// navigation, so all state below belongs to a single editing session. ConfirmNavigationRequest
    /// can veto leaving the view. RegionManager, WindowManager and the toasters are set to null in
    /// the constructor. WindowManager is used without null checks, so it must be assigned before
    /// navigation or any command runs.
    /// </summary>
    public class EditFramingSystemViewModel : FractionViewModel, IWindowManagerAware, IRegionManagerAware,
        INavigationAware, IToasterAware, IConfirmNavigationRequest
    {
        /// <summary>
        /// A single clipboard slot. Copying a second assembly replaces the first, and a successful
        /// paste clears it, so each copy can be pasted once.
        /// </summary>
        private IFramingSystemAssemblyViewModel _copiedAssembly;
        private DelegateCommand<AssemblyClickedEventArgs> _copyAssemblyCommand;
        private bool _copyExists;
        private DelegateCommand<PasteAssemblyClickedEventArgs> _pasteAssemblyCommand;

        /// <summary>
        /// The setter also refreshes CopyExists, so a binding on CopyExists sees the paste option
        /// turn on after a copy and off after a paste.
        /// </summary>
        public IFramingSystemAssemblyViewModel CopiedAssembly
        {
            get => _copiedAssembly;
            set
            {
                SetProperty(ref _copiedAssembly, value);
                CopyExists = CopiedAssembly != null;
            }
        }

        public DelegateCommand<AssemblyClickedEventArgs> CopyAssemblyCommand => _copyAssemblyCommand ?? (_copyAssemblyCommand = new DelegateCommand<AssemblyClickedEventArgs>(CopyAssembly));

        /// <summary>
        /// Builds the clipboard entry from a deep copy of the clicked assembly's model, so later
        /// edits to the source assembly do not change what gets pasted. The early returns sit
        /// inside the try, so the finally block still clears IsBusy when vendor, frame or parts are
        /// not loaded yet.
        /// </summary>
        private void CopyAssembly(AssemblyClickedEventArgs e)
        {
            IsBusy = true;
            try
            {
                if (FramingSystem == null) return;
                if (Vendor == null) return;
                if (Parts == null) return;

                // The cast throws for an assembly that is not a framing-system assembly; the catch
                // block logs that failure and nothing is copied.
                var a = (IFramingSystemAssemblyViewModel)e.Assembly;
                CopiedAssembly = AssemblyViewModelFactory.CreateForFramingSystem(a.Model.DeepCopy(), FramingSystem, Vendor.IsMetric, Parts);
                // A new ObjectId gives the copy its own identity. The name gets a suffix, so an
                // assembly named "Sill A" is held as "Sill A - copy".
                CopiedAssembly.Id = ObjectId.GenerateNewId().ToString();
                CopiedAssembly.Name += " - copy";

                QuickToaster.ShowSuccess("Copied:\r\n" + CopiedAssembly.Name);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public bool CopyExists
        {
            get => _copyExists;
            set => SetProperty(ref _copyExists, value);
        }

        public DelegateCommand<PasteAssemblyClickedEventArgs> PasteAssemblyCommand => _pasteAssemblyCommand ?? (_pasteAssemblyCommand = new DelegateCommand<PasteAssemblyClickedEventArgs>(PasteAssembly));

        /// <summary>
        /// Pastes by building a brand-new assembly of the target slot's type (e.Type), which may
        /// differ from the copied assembly's type, and then carrying selected values across. As
        /// async void it cannot report failures to the caller, so every exception is caught and
        /// logged here, and IsBusy is cleared in the finally block.
        /// </summary>
        private async void PasteAssembly(PasteAssemblyClickedEventArgs e)
        {
            IsBusy = true;
            try
            {
                if (CopiedAssembly == null) return;
                if (FramingSystem == null) return;
                if (Vendor == null) return;
                if (Parts == null) return;

                // The new assembly is created for e.Type rather than the copied type. Order is set
                // to e.AssemblyCount, so it takes the position the caller reports as the current
                // count.
                var newAssembly = AssemblyViewModelFactory.CreateForFramingSystem(AssemblyFactory.Create(e.Type), FramingSystem, Vendor.IsMetric, Parts);
                newAssembly.Name = CopiedAssembly.Name;
                newAssembly.Order = e.AssemblyCount;
                newAssembly.DetailFilePath = CopiedAssembly.DetailFilePath;

                // The copied part rows are retagged to the new assembly's type before they move,
                // so a Head copied into a Sill slot carries parts marked as Sill parts.
                foreach (var part in CopiedAssembly.AssemblyParts)
                {
                    if (part.Model.AssemblyType != newAssembly.Type)
                        part.Model.AssemblyType = newAssembly.Type;
                }
                // The same part view-model instances are added to the new assembly rather than
                // copies of them. Clearing CopiedAssembly at the end keeps those rows from being
                // pasted into a second assembly.
                foreach (var part in CopiedAssembly.AssemblyParts)
                {
                    newAssembly.AssemblyParts.Add(part);
                }
                foreach (var part in CopiedAssembly.SplicedParts)
                {
                    newAssembly.SplicedParts.Add(part);
                }
                foreach (var part in CopiedAssembly.EndDamParts)
                {
                    newAssembly.EndDamParts.Add(part);
                }
                newAssembly.Profile = CopiedAssembly.Profile;
                newAssembly.DefaultHorizontalGlassBite = CopiedAssembly.DefaultHorizontalGlassBite;
                newAssembly.DefaultVerticalGlassBite = CopiedAssembly.DefaultVerticalGlassBite;
                // The splice configuration is deep-copied when present and stays null when the
                // source has none.
                newAssembly.SpliceConfigurationModel = CopiedAssembly.SpliceConfigurationModel?.DeepCopy();
                // Receptor-to-receptor pastes carry only VerticalTrim. Any other target except a
                // stop assembly gets the glass-stop, continuous-type and end-gap/add values. A
                // stop assembly target gets neither block.
                if (newAssembly is ReceptorAssemblyViewModel newAssemblyReceptor &&
                    CopiedAssembly is ReceptorAssemblyViewModel copiedAssemblyReceptor)
                {
                    newAssemblyReceptor.VerticalTrim = copiedAssemblyReceptor.VerticalTrim;
                }
                else if (newAssembly.Type != AssemblyType.StopAssembly)
                {
                    //For now, just copy over the values regardless.
                    newAssembly.GlassStopAssemblyId = CopiedAssembly.GlassStopAssemblyId;
                    newAssembly.GlassStopSide = CopiedAssembly.GlassStopSide;
                    newAssembly.SecondaryGlassStopAssemblyId = CopiedAssembly.SecondaryGlassStopAssemblyId;
                    newAssembly.ContinuousType = CopiedAssembly.ContinuousType;
                    newAssembly.PressurePlateGapAtEnds = CopiedAssembly.PressurePlateGapAtEnds;
                    newAssembly.FaceCoverGapAtEnds = CopiedAssembly.FaceCoverGapAtEnds;
                    newAssembly.HorizontalPressurePlateAdd = CopiedAssembly.HorizontalPressurePlateAdd;
                    newAssembly.HorizontalFaceCoverAdd = CopiedAssembly.HorizontalFaceCoverAdd;
                }

                // The splice-at-every-SSG flags are copied only when the target is horizontal and
                // the source has a splice configuration.
                if(newAssembly.IsHorizontalAssembly && CopiedAssembly.SpliceConfigurationModel != null)
                {
                    newAssembly.SplicePressurePlateAtEverySsg = CopiedAssembly.SplicePressurePlateAtEverySsg;
                    newAssembly.SpliceFaceCoverAtEverySsg = CopiedAssembly.SpliceFaceCoverAtEverySsg;
                }

                // Each assembly type takes only the glass bites on its own sides. Head copies the
                // bottom bite, Sill the top, an extension member both top and bottom, LeftJamb the
                // right, RightJamb the left, and Vertical both left and right plus the head/sill
                // interruption flags.
                if (newAssembly.Type == AssemblyType.Head)
                {
                    newAssembly.Reveal = CopiedAssembly.Reveal;
                    newAssembly.IsSsg = CopiedAssembly.IsSsg;
                    newAssembly.GlassBiteBottom = CopiedAssembly.GlassBiteBottom;
                    newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
                }
                else if (newAssembly.Type == AssemblyType.Sill)
                {
                    newAssembly.Reveal = CopiedAssembly.Reveal;
                    newAssembly.IsSsg = CopiedAssembly.IsSsg;
                    newAssembly.GlassBiteTop = CopiedAssembly.GlassBiteTop;
                    newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
                }
                else if (newAssembly.Type == AssemblyType.ExtentionMember)
                {
                    newAssembly.GlassBiteBottom = CopiedAssembly.GlassBiteBottom;
                    newAssembly.IsSsg = CopiedAssembly.IsSsg;
                    newAssembly.GlassBiteTop = CopiedAssembly.GlassBiteTop;
                    newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
                }
                else if (newAssembly.Type == AssemblyType.LeftJamb)
                {
                    newAssembly.IsSsg = CopiedAssembly.IsSsg;
                    newAssembly.GlassBiteRight = CopiedAssembly.GlassBiteRight;
                    newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
                }
                else if (newAssembly.Type == AssemblyType.RightJamb)
                {
                    newAssembly.IsSsg = CopiedAssembly.IsSsg;
                    newAssembly.GlassBiteLeft = CopiedAssembly.GlassBiteLeft;
                    newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
                }
                else if (newAssembly.Type == AssemblyType.Vertical)
                {
                    newAssembly.GlassBiteLeft = CopiedAssembly.GlassBiteLeft;
                    newAssembly.GlassBiteRight = CopiedAssembly.GlassBiteRight;
                    newAssembly.IsSsg = CopiedAssembly.IsSsg;
                    newAssembly.SiliconeWidth = CopiedAssembly.SiliconeWidth;
                    newAssembly.DoesNotInterruptHead = CopiedAssembly.DoesNotInterruptHead;
                    newAssembly.DoesNotInterruptSill = CopiedAssembly.DoesNotInterruptSill;
                }
                else if (newAssembly.Type == AssemblyType.ContinuousHead || newAssembly.Type == AssemblyType.ContinuousSill)
                {
                    //For now, just copy over the values regardless.
                    newAssembly.AddLengthForEndDams = CopiedAssembly.AddLengthForEndDams;
                }
                else if (AssemblyBase.IsFramingSystemFiller(newAssembly.Type))
                {
                    // Filler types get their profile forced to 0, overriding the profile copied
                    // earlier. RightDoorJambFillerAssembly takes the right bite, and every other
                    // filler type takes the left bite.
                    newAssembly.IsDeep = CopiedAssembly.IsDeep;
                    newAssembly.Profile = 0;
                    if (newAssembly.Type == AssemblyType.RightDoorJambFillerAssembly)
                    {
                        newAssembly.GlassBiteRight = CopiedAssembly.GlassBiteRight;
                    }
                    else
                    {
                        newAssembly.GlassBiteLeft = CopiedAssembly.GlassBiteLeft;
                    }
                }

                // UpdateModel writes the view-model values into the model before that model is
                // appended to FramingSystem.Model.Assemblies, so the stored model matches what the
                // view shows.
                newAssembly.UpdateModel();

                // Returns the pasted assembly to the caller through the event args. The next two
                // lines add it to both the view-model list and the model list, which must stay in
                // step for save and serialization.
                e.NewAssembly = newAssembly;
                FramingSystem.Assemblies.Add(newAssembly);
                FramingSystem.Model.Assemblies.Add((FramingSystemAssembly)newAssembly.Model);

                // Refreshes part details on every assembly row from the current part dictionary,
                // when one has been loaded.
                if (PartsByPartNumber != null)
                {
                    FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
                }

                // Reloads the vendor's parts and rebuilds all part lookup collections. This
                // happens before the success toast, so a failure here skips the toast and leaves
                // CopiedAssembly set.
                await RefreshParts();

                QuickToaster.ShowSuccess("Pasted:\r\n" + newAssembly.Name);
                CopiedAssembly = null;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region Constructor/Dependencies

        private readonly IAppService _appService;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IMessageDialog _messageDialog;
        private readonly IEditorPermissionContext _editorPermissionContext;
        private readonly IErrorContext _errorContext;
        private readonly IExtensionService _extensionService;
        private readonly IWindowNavigationService _windowNavigationService;
        /// <summary>
        /// Snapshot of the frame as first loaded for editing. It is null in create mode, which
        /// makes MergeWithLatestSavedAsync return the local model untouched. It is replaced after
        /// each successful edit save.
        /// </summary>
        private string _saveMergeBaseline;

        private string _title = "Edit Frame - Loading";

        /// <summary>
        /// Stores the services and builds the static dropdown lists once per instance. The
        /// ActiveJobChanged subscription makes permission-driven properties and command states
        /// refresh whenever the active job's permissions change.
        /// </summary>
        public EditFramingSystemViewModel(
            IAppService appService,
            IJobOperationsService jobOperationsService,
            IEventAggregator eventAggregator,
            IApiClient apiClient,
            ILocalUserSettingsService localUserSettingsService,
            IErrorLogger errorLogger,
            IDataCacheClient dataCacheClient,
            IMessageDialog messageDialog,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext,
            IExtensionService extensionService,
            IWindowNavigationService windowNavigationService)
            : base(localUserSettingsService, eventAggregator)
        {
            _appService = appService;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _dataCacheClient = dataCacheClient;
            _messageDialog = messageDialog;
            _editorPermissionContext = editorPermissionContext;
            _errorContext = errorContext;
            _extensionService = extensionService;
            _windowNavigationService = windowNavigationService;
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;

            // The frame type, category, glass position and glazing method lists are fixed at
            // construction; later changes go through the property setters.
            _frameTypes = CommonModels.DropdownItem.GetFramingSystemTypes().ToList();
            _frameCategories = CommonModels.DropdownItem.GetFramingSystemCategories().ToList();
            _glassPositions = GlassPosition.GetPositions().ToList();
            _glazingMethods = CommonModels.DropdownItem.GetGlazingMethods().ToList();

            // Turns the SsgTypesEnum values into bindable enum items.
            SsgTypes = typeof(SsgTypesEnum).ToList();

            // These are cleared here and must be supplied through the aware-interface properties
            // before anything uses them.
            RegionManager = null;
            WindowManager = null;
            
            Toaster = null;
            ToasterQuickTip = null;
            QuickToaster = null;
        }

        #endregion Constructor/Dependencies

        #region Properties

        public event EventHandler SwapTabs;

        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }
        public string VendorId => Vendor?.Id;
        public IEnumerable<EnumItem> SsgTypes { get; }

        ////////////////////////////////////JOB OR VENDOR OBJECT SCOPED PROPERTIES////////////////////////////////////////////////

        /// <summary>
        /// Indicates what a save of this object would affect. Can be set to either Job or Vendor.
        /// </summary>
        public ObjectScope Scope { get; private set; }
        /// <summary>
        /// Catalog scope needs catalog edit rights; any other scope (Job) needs edit rights on the
        /// active job.
        /// </summary>
        public bool CanSaveCurrentScope => Scope == ObjectScope.Catalog
            ? _editorPermissionContext.CanEditCatalog
            : _editorPermissionContext.CanEditActiveJob;
        public bool CanSyncToCatalog => _editorPermissionContext.CanEditCatalog;
        /// <summary>
        /// Null while saving is allowed, so HasSaveDisabledReason is false. Otherwise the message
        /// names whichever permission the current scope requires.
        /// </summary>
        public string SaveDisabledReason => CanSaveCurrentScope
            ? null
            : (Scope == ObjectScope.Catalog ? "You don't have permission to edit the catalog." : "You don't have permission to edit this job.");
        public string SyncDisabledReason => CanSyncToCatalog ? null : "You don't have permission to edit the catalog.";
        /// <summary>
        /// Requires both a vendor Id and a frame Id. A framing system in create mode has no Id
        /// until it is saved, so it gets the message.
        /// </summary>
        public string FabricationViewDisabledReason =>
            !string.IsNullOrWhiteSpace(Vendor?.Id) && !string.IsNullOrWhiteSpace(FramingSystem?.Id)
                ? null
                : "Save this framing system before opening the Fabrication view.";
        public bool HasFabricationViewDisabledReason => FabricationViewDisabledReason != null;
        /// <summary>
        /// Read on every access. It requires the developer-tools check to pass and the fabrication
        /// extension to be reported as available.
        /// </summary>
        public bool IsFabricationViewAvailable => DeveloperToolsEnabled && _extensionService.IsExtensionAvailable("fendevio.fabricate");
        public bool HasSaveDisabledReason => SaveDisabledReason != null;
        public bool HasSyncDisabledReason => SyncDisabledReason != null;

        /// <summary>
        /// The permission-based properties are computed and have no setters that raise
        /// notifications, so each is announced by hand here. The commands are null until first
        /// accessed, hence the null-conditional RaiseCanExecuteChanged calls.
        /// </summary>
        private void OnActiveJobPermissionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanSaveCurrentScope));
            RaisePropertyChanged(nameof(CanSyncToCatalog));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(SyncDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            RaisePropertyChanged(nameof(HasSyncDisabledReason));
            _saveCommand?.RaiseCanExecuteChanged();
            _syncCommand?.RaiseCanExecuteChanged();
        }
        /////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// The serialized unmodified state of the frame that has been added to this view.
        /// </summary>
        public string FrameUnmodified { get; set; }
        /// <summary>
        /// Taken from the request. When true, an edit save first offers to save a separate copy to
        /// the user's catalog. OnFramingSystemCopiedToCatalog sets it to false.
        /// </summary>
        public bool? IsPredefinedSystem { get; private set; }
        /// <summary>
        /// Set while loading from the frame's OriginalId: false when the vendor catalog holds the
        /// original, true when the predefined lookup finds it or when there is no OriginalId. It
        /// stays null when the predefined lookup returns nothing without throwing. Sync uses it to
        /// choose between creating and updating a catalog system.
        /// </summary>
        public bool? IsOriginalFramePredefinedSystem { get; private set; }
        public EditFramingSystemNavigationRequest NavigationRequest { get; private set; }
        public Elevation ElevationContext { get; set; }

        private int _tabIndex;
        public int TabIndex
        {
            get => _tabIndex;
            set => SetProperty(ref _tabIndex, value);
        }

        /// <summary>
        /// Rebuilt by each RefreshParts call. Building it throws if two parts share a part number.
        /// </summary>
        public Dictionary<string, Part> PartsByPartNumber { get; private set; }
        /// <summary>
        /// Taken from the request. When set, loading ends by switching tabs and opening the
        /// add-assembly dialog for this type.
        /// </summary>
        public AssemblyType? NewAssembly { get; private set; }

        private Vendor _vendor;
        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        private bool _isCatalogSystem;
        public bool IsCatalogSystem
        {
            get => _isCatalogSystem;
            set => SetProperty(ref _isCatalogSystem, value);
        }

        private bool _showSyncButton;
        public bool ShowSyncButton
        {
            get => _showSyncButton;
            set => SetProperty(ref _showSyncButton, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        
        private List<DropdownItem> _frameTypes;
        public List<DropdownItem> FrameTypes
        {
            get => _frameTypes;
            set => SetProperty(ref _frameTypes, value);
        }
        
        private List<DropdownItem> _frameCategories;
        public List<DropdownItem> FrameCategories
        {
            get => _frameCategories;
            set => SetProperty(ref _frameCategories, value);
        }
        
        private List<GlassPosition> _glassPositions;
        public List<GlassPosition> GlassPositions
        {
            get => _glassPositions;
            set => SetProperty(ref _glassPositions, value);
        }
        
        private List<DropdownItem> _glazingMethods;
        public List<DropdownItem> GlazingMethods
        {
            get => _glazingMethods;
            set => SetProperty(ref _glazingMethods, value);
        }
        
        /// <summary>
        /// Detaches the PropertyChanged handler from the old view model before the swap and
        /// attaches it to the new one, so a replaced frame (as in Save's copy path) stops driving
        /// command state. The assembly option lists are computed from the current frame, so they
        /// are re-announced on every assignment.
        /// </summary>
        private FramingSystemViewModel _framingSystem;
        public FramingSystemViewModel FramingSystem
        {
            get => _framingSystem;
            set
            {
                // Remove event handlers from the old ViewModel
                if (_framingSystem != null)
                {
                    _framingSystem.PropertyChanged -= FramingSystem_PropertyChanged;
                }

                SetProperty(ref _framingSystem, value);

                // Add new listeners
                if (_framingSystem != null)
                {
                    _framingSystem.PropertyChanged += FramingSystem_PropertyChanged;
                }

                RaisePropertyChanged(nameof(SecondaryAssemblyOptions));
                RaisePropertyChanged(nameof(PrimaryAssemblyOptions));
            }
        }
        
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private bool _isCancel;
        public bool IsCancel
        {
            get => _isCancel;
            set => SetProperty(ref _isCancel, value);
        }
        
        private string _busyMessage;
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }        

        private ModificationMode _mode;
        public ModificationMode Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        private ObservableCollection<Part> _countParts;
        public ObservableCollection<Part> CountParts
        {
            get => _countParts;
            set => SetProperty(ref _countParts, value);
        }

        private ObservableCollection<Part> _extrusionParts;
        public ObservableCollection<Part> ExtrusionParts
        {
            get => _extrusionParts;
            set => SetProperty(ref _extrusionParts, value);
        }
        private ObservableCollection<Part> _linealParts;
        public ObservableCollection<Part> LinealParts
        {
            get => _linealParts;
            set => SetProperty(ref _linealParts, value);
        }

        private ObservableCollection<PartListLookupItem> _partsList;
        public ObservableCollection<PartListLookupItem> PartsList
        {
            get => _partsList;
            set => SetProperty(ref _partsList, value);
        }

        private ObservableCollection<Part> _parts;
        public ObservableCollection<Part> Parts
        {
            get => _parts;
            set => SetProperty(ref _parts, value);
        }

        private IReadOnlyDictionary<string, Finish> _finishesById;
        public IReadOnlyDictionary<string, Finish> FinishesById
        {
            get => _finishesById;
            set => SetProperty(ref _finishesById, value);
        }

        private IAssemblyViewModel _lastFocusedAssembly;

        /// <summary>
        /// Re-queries CreateNewPartCommand whenever the focused assembly changes. The command is
        /// created on first access here if it does not exist yet.
        /// </summary>
        public IAssemblyViewModel LastFocusedAssembly
        {
            get => _lastFocusedAssembly;
            set
            {
                SetProperty(ref _lastFocusedAssembly, value);
                CreateNewPartCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returning false tells Prism never to reuse this instance for a later navigation request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => false;
        
        /// <summary>
        /// Undoes what OnNavigatedTo set up: the error-context scope, the three event-aggregator
        /// subscriptions and the frame's PropertyChanged handler. It then publishes a null
        /// change-log target so no stale frame stays selected.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clean up any resources, remove event handlers, or finalize any states
            // This method is called when leaving the current view
            _errorContext.ClearScope(this);
            
            _eventAggregator.GetEvent<PartAddedEvent>().Unsubscribe(OnPartAdded);
            _eventAggregator.GetEvent<PartSavedEvent>().Unsubscribe(OnCatalogPartSaved);
            _eventAggregator.GetEvent<FramingSystemCopiedToCatalogEvent>().Unsubscribe(OnFramingSystemCopiedToCatalog);
            
            // Remove PropertyChanged event handler to prevent memory leaks
            if (FramingSystem != null)
            {
                FramingSystem.PropertyChanged -= FramingSystem_PropertyChanged;
            }

            ClearChangeLogTarget();
        }

        /// <summary>
        /// Entry point from Prism. It subscribes the part and catalog-copy handlers on the UI
        /// thread and then runs the real load. _OnNavigatedTo catches its own errors, so this catch
        /// sees only failures before it, such as a missing or non-bool BetaEnabled resource, and it
        /// navigates back after logging.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            BusyMessage = "Loading...";
            IsBusy = true;
            try
            {
                IsBetaEnabled = (bool)Application.Current.Resources["BetaEnabled"];
                _eventAggregator.GetEvent<PartAddedEvent>().Subscribe(OnPartAdded, ThreadOption.UIThread);
                _eventAggregator.GetEvent<PartSavedEvent>().Subscribe(OnCatalogPartSaved, ThreadOption.UIThread);
                _eventAggregator.GetEvent<FramingSystemCopiedToCatalogEvent>().Subscribe(OnFramingSystemCopiedToCatalog, ThreadOption.UIThread);
                await _OnNavigatedTo(navigationContext);
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e);
                WindowManager.GoBack();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the screen in a fixed order. The request's scope and mode come first, because the
        /// permission properties raised right after depend on them. Then the vendor is resolved,
        /// the frame is built or fetched, and parts are loaded, which the FramingSystemViewModel
        /// constructor needs. Finally the original-system check, the baselines, the change-log
        /// target and an optional new assembly. Any failure is logged and the window goes back.
        /// </summary>
        public async Task _OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                IsBusy = true;
                // A missing "request" parameter yields null and throws below; a parameter of
                // another type throws InvalidCastException. The catch block handles both.
                var request = (EditFramingSystemNavigationRequest)navigationContext.Parameters["request"];
                if (request == null) throw new InvalidOperationException("No request object given to EditFramingSystemNavigationRequest.");
                
                TabIndex = request.TabIndex;
                Mode = request.Mode;
                Scope = request.TargetScope;
                ElevationContext = request.ElevationContext;
                // Published before the frame loads, using only request data, and republished with
                // the loaded Id and description once the frame exists.
                PublishInitialChangeLogTarget(request);
                RaisePropertyChanged(nameof(CanSaveCurrentScope));
                RaisePropertyChanged(nameof(SaveDisabledReason));
                RaisePropertyChanged(nameof(HasSaveDisabledReason));
                _saveCommand?.RaiseCanExecuteChanged();
                _syncCommand?.RaiseCanExecuteChanged();
                
                // Job scope takes the vendor from the in-memory job, Catalog scope fetches it by
                // the request's VendorId, and any other scope throws.
                if (Scope == ObjectScope.Job)
                {
                    if (_appService.Job == null) throw new InvalidOperationException("Cannot edit a job framing system. The current job is null.");
                    Vendor = _appService.Job.Vendor;
                }
                else if (Scope == ObjectScope.Catalog)
                {
                    Vendor = await _apiClient.Vendors.GetByIdAsync(request.VendorId);
                }
                else throw new Exception("Invalid scope for framing system edit.");
                
                IsPredefinedSystem = request.IsPredefined;
                NavigationRequest = request;
                ParentToaster = request.ParentToaster;
                NewAssembly = request.NewAssembly;

                if (Vendor == null) throw new NullReferenceException("Vendor is null. Cannot complete OnNavigatedTo().");

                // Tags errors raised while this screen is active with mode, scope, vendor and
                // frame Id; a create without a source frame is tagged "(new)".
                _errorContext.SetScope(this, "EditFramingSystem", new Dictionary<string, object>
                {
                    ["FramingSystem.Mode"] = Mode.ToString(),
                    ["FramingSystem.Scope"] = Scope.ToString(),
                    ["FramingSystem.VendorId"] = Vendor.Id,
                    ["FramingSystem.VendorName"] = Vendor.Name,
                    ["FramingSystem.FrameId"] = request.FrameId ?? "(new)",
                });

                FramingSystem frameToModel;
                //If mode is new, create it
                if (request.Mode == ModificationMode.Create)
                {
                    // Creation is allowed only in catalog scope; a job-scoped create throws.
                    if (request.TargetScope == ObjectScope.Job) throw new NotSupportedException("Cannot create a new framing system with Job scope.");

                    //Copy the source if specified
                    if (request.FrameId != null)
                    {
                        var systemToCopy = await GetSystemToCopy(request);
                        Title = "New Framing System (Copy)";
                        // Clearing the Id keeps the copy on the create path, so Save calls
                        // CreateAsync instead of overwriting the source system.
                        systemToCopy.Id = null; //This is a new system being created. Remove the Id that has been retrieved.
                        frameToModel = systemToCopy;
                    }
                    else
                    {
                        frameToModel = CreateNewEmptyFramingSystem();
                        Title = "New Framing System";
                    }

                    // Every created frame is stamped with this vendor and the app's dataset,
                    // whether copied or empty.
                    if (VendorId == null) throw new NullReferenceException(nameof(VendorId));
                    frameToModel.VendorId = VendorId;
                    frameToModel.DatasetId = _appService.DatasetId;
                }
                //If mode is edit, get the current model.
                else if (request.Mode == ModificationMode.Edit)
                {
                    var frameToEdit = await GetSystemToEdit(request);
                    frameToModel = frameToEdit;
                    Title = "Framing System - " + frameToEdit.Description;
                    // Only a job-scoped edit shows the Sync button, because Sync pushes a job
                    // system into the catalog.
                    if (request.TargetScope == ObjectScope.Job) ShowSyncButton = true;
                }
                else throw new NotSupportedException("ReadOnly mode is not supported in EditFramingSystemView");

                //Get all of the vendors parts and finishes
                await RefreshParts();

                var finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(VendorId);
                // Keyed by finish Id; duplicate Ids from the API would throw here.
                FinishesById = finishes.ToDictionary(f => f.Id);
                
                if (PartsByPartNumber == null) throw new NullReferenceException($"{nameof(PartsByPartNumber)} is not set");

                FramingSystem = new FramingSystemViewModel(frameToModel, PartsByPartNumber, Vendor.IsMetric);
                // Only edit mode runs validation up front; a create starts without validation
                // until Save runs it.
                if (request.Mode == ModificationMode.Edit) FramingSystem.Validate();
                FramingSystem.PropertyChanged += FramingSystem_PropertyChanged;

                // Load jointAssemblies into JointMappingView
                if (JointMappingView != null && FramingSystem.Model.JointAssemblies != null && FramingSystem.Model.JointAssemblies.Any())
                {
                    JointMappingView.LoadJointAssemblies(FramingSystem.Model.JointAssemblies, PartsByPartNumber);
                }

                //Compare the original id to the framing systems of the vendor
                if (FramingSystem.Model.OriginalId != null)
                {
                    //Check to see if the vendors catalog has this as a copy
                    var catalogSystems = await _apiClient.FramingSystems.GetAllByVendorIdAsync(VendorId);
                    var originalExists = catalogSystems?.FirstOrDefault(fs => fs.Id == FramingSystem.Model.OriginalId);
                    if (originalExists != null)
                    {
                        IsOriginalFramePredefinedSystem = false;
                    }
                    else
                    {
                        //if not, check to see if the public repo has the original and not someone elses
                        try
                        {
                            var publicSystem = await _apiClient.FramingSystems.GetPredefinedAsync(FramingSystem.Model.OriginalId);
                            if (publicSystem != null) IsOriginalFramePredefinedSystem = true;
                        }
                        catch
                        {
                            IsOriginalFramePredefinedSystem = false;
                        }
                    }
                }
                else
                {
                    IsOriginalFramePredefinedSystem = true;
                }
                
                // The baseline serialization used by ConfirmNavigationRequest. It is taken after
                // any id adjustments, so an untouched frame compares equal when the user leaves.
                SetUnmodifiedState(FramingSystem.Model);
                // The merge baseline exists only for edits, because a created frame has no stored
                // version to merge with.
                _saveMergeBaseline = request.Mode == ModificationMode.Edit
                    ? FramingSystemSaveMerge.Snapshot(FramingSystem.Model)
                    : null;
                PublishChangeLogTarget();

                // Raises SwapTabs before adding the requested assembly type. AddAssemblyType is
                // async void, so it is not awaited here and handles its own errors.
                if (NewAssembly != null)
                {
                    SwapTabs?.Invoke(this, new EventArgs());
                    AddAssemblyType(NewAssembly);

                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
                WindowManager.GoBack();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Listens for when this system gets copied to the library during a save.
        /// </summary>
        private void OnFramingSystemCopiedToCatalog(FramingSystemCopiedToCatalogEventArgs e)
        {
            try
            {
                var system = FramingSystem?.Model;

                if (system == null ||
                    IsPredefinedSystem != true ||
                    Mode != ModificationMode.Edit ||
                    !string.Equals(system.Id, e.OriginalId, StringComparison.Ordinal))
                {
                    return;
                }

                // The clean-or-dirty check is taken before the ids change, because Id, OriginalId
                // and the other fields are part of the serialized comparison.
                var wasUnmodified = FrameUnmodified == JsonConvert.SerializeObject(system, CreateSerializerSettingsForFrameCompare());
                
                // Copies Id, OriginalId, VendorId, DatasetId and LastModified from the catalog
                // copy, then marks the system as not predefined.
                system.Id = e.Copy.Id;
                system.OriginalId = e.Copy.OriginalId;
                system.VendorId = e.Copy.VendorId;
                system.DatasetId = e.Copy.DatasetId;
                system.LastModified = e.Copy.LastModified;
                IsPredefinedSystem = false;

                // Re-baselines only when the frame had no edits. Otherwise the old baseline stays,
                // and leaving still prompts about the user's changes.
                if (wasUnmodified)
                {
                    SetUnmodifiedState(system);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Serializes the given model as the new baseline, then copies its Id and LastModified onto
        /// the current model. When the given model is a different object, such as the system
        /// CreateAsync returned with a new Id, the current model takes that Id and timestamp. The
        /// next comparison then does not count those two fields as edits.
        /// </summary>
        private void SetUnmodifiedState(FramingSystem system)
        {
            if (system == null) throw new ArgumentNullException(nameof(system));
            if (FramingSystem == null) throw new InvalidOperationException($"{nameof(FramingSystem)} must be set");

            FrameUnmodified = JsonConvert.SerializeObject(system, CreateSerializerSettingsForFrameCompare());

            //Update the currently model to the incoming model so the id's will match. 
            FramingSystem.Model.Id = system.Id;
            FramingSystem.Model.LastModified = system.LastModified;
        }

        /// <summary>
        /// All three baseline comparisons must use these same converters; otherwise equal frames
        /// could serialize to different strings and trigger a false unsaved-changes prompt.
        /// </summary>
        private static JsonSerializerSettings CreateSerializerSettingsForFrameCompare()
        {
            return new JsonSerializerSettings { Converters = { new AssemblyPartConverter(), new AssemblyBaseConverter(), new FendeVioResourceNameConverter() } };
        }

        /// <summary>
        /// Job scope edits a deep copy of the job's system, so the job itself changes only when
        /// Save writes it back. Catalog scope fetches from the predefined endpoint or the user's
        /// catalog, depending on IsPredefined.
        /// </summary>
        private async Task<FramingSystem> GetSystemToEdit(EditFramingSystemNavigationRequest request)
        {
            if (request.FrameId == null) throw new InvalidOperationException("Edit mode was requested, but the FrameId is null. A FrameId must be provided to know what to edit.");

            FramingSystem modelToEdit;
            //One more time, must be Job or Vendor scope. This is not the genric editor.
            if (request.TargetScope == ObjectScope.Job)
            {
                if (_appService.Job == null) throw new InvalidOperationException("Cannot edit a job framing system. The current job is null.");
                var job = _appService.Job.FramingSystems.FirstOrDefault(fs => fs.Id == request.FrameId);
                // An Id absent from the current job is an error rather than an empty editor.
                if (job == null) throw new Exception($"A framing system with Id '{request.FrameId}' was not found in the job '{_appService.Job.Id}'.");
                modelToEdit = job.DeepCopy();
            }
            else
            {
                if (request.IsPredefined == true)
                {
                    modelToEdit = await _apiClient.FramingSystems.GetPredefinedAsync(request.FrameId);
                }
                else
                {
                    modelToEdit = await _apiClient.FramingSystems.GetAsync(request.FrameId);
                }
            }

            return modelToEdit;
        }

        //Create new
        private static FramingSystem CreateNewEmptyFramingSystem()
        {
            return new FramingSystem
            {
                Category = FrameCategory.Window,
                GlazingMethod = "Other",
                GlassPosition = "Other",
                Type = "Other",
                WallJambsInterruptHead = true,
                WallJambsInterruptSill = true,
            };
        }

        //Copy from catalog
        private async Task<FramingSystem> GetSystemToCopy(EditFramingSystemNavigationRequest request)
        {
            if (request.CopySource == VendorObjectCopySource.Job) throw new NotSupportedException("Copying a framing system from a job is not supported");
            FramingSystem systemToCopy;
            if (request.CopySource == VendorObjectCopySource.UserCatalog)
            {
                systemToCopy = await _apiClient.FramingSystems.GetAsync(request.FrameId);
                if (systemToCopy == null) throw new Exception($"Framing system with ID '{request.FrameId}' not found in the user's catalog.");
            }
            else
            {
                systemToCopy = await _apiClient.FramingSystems.GetPredefinedAsync(request.FrameId);
                if (systemToCopy == null) throw new Exception($"Framing system with ID '{request.FrameId}' not found in the public catalog.");
            }

            return systemToCopy;
        }

        /// <summary>
        /// Save's CanExecute depends on the frame's HasErrors, and the assembly option lists depend
        /// on Assemblies, so only changes to those two properties are forwarded.
        /// </summary>
        private void FramingSystem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FramingSystem.HasErrors))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }

            if (e.PropertyName == nameof(FramingSystem.Assemblies))
            {
                RaisePropertyChanged(nameof(SecondaryAssemblyOptions));
                RaisePropertyChanged(nameof(PrimaryAssemblyOptions));
            }
        }

        #endregion Properties

        #region Commands

        private DelegateCommand _saveMethodChangedCommand;
        public DelegateCommand SaveMethodChangedCommand =>
            _saveMethodChangedCommand ??= new DelegateCommand(SaveMethodChangedCommandAction);

        /// <summary>
        /// Saves immediately when the catalog-system flag is set; otherwise the change only updates
        /// the binding.
        /// </summary>
        private void SaveMethodChangedCommandAction()
        {
            if (IsCatalogSystem)
                SaveCommand.Execute();
        }

        //run a process in the command line by passing in a string
        private DelegateCommand<string> _openUrlCommand;
        public DelegateCommand<string> OpenUrlCommand => _openUrlCommand ?? (_openUrlCommand = new DelegateCommand<string>(OpenUrl));
        /// <summary>
        /// Opens the value through the shell with UseShellExecute, so a URL goes to the default
        /// handler; null or empty values are ignored.
        /// </summary>
        private void OpenUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
        }

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));
        /// <summary>
        /// Navigation failures are logged instead of propagating out of the command.
        /// </summary>
        private void Cancel()
        {
            try
            {
                WindowManager.GoBack();
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, false);
            }
        }

        private DelegateCommand _saveCommand;
        /// <summary>
        /// The observed properties make Prism re-query CanSave when they change. The frame's own
        /// HasErrors is forwarded by FramingSystem_PropertyChanged, and permission changes by
        /// OnActiveJobPermissionChanged.
        /// </summary>
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave)
            .ObservesProperty(() => HasErrors)
            .ObservesProperty(() => FramingSystem)
            .ObservesProperty(() => IsBusy));

        /// <summary>
        /// Saving needs a loaded frame with no errors on the frame or this screen, no work in
        /// progress, and edit permission for the current scope.
        /// </summary>
        private bool CanSave()
        {
            if (FramingSystem == null || FramingSystem.HasErrors || HasErrors || IsBusy) return false;

            return CanSaveCurrentScope;
        }

        private DelegateCommand _openFabricationViewCommand;
        /// <summary>
        /// Re-queried when the vendor, frame or busy state changes. CanOpenFabricationView also
        /// re-reads the developer-tools check each time.
        /// </summary>
        public DelegateCommand OpenFabricationViewCommand => _openFabricationViewCommand ?? (_openFabricationViewCommand = new DelegateCommand(
            async () => await OpenFabricationViewAsync(),
            CanOpenFabricationView)
            .ObservesProperty(() => Vendor)
            .ObservesProperty(() => FramingSystem)
            .ObservesProperty(() => IsBusy));

        private bool CanOpenFabricationView()
        {
            return !IsBusy && FabricationViewDisabledReason == null && DeveloperToolsEnabled;
        }

        /// <summary>
        /// Opens the fabrication window with the latest merged version of this frame. The id guard
        /// runs before IsBusy is set. A later early return, when the extension does not load, still
        /// goes through finally, so IsBusy is always cleared.
        /// </summary>
        private async Task OpenFabricationViewAsync()
        {
            if (Vendor?.Id == null || FramingSystem?.Id == null) return;

            try
            {
                IsBusy = true;
                if (!await EnsureFabricateExtensionLoadedAsync()) return;

                // Merging here makes the other window see stored changes combined with this
                // screen's unsaved edits; the link ids are then copied back so both models share
                // the same persisted ids.
                var mergedSystem = await MergeWithLatestSavedAsync(FramingSystem.Model);
                // A merge can adopt a vendor copy of this same frame, preserving
                // persisted ids even if this screen's model was created locally.
                FramingSystemSaveMerge.CopyMissingAssemblyPartLinkIds(FramingSystem.Model, mergedSystem);

                // Prefer the saved/current model when we know it; otherwise use the
                // form's in-memory definition for unsaved or new systems.
                var systemModel = mergedSystem.DeepCopy();
                // The vendor and frame are passed as deep copies, so the fabrication window cannot
                // alter this screen's objects.
                var parameters = new NavigationParameters
                {
                    { "smartConfigVendorId", Vendor.Id },
                    { "smartConfigFramingSystemId", FramingSystem.Id },
                    { "smartConfigVendor", Vendor.DeepCopy() },
                    { "smartConfigFramingSystem", systemModel }
                };

                WindowManager.Show("SmartConfigView", parameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true at once if the fabrication extension is already loaded. If it is not in the
        /// discovered list, discovery runs once more before giving up. A missing package or a
        /// failed load shows a message and returns false.
        /// </summary>
        private async Task<bool> EnsureFabricateExtensionLoadedAsync()
        {
            if (_extensionService.IsExtensionLoaded("fendevio.fabricate"))
            {
                return true;
            }

            if (!_extensionService.GetDiscoveredExtensions().TryGetValue("fendevio.fabricate", out var fabricatePackage))
            {
                await _extensionService.DiscoverExtensionsAsync();
                _extensionService.GetDiscoveredExtensions().TryGetValue("fendevio.fabricate", out fabricatePackage);
            }

            if (fabricatePackage == null)
            {
                _messageDialog.ShowMessage("The Fabrication extension isn't installed.", "Fabrication unavailable");
                return false;
            }

            if (!await _extensionService.LoadExtensionAsync(fabricatePackage))
            {
                _messageDialog.ShowMessage("The Fabrication extension failed to load.", "Fabrication unavailable");
                return false;
            }

            return true;
        }

        private DelegateCommand _openProfileImportCommand;
        public DelegateCommand OpenProfileImportCommand
            => _openProfileImportCommand ??= new DelegateCommand(OpenProfileImport);

        /// <summary>
        /// Opens the parts window on its profile-import tab for this vendor. It does nothing when
        /// fabrication is unavailable or the vendor is not loaded.
        /// </summary>
        private void OpenProfileImport()
        {
            if (!IsFabricationViewAvailable) return;
            if (VendorId == null) return;

            try
            {
                PartsWindowNavigation.Open(
                    _windowNavigationService,
                    _eventAggregator,
                    new RequestOpenPartsWindowEventArgs(
                        PartsWindowTab.ProfileImport,
                        VendorId));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Same gate as CanSave, except that syncing always needs catalog edit rights whatever the
        /// current scope.
        /// </summary>
        private bool CanSync()
        {
            if (FramingSystem == null || FramingSystem.HasErrors || HasErrors || IsBusy) return false;

            return CanSyncToCatalog;
        }

        /// <summary>
        /// Runs the full save. It drops empty part rows and validates parts, confirms incomplete
        /// joints, and writes the view model into the model. A predefined system may become a new
        /// copy. The frame is validated, then sent as an update or a create. Any early return still
        /// clears IsBusy in the finally block.
        /// </summary>
        private async void Save()
        {
            try
            {
                BusyMessage = "Saving...";
                IsBusy = true;
                if (FramingSystem == null) throw new NullReferenceException("FramingSystem is null. Cannot execute SaveAction().");
                if (VendorId == null) throw new NullReferenceException("VendorId is null. Cannot execute SaveAction().");
                if (Vendor == null) throw new NullReferenceException("Vendor is null. Cannot execute SaveAction().");


                // Rows without a resolved Part are removed from each assembly. The list is
                // snapshotted with ToList first, so removing items does not disturb the
                // enumeration.
                foreach (var assembly in FramingSystem.Assemblies)
                {
                    var partsToRemove = assembly.AssemblyParts.ToList().Where(p => p.Part == null);
                    foreach (var part in partsToRemove)
                    {
                        assembly.AssemblyParts.Remove(part);
                    }
                }

                // Collects every failure instead of stopping at the first. Each line reads
                // "assembly:part:message" under an "Assembly Error" header; for example two bad
                // rows produce the header plus two lines.
                var errors = false;
                var validationErrorMessages = new StringBuilder();
                validationErrorMessages.AppendLine("Assembly Error");

                foreach (var assembly in FramingSystem.Assemblies)
                {
                    foreach (var assemblyPart in assembly.AssemblyParts)
                    {
                        if (assemblyPart == null) continue;
                        if (!assemblyPart.Validate())
                        {
                            var results = assemblyPart.GetAllErrors();
                            foreach (var failure in results)
                            {
                                validationErrorMessages.AppendLine($"{assembly.Name}:{assemblyPart.DisplayPartNumber}:{failure.ErrorMessage}");
                                if (!errors) errors = true;
                            }

                        }
                    }
                }
                
                // Accessory and lineal rows are validated only when their Part is set. Unlike
                // assembly rows, rows without a Part are left in place.
                foreach (var accessoryList in FramingSystem.AccessoryLists)
                {
                    foreach (var accessoryPart in accessoryList.AccessoryParts.Where(p => p.Part != null).ToList())
                    {
                        if (!accessoryPart.Validate())
                        {
                            validationErrorMessages.AppendLine($"Accessory List {accessoryPart.PartNumber} contains an error.");
                            if (!errors) errors = true;
                        }
                    }
                }

                foreach (var linealList in FramingSystem.LinealComponents)
                {
                    foreach (var part in linealList.Parts.Where(p => p.Part != null).ToList())
                    {
                        if (!part.Validate())
                        {
                            validationErrorMessages.AppendLine($"Lineal List {part.PartNumber} contains an error.");
                            if (!errors) errors = true;
                        }
                    }
                }
                
                // Any part error shows the collected text and ends the save before UpdateModel, so
                // the model is left as it was.
                if (errors)
                {
                    QuickToaster.ShowError(validationErrorMessages.ToString());
                    return;
                }

                //Check for incomplete joint configurations before save
                if (JointMappingView != null)
                {
                    var jointConfigsToCheck = JointMappingView.JointConfigurations?.ToList() ?? new List<JointConfigurationViewModel>();
                    var incompleteConfigs = jointConfigsToCheck
                        .Where(config => !config.MeetsSaveCriteria())
                        .ToList();

                    if (incompleteConfigs.Any())
                    {
                        var messages = incompleteConfigs
                            .Select((config, index) => $"Configuration {index + 1}: {config.GetValidationMessage()}")
                            .ToList();
                        var promptMessage = "The following joint configurations are incomplete and will be excluded from save:\n\n"
                            + string.Join("\n", messages)
                            + "\n\nDo you want to continue saving?";

                        if (!_messageDialog.Prompt(promptMessage, "Incomplete Joint Configurations"))
                        {
                            return;
                        }
                    }
                }

                //Update the model, send the request to the api
                FramingSystem.UpdateModel(JointMappingView);

                if (Mode == ModificationMode.Edit)
                {
                    // For a predefined system, the user either accepts a separate catalog copy or
                    // cancels the save. The copy keeps the predefined Id as OriginalId, loses its
                    // own Id and takes this vendor and dataset. Switching Mode to Create sends it
                    // down the CreateAsync path below.
                    if (IsPredefinedSystem == true)
                    {
                        var result = _messageDialog.Prompt(
                            "This system came from the CALVOBEX Catalog. This will be saved as a separate copy to your catalog? Both will appear in the full list. Continue?",
                            "Create copy?");
                        if (result)
                        {
                            //Copy the system, remove the Id
                            var newSystemModel = FramingSystem.Model.DeepCopy();
                            newSystemModel.OriginalId = FramingSystem.Model.Id;
                            newSystemModel.Id = null;
                            newSystemModel.VendorId = VendorId;
                            newSystemModel.DatasetId = _appService.DatasetId;
                            if (PartsByPartNumber == null) throw new NullReferenceException($"{nameof(PartsByPartNumber)} is null. Cannot execute SaveAction().");
                            FramingSystem = new FramingSystemViewModel(newSystemModel, PartsByPartNumber, Vendor.IsMetric);
                            Mode = ModificationMode.Create;
                        }
                        else return;
                    }
                }

                //Make the BeforeValidation to sink down every assembly to validate them

                if (!FramingSystem.Validate())
                {
                    var failure = FramingSystem.GetAllErrors().First();
                    QuickToaster.ShowError("Field '" + failure.PropertyName + "' is invalid: " + failure.ErrorMessage);
                    return;
                }

                //Update the model, send the request to the api
                var framingSystemModel = FramingSystem.Model;

                //if this is an edit, send an update
                if (Mode == ModificationMode.Edit)
                {
                    framingSystemModel = await MergeWithLatestSavedAsync(framingSystemModel);
                    FramingSystemSaveMerge.CopyMissingAssemblyPartLinkIds(FramingSystem.Model, framingSystemModel);
                    framingSystemModel.LastModified = DateTime.UtcNow;

                    if (!await UpdateSystem(framingSystemModel)) return;
                    // Both baselines are refreshed before GoBack, so ConfirmNavigationRequest
                    // finds no differences and lets the window close without a prompt.
                    _saveMergeBaseline = FramingSystemSaveMerge.Snapshot(FramingSystem.Model);
                    SetUnmodifiedState(framingSystemModel);

                    // When the merge returned a different object, the navigation baseline is taken
                    // from the local model instead, because that is the object
                    // ConfirmNavigationRequest serializes.
                    if (!ReferenceEquals(framingSystemModel, FramingSystem.Model))
                    {
                        FrameUnmodified = JsonConvert.SerializeObject(
                            FramingSystem.Model,
                            CreateSerializerSettingsForFrameCompare());
                    }

                    WindowManager.GoBack(framingSystemModel);
                }
                else
                {
                    // CreateAsync returns the stored system. SetUnmodifiedState copies its new Id
                    // onto the local model, so leaving does not prompt about the Id change.
                    framingSystemModel.LastModified = DateTime.UtcNow;
                    var newSystem = await _apiClient.FramingSystems.CreateAsync(framingSystemModel);
                    SetUnmodifiedState(newSystem);
                    WindowManager.GoBack(newSystem);
                }

                // The flag is set by ConfirmNavigationRequest during GoBack. The message follows
                // scope and the current Mode. After the predefined-copy path switches Mode to
                // Create, a catalog save reports "Created" rather than "Updated".
                if (ParentToaster != null && _frameHasUnsavedChanges == false)
                {
                    if (Scope == ObjectScope.Job)
                    {
                        ParentToaster.ShowInformation(
                            $"Job System Updated : {Environment.NewLine}({framingSystemModel.Description})",
                            new MessageOptions
                            {
                                FreezeOnMouseEnter = false
                            });
                    }
                    else if (Scope == ObjectScope.Catalog && Mode == ModificationMode.Edit)
                    {
                        ParentToaster.ShowSuccess(
                            $"Catalog System Updated : {Environment.NewLine}({framingSystemModel.Description})",
                            new MessageOptions
                            {
                                FreezeOnMouseEnter = false
                            });
                    }
                    else if (Scope == ObjectScope.Catalog && Mode == ModificationMode.Create)
                    {
                        ParentToaster.ShowSuccess(
                            $"Catalog System Created : {Environment.NewLine}({framingSystemModel.Description})",
                            new MessageOptions
                            {
                                FreezeOnMouseEnter = false
                            });
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and the finally block clears IsBusy; the window stays open
                // unless GoBack already ran.
                await _errorLogger.Catch(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _reportIssueCommand;
        public DelegateCommand ReportIssueCommand =>
            _reportIssueCommand ?? (_reportIssueCommand = new DelegateCommand(ReportIssue));
        
        /// <summary>
        /// Opens the issue-report dialog with the vendor name, frame description and predefined
        /// flag; each may be null if loading did not finish.
        /// </summary>
        private void ReportIssue()
        {
            var parameters = new NavigationParameters
            {
                { "request", new SystemConfigurationIssueReportNavigationRequest(Vendor?.Name, FramingSystem?.Description, IsPredefinedSystem) }
            };
            
            var dialog = (SystemConfigurationIssueReportView)WindowManager.ShowDialog("SystemConfigurationIssueReportView", parameters);
        }

        private DelegateCommand _syncCommand;
        /// <summary>
        /// Re-queried on the same properties as SaveCommand; CanSync adds the catalog permission
        /// check.
        /// </summary>
        public DelegateCommand SyncCommand => _syncCommand ?? (_syncCommand = new DelegateCommand(Sync, CanSync)
            .ObservesProperty(() => HasErrors)
            .ObservesProperty(() => FramingSystem)
            .ObservesProperty(() => IsBusy));

        /// <summary>
        /// Pushes this job system into the vendor catalog. The branch depends on OriginalId and
        /// IsOriginalFramePredefinedSystem: create a copy of a predefined original, update or
        /// recreate the vendor's catalog system, or create a new catalog system when there is no
        /// original. Catalog API results are reported with toasts.
        /// </summary>
        private async void Sync()
        {
            try
            {
                IsBusy = true;

                if (FramingSystem == null)
                {
                    QuickToaster?.ShowError("Something went wrong with updating the Catalog System.",
                        new MessageOptions { FreezeOnMouseEnter = false });
                    return;
                }

                // Writes the current edits, including joints, into the model first, so every copy
                // below reflects what the screen shows.
                FramingSystem.UpdateModel(JointMappingView);
                if (FramingSystem.Model.OriginalId != null)
                {
                    // The original is predefined, so a separate catalog system is created, named
                    // with the job's name appended. For example, "Series A" in job "Lobby" becomes
                    // "Series A - Lobby". On success the local OriginalId points at the new
                    // catalog system, so the next sync takes the update path.
                    if (IsOriginalFramePredefinedSystem == true)
                    {
                        var result = _messageDialog.Prompt(
                            "This system came from the CALVOBEX Catalog. This will be saved as a separate copy to your catalog? And this job will reference it. Continue?",
                            "Create Catalog System?");

                        if (result)
                        {
                            //Only working with Job Scope
                            var job = _appService.Job ?? throw new NullReferenceException("Job is null");
                            var copyOfPre = FramingSystem.Model.DeepCopy();
                            copyOfPre.Description += " - " + job.Name;
                            copyOfPre.OriginalId = FramingSystem.Model.OriginalId;
                            copyOfPre.Id = null;
                            copyOfPre.VendorId = VendorId ?? throw new NullReferenceException("VendorId is null");
                            copyOfPre.DatasetId = _appService.DatasetId;

                            var created = await _apiClient.FramingSystems.CreateAsync(copyOfPre);
                            if (created != null)
                            {
                                FramingSystem.Model.OriginalId = created.Id;
                                QuickToaster?.ShowSuccess("Catalog System Added :\r\n" + created.Description,
                                    new MessageOptions { FreezeOnMouseEnter = false });
                                IsOriginalFramePredefinedSystem = false;
                            }
                            else
                            {
                                QuickToaster?.ShowError("Something went wrong with updating the Catalog System.",
                                    new MessageOptions { FreezeOnMouseEnter = false });
                            }
                        }
                    }
                    else
                    {
                        // The original belongs to this vendor. If the catalog still holds it, the
                        // user confirms, and it is overwritten with this job's version while
                        // keeping the catalog's Id and OriginalId. If it has been removed, a new
                        // catalog system is created that records the missing Id as its OriginalId.
                        if (VendorId == null) throw new NullReferenceException("Vendor Id Was unexpectedly trying to sync the catalog.");
                        var vendorsFramingSystems = await _apiClient.FramingSystems.GetAllByVendorIdAsync(VendorId);
                        var companysCopyOfCatalog = vendorsFramingSystems?.FirstOrDefault(fs => fs.Id == FramingSystem.Model.OriginalId);
                        if (companysCopyOfCatalog != null)
                        {
                            var prompt = _messageDialog.Prompt($"Updates the catalog system : {Environment.NewLine}({companysCopyOfCatalog.Description}) {Environment.NewLine}",
                                "Confirm Catalog System Update?");
                            if (prompt)
                            {
                                //Create a copy, but keep the Id to update
                                var copyOfPre = FramingSystem.Model.DeepCopy();
                                copyOfPre.Id = companysCopyOfCatalog.Id;
                                copyOfPre.VendorId = VendorId;
                                copyOfPre.DatasetId = _appService.DatasetId;
                                copyOfPre.OriginalId = companysCopyOfCatalog.OriginalId;

                                var updated = await _apiClient.FramingSystems.UpdateAsync(copyOfPre);

                                if (updated != null)
                                {
                                    QuickToaster?.ShowSuccess("Catalog System Updated :\r\n" + updated.Description,
                                        new MessageOptions { FreezeOnMouseEnter = false });
                                }
                                else
                                {
                                    QuickToaster?.ShowError("Something went wrong with updating the Catalog System.",
                                        new MessageOptions { FreezeOnMouseEnter = false });
                                }
                            }
                        }
                        else
                        {
                            await CreateNewCatalogFramingSystem(FramingSystem.Model.OriginalId);
                        }
                    }
                }
                else
                {
                    // A frame with no OriginalId has no catalog counterpart, so the only option
                    // offered is creating one, with a null OriginalId.
                    var result = _messageDialog.Prompt(
                        "Could not find system in Catalog to update. This will be saved as a new system to your catalog? And this job will reference it. Continue?",
                        "Create Catalog System?");

                    if (result)
                    {
                        await CreateNewCatalogFramingSystem();
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Creates a catalog system from a deep copy of this frame, named with the job's name
        /// appended, with no Id and stamped with this vendor and dataset. On success the local
        /// OriginalId points to it. The outcome toast goes to the parent toaster.
        /// </summary>
        private async Task CreateNewCatalogFramingSystem(string originalId = null)
        {
            var job = _appService.Job ?? throw new NullReferenceException("Job is null");
            if (FramingSystem == null) throw new NullReferenceException("FramingSystem is null");
            if (VendorId == null) throw new NullReferenceException("VendorId is null");
            var newSystem = FramingSystem.Model.DeepCopy();
            newSystem.Description += " - " + job.Name;
            newSystem.OriginalId = originalId;
            newSystem.Id = null;
            newSystem.VendorId = VendorId;
            newSystem.DatasetId = _appService.DatasetId;

            var created = await _apiClient.FramingSystems.CreateAsync(newSystem);

            if (created != null)
            {
                FramingSystem.Model.OriginalId = created.Id;
                ParentToaster?.ShowSuccess("Catalog System Added :\r\n" + created.Description,
                    new MessageOptions { FreezeOnMouseEnter = false });
            }
            else
            {
                ParentToaster?.ShowError("Something went wrong with updating the Catalog System.",
                    new MessageOptions { FreezeOnMouseEnter = false });
            }
        }

        /// <summary>
        /// Loads the framing system that is currently saved for this same
        /// <see cref="FramingSystem.Id"/> and combines it with <paramref name="mine"/>.
        /// </summary>
        private async Task<FramingSystem> MergeWithLatestSavedAsync(FramingSystem mine)
        {
            if (_saveMergeBaseline == null
                || string.IsNullOrEmpty(mine.Id))
            {
                return mine;
            }

            FramingSystem theirs;
            if (Scope == ObjectScope.Job)
            {
                // Use the in-memory job rather than running an async operation inside
                // the merge's synchronous LINQ predicate.
                theirs = _appService.Job?.FramingSystems.FirstOrDefault(
                    fs => fs.Id == mine.Id);
            }
            else
            {
                try
                {
                    theirs = await _apiClient.FramingSystems.GetAsync(mine.Id);
                }
                catch (ApiException ex) when (ex.StatusCode == 204)
                {
                    theirs = null;
                }
            }

            return FramingSystemSaveMerge.Merge(
                _saveMergeBaseline, mine, theirs);
        }

        /// <summary>
        /// Persists a catalog or job system regardless of dirty state.
        /// </summary>
        private async Task<bool> UpdateSystem(FramingSystem framingSystemModel)
        {
            //if this is in a job context, update the job system, and sync that to the jobs framing systems
            if (Scope == ObjectScope.Catalog)
            {
                await UpdateCatalogSystem(framingSystemModel);
            }
            else
            {
                var job = _appService.Job ?? throw new NullReferenceException("Job is null");
                var jobCache = _appService.JobDataCache ?? throw new NullReferenceException("JobDataCache is null");

                // The impact prompt appears only when more than one elevation uses this frame; a
                // frame used by a single elevation is updated in place.
                var elevationsReferencingFrame = _appService.Job.Elevations.Where(e => e.FrameId == framingSystemModel.Id).ToList();
                if (elevationsReferencingFrame.Count > 1)
                {
                    var result = ConfirmElevationsImpactedModal(elevationsReferencingFrame);

                    // The second choice forks the system: it gets a new ObjectId and is applied
                    // only to the elevation under edit, leaving the others on the old system. The
                    // description gets " - copy" only when another job system already has the same
                    // description.
                    if (result == ModalReturn.Second)
                    {
                        var elevationUnderEdit = ElevationContext;
                        if (elevationUnderEdit == null) throw new NullReferenceException($"{nameof(ElevationContext)} is null.");
                        var elevation = job.Elevations.First(e => e.Id == elevationUnderEdit.Id);
                        framingSystemModel.Id = ObjectId.GenerateNewId().ToString();
                        if (job.FramingSystems.FirstOrDefault(f => f.Description == framingSystemModel.Description) != null)
                        {
                            framingSystemModel.Description += " - copy";
                        }
                        await _jobOperationsService.ApplyFramingSystemToElevation(jobCache, elevation, framingSystemModel);   //Add
                        //Update next data cache
                        await UpdateJobSystem(framingSystemModel);
                        return true;
                    }

                    // The third choice cancels the save. Any other choice falls through and
                    // updates the shared system for every elevation.
                    if (result == ModalReturn.Third)
                    {
                        return false;
                    }
                }
                // Update the job cache directly
                var systemPartsNotInJob = await _jobOperationsService.GetSystemPartsThatAreNotInJob(job, [framingSystemModel]);
                if (systemPartsNotInJob.Any())
                {
                    _jobOperationsService.AddParts(jobCache.Model, systemPartsNotInJob);   //Add
                }

                _jobOperationsService.UpdateFramingSystem(job, framingSystemModel);
                //This forces a background save.
                //Send update to front end. Update the job system everywhere in memory. Raceway, (remove &) add elevations
                await UpdateJobSystem(framingSystemModel);
            }
            return true;
        }

        /// <summary>
        /// Lists at most five elevations by code and name and reports the rest as a count. With 8
        /// elevations, five are named and extraCount is 3; with 3 elevations, all are named and
        /// extraCount is 0. The elevation under edit is named separately.
        /// </summary>
        private ModalReturn ConfirmElevationsImpactedModal(List<Elevation> elevationsReferencingFrame)
        {
            var elevationContext = ElevationContext;
            var extraCount = Math.Max(0, elevationsReferencingFrame.Count - 5);
            var elevationSummary = SharedSystemChangeImpact.JoinElevationIdentities(
                elevationsReferencingFrame
                    .Take(5)
                    .Select(e => (e.Code, e.Name)),
                extraCount);

            var confirmationMessage = SharedSystemChangeImpact.ForFramingSystem(
                elevationSummary,
                elevationContext?.Code,
                elevationContext?.Name);

            return _messageDialog.PromptModal(confirmationMessage);
        }

        /// <summary>
        /// Can only syndicate by updating the entire job.
        /// </summary>
        private async Task UpdateJobSystem(FramingSystem framingSystemModel)
        {
            var jobCache = _appService.JobDataCache ?? throw new NullReferenceException("JobDataCache is null");

            // Save the entire job cache using server-side merge operations
            // This preserves user edits on the server while updating changed parts/frames
            await _apiClient.JobPatchClient.UpdateJob(jobCache.Model);
            await _appService.ProcessElevations(jobCache.Model.Elevations.Where(e => e.FrameId == framingSystemModel.Id).ToList(), 0, false);
        }

        private async Task UpdateCatalogSystem(FramingSystem framingSystemModel)
        {
            await _apiClient.FramingSystems.UpdateAsync(framingSystemModel);
        }

        // Stop Adapters //////////////////////////////////////////////////////////////////////////
        private DelegateCommand<string> _deleteSAOCommand;
        public DelegateCommand<string> DeleteSAOCommand =>
            _deleteSAOCommand ?? (_deleteSAOCommand = new DelegateCommand<string>(DeleteSAO));
        
        /// <summary>
        /// Removes the stop-adapter option with the given Id after a warning prompt. An unknown Id,
        /// or declining the prompt, leaves the list unchanged.
        /// </summary>
        private void DeleteSAO(string id)
        {
            if (FramingSystem == null) return;

            var option = FramingSystem.StopAdapterOptions.FirstOrDefault(o => o.Id == id);
            if (option != null)
            {
                var result = _messageDialog.WarningPrompt($"Deleting {option.Name} cannot be undone", $"Confirm Delete?");
                if (!result) return;
                FramingSystem.StopAdapterOptions.Remove(option);
                QuickToaster?.ShowSuccess(option.Name + " removed");
            }
        }

        // Assemblies //////////////////////////////////////////////////////////////////////////

        private DelegateCommand<AddingNewAssemblyEventArgs> _addingAssemblyCommand;

        public DelegateCommand<AddingNewAssemblyEventArgs> AddingNewAssemblyCommand => _addingAssemblyCommand ?? (_addingAssemblyCommand = new DelegateCommand<AddingNewAssemblyEventArgs>(AddAssembly));

        /// <summary>
        /// Shows the assembly detail dialog for the requested type. A null result means the dialog
        /// was dismissed, and e.Cancel reports that to the caller. Otherwise the assembly joins
        /// both the view-model and model lists. The guards before the try return without setting
        /// IsBusy.
        /// </summary>
        private async void AddAssembly(AddingNewAssemblyEventArgs e)
        {
            if (FramingSystem == null) return;
            if (VendorId == null) return;

            try
            {
                if (PartsByPartNumber == null) throw new NullReferenceException($"{nameof(PartsByPartNumber)} is null");
                IsBusy = true;
                BusyMessage = "Saving...";

                var newAssemblyVm = GenerateAssembly(e.AssemblyType, FramingSystem, VendorId);
                if (newAssemblyVm == null)
                {
                    e.Cancel = true;
                }
                else
                {
                    e.NewAssembly = newAssemblyVm;
                    FramingSystem.Assemblies.Add(newAssemblyVm);
                    FramingSystem.Model.Assemblies.Add((FramingSystemAssembly)newAssemblyVm.Model);
                    FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
                }

                await RefreshParts();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Like AddAssembly, but it also files the accepted assembly into the frame's list for its
        /// type. The HasValue check sits inside the try, so a null type still clears IsBusy through
        /// finally.
        /// </summary>
        private async void AddAssemblyType(AssemblyType? assemblyType)
        {
            if (FramingSystem == null) return;
            if (VendorId == null) return;

            IsBusy = true;
            try
            {
                BusyMessage = "Saving...";

                if (!assemblyType.HasValue) return;
                var newAssemblyVm = GenerateAssembly(assemblyType.Value, FramingSystem, VendorId);
                if (newAssemblyVm != null)
                {
                    FramingSystem.Assemblies.Add(newAssemblyVm);
                    FramingSystem.Model.Assemblies.Add((FramingSystemAssembly)newAssemblyVm.Model);
                    if (PartsByPartNumber == null) throw new NullReferenceException($"{nameof(PartsByPartNumber)} is null");
                    FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
                    //If the type has its own context, select that context instead
                    if (assemblyType == AssemblyType.Head) FramingSystem.HeadAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.ContinuousHead) FramingSystem.ContinuousHeadAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.ExtentionMember) FramingSystem.HorizontalAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.LeftJamb) FramingSystem.LeftJambAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.RightJamb) FramingSystem.RightJambAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.LeftDoorJambFillerAssembly) FramingSystem.LeftDoorJambFillerAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.RightDoorJambFillerAssembly) FramingSystem.RightDoorJambFillerAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.FlatDoorJambFillerAssembly) FramingSystem.FlatDoorJambFillerAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.Sill) FramingSystem.SillAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.ContinuousSill) FramingSystem.ContinuousSillAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.StopAssembly) FramingSystem.StopAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.OperableWindowAdapterAssembly) FramingSystem.OperableWindowAdapterAssemblies.Add(newAssemblyVm);
                    if (assemblyType == AssemblyType.Vertical) FramingSystem.VerticalAssemblies.Add(newAssemblyVm);
                }

                await RefreshParts();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a default assembly of the given type and returns the detail dialog's result, or
        /// null if dismissed. The profile is 0 for fillers and 0.5 for stop and operable-window
        /// adapter assemblies, and other types take the frame's profile. The order starts at 1, the
        /// default bites come from the frame, and all four side bites start null.
        /// </summary>
        public IFramingSystemAssemblyViewModel GenerateAssembly(AssemblyType type, FramingSystemViewModel framingSystem, string vendorId)
        {
            if (Parts == null) throw new NullReferenceException($"{nameof(Parts)} is null");
            if (Vendor == null) throw new NullReferenceException($"{nameof(Vendor)} is null");
            var newAssemblyVm = AssemblyViewModelFactory.CreateForFramingSystem(AssemblyFactory.Create(type), framingSystem, Vendor.IsMetric, Parts);
            //Set the profile to the Horizontal and Vertical depending on the assembly type, profiles can be changed later
            newAssemblyVm.Profile = AssemblyBase.IsFramingSystemFiller(type) ? 0 : framingSystem.Profile;
            newAssemblyVm.Order = 1;
            if (newAssemblyVm.Type == AssemblyType.StopAssembly || newAssemblyVm.Type == AssemblyType.OperableWindowAdapterAssembly) newAssemblyVm.Profile = .5;

            newAssemblyVm.DefaultVerticalGlassBite = framingSystem.DefaultVerticalGlassBite;
            newAssemblyVm.DefaultHorizontalGlassBite = framingSystem.DefaultHorizontalGlassBite;

            newAssemblyVm.GlassBiteBottom = null;
            newAssemblyVm.GlassBiteTop = null;
            newAssemblyVm.GlassBiteRight = null;
            newAssemblyVm.GlassBiteLeft = null;
            var request = new FramingSystemAssemblyDetailNavigationRequest(vendorId, newAssemblyVm, ModificationMode.Create, Parts.ToList(), framingSystem, false);
            var parameters = new NavigationParameters
            {
                { "request", request }
            };
            return (IFramingSystemAssemblyViewModel)WindowManager.ShowDialog("FramingSystemAssemblyDetailView", parameters);
        }
        
        /// <summary>
        /// Reloads the vendor's parts for the current dataset and replaces every part collection
        /// with a new instance, so bindings pick them up through property change. Lineal and count
        /// lists split on handling, while the extrusion list filters on Type == "Extrusion", so one
        /// part can appear in two lists.
        /// </summary>
        private async Task RefreshParts()
        {
            if (VendorId == null) throw new InvalidOperationException($"{nameof(VendorId)} is null");
            if (_appService.DatasetId == null) throw new InvalidOperationException($"{nameof(_appService)}.{nameof(_appService.DatasetId)} is null");
            var pp = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
            Parts = new ObservableCollection<Part>(pp);
            PartsByPartNumber = Parts.ToDictionary(p => p.PartNumber);
            PartsList = new ObservableCollection<PartListLookupItem>(pp.Select(p => new PartListLookupItem(p)));
            LinealParts = new ObservableCollection<Part>(Parts.Where(p => p.Handling == PartHandling.Measure));
            CountParts = new ObservableCollection<Part>(Parts.Where(p => p.Handling == PartHandling.Count));
            ExtrusionParts = new ObservableCollection<Part>(Parts.Where(p => p.Type == "Extrusion"));
        }

        /// <summary>
        /// Event-aggregator handler; as async void, it logs reload failures here.
        /// </summary>
        private async void OnPartAdded()
        {
            try
            {
                await RefreshParts();
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
        }

        /// <summary>
        /// CatalogPartSaved applies the saved part to the cached collections and assemblies. It
        /// returns false when the event does not apply, and nothing else happens. When it succeeds,
        /// part details on every assembly row are refreshed from the updated dictionary.
        /// </summary>
        private void OnCatalogPartSaved(PartSavedEventArgs args)
        {
            try
            {
                if (!CatalogPartSavedApplier.TryApply(
                        args,
                        VendorId,
                        PartsByPartNumber,
                        Parts,
                        PartsList,
                        LinealParts,
                        CountParts,
                        ExtrusionParts,
                        FramingSystem?.Assemblies))
                {
                    return;
                }

                if (FramingSystem != null && PartsByPartNumber != null)
                {
                    FramingSystem.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
        }

        private DelegateCommand<AssemblyDeletedEventArgs> _assemblyDeletedCommand;
        public DelegateCommand<AssemblyDeletedEventArgs> AssemblyDeletedCommand => _assemblyDeletedCommand ?? (_assemblyDeletedCommand = new DelegateCommand<AssemblyDeletedEventArgs>(AssemblyDeleted));

        /// <summary>
        /// Removes the assembly from the view-model list and its model from
        /// FramingSystem.Model.Assemblies, keeping the two lists in step for save.
        /// </summary>
        private void AssemblyDeleted(AssemblyDeletedEventArgs e)
        {
            if (FramingSystem == null) return;

            IsBusy = true;
            try
            {
                BusyMessage = "Saving...";
                var assemblyClicked = (IFramingSystemAssemblyViewModel)e.Assembly;
                FramingSystem.Assemblies.Remove(assemblyClicked);
                FramingSystem.Model.Assemblies.Remove((FramingSystemAssembly)assemblyClicked.Model);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand<AssemblyClickedEventArgs> _editAssemblyCommand;
        public DelegateCommand<AssemblyClickedEventArgs> EditAssemblyCommand => _editAssemblyCommand ?? (_editAssemblyCommand = new DelegateCommand<AssemblyClickedEventArgs>(EditAssembly));

        /// <summary>
        /// Command adapter: the async void wrapper lets the command call the awaitable
        /// _EditAssembly.
        /// </summary>
        private async void EditAssembly(AssemblyClickedEventArgs e)
        {
            await _EditAssembly(e);
        }

        /// <summary>
        /// Cleans out blank rows, then opens the detail dialog on the existing assembly. A non-null
        /// result replaces the original through ReplaceAssembly; a dismissed dialog leaves it as it
        /// was. Parts are reloaded in both cases.
        /// </summary>
        public async Task _EditAssembly(AssemblyClickedEventArgs e)
        {
            if (VendorId == null) return;
            if (FramingSystem == null) return;
            IsBusy = true;
            try
            {
                if (Parts == null) throw new NullReferenceException($"{nameof(Parts)} is null");
                if (Vendor == null) throw new NullReferenceException($"{nameof(Vendor)} is null");
                if (PartsByPartNumber == null) throw new NullReferenceException($"{nameof(PartsByPartNumber)} is null");

                var assemblyToEdit = (IFramingSystemAssemblyViewModel)e.Assembly;
                //Remove empty rows left by the user in the quick edit view
                RemoveEmptyPartRowsLeftByUserInQuickView(assemblyToEdit);
                var request = new FramingSystemAssemblyDetailNavigationRequest(VendorId, assemblyToEdit, Parts.ToList(), FramingSystem);
                var parameters = new NavigationParameters
                {
                    { "request", request }
                };
                var assemblyResult = (IFramingSystemAssemblyViewModel)WindowManager.ShowDialog("FramingSystemAssemblyDetailView", parameters);
                if (assemblyResult != null)
                {
                    FramingSystem.ReplaceAssembly(assemblyToEdit, assemblyResult, PartsByPartNumber);
                }
                await RefreshParts();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _createPartForAssemblyCommand;
        public DelegateCommand CreatePartForAssemblyCommand => _createPartForAssemblyCommand ?? (_createPartForAssemblyCommand = new DelegateCommand(CreatePartForAssembly));

        private void CreatePartForAssembly()
        {
        }

        /// <summary>
        /// Rows with no part number are collected first and removed afterwards, because removing
        /// while enumerating the same collection would throw.
        /// </summary>
        private static void RemoveEmptyPartRowsLeftByUserInQuickView(IFramingSystemAssemblyViewModel assemblyToEdit)
        {
            //Remove lingering rows from quick edit view
            var deletableRows = new List<AssemblyPartViewModel>();
            foreach (var ap in assemblyToEdit.AssemblyParts) if (ap.PartNumber == null) deletableRows.Add(ap);
            foreach (var dr in deletableRows) assemblyToEdit.AssemblyParts.Remove(dr);
        }

        //Selection Changed ////////////////////////////////////////////////////////////    

        private DelegateCommand<IFramingSystemAssemblyViewModel> _assemblyGotFocusCommand;
        public DelegateCommand<IFramingSystemAssemblyViewModel> AssemblyGotFocusCommand =>
            _assemblyGotFocusCommand ?? (_assemblyGotFocusCommand =
                new DelegateCommand<IFramingSystemAssemblyViewModel>(ExecuteAssemblyGotFocusCommand));

        private void ExecuteAssemblyGotFocusCommand(IFramingSystemAssemblyViewModel avm)
        {
            LastFocusedAssembly = avm;
        }

        private DelegateCommand<AddingNewPartEventArgs> _createNewPartCommand;
        public DelegateCommand<AddingNewPartEventArgs> CreateNewPartCommand =>
            _createNewPartCommand ?? (_createNewPartCommand =
                new DelegateCommand<AddingNewPartEventArgs>(ExecuteCreateNewPartCommand, CanCreateNewPart));

        /// <summary>
        /// Always allows execution.
        /// </summary>
        private bool CanCreateNewPart(AddingNewPartEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Opens the add-part dialog with the typed part number and, on success, appends the part
        /// to PartsList, Parts and one sub-list. Measure parts go to lineal, Count parts to count,
        /// and any other handling to extrusion. e.PartWasAdded tells the caller the part now
        /// exists. If any required list is missing, the command does nothing.
        /// </summary>
        private void ExecuteCreateNewPartCommand(AddingNewPartEventArgs e)
        {
            if (VendorId == null || PartsList == null || Parts == null || LinealParts == null || CountParts == null || ExtrusionParts == null)
            {
                return;
            }

            try
            {
                var parameters = new NavigationParameters
                {
                    { "request", new PartDetailsNavigationRequest(VendorId, e.PartNumber) }
                };
                var part = (Part)WindowManager.ShowDialog("AddPartView", parameters);
                if (part != null)
                {
                    var plli = new PartListLookupItem(part);

                    PartsList.Add(plli);
                    Parts.Add(part);
                    if (part.Handling == PartHandling.Measure)
                    {
                        LinealParts.Add(part);
                    }
                    else if (part.Handling == PartHandling.Count)
                    {
                        CountParts.Add(part);
                    }
                    else
                    { 
                        ExtrusionParts.Add(part);
                    }

                    e.PartWasAdded = true;
                }

            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        // Stop Adapters /////////////////////////////////////////////
        private DelegateCommand<string> _addNewAssemblyByComboBoxCommand;
        public DelegateCommand<string> AddNewStopAssemblyCommand =>
            _addNewAssemblyByComboBoxCommand ?? (_addNewAssemblyByComboBoxCommand = new DelegateCommand<string>(AddNewAssemblyByComboBox));

        /// <summary>
        /// Creates a stop or operable-window adapter assembly for the selected option, or for the
        /// first option when none is selected. The default name numbers from the current count;
        /// with two stop assemblies, the new one is "Stop 3". A dismissed dialog adds nothing.
        /// </summary>
        private async void AddNewAssemblyByComboBox(string side)
        {
            try
            {
                if (FramingSystem == null) throw new NullReferenceException($"DoorFrame is null. Cannot execute {nameof(AddNewAssemblyByComboBox)}().");
                if (Vendor == null) return;
                if (Parts == null) return;
                var selectedOption = FramingSystem.SelectedStopAdapterOption ?? FramingSystem.StopAdapterOptions.FirstOrDefault();
                if (selectedOption != null)
                {
                    var assemblyType = selectedOption.StopAdapterType == StopAdapterType.OperableWindowAdapter ? AssemblyType.OperableWindowAdapterAssembly : AssemblyType.StopAssembly;

                    var numberOfAssemblies = selectedOption.StopAdapterType == StopAdapterType.OperableWindowAdapter
                        ? FramingSystem.OperableWindowAdapterAssemblies.Count() + 1
                        : FramingSystem.StopAssemblies.Count() + 1;

                    var newAssemblyVm = AssemblyViewModelFactory.CreateForFramingSystem(AssemblyFactory.Create(assemblyType), FramingSystem, Vendor.IsMetric, Parts);
                    newAssemblyVm.Name = selectedOption.StopAdapterType == StopAdapterType.OperableWindowAdapter ? $"Adapter {numberOfAssemblies}" : $"Stop {numberOfAssemblies}";
                    var assemblyResult = await OpenAssemblyEditView(newAssemblyVm);
                    if (assemblyResult == null) return;

                    // After the new assembly is added to its type's list, every option of the
                    // matching adapter type is pointed at that list, so their assembly choices
                    // include the new one.
                    if (assemblyResult.Type == AssemblyType.StopAssembly)
                    {
                        FramingSystem.StopAssemblies.Add(assemblyResult);

                        foreach (var opt in FramingSystem.StopAdapterOptions.Where(o => o.StopAdapterType == StopAdapterType.Stop))
                        {
                            opt.StopAdapterAssemblyOptions = FramingSystem.StopAssemblies;
                        }
                    }

                    if (assemblyResult.Type == AssemblyType.OperableWindowAdapterAssembly)
                    {
                        FramingSystem.OperableWindowAdapterAssemblies.Add(assemblyResult);

                        foreach (var opt in FramingSystem.StopAdapterOptions.Where(o => o.StopAdapterType == StopAdapterType.OperableWindowAdapter))
                        {
                            opt.StopAdapterAssemblyOptions = FramingSystem.OperableWindowAdapterAssemblies;
                        }
                    }

                    //Update the model with the new assembly
                    if (side == "All") selectedOption.AllAssembliesId = assemblyResult.Id;
                    else if (side == Side.Left.ToString()) selectedOption.LeftAssemblyId = assemblyResult.Id;
                    else if (side == Side.Right.ToString()) selectedOption.RightAssemblyId = assemblyResult.Id;
                    else if (side == Side.Top.ToString()) selectedOption.TopAssemblyId = assemblyResult.Id;
                    else if (side == Side.Bottom.ToString()) selectedOption.BottomAssemblyId = assemblyResult.Id;
                    else if (side == "Horizontals") selectedOption.HorizontalAssembliesId = assemblyResult.Id;
                    else if (side == "Verticals") selectedOption.VerticalAssembliesId = assemblyResult.Id;
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Opens a framing system editor for one endpoint assembly and adds it to the owning system when accepted.
        /// </summary>
        /// <param name="assembly">The stop or operable-window adapter assembly under edit.</param>
        private async Task<IFramingSystemAssemblyViewModel> OpenAssemblyEditView(IFramingSystemAssemblyViewModel assembly)
        {
            if (FramingSystem == null) throw new NullReferenceException($"{nameof(FramingSystem)} is null. Cannot execute {nameof(OpenAssemblyEditView)}().");
            if (Parts == null) throw new NullReferenceException($"{nameof(Parts)} is null. Cannot execute {nameof(OpenAssemblyEditView)}().");
            var vendorId = Vendor?.Id ?? throw new NullReferenceException($"{nameof(Vendor.Id)} is null. Cannot execute {nameof(OpenAssemblyEditView)}().");
            var request = new FramingSystemAssemblyDetailNavigationRequest(vendorId, assembly, Parts.ToList(), FramingSystem);

            var parameters = new NavigationParameters
            {
                { "request", request }
            };
            var result = (IFramingSystemAssemblyViewModel)WindowManager.ShowDialog("FramingSystemAssemblyDetailView", parameters);

            if (_appService.DatasetId == null) throw new InvalidOperationException($"{nameof(_appService)}.{nameof(_appService.DatasetId)} is null");
            var pp = await _dataCacheClient.GetParts(vendorId, _appService.DatasetId);
            Parts = new ObservableCollection<Part>(pp);
            PartsList = new ObservableCollection<PartListLookupItem>(pp.Select(p => new PartListLookupItem(p)));
            CountParts = new ObservableCollection<Part>(Parts.Where(p => p.Handling == PartHandling.Count));
            LinealParts = new ObservableCollection<Part>(Parts.Where(p => p.Handling == PartHandling.Measure));

            if (result != null)
            {
                FramingSystem.Assemblies.Add(result);
                if (PartsList != null)
                {
                    var pl = PartsList.Select(plli => plli.Part).ToDictionary(p => p.PartNumber);
                    FramingSystem.UpdatePartDetailsOfAssemblyParts(pl);
                }
            }

            return result;
        }

        ////////////////////////////////////Change log////////////////////////////////////////////////

        private void PublishInitialChangeLogTarget(EditFramingSystemNavigationRequest request)
        {
            if (request.Mode == ModificationMode.Edit)
            {
                PublishChangeLogTarget(request.FrameId, request.FrameId, null);
                return;
            }

            var displayName = request.FrameId != null ? "New Framing System (Copy)" : "New Framing System";
            PublishChangeLogTarget(null, displayName, null);
        }

        private void PublishChangeLogTarget()
        {
            PublishChangeLogTarget(FramingSystem?.Model?.Id, FramingSystem?.Model?.Description, FramingSystem?.Model?.OriginalId);
        }

        /// <summary>
        /// Marks the target as job-scoped whenever this screen edits a job system.
        /// </summary>
        private void PublishChangeLogTarget(string entityId, string displayName, string originalId)
        {
            var target = ChangeLogTarget.ForVendorObject(
                "FramingSystems",
                entityId,
                displayName,
                originalId,
                Scope == ObjectScope.Job);

            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(target);
        }

        /// <summary>
        /// Publishing null clears the change-log target for the other listeners.
        /// </summary>
        private void ClearChangeLogTarget()
        {
            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(null);
        }

        /////////////////////////////////Confirm navigation request /////////////////////////////

        // IConfirmNavigationRequest..................................................

        private bool _frameHasUnsavedChanges;

        /// <summary>
        /// Called when navigating away from the view. This method is used to prompt the user to confirm
        /// if they want to leave the view with unsaved changes
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <param name="continuationCallback"></param>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            try
            {
                if (FramingSystem == null)
                {
                    continuationCallback(true);
                    return;
                }

                var jsonString = JsonConvert.SerializeObject(
                    FramingSystem.Model,
                    CreateSerializerSettingsForFrameCompare());
                if (FrameUnmodified != jsonString && !_messageDialog.Prompt("There are unsaved changes. Exit without saving?", "Confirm Exit"))
                {
                    _frameHasUnsavedChanges = true;
                    continuationCallback(false);
                }
                else
                {
                    _frameHasUnsavedChanges = false;
                    continuationCallback(true);
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
            
        }


        /////////////////////// Stop Adapters

        private DelegateCommand _addSAOCommand;
        public DelegateCommand AddSAOCommand => _addSAOCommand ?? (_addSAOCommand = new DelegateCommand(AddSAO));

        /// <summary>
        /// Appends a stop option numbered from the current count; with two options, the new one is
        /// "Option #3". It defaults to the Stop adapter type, head continuity and no side
        /// selection.
        /// </summary>
        private void AddSAO()
        {
            if (FramingSystem == null) return;

            var optionCount = FramingSystem.StopAdapterOptions.Count + 1;
            var option = new StopAdapterOption($"Option #{optionCount}", null, null, null, null, ContinuousType.Head, StopAdapterType.Stop);
            var saovm = new StopAdapterOptionViewModel(option, FramingSystem)
            {
                SideSelectionOption = SAOSideSelectionEnum.None
            };
            FramingSystem.StopAdapterOptions.Add(saovm);
        }

        ////////////////////////////////////////////////Validation////////////////////////////////
        private bool _hasErrors;

        /// <summary>
        /// Screen-level error flag; CanSave and CanSync both refuse while it is true.
        /// </summary>
        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        public ToastNotifications.Notifier Toaster { get; set;  }
        public IMessageDialog MessageDialog => _messageDialog;
        public ToastNotifications.Notifier ParentToaster { get; set; }
        public ToastNotifications.Notifier ToasterQuickTip { get; set;  }
        public ToastNotifications.Notifier QuickToaster { get; set; }

        private JointMappingView _jointMappingView;
        private List<JointConfigurationViewModel> _cachedJointConfigurations;

        /// <summary>
        /// Replacing the joint mapping view carries its configurations over. The old view's list is
        /// cached and restored into the new view with the new view's secondary options. Joint
        /// assemblies are loaded from the model only while nothing is cached. Once a view has been
        /// replaced, later views always restore from the cache.
        /// </summary>
        public JointMappingView JointMappingView
        {
            get => _jointMappingView;
            set
            {
                // Cache existing configurations before clearing
                if (_jointMappingView != null)
                {
                    _cachedJointConfigurations = new List<JointConfigurationViewModel>(_jointMappingView.JointConfigurations);
                }

                _jointMappingView = value;

                if (_jointMappingView != null)
                {
                    // Restore cached configurations if they exist
                    if (_cachedJointConfigurations != null)
                    {
                        _jointMappingView.JointConfigurations.Clear();
                        foreach (var config in _cachedJointConfigurations)
                        {
                            // Update the dropdown options for restored configurations
                            config.SecondaryAssemblyOptions = _jointMappingView.SecondaryAssemblyOptions;
                            _jointMappingView.JointConfigurations.Add(config);
                        }
                    }
                    // If no cached configurations and FramingSystem has data, load from joint assemblies
                    else if (FramingSystem?.Model?.JointAssemblies != null && PartsByPartNumber != null)
                    {
                        _jointMappingView.LoadJointAssemblies(FramingSystem.Model.JointAssemblies, PartsByPartNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read. Fixed group entries come first, marked by divider Ids
        /// and carrying no assembly types. The frame's specific assemblies are appended after them,
        /// and a bound control sees a fresh list each time the property is raised.
        /// </summary>
        public List<AssemblyOption> PrimaryAssemblyOptions
        {
            get
            {
                var options = new List<AssemblyOption>
                {
                    new AssemblyOption { DisplayName = "Groups of Assemblies", AssemblyId = "HEADER_DIVIDER", AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = null },
                    new AssemblyOption { DisplayName = "Any", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches any assembly type" },
                    new AssemblyOption { DisplayName = "All Horizontal", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.Head, AssemblyType.Sill, AssemblyType.ExtentionMember }, AssemblyDetails = "Includes: Horizontal, Head, Sill, assemblies" },
                    new AssemblyOption { DisplayName = "All Intermediate Horizontals", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.ExtentionMember }, AssemblyDetails = "Includes: Horizontal assemblies only" },
                    new AssemblyOption { DisplayName = "All Heads", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.Head }, AssemblyDetails = "Includes: Head assemblies only" },
                    new AssemblyOption { DisplayName = "All Door Heads", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.DoorHeadAssembly }, AssemblyDetails = "Includes: Door Header assemblies only (entrances without a transom)" },
                    new AssemblyOption { DisplayName = "All Transom Heads", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.TransomHeadAssembly }, AssemblyDetails = "Includes: Transom Header assemblies only (entrances with a transom)" },
                    new AssemblyOption { DisplayName = "All Sills", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.Sill }, AssemblyDetails = "Includes: Sill assemblies only" },
                    new AssemblyOption { DisplayName = "All Vertical", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.Vertical, AssemblyType.LeftJamb, AssemblyType.RightJamb }, AssemblyDetails = "Includes: Vertical, Left Jamb, and Right Jamb assemblies" },
                    new AssemblyOption { DisplayName = "All Intermediate Verticals", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.Vertical }, AssemblyDetails = "Includes: Vertical assemblies only" },
                    new AssemblyOption { DisplayName = "All Jambs", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftJamb, AssemblyType.RightJamb }, AssemblyDetails = "Includes: Left Jamb and Right Jamb assemblies" },
                    new AssemblyOption { DisplayName = "All Left Jambs", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftJamb }, AssemblyDetails = "Includes: Left Jamb assemblies only" },
                    new AssemblyOption { DisplayName = "All Right Jambs", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.RightJamb }, AssemblyDetails = "Includes: Right Jamb assemblies only" },
                    new AssemblyOption { DisplayName = "All Door Jambs", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftDoorJambAssembly, AssemblyType.RightDoorJambAssembly }, AssemblyDetails = "Includes: Left and Right Door Jamb assemblies on an entrance door frame. These are not picked as specific assemblies." },
                    new AssemblyOption { DisplayName = "All Left Door Jambs", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.LeftDoorJambAssembly }, AssemblyDetails = "Includes: Left Door Jamb assemblies on an entrance door frame. These are not picked as specific assemblies." },
                    new AssemblyOption { DisplayName = "All Right Door Jambs", AssemblyId = null, AssemblyTypes = new List<AssemblyType> { AssemblyType.RightDoorJambAssembly }, AssemblyDetails = "Includes: Right Door Jamb assemblies on an entrance door frame. These are not picked as specific assemblies." },
                    new AssemblyOption { DisplayName = "Opening Edges", AssemblyId = "DIVIDER", AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = null },
                    new AssemblyOption { DisplayName = "All Opening Edges", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals at any opening edge (top, bottom, left, right)" },
                    new AssemblyOption { DisplayName = "Top Edge", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals at the top edge of the opening" },
                    new AssemblyOption { DisplayName = "Bottom Edge", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals at the bottom edge of the opening" },
                    new AssemblyOption { DisplayName = "Left Edge", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals at the left edge of the opening" },
                    new AssemblyOption { DisplayName = "Right Edge", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals at the right edge of the opening" },
                    new AssemblyOption { DisplayName = "Receptor Joints", AssemblyId = "DIVIDER", AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = null },
                    new AssemblyOption { DisplayName = "All Receptors", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals meeting continuous head or sill receptors" },
                    new AssemblyOption { DisplayName = "Head Receptors", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals meeting continuous head receptors" },
                    new AssemblyOption { DisplayName = "Sill Receptors", AssemblyId = null, AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = "Matches verticals meeting continuous sill receptors" }
                };

                if (FramingSystem?.Assemblies != null)
                {
                    options.Add(new AssemblyOption { DisplayName = "Specific Assemblies", AssemblyId = "DIVIDER", AssemblyTypes = new List<AssemblyType>(), AssemblyDetails = null });

                    // Continuous heads and sills are left out. Of the rest, only vertical mullion
                    // types, horizontal mullion types and filler types become specific entries,
                    // each with its own Id and single type.
                    var specificAssemblies = FramingSystem.Assemblies
                        .Where(a => a.Type != AssemblyType.ContinuousHead && a.Type != AssemblyType.ContinuousSill)
                        .Where(a => AssemblyBaseWithProfile.IsATypeOfVerticalMullion(a.Type) || AssemblyBaseWithProfile.IsATypeOfHorizontalMullion(a.Type) || AssemblyBase.IsFramingSystemFiller(a.Type))
                        .Select(a => new AssemblyOption
                        {
                            DisplayName = a.Name,
                            AssemblyId = a.Id,
                            AssemblyTypes = new List<AssemblyType> { a.Type },
                            AssemblyDetails = null
                        })
                        .ToList();

                    options.AddRange(specificAssemblies);
                }

                return options;
            }
        }

        /// <summary>
        /// Returns the same computed list as PrimaryAssemblyOptions, rebuilt on each read.
        /// </summary>
        public List<AssemblyOption> SecondaryAssemblyOptions => PrimaryAssemblyOptions;

        private bool _isBetaEnabled;

        public bool IsBetaEnabled
        {
            get => _isBetaEnabled;
            set => SetProperty(ref _isBetaEnabled, value);
        }

        /// <summary>
        /// Re-evaluated on every read. A value of "0" in the machine-level or user-level
        /// environment variable disables the tools. Otherwise the current principal's email must
        /// contain a fixed substring, compared case-insensitively. A missing email yields false.
        /// </summary>
        public bool DeveloperToolsEnabled
        {
            get
            {
                var machineValue = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.Machine);
                var userValue = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.User);

                if (machineValue == "0" || userValue == "0")
                    return false;

                var email = TryGetCurrentUserEmail();
                return email?.Contains("examplesoft", StringComparison.OrdinalIgnoreCase) == true;
            }
        }

        /// <summary>
        /// Any failure while reading the current principal returns null, which makes the
        /// developer-tools check false.
        /// </summary>
        private static string TryGetCurrentUserEmail()
        {
            try
            {
                return System.Threading.Thread.CurrentPrincipal?.GetUserFromPrincipal()?.Email;
            }
            catch
            {
                return null;
            }
        }

        #endregion Commands
    }
}
