/*
 * Drives the door frame editor screen. On navigation it reads an edit request, loads the vendor
 * and its parts, and builds a DoorFrameViewModel over a deep copy of a fetched, copied or blank
 * door frame model. Commands then add, edit, delete, copy and paste assemblies through dialogs
 * opened via WindowManager; adding, editing and pasting are each followed by a parts refresh, so
 * Parts, PartsList, CountParts, LinealParts and PartsByPartNumber stay in step. Saving validates
 * the view model, pushes its edits into the model, and writes either to the open job (optionally
 * forking a shared entrance) or to the catalog through the API, then navigates back with the
 * result. Save availability follows the editor permission context, and change-log targets are
 * published on entry and cleared on leaving.
 */
using System.Collections.ObjectModel;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using System;
using System.Collections.Generic;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Core.Infrastructure;
using FendeVio.Models.Commands;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.Accessories;
using AutoMapper;
using FendeVio.Core.Processing;
using ToastNotifications.Messages.Success;
using FendeVio.CommonModels;
using FendeVio.Modules.Main.UI.Common;
using ValidationContext = System.ComponentModel.DataAnnotations.ValidationContext;
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    /// <summary>
    /// View model for the door frame editor, used as a navigation target and dialog host.
    /// WindowManager, RegionManager and the toasters are assigned from outside through the aware
    /// interfaces rather than the constructor, so commands that use them expect that assignment to
    /// have happened before they run.
    /// </summary>
    public class EditDoorFrameViewModel : FractionViewModel, IWindowManagerAware, IRegionManagerAware,
        INavigationAware, IToasterAware
    {

        /// <summary>
        /// Clipboard for the copy and paste commands: set by CopyAssembly with a fresh Id and a " -
        /// copy" name suffix, and read and then cleared by PasteAssembly.
        /// </summary>
        private DoorFrameAssemblyViewModel _copiedAssembly;

        public DoorFrameAssemblyViewModel CopiedAssembly
        {
            get { return _copiedAssembly; }
            // CopyExists is set here rather than computed on read. Setting CopiedAssembly to null
            // after a paste therefore also switches CopyExists to false for its bindings.
            set
            {
                SetProperty(ref _copiedAssembly, value);
                CopyExists = CopiedAssembly != null;
            }
        }

        private bool _copyExists;
        /// <summary>
        /// If CopyAssembly has been called, this will be set to True.
        /// </summary>
        public bool CopyExists
        {
            get { return _copyExists; }
            set { SetProperty(ref _copyExists, value); }
        }

        private DelegateCommand<AssemblyClickedEventArgs> _copyAssemblyCommand;
        /// <summary>
        /// Copies the assembly to the copy clipboard so that it can be pasted.
        /// </summary>
        public DelegateCommand<AssemblyClickedEventArgs> CopyAssemblyCommand
        {
            get
            {
                return _copyAssemblyCommand ?? (_copyAssemblyCommand = new DelegateCommand<AssemblyClickedEventArgs>(CopyAssembly));
            }
        }

        /// <summary>
        /// Builds a detached copy: the model is deep-copied and wrapped in a new view model using
        /// the vendor's metric setting and the current Parts, so later edits to the source assembly
        /// don't reach the clipboard. It returns silently while DoorFrame, Vendor or Parts is
        /// missing, logs any other exception instead of throwing, and resets IsBusy in finally even
        /// on the early returns.
        /// </summary>
        private void CopyAssembly(AssemblyClickedEventArgs e)
        {
            IsBusy = true;
            try
            {
                if (DoorFrame == null) return;
                if (Vendor == null) return;
                if (Parts == null) return;
                // The cast expects a door frame assembly. Any other view-model type throws
                // InvalidCastException, which the catch below logs.
                var assembly = (DoorFrameAssemblyViewModel)e.Assembly;
                CopiedAssembly = (DoorFrameAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorFrameSystem(assembly.Model.DeepCopy(), Vendor.IsMetric, Parts);
                // A new ObjectId keeps the copy from sharing its Id with the source assembly it
                // came from.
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

        private DelegateCommand<PasteAssemblyClickedEventArgs> _pasteAssemblyCommand;
        public DelegateCommand<PasteAssemblyClickedEventArgs> PasteAssemblyCommand
        {
            get
            {
                return _pasteAssemblyCommand ?? (_pasteAssemblyCommand = new DelegateCommand<PasteAssemblyClickedEventArgs>(PasteAssembly));
            }
        }

        /// <summary>
        /// This is async void because it is a command handler, so every exception has to be caught
        /// here; none can reach a caller. The pasted assembly is created empty for the requested
        /// e.Type and then filled from the clipboard, so the target type may differ from the type
        /// that was copied.
        /// </summary>
        private async void PasteAssembly(PasteAssemblyClickedEventArgs e)
        {
            IsBusy = true;

            try
            {
                if (CopiedAssembly == null) return;
                if (DoorFrame == null) return;
                if (Vendor == null) return;
                if (Parts == null) return;

                // Starting from AssemblyFactory.Create(e.Type) rather than reusing the copied view
                // model is what lets the paste produce an assembly of a different type.
                var newAssembly = (DoorFrameAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorFrameSystem(
                    AssemblyFactory.Create(e.Type), Vendor.IsMetric, Parts);

                newAssembly.Name = CopiedAssembly.Name;
                newAssembly.DetailFilePath = CopiedAssembly.DetailFilePath;

                // Change the type of each assembly part to be the same as the new assembly

                foreach (var copiedAssemblyPart in CopiedAssembly.AssemblyParts)
                {
                    // Each part keeps an AssemblyType of its own. Retagging it to the new
                    // assembly's type keeps it consistent with the assembly it is about to join.
                    // This edits the clipboard's part models in place.
                    if (copiedAssemblyPart.Model.AssemblyType != newAssembly.Type)
                    {
                        copiedAssemblyPart.Model.AssemblyType = newAssembly.Type;
                    }
                }

                // The part view models are added by reference, not copied. The clipboard is
                // cleared at the end of a successful paste, so a later paste can't add the same
                // instances again.
                foreach (var assemblyPart in CopiedAssembly.AssemblyParts)
                {
                    newAssembly.AssemblyParts.Add(assemblyPart);
                }
                foreach (var splicedPart in CopiedAssembly.SplicedParts)
                {
                    newAssembly.SplicedParts.Add(splicedPart);
                }
                foreach (var endDamPart in CopiedAssembly.EndDamParts)
                {
                    newAssembly.EndDamParts.Add(endDamPart);
                }

                // The splice configuration is deep-copied, while Profile and Reveal are assigned
                // directly. Jamb depths stay at the new assembly's defaults.
                newAssembly.SpliceConfigurationModel = CopiedAssembly.SpliceConfigurationModel.DeepCopy();
                // not copying jamb depths
                newAssembly.Profile = CopiedAssembly.Profile;
                newAssembly.Reveal = CopiedAssembly.Reveal;


                // UpdateModel pushes the view-model state into the assembly model before it joins
                // the door frame. e.NewAssembly hands the result back to the view that raised the
                // paste.
                newAssembly.UpdateModel();
                e.NewAssembly = newAssembly;
                DoorFrame.AddAssembly(newAssembly);
                // PartsByPartNumber is only set by RefreshParts, so the part-details step is
                // skipped until the first refresh has run.
                if(PartsByPartNumber != null)
                    DoorFrame.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
                
                // Reloads the part lookups from the data cache after the assembly has been added.
                await RefreshParts();

                QuickToaster.ShowSuccess("Pasted:\r\n" + newAssembly.Name);
                // Clearing the clipboard also resets CopyExists through the CopiedAssembly setter,
                // so each copy can be pasted once.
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

        private string _title = "Edit Door Frame";

        /// <summary>
        /// Option lists for the editor's pickers. They are filled once in the constructor from enum
        /// values and never replaced, so bindings can hold on to them.
        /// </summary>
        public ObservableCollection<EnumItem> Hands { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> Swings { get; } = new ObservableCollection<EnumItem>();
        public IEnumerable<GlassPosition> GlassPositions { get; } = GlassPosition.GetPositions();
        public ObservableCollection<EnumItem> Pivots { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> PanicTypes { get; } = new ObservableCollection<EnumItem>();

        /// <summary>
        /// FrameTypes is filled by RepopulateFrameTypes, which clears it before refilling.
        /// </summary>
        public ObservableCollection<EnumItem> FrameTypes { get; } = new ObservableCollection<EnumItem>();

        public ObservableCollection<EnumItem> ClosureTypes { get; } = new ObservableCollection<EnumItem>();

        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IMapper _mapper;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IMessageDialog _messageDialog;
        private readonly IEditorPermissionContext _editorPermissionContext;
        /// <summary>
        /// The error context is optional. Every use goes through ?., so without one the scope
        /// tagging on entry and exit is simply skipped.
        /// </summary>
        private readonly IErrorContext? _errorContext;

        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// The job entrance whose door frame is being edited. It is set only in Job scope during
        /// navigation, and SaveAction replaces it with a clone when it forks a shared entrance.
        /// </summary>
        private Entrance _parentEntrance;

        /// <summary>
        /// Stores the injected services and fills the option lists. The permission subscription is
        /// made here, once per instance, while the part-saved subscription follows navigation
        /// instead.
        /// </summary>
        public EditDoorFrameViewModel(IAppService appService, IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient, IErrorLogger errorLogger, IMapper mapper, IJobOperationsService jobOperationsService,
            IDataCacheClient dataCacheClient, IMessageDialog messageDialog,
            IEditorPermissionContext editorPermissionContext, IUserSettingsService userSettingsService,
            IErrorContext? errorContext = null) : base(localUserSettingsService, eventAggregator)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _mapper = mapper;
            _jobOperationsService = jobOperationsService;
            _dataCacheClient = dataCacheClient;
            _messageDialog = messageDialog;
            _editorPermissionContext = editorPermissionContext;
            _userSettingsService = userSettingsService;
            _errorContext = errorContext;

            // Subscribe to rules-based permission changes so the Save button enabled/disabled
            // state stays in sync with the active job without view code-behind handlers.
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;

            // Only values at or below Hand.Other are offered; any member with a larger numeric
            // value is left out. The same cutoff limits Swings to Both and Pivots to
            // ContinuousGear.
            foreach (var value in EnumExtensions.ToList(typeof(Hand)).Where(v => (Hand)v.Value <= Hand.Other))
            {
                Hands.Add(value);
            }
            foreach (var value in EnumExtensions.ToList(typeof(Swing)).Where(v => (Swing)v.Value <= Swing.Both))
            {
                Swings.Add(value);
            }
            foreach (var value in EnumExtensions.ToList(typeof(Pivot)).Where(v => (Pivot)v.Value <= Pivot.ContinuousGear))
            {
                Pivots.Add(value);
            }
            // ClosureType and PanicType are listed in full, with no cutoff.
            foreach (var value in EnumExtensions.ToList(typeof(ClosureType)))
            {
                ClosureTypes.Add(value);
            }
            foreach (var value in EnumExtensions.ToList(typeof(PanicType)))
            {
                PanicTypes.Add(value);
            }
            RepopulateFrameTypes();
        }

        #region IEditorView implementation
        /// <summary>
        /// Scope and Mode come from the navigation request. Mode may later switch from Edit to
        /// Create for predefined systems, and both steer every branch of SaveAction.
        /// </summary>
        public ObjectScope Scope { get; set; }
        public ModificationMode Mode { get; set; }

        // The Save button must be disabled when the current target scope is read-only for
        // this user — otherwise we'd surface a confusing modal at click-time telling them
        // they can't do something they thought they could. Catalog scope reflects the
        // parent vendor's CatalogAdministration permission; Job scope reflects the active
        // job's Edit permission (falls back to full access in org-only mode).
        public bool CanSaveCurrentScope
        {
            get
            {
                // Any scope other than Catalog or Job counts as saveable. Scope has no change
                // notification, so after Scope changes, callers re-raise this property and its two
                // siblings by hand, as _OnNavigatedTo does.
                return Scope switch
                {
                    ObjectScope.Catalog => _editorPermissionContext.CanEditCatalog,
                    ObjectScope.Job => _editorPermissionContext.CanEditActiveJob,
                    _ => true,
                };
            }
        }

        public string? SaveDisabledReason
        {
            get
            {
                // Returns null whenever saving is allowed, which is what HasSaveDisabledReason
                // tests. The Catalog and Job messages match the two checks in CanSaveCurrentScope
                // one for one.
                return Scope switch
                {
                    ObjectScope.Catalog when !_editorPermissionContext.CanEditCatalog
                        => "You don't have permission to edit the catalog.",
                    ObjectScope.Job when !_editorPermissionContext.CanEditActiveJob
                        => "You don't have permission to edit this job.",
                    _ => null,
                };
            }
        }

        public bool HasSaveDisabledReason => SaveDisabledReason != null;

        /// <summary>
        /// These three properties read the permission context directly and never notify on their
        /// own, so this handler re-raises all of them plus the save command's CanExecute when the
        /// active job changes. _saveCommand may still be null if nothing has read SaveCommand yet.
        /// </summary>
        private void OnActiveJobPermissionChanged(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanSaveCurrentScope));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            _saveCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Toaster carries the assembly and accessory errors from SaveAction. QuickToaster carries
        /// copy and paste confirmations and field and assembly errors.
        /// </summary>
        public Notifier Toaster { get; set; }
        /// <summary>
        /// Used for operations that can be repeated quickly
        /// </summary>
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Indicates if this DoorFrame is from a CALVOBEX predefined system.
        /// </summary>
        public bool IsPredefinedSystem { get; private set; }

        /// <summary>
        /// If this is opened from a Job Elevation, (instead of the Catalog) this will not be null.
        /// We need to know which entrance/elevation is referencing this door frame so we can do
        /// an ID lookup to is std values.
        /// </summary>
        public EntranceCommand? JobCommand { get; private set; }

        /// <summary>
        /// SaveCommand observes IsBusy, so raising it during loading, copying, pasting and saving
        /// also disables Save.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }

        /// <summary>
        /// Replaced once per navigation with a view model over a deep copy of the model.
        /// SaveCommand observes it, so Save can enable once it is set.
        /// </summary>
        private DoorFrameViewModel? _doorFrame;
        public DoorFrameViewModel? DoorFrame
        {
            get { return _doorFrame; }
            set { SetProperty(ref _doorFrame, value); }
        }

        private ObservableCollection<PartListLookupItem> _partsList;
        public ObservableCollection<PartListLookupItem> PartsList
        {
            get { return _partsList; }
            set { SetProperty(ref _partsList, value); }
        }

        /// <summary>
        /// Parts, PartsList, CountParts and LinealParts are all rebuilt together by RefreshParts
        /// from a single fetch. ExecuteCreateNewPartCommand appends to them in place instead.
        /// </summary>
        private ObservableCollection<Part> _parts = new ObservableCollection<Part>();
        public ObservableCollection<Part> Parts
        {
            get { return _parts; }
            set { SetProperty(ref _parts, value); }
        }
        /// <summary>
        /// Lookup by part number that is passed to the assembly part-detail updates. It stays null
        /// until the first RefreshParts.
        /// </summary>
        private Dictionary<string, Part> PartsByPartNumber { get; set; }

        /// <summary>
        /// The last assembly that reported focus, set by AssemblyGotFocusCommand.
        /// </summary>
        private DoorFrameAssemblyViewModel? _lastFocusedAssembly;
        public DoorFrameAssemblyViewModel? LastFocusedAssembly
        {
            get { return _lastFocusedAssembly; }
            set
            {
                SetProperty(ref _lastFocusedAssembly, value);
                // Re-queries CreateNewPartCommand; its CanCreateNewPart returns true in every
                // case.
                CreateNewPartCommand.RaiseCanExecuteChanged();
            }
        }


        private ObservableCollection<Part> _countParts = new ObservableCollection<Part>();
        public ObservableCollection<Part> CountParts
        {
            get { return _countParts; }
            set { SetProperty(ref _countParts, value); }
        }

        private ObservableCollection<Part> _linealParts = new ObservableCollection<Part>();
        public ObservableCollection<Part> LinealParts
        {
            get { return _linealParts; }
            set { SetProperty(ref _linealParts, value); }
        }

        private Vendor? _vendor;
        public Vendor? Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand
        {
            get
            {
                // The execute lambda awaits SaveAction, which catches its own exceptions.
                // ObservesProperty re-queries CanSave whenever DoorFrame or IsBusy changes.
                // Permission and HasErrors changes are pushed in separately by
                // OnActiveJobPermissionChanged and DoorFrame_PropertyChanged.
                return _saveCommand ?? (_saveCommand = new DelegateCommand(async () => await SaveAction(),
                           CanSave)
                       .ObservesProperty(() => DoorFrame)
                       .ObservesProperty(() => IsBusy));
            }
        }

        private bool CanSave()
        {
            // Save needs a loaded door frame, no operation in progress, and write permission for
            // the current scope. All three must hold.
            return DoorFrame != null && !IsBusy && CanSaveCurrentScope;
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelAction)); }
        }

        private ICommand _openLinkCommand;
        public ICommand OpenLinkCommand
        {
            get { return _openLinkCommand ?? (_openLinkCommand = new DelegateCommand(OpenLinkAction)); }
        }

        private DelegateCommand<AddingNewPartEventArgs> _createNewPartCommand;
        public DelegateCommand<AddingNewPartEventArgs> CreateNewPartCommand
        {
            get
            {
                return _createNewPartCommand ?? (_createNewPartCommand = new DelegateCommand<AddingNewPartEventArgs>(
                           ExecuteCreateNewPartCommand,
                           CanCreateNewPart));
            }
        }

        private DelegateCommand<AssemblyDeletedEventArgs> _assemblyDeletedCommand;
        public DelegateCommand<AssemblyDeletedEventArgs> AssemblyDeletedCommand
        {
            get { return _assemblyDeletedCommand ?? (_assemblyDeletedCommand = new DelegateCommand<AssemblyDeletedEventArgs>(AssemblyDeleted)); }
        }

        private DelegateCommand<AssemblyClickedEventArgs> _editAssemblyCommand;
        public DelegateCommand<AssemblyClickedEventArgs> EditAssemblyCommand
        {
            get { return _editAssemblyCommand ?? (_editAssemblyCommand = new DelegateCommand<AssemblyClickedEventArgs>(EditAssembly)); }
        }

        private DelegateCommand<AddingNewAssemblyEventArgs> _addingAssemblyCommand;
        public DelegateCommand<AddingNewAssemblyEventArgs> AddingNewAssemblyCommand
        {
            get { return _addingAssemblyCommand ?? (_addingAssemblyCommand = new DelegateCommand<AddingNewAssemblyEventArgs>(AddAssembly)); }
        }

        private DelegateCommand<string> _addNewTransomStopAssemblyCommand;
        public DelegateCommand<string> AddNewTransomStopAssemblyCommand
        {
            get { return _addNewTransomStopAssemblyCommand ?? (_addNewTransomStopAssemblyCommand = new DelegateCommand<string>(AddNewTransomStopAssembly)); }
        }

        private DelegateCommand<DoorFrameAssemblyViewModel> _assemblyGotFocusCommand;
        public DelegateCommand<DoorFrameAssemblyViewModel> AssemblyGotFocusCommand
        {
            get { return _assemblyGotFocusCommand ?? (_assemblyGotFocusCommand = new DelegateCommand<DoorFrameAssemblyViewModel>(ExecuteAssemblyGotFocusCommand)); }
        }

        /// <summary>
        /// IRegionManagerAware implementation
        /// </summary>
        public IRegionManager RegionManager { get; set; }
        /// <summary>
        /// IWindowManagerAware implementation
        /// </summary>
        public IWindowManager WindowManager { get; set; }
        #endregion

        #region Command Implementation

        /// <summary>
        /// Runs in a fixed order before any write: the user-copy prompt, door frame validation,
        /// removal of part rows that have no Part, part and accessory validation, per-assembly
        /// validation with UpdateModel, then model-level DataAnnotations validation. Any failed
        /// check shows a message and returns without saving, and finally resets IsBusy on every
        /// path.
        /// </summary>
        public async Task SaveAction()
        {

            BusyMessage = "Saving...";
            IsBusy = true;

            try
            {
                if (DoorFrame == null) throw new NullReferenceException($"DoorFrame is null. Cannot execute {nameof(SaveAction)}().");

                // Create mode with a predefined system means a user copy is being made from the
                // shared catalog. Declining the prompt returns without saving.
                if (Mode == ModificationMode.Create)
                {
                    if (IsPredefinedSystem)
                    {
                        if (!_messageDialog.Prompt("This system came from the CALVOBEX Catalog. This will be saved as a separate copy to your catalog. Both will be available in the full list. Continue?", "Save User Copy?"))
                        {
                            return;
                        }
                    }
                }

                // Only the first error is shown. If two fields fail, the toast names just one of
                // them, and the user sees the next one after saving again.
                if (!DoorFrame.Validate())
                {
                    var error = DoorFrame.GetAllErrors().First();
                    QuickToaster.ShowError($"Field '{error.PropertyName}' is invalid: {error.ErrorMessage}");
                    return;
                }

                

                // invalid profiles can sometimes lead to null refs getting through before validation catches it
                // (for example, if the user starts to enter a profile code, but doesn't pick from the list)
                // this is to make sure it doesn't cause a crash
                foreach (var assembly in DoorFrame.Assemblies)
                {
                    // Iterating a ToList snapshot lets rows be removed from AssemblyParts without
                    // changing the collection being enumerated, which would throw.
                    var copyAssemblyParts = assembly.AssemblyParts.ToList();
                    foreach (var part in copyAssemblyParts)
                    {
                        if (part.Part == null)
                        {
                            assembly.AssemblyParts.Remove(part);
                        }
                    }
                }


                // Every part row of every assembly must validate. All stops at the first failure,
                // so rows after it are not validated in this pass.
                if (!DoorFrame.Assemblies.All(a => a.AssemblyParts.All(ap => ap.Validate())))
                {
                    Toaster.ShowError($"One or more assemblies contains errors.");
                    return;
                }

                // Accessory rows with no Part are skipped here rather than removed, unlike the
                // assembly part rows above.
                if (!DoorFrame.AccessoryLists.All(al => al.AccessoryParts.Where(ap => ap.Part != null).All(ap => ap.Validate())))
                {
                    Toaster.ShowError($"One or more accessories contains errors.");
                    return;
                }

                // Validation and UpdateModel alternate, so assemblies before a failing one have
                // already pushed their state into their models when the method returns.
                foreach (var assembly in DoorFrame.Assemblies)
                {
                    if (!assembly.Validate())
                    {
                        QuickToaster?.ShowError($"The Assembly {assembly.Name} has an error and must be resolved before saving.");
                        return;
                    }
                    assembly.UpdateModel();
                }

                // UpdateModel copies the door frame view model into its model.
                // Validator.ValidateObject then checks that model and throws ValidationException,
                // which the catch below shows in a dialog. With this overload, property checks are
                // limited to Required attributes, plus type-level attributes and
                // IValidatableObject.
                DoorFrame.UpdateModel();
                var validationContext = new ValidationContext(DoorFrame.Model);
                Validator.ValidateObject(DoorFrame.Model, validationContext);

                DoorFrame doorFrameModel = DoorFrame.Model;
                // DateTime.Now stamps local time, not UTC.
                doorFrameModel.LastModified = DateTime.Now;

                if (Scope == ObjectScope.Job)
                {
                    var job = _appService.Job;
                    var jobDataCache = _appService.JobDataCache;

                    // Both are needed: the data cache to find elevations that use this entrance,
                    // and the job to update its entrances and mark elevations dirty.
                    if (job == null || jobDataCache == null)
                        throw new InvalidOperationException(
                            "Cannot save. The current job and/or job data cache is null.");

                    // _parentEntrance comes from a FirstOrDefault lookup during navigation and
                    // stays null if no entrance matches request.EntranceId.
                    if (_parentEntrance == null)
                        throw new NullReferenceException(
                            $"{nameof(_parentEntrance)} was unexpectedly null. Was {nameof(OnNavigatedTo)}() called?");

                    // Only Edit mode is supported in Job scope. Create ends in
                    // NotSupportedException, which the general catch logs.
                    if (Mode == ModificationMode.Edit)
                    {
                        // Elevations in the data cache whose metadata lists this entrance. A null
                        // Metadata yields null, which is not equal to true, so that elevation is
                        // left out.
                        var affectedElevations = jobDataCache.Elevations
                            .Where(e => e.Value.Metadata
                                            ?.Entrances.Any(c => c.Id == _parentEntrance.Id) == true)
                            .Select(k => k.Value.Model)
                            .ToList();

                        // Counts references, not elevations: an elevation that uses this entrance
                        // twice adds 2. Sum over nullable ints skips nulls, so per-elevation
                        // counts of 1, null and 2 give 3.
                        var totalImpactedCommands = jobDataCache.Elevations.Sum(e => e.Value.Metadata
                            ?.Entrances.Where(c => c.Id == _parentEntrance.Id).Count());

                        // A single reference means nothing else shares this door frame, so the
                        // change is applied in place without asking.
                        if (totalImpactedCommands > 1)
                        {
                            // OptionTwo forks a separate copy and Cancel abandons the save. Any
                            // other choice falls through and updates the shared entrance in place.
                            var choice = ConfirmElevationsImpactedModal(affectedElevations, _parentEntrance);

                            if(choice == ModalReturn.OptionTwo)
                            {
                                //Make a copy, switch that model to editing this EntranceCommand, update elevation...

                                var activeIntermediateElevation = _appService.ActiveElevation ?? throw new NullReferenceException($"activeElevation was unexpectedly null while editing a job door frame.");

                                // The clone gets fresh Ids for itself, its door frame and any door
                                // leaves. DoorFrameId and the leaf Id fields are kept in step, so
                                // it shares no identity with the original entrance.
                                var newEntranceCommandClone = _parentEntrance.DeepCopy();
                                newEntranceCommandClone.DoorFrame = doorFrameModel.DeepCopy();

                                newEntranceCommandClone.Id = ObjectId.GenerateNewId().ToString();

                                newEntranceCommandClone.DoorFrame.Id = ObjectId.GenerateNewId().ToString();

                                newEntranceCommandClone.DoorFrameId = newEntranceCommandClone.DoorFrame.Id;
                                if (newEntranceCommandClone.DoorLeaf1 != null)
                                {
                                    newEntranceCommandClone.DoorLeaf1.Id = ObjectId.GenerateNewId().ToString();
                                    newEntranceCommandClone.DoorLeaf1Id = newEntranceCommandClone.DoorLeaf1.Id;
                                }

                                if (newEntranceCommandClone.DoorLeaf2 != null)
                                {
                                    newEntranceCommandClone.DoorLeaf2.Id = ObjectId.GenerateNewId().ToString();
                                    newEntranceCommandClone.DoorLeaf2Id = newEntranceCommandClone.DoorLeaf2.Id;
                                }

                                // Repointing JobCommand's EntranceId at the clone moves that one
                                // command to the new entrance. Other commands still reference the
                                // original.
                                if (JobCommand != null)
                                    JobCommand.EntranceId = newEntranceCommandClone.Id;

                                // Appends " - copy" when an entrance with the original's
                                // description already exists, so the fork can be told apart in
                                // lists.
                                if (job.Entrances.FirstOrDefault(e => e.Description == _parentEntrance.Description) != null)
                                    newEntranceCommandClone.Description += " - copy";

                                //Reattach the editing command reference to the new copy so SaveAction acts on the clone
                                _parentEntrance = newEntranceCommandClone;
                                // From here on, doorFrameModel and _parentEntrance refer to the
                                // clone, so the in-place update below writes to the new entrance
                                // rather than the shared one.
                                doorFrameModel = newEntranceCommandClone.DoorFrame;

                                // The clone is added before the active elevation is reprocessed
                                // and the job is patched through the API, so both steps see the
                                // new entrance.
                                job.Entrances.Add(newEntranceCommandClone);

                                activeIntermediateElevation.UpdateModel();
                                await _appService.ProcessActiveElevation();
                                await _apiClient.JobPatchClient.UpdateJob(job);
                            }
                            else if (choice == ModalReturn.Cancel)
                            {
                                return;
                            }
                        }

                        // Runs on every Edit save in Job scope, whether or not the entrance was
                        // forked.
                        await _jobOperationsService.EnsureDoorFramePartsAreInJob(jobDataCache, doorFrameModel);

                        // First throws if the entrance is missing from job.Entrances. After a fork
                        // it finds the clone that was just added.
                        var commandToUpdate = job.Entrances.First(e => e.Id == _parentEntrance.Id);

                        // Hands the saved model to the job entrance by replacing its DoorFrame
                        // reference.
                        commandToUpdate.DoorFrame = doorFrameModel;

                        // Elevations are matched through their EntranceCommands' EntranceId, and
                        // each match is flagged IsDirty.
                        var affectedElevationsByName = job.Elevations.Where(e =>
                            e.Commands.OfType<EntranceCommand>().Any(c => c.EntranceId == _parentEntrance.Id));

                        foreach (var cmd in affectedElevationsByName)
                        {
                            cmd.IsDirty = true;
                        }
                    }
                    else
                    {
                        throw new NotSupportedException($"{Mode} mode is not supported when saving a job door frame.");
                    }
                }
                else if (Scope == ObjectScope.Catalog)
                {
                    // Create maps the model to a CreateDoorFrameRequest and replaces
                    // doorFrameModel with the door frame the API returns, so GoBack receives that
                    // result. Edit sends the model as it is.
                    if (Mode == ModificationMode.Create)
                    {
                        var request = _mapper.Map<CreateDoorFrameRequest>(doorFrameModel);

                        doorFrameModel = await _apiClient.DoorFrames.CreateAsync(request);
                    }
                    else
                    {
                        await _apiClient.DoorFrames.UpdateAsync(doorFrameModel);
                    }
                }

                // Reached only after every write has finished. A scope that is neither Catalog nor
                // Job writes nothing but still navigates back.
                GoBack(doorFrameModel);
            }
            catch (ValidationException ex)
            {
                // A ValidationException from ValidateObject shows its message and leaves the
                // editor open. Any other exception goes to the error logger.
                _messageDialog.ShowMessage(ex.GetBaseException().Message);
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

        // creating the modal frame with two options
        private ModalReturn ConfirmElevationsImpactedModal(List<Elevation> elevationsReferencingEntrance, Entrance parentEntrance)
        {
            // Counts EntranceCommand references to the entrance across the elevation models. This
            // source differs from the metadata-based count in SaveAction.
            var impactedAssemblyCount = 0;
            foreach (var elevation in elevationsReferencingEntrance)
            {
                impactedAssemblyCount += elevation.Commands.OfType<EntranceCommand>().Count(c => c.EntranceId == parentEntrance.Id);
            }

            // build a compact "name (code), name (code) and N more" list and reuse it for both message and detail
            const int maxListed = 5;
            // With 8 affected elevations, the first 5 are listed and overflow is 3. With 4,
            // Math.Max clamps the negative difference to 0.
            var overflow = Math.Max(0, elevationsReferencingEntrance.Count - maxListed);
            var elevationList = SharedSystemChangeImpact.JoinElevationIdentities(
                elevationsReferencingEntrance.Take(maxListed)
                    .Select(e => (e.Code, e.Name)),
                overflow);

            // The active elevation's code and name are passed separately and are null when there
            // is none.
            var activeElevation = _appService?.ActiveElevation;
            // Send to the impactSharedElevation modal and return user selection
            return _messageDialog.PromptModal(
                SharedSystemChangeImpact.ForEntranceSystem(
                    impactedAssemblyCount,
                    elevationList,
                    activeElevation?.Code,
                    activeElevation?.Name));
        }

        /// <summary>
        /// Returns the saved model, or null on cancel or a failed load, to whatever opened this
        /// view through WindowManager. Throws if WindowManager was never assigned.
        /// </summary>
        private void GoBack(DoorFrame doorFrameModel)
        {
            if (WindowManager == null)
                throw new InvalidOperationException(nameof(WindowManager));

            WindowManager.GoBack(doorFrameModel);
        }

        private void CancelAction()
        {
            // Null tells the opener that nothing was saved.
            GoBack(null);
        }

        /// <summary>
        /// Only absolute URIs pass TryCreate. A relative or malformed link and a failed shell
        /// launch both show the same warning.
        /// </summary>
        private void OpenLinkAction()
        {
            try
            {
                if (DoorFrame == null) throw new NullReferenceException($"DoorFrame is null. Cannot execute {nameof(OpenLinkAction)}().");

                if (Uri.TryCreate(DoorFrame.Link, UriKind.Absolute, out Uri link))
                {
                    try
                    {
                        // UseShellExecute hands the URI to the operating system to open with its
                        // registered handler, instead of treating it as an executable path.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = link.AbsoluteUri,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception)
                    {
                        OpenHyperlinkFailed();
                    }
                }
                else
                    OpenHyperlinkFailed();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private void OpenHyperlinkFailed()
        {
            _messageDialog.ShowMessage("Provided link has an incorrect format.", "Warning!");
        }

        private bool CanCreateNewPart(AddingNewPartEventArgs e)
        {
            // Always enabled, whatever the argument.
            return true;
        }

        /// <summary>
        /// Opens AddPartView as a dialog in Create mode for this vendor. A returned part is
        /// appended to PartsList, Parts and either LinealParts or CountParts by its Handling,
        /// instead of reloading through RefreshParts; PartsByPartNumber is not touched here.
        /// </summary>
        private void ExecuteCreateNewPartCommand(AddingNewPartEventArgs e)
        {
            try
            {
                var vendorId = GuardValidVendorId();

                var liteList = PartsList;

                // PartsList is checked before the dialog opens so a saved part has a list to go
                // into.
                if (liteList == null)
                    throw new NullReferenceException(
                        $"The property '{nameof(PartsList)}' was not set in {nameof(EditDoorFrameView)}. Unable to open AddPartView.");

                var parameters = new NavigationParameters();
                parameters.Add("request", new PartDetailsNavigationRequest(vendorId, ModificationMode.Create, null, true));
                var savedPart = (Part)ShowDialog("AddPartView", parameters);
                if (savedPart != null)
                {
                    var plitem = new PartListLookupItem(savedPart);
                    liteList.Add(plitem);
                    this.Parts.Add(savedPart);

                    if (savedPart.Handling == PartHandling.Measure)
                    {
                        LinealParts.Add(savedPart);
                    }

                    if (savedPart.Handling == PartHandling.Count)
                    {
                        CountParts.Add(savedPart);
                    }

                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Blocks until the dialog closes and returns whatever WindowManager.ShowDialog returns.
        /// Callers cast the result and treat null as nothing saved.
        /// </summary>
        private object ShowDialog(string viewName, NavigationParameters parameters)
        {
            if (WindowManager == null)
                throw new InvalidOperationException(
                    $"Cannot open view '{viewName}'. The {nameof(WindowManager)} is not set.");

            var result = WindowManager.ShowDialog(viewName, parameters);
            return result;
        }

        /// <summary>
        /// Returns the Id of the current <see cref="Vendor"/>.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NullReferenceException"></exception>
        /// <exception cref="Exception"></exception>
        private string GuardValidVendorId()
        {
            // Throws rather than returning null, so callers can pass the Id straight into requests
            // and cache lookups.
            var vendor = Vendor;
            if (vendor == null)
                throw new NullReferenceException(
                    $"The property '{nameof(Vendor)}' was not set in {nameof(EditDoorFrameView)}. Unable to open AddPartView.");

            var vendorId = vendor.Id;
            if (vendorId == null)
                throw new Exception(
                    $"The {nameof(Vendor)} object in {nameof(EditDoorFrameView)} unexpected had an null {nameof(vendor.Id)}.");
            return vendorId;
        }

        /// <summary>
        /// Removes the view model from DoorFrame.Assemblies only. No parts refresh follows.
        /// </summary>
        private void AssemblyDeleted(AssemblyDeletedEventArgs e)
        {
            try
            {
                if (DoorFrame == null) throw new NullReferenceException($"DoorFrame is null. Cannot execute AssemblyDeleted().");
                DoorFrame.Assemblies.Remove((DoorFrameAssemblyViewModel)e.Assembly);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Opens the assembly detail dialog in Edit mode with the current Parts. A non-null result
        /// replaces the original through ReplaceAssembly. The parts refresh and part-detail update
        /// run whether or not the dialog returned an assembly.
        /// </summary>
        private async void EditAssembly(AssemblyClickedEventArgs e)
        {
            try
            {
                if (DoorFrame == null) throw new NullReferenceException($"DoorFrame is null. Cannot execute AssemblyDeleted().");
                if (PartsList == null) throw new NullReferenceException($"PartsList is null. Cannot execute AssemblyDeleted().");

                var vendorId = GuardValidVendorId();

                var assembly = (DoorFrameAssemblyViewModel)e.Assembly;
                var request = new DoorFrameAssemblyDetailNavigationRequest(vendorId, assembly, Parts.ToList(),
                    DoorFrame.Model, ModificationMode.Edit);
                var parameters = new NavigationParameters();
                parameters.Add("request", request);
                var savedAssembly =
                    (DoorFrameAssemblyViewModel)ShowDialog("DoorFrameAssemblyDetailView", parameters);
                if (savedAssembly != null)
                {
                    // ReplaceAssembly receives the lookup from before the refresh. The
                    // UpdatePartDetailsOfAssemblyParts call below reapplies details from the
                    // refreshed one.
                    DoorFrame.ReplaceAssembly(assembly, savedAssembly, PartsByPartNumber);
                }

                await RefreshParts();
                DoorFrame.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Setting e.Cancel stops the list control from adding an item of its own.
        /// OpenAssemblyEditView has already added any returned assembly to DoorFrame, and only then
        /// is it added to the control's ItemsSource.
        /// </summary>
        private async void AddAssembly(AddingNewAssemblyEventArgs e)
        {
            try
            {
                if (DoorFrame == null) throw new NullReferenceException($"DoorFrame is null. Cannot execute {nameof(AddAssembly)}().");
                // The explicit cast throws InvalidCastException for a source of another type. A
                // null source passes the cast and is caught by the next check.
                var asmQuickView = (AssemblyListQuickView)e.Source;
                if (asmQuickView == null) throw new Exception($"The source of the event 'AddingNewAssemblyEvent' was unexpectedly null.");
                if (asmQuickView.ItemsSource == null) throw new InvalidOperationException($"The ItemsSource of the AssemblyListQuickView is not set.");

                e.Cancel = true;

                var assemblyToAdd = await OpenAssemblyEditView(CreateDoorFrameAssembly(e.AssemblyType, DoorFrame));

                if (assemblyToAdd != null && asmQuickView.ItemsSource != null)
                {
                    asmQuickView.ItemsSource.Add(assemblyToAdd);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// side is compared with Side enum names, and the new assembly's Id goes into the matching
        /// TransomStopId property; "TransomLeft", for example, sets TransomStopIdLeft. An unmatched
        /// string still adds the component but sets no Id.
        /// </summary>
        private async void AddNewTransomStopAssembly(string side)
        {
            try
            {
                if (DoorFrame == null) throw new NullReferenceException($"DoorFrame is null. Cannot execute {nameof(AddNewTransomStopAssembly)}().");
                var assemblyToAdd = await OpenAssemblyEditView(CreateDoorFrameAssembly(AssemblyType.TransomStop, DoorFrame));

                if (assemblyToAdd == null) return;

                // At runtime the transom stop assembly must be a
                // DoorFrameComponentWithProfileViewModel, or the cast throws and the catch logs
                // it. OpenAssemblyEditView has already added it to the assemblies.
                DoorFrame.TransomStopComponents.Add((DoorFrameComponentWithProfileViewModel)(object)assemblyToAdd);
                if (side == Side.TransomLeft.ToString())
                {
                    DoorFrame.TransomStopIdLeft = assemblyToAdd.Id;
                }
                else if (side == Side.TransomRight.ToString())
                {
                    DoorFrame.TransomStopIdRight = assemblyToAdd.Id;
                }
                else if (side == Side.Header.ToString())
                {
                    DoorFrame.TransomStopIdTop = assemblyToAdd.Id;
                }
                else if (side == Side.Threshold.ToString())
                {
                    DoorFrame.TransomStopIdBottom = assemblyToAdd.Id;
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// Requires Vendor for its metric setting. Each assembly that supports a profile, except a
        /// TransomStop, starts with the door frame's DefaultProfile.
        /// </summary>
        private DoorFrameAssemblyViewModel CreateDoorFrameAssembly(AssemblyType assemblyType, DoorFrameViewModel doorFrame)
        {
            if (Vendor == null)
                throw new InvalidOperationException($"{nameof(Vendor)} not set. Set it before calling this function.");

            var newAssembly = (DoorFrameAssemblyViewModel)AssemblyViewModelFactory.CreateForDoorFrameSystem(AssemblyFactory.Create(assemblyType), Vendor.IsMetric, Parts);
            if (newAssembly is DoorFrameComponentWithProfileViewModel compWithProfile
                && assemblyType != AssemblyType.TransomStop)
            {
                compWithProfile.Profile = doorFrame.DefaultProfile;
            }

            return newAssembly;
        }

        /// <summary>
        /// RefreshParts runs before the null check, so the lookups are reloaded even when the
        /// dialog is cancelled. A returned assembly is added to DoorFrame and gets its part details
        /// from the refreshed PartsByPartNumber.
        /// </summary>
        private async Task<DoorFrameAssemblyViewModel?> OpenAssemblyEditView(DoorFrameAssemblyViewModel assembly)
        {
            if (DoorFrame == null)
                throw new NullReferenceException($"DoorFrame is null. Cannot execute {nameof(OpenAssemblyEditView)}().");

            // Checked up front because RefreshParts needs DatasetId once the dialog closes.
            if (_appService.DatasetId == null)
                throw new NullReferenceException(
                    $"DatasetId is null. Cannot execute {nameof(OpenAssemblyEditView)}().");

            var request = new DoorFrameAssemblyDetailNavigationRequest(GuardValidVendorId(), assembly, Parts.ToList(),
                DoorFrame.Model, ModificationMode.Create);
            var parameters = new NavigationParameters();
            parameters.Add("request", request);

            var result = (DoorFrameAssemblyViewModel)ShowDialog("DoorFrameAssemblyDetailView", parameters);
            await RefreshParts();
            if (result == null)
                return null;

            DoorFrame.AddAssembly(result);
            DoorFrame.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
            return result;
        }

        private void ExecuteAssemblyGotFocusCommand(DoorFrameAssemblyViewModel avm)
        {
            // Feeds LastFocusedAssembly, whose setter re-queries CreateNewPartCommand.
            LastFocusedAssembly = avm;
        }
        #endregion


        /// <summary>
        /// Endpoint for taking in a vendor ID. Using as many cached values and data from the API as possible, we'll build
        /// the information we need to display EditDoorFrameView.
        /// </summary>
        /// <param name="navigationContext"></param>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The subscription is made on every navigation in and removed in OnNavigatedFrom.
            // ThreadOption.UIThread delivers OnCatalogPartSaved on the UI thread, where the bound
            // collections are changed. _OnNavigatedTo catches its own exceptions, so awaiting it
            // from async void is contained.
            _eventAggregator
                .GetEvent<PartSavedEvent>()
                .Subscribe(OnCatalogPartSaved, ThreadOption.UIThread);

            await _OnNavigatedTo(navigationContext);
        }

        /// <summary>
        /// Load order matters: the vendor is fetched first because the parts refresh,
        /// GuardValidVendorId and new door frames all need it. Mode, Scope and _parentEntrance are
        /// set before the model is chosen, and parts are refreshed before DoorFrameViewModel is
        /// built so it receives them. Any failure is logged and closes the view with a null result.
        /// </summary>
        public async Task _OnNavigatedTo(NavigationContext navigationContext)
        {
            BusyMessage = "Loading...";
            IsBusy = true;

            try
            {
                var job = _appService.Job;

                // The request is read from the "request" key. A missing or differently typed entry
                // ends in the catch and navigates back.
                var request = (EditDoorFrameNavigationRequest)navigationContext.Parameters["request"];

                var vendorId = request.VendorId;

                Vendor = await _apiClient.Vendors.GetByIdAsync(vendorId);

                Mode = request.Mode;
                Scope = request.TargetScope;
                IsPredefinedSystem = request.IsPredefined ?? false;

                JobCommand = request.JobCommand;
                PublishInitialChangeLogTarget(request);

                // Tags the error context with identifying values. DoorFrame and _parentEntrance
                // haven't been set by this load yet, so their descriptions usually fall back to
                // "(none)".
                _errorContext?.SetScope(this, "EditDoorFrame", new Dictionary<string, object?>
                {
                    ["DoorFrame.Mode"] = Mode.ToString(),
                    ["DoorFrame.Scope"] = Scope.ToString(),
                    ["DoorFrame.VendorId"] = request.VendorId,
                    ["DoorFrame.VendorName"] = Vendor.Name ?? "(none)",
                    ["DoorFrame.DoorFrameId"] = request.DoorFrameId ?? "(new)",
                    ["DoorFrame.DoorFrameDescription"] = DoorFrame?.Description ?? "(none)",
                    ["DoorFrame.EntranceId"] = request.EntranceId ?? "(none)",
                    ["DoorFrame.EntranceDescription"] = _parentEntrance?.Description ?? "(none)",
                });

                // Scope-dependent: re-evaluate read-only/disabled state for the Job-vs-Catalog case
                RaisePropertyChanged(nameof(CanSaveCurrentScope));
                RaisePropertyChanged(nameof(SaveDisabledReason));
                RaisePropertyChanged(nameof(HasSaveDisabledReason));
                _saveCommand?.RaiseCanExecuteChanged();

                // After this switch, SaveAction treats the save as Create and shows its user-copy
                // prompt before saving.
                if (Mode == ModificationMode.Edit && IsPredefinedSystem)
                {
                    //we are about to make a copy and save to the catalog
                    Mode = ModificationMode.Create;
                }

                if (Scope == ObjectScope.Job)
                {
                    // Job scope needs an open job to look up the entrance.
                    if (job == null)
                        throw new InvalidOperationException(
                            $"Cannot open this view in {nameof(ObjectScope.Job)} scope without first opening a job.");
                    // Left null when no entrance matches. SaveAction then throws before writing
                    // anything.
                    _parentEntrance = job.Entrances.FirstOrDefault(e => e.Id == request.EntranceId);
                }
                // Parts must be loaded before the DoorFrameViewModel below is built, because it
                // receives Parts.
                await RefreshParts();

                DoorFrame? doorFrameModel = null;

                if (Mode == ModificationMode.Create)
                {
                    // In Create mode, a DoorFrameId means copy that door frame. Without one, a
                    // blank frame is built from any predefined values.
                    var newDoorFrame = request.DoorFrameId != null
                        ? await GetDoorFrameToCopy(request.DoorFrameId, Vendor, request.CopySource)
                        : CreateNewEmptyDoorFrame(Vendor.Id, request.PredefinedValues);

                    Title = request.DoorFrameId != null ? "New Door Frame (Copy)" : "New Door Frame";
                    // VendorId and DatasetId are overwritten on both paths, so a copy from the
                    // public catalog belongs to the requesting vendor.
                    newDoorFrame.VendorId = request.VendorId;
                    newDoorFrame.DatasetId = _appService.DatasetId;
                    doorFrameModel = newDoorFrame;
                }
                else if (Mode == ModificationMode.Edit)
                {
                    var editingDoorFrame = await GetDoorFrameToEdit(request);
                    doorFrameModel = editingDoorFrame;

                    Title = $"Door Frame - {editingDoorFrame.Description}";
                }
                else
                {
                    // ReadOnly and any other mode are rejected here.
                    throw new NotSupportedException($"{nameof(ModificationMode.ReadOnly)} mode is not supported in {nameof(EditDoorFrameView)}");
                }

                // The view model wraps a deep copy, so edits don't touch the fetched or passed-in
                // model until SaveAction pushes them back.
                DoorFrame = new DoorFrameViewModel(doorFrameModel.DeepCopy(), Parts, Vendor.IsMetric, _errorLogger);
                var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                // Falls back to HandingConvention.ADAND when no team settings come back.
                DoorFrame.HandingConvention = teamSettings?.HandingConvention ?? HandingConvention.ADAND;
                // Lets HasErrors changes re-query SaveCommand.
                DoorFrame.PropertyChanged += DoorFrame_PropertyChanged;

                //Actually validate a saved doorframe that is being edited. Edits will be there by
                //definition but more for current CALVOBEX users, their databases in the beginning will often have some
                //errors that we get rid of in the update.
                if (Mode == ModificationMode.Edit)
                    DoorFrame.Validate();

                // Message the main window so the change-log footer can switch to this door frame and Assemblies.
                PublishChangeLogTarget();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
                // Any load failure closes the editor with no result after logging.
                GoBack(null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Updates the <see cref="PartsList"/>, <see cref="Parts"/>, and <see cref="PartsByPartNumber"/>
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NullReferenceException"></exception>
        private async Task RefreshParts()
        {
            // Each collection is replaced with a new instance rather than edited in place, so each
            // setter raises its change notification and bindings pick up the new lists.
            if (_appService.DatasetId == null)
                throw new NullReferenceException($"DatasetId is null.");

            var vendorId = GuardValidVendorId();
            var partsForList = await _dataCacheClient.GetParts(vendorId, _appService.DatasetId);

            // ToDictionary throws ArgumentException if two parts share a part number, or if a
            // PartNumber is null. That aborts the refresh before any collection is replaced.
            PartsByPartNumber = partsForList.ToDictionary(x => x.PartNumber);
            Parts = new ObservableCollection<Part>(partsForList);
            PartsList = new ObservableCollection<PartListLookupItem>(partsForList.Select(p => new PartListLookupItem(p)));
            CountParts = new ObservableCollection<Part>(partsForList.Where(p => p.Handling == PartHandling.Count));
            LinealParts = new ObservableCollection<Part>(partsForList.Where(p => p.Handling == PartHandling.Measure));
        }

        /// <summary>
        /// A model passed in the request is returned as it is, and _OnNavigatedTo deep-copies it
        /// before use. Otherwise Job scope takes the entrance's door frame, and any other scope
        /// loads it from the vendor's catalog by DoorFrameId.
        /// </summary>
        private async Task<DoorFrame> GetDoorFrameToEdit(EditDoorFrameNavigationRequest request)
        {
            // we're passing the actual DoorLeaf object reference here.
            // editing from job or if it was a catalog object the user tried to create a new one from,
            // we're already selecting a default/copy
            if (request.DoorFrame != null)
                return request.DoorFrame;

            if (request.DoorFrameId == null)
                throw new InvalidOperationException($"{ModificationMode.Edit} mode was requested, but the " +
                                                    $"door frame is null. A door frame must be provided to know what to edit.");

            DoorFrame? doorFrameModel;
            if (request.TargetScope == ObjectScope.Job)
            {
                if (_appService.Job == null)
                    throw new InvalidOperationException($"Cannot edit a job door frame. The current job is null.");

                // The lookup uses EntranceId. DoorFrameId serves only as the null guard above and
                // in the error text.
                var jobDoorFrame = _appService.Job.Entrances.FirstOrDefault(e => e.Id == request.EntranceId)?.DoorFrame;
                if (jobDoorFrame == null)
                    throw new Exception($"A door leaf with Id '{request.DoorFrameId}' was not found in the job '{_appService.Job.Id}'.");

                // Deep-copied so the job's own entrance keeps its model until SaveAction replaces
                // it.
                doorFrameModel = jobDoorFrame.DeepCopy(); //just to make sure we don't accidentally update the one in the job
            }
            else
            {
                var vendor = Vendor;
                if (vendor == null)
                    throw new NullReferenceException($"The property '{nameof(Vendor)}' was not set in {nameof(EditDoorFrameView)}. Unable to open AddPartView.");

                // Predefined systems are not edited in place; _OnNavigatedTo switches that case to
                // Create.
                if (request.IsPredefined == true)
                    throw new InvalidOperationException($"Cannot edit a CALVOBEX frame from the parent catalog. Use Create mode instead and set the system id to copy from.");

                doorFrameModel = await _apiClient.DoorFrames.GetByIdAsync(request.DoorFrameId, vendor.Id);
                if (doorFrameModel == null)
                    throw new InvalidOperationException(
                        $"Door frame with Id '{request.DoorFrameId}' was not found in vendor '{vendor.Id}'. " +
                        $"The catalog cache may be stale; please close and reopen the door frames picker and try again.");
            }

            return doorFrameModel;
        }

        /// <summary>
        /// Starts from new DoorFrame(null) with the transom glass position "Center". When given,
        /// predefined values fill hand, closure, swing, pivot (from Hinge) and frame type;
        /// everything else keeps the model defaults.
        /// </summary>
        private DoorFrame CreateNewEmptyDoorFrame(string userVendorId, EditDoorFrameNavigationRequest.DoorFramePredefinedValues predefinedValues)
        {
            var newDoorFrame = new DoorFrame(null);
            newDoorFrame.VendorId = userVendorId;
            newDoorFrame.TransomGlassPosition = "Center";
            if (predefinedValues != null)
            {
                newDoorFrame.Hand = predefinedValues.Hand;
                newDoorFrame.ClosureType = predefinedValues.ClosureType;
                newDoorFrame.Swing = predefinedValues.Swing;
                newDoorFrame.Pivot = predefinedValues.Hinge;
                newDoorFrame.FrameType = predefinedValues.DoorFrameType;
            }
            return newDoorFrame;
        }

        private async Task<DoorFrame> GetDoorFrameToCopy(string doorFrameId, Vendor userVendor, VendorObjectCopySource copySource)
        {
            // A Job source is rejected for copies.
            if (copySource == VendorObjectCopySource.Job)
            {
                //this is only if the user selected something from a job, but was going to save it to their catalog.
                throw new NotSupportedException("Copying a door frame from a job is not supported");
            }

            DoorFrame? doorFrameModel;
            // UserCatalog reads by the user's own vendor Id. Any other source reads the predefined
            // catalog under the vendor's ParentId. Both throw when nothing is found.
            if (copySource == VendorObjectCopySource.UserCatalog)
            {
                doorFrameModel = await _apiClient.DoorFrames.GetByIdAsync(doorFrameId, userVendor.Id);
                if (doorFrameModel == null)
                    throw new Exception($"Door leaf with ID '{doorFrameId}' not found in the user's catalog.");
            }
            else
            {
                doorFrameModel = await _apiClient.DoorFrames.GetPredefinedAsync(doorFrameId, userVendor.ParentId);
                if (doorFrameModel == null)
                    throw new Exception($"Door leaf with ID '{doorFrameId}' not found in the public catalog.");
            }

            return doorFrameModel;
        }

        /// <summary>
        /// Clears first so repeated calls don't duplicate entries. Only types at or below Subframe
        /// are offered.
        /// </summary>
        private void RepopulateFrameTypes()
        {
            FrameTypes.Clear();
            foreach (var value in EnumExtensions.ToList(typeof(DoorFrameType)).Where(v => (DoorFrameType)v.Value <= DoorFrameType.Subframe))
            {
                FrameTypes.Add(value);
            }
        }

        private void DoorFrame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HasErrors changes re-query the save command; other property changes are
            // ignored.
            if (e.PropertyName == nameof(DoorFrame.HasErrors))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Publish up front (when the navigation-request is known) so the footer flips to this
        /// door frame and its Assemblies tab as soon as the view navigates in. New door frame (no
        /// DoorFrameId): show it selected but leave the list alone so a single click doesn't create
        /// a row — we add (and publish the real Id) once the user saves. DoorFrame.Id is still null
        /// here (the model is fetched/deep-copied later), so we use DoorFrameId, falling back to
        /// the passed-in door-frame model for in-job edits.
        /// </summary>
        private void PublishInitialChangeLogTarget(EditDoorFrameNavigationRequest request)
        {
            // In Edit mode the Id comes from DoorFrameId or, failing that, from the passed model,
            // so an in-job edit with only a model still publishes an Id.
            if (request.Mode == ModificationMode.Edit)
            {
                var doorFrameId = request.DoorFrameId ?? request.DoorFrame?.Id;
                PublishChangeLogTarget(doorFrameId, request.DoorFrame?.Description, request.DoorFrame?.OriginalId);
                return;
            }

            // New door frame (copy or blank): nothing exists yet — just show the item selected.
            var isCopy = request.DoorFrameId != null;
            PublishChangeLogTarget(null, isCopy ? "New Door Frame (Copy)" : "New Door Frame");
        }

        /// <summary>
        /// Publish the current door frame once DoorFrame is populated (after navigation) or save
        /// succeeds, so the change-log tab targets Assemblies of this item (add new or update by Id).
        /// </summary>
        private void PublishChangeLogTarget()
        {
            // Reads Id, Description and OriginalId from the loaded view model, replacing the
            // provisional target published during navigation.
            PublishChangeLogTarget(DoorFrame?.Id, DoorFrame?.Description, DoorFrame?.Model?.OriginalId);
        }

        /// <summary>
        /// Ask the main window to show EditDoorFrame's assembly changes on the Assemblies tab (entity "DoorFrames").
        /// Passing the display name lets the list add the row on first save (before it's in the catalog cache).
        /// </summary>
        private void PublishChangeLogTarget(string? entityId, string? displayName, string? originalId = null)
        {
            // Scope == ObjectScope.Job marks the target as job-level. Scope is already set
            // whenever either caller runs.
            var target = ChangeLogTarget.ForVendorObject("DoorFrames", entityId, displayName, originalId,
                Scope == ObjectScope.Job);
            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(target);
        }

        /// <summary>
        /// Clear the override when leaving this view so the footer reverts to the company tab.
        /// </summary>
        private void ClearChangeLogTarget()
        {
            // Publishing null removes the override.
            _eventAggregator.GetEvent<ChangeLogTargetChangedEvent>().Publish(null);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false makes Prism create a new view instance for each navigation here
            // instead of reusing this one.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Undoes what navigation set up: the part-saved subscription, the error scope and the
            // change-log override.
            _eventAggregator
                .GetEvent<PartSavedEvent>()
                .Unsubscribe(OnCatalogPartSaved);
            _errorContext?.ClearScope(this);
            ClearChangeLogTarget();
        }

        /// <summary>
        /// If a Catalog part used by this door frame was saved, refresh lookups and open assemblies.
        /// </summary>
        private void OnCatalogPartSaved(PartSavedEventArgs args)
        {
            try
            {
                // TryApply receives the vendor Id, every lookup collection and the open
                // assemblies, with null passed in one position. A false return ends the handler.
                // Otherwise the assemblies' part details are refreshed from PartsByPartNumber,
                // provided both DoorFrame and the lookup exist.
                if (!CatalogPartSavedApplier.TryApply(
                        args,
                        Vendor?.Id,
                        PartsByPartNumber,
                        Parts,
                        PartsList,
                        LinealParts,
                        CountParts,
                        null,
                        DoorFrame?.Assemblies))
                    return;

                if (DoorFrame != null && PartsByPartNumber != null)
                    DoorFrame.UpdatePartDetailsOfAssemblyParts(PartsByPartNumber);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }
    }
}
