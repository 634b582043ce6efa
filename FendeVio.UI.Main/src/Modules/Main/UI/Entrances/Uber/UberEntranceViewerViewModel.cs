/*
 * Loads a door frame, a door leaf, or an entrance with its frame and leaf, as the navigation
 * request asks. The data comes from the open job or through the API client, is wrapped in an
 * EntranceEditingState, and is handed to the frame and leaf property panels through one shared
 * EntranceEditorContext once both the view and the load are ready. The state's PropertyChanged
 * drives the Issues list, validation tag, editor mode, title and save availability, while a
 * drawing profile (the built-in overlay or a user profile) stays active with session
 * door-description overrides layered on top. Saving writes the entrance into the in-memory job or
 * creates or updates it through the API, records an orderability alert, and goes back passing the
 * last saved object. Handlers subscribed in the constructor and OnNavigatedTo are detached in
 * OnNavigatedFrom, which also disposes the state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using FendeVio.Api.Models;
using FendeVio.Core.Entrances;
using FendeVio.Core.Entrances.Validation;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.Core.Processing.ActionAlerts;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
    /// <summary>
    /// Hosts the frame, door leaf and entrance editor. It owns the
    /// <see cref="EntranceEditingState"/> and navigates the property panels over it.
    /// </summary>
    public class UberEntranceViewerViewModel : FractionViewModel, IWindowManagerAware, IRegionManagerAware,
        INavigationAware, IToasterAware
    {
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IMapper _mapper;
        private readonly IMessageDialog _messageDialog;
        private readonly IEditorPermissionContext _editorPermissionContext;
        private readonly IActionAlertService _actionAlertService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IEventAggregator _eventAggregator;
        private readonly IJobOperationsService _jobOperationsService;
        /// <summary>
        /// Backing field for State; assign through the State setter so the PropertyChanged wiring
        /// and disposal of the old state stay correct. OnNavigatedFrom is the only code that
        /// touches it directly.
        /// </summary>
        private EntranceEditingState _state;
        /// <summary>
        /// Built at the end of LoadAsync and shared by both property panels; while it is null,
        /// TryNavigatePanels does nothing.
        /// </summary>
        private EntranceEditorContext _panelContext;
        /// <summary>
        /// Set from the API in LoadAsync before any component is loaded, because the loads use its
        /// Id and ParentId, and the state and save path use its Id and IsMetric.
        /// </summary>
        private Vendor _vendor;
        private bool _isBusy;
        /// <summary>
        /// Together with _panelContext, this flag gates TryNavigatePanels, so panel navigation
        /// waits for whichever of OnViewLoaded and LoadAsync finishes last.
        /// </summary>
        private bool _isViewLoaded;
        /// <summary>
        /// Stops a second navigation for the same panel context; LoadAsync resets it each time it
        /// builds a new context.
        /// </summary>
        private bool _panelsNavigated;
        /// <summary>
        /// FormatBetaTitle appends " β", so this starts as "Entrance Editor β" until LoadAsync sets
        /// a mode-specific title.
        /// </summary>
        private string _title = FormatBetaTitle("Entrance Editor");
        private string _busyMessage = "Loading...";
        /// <summary>
        /// Taken from the request; in Job scope its Code becomes the door mark token value.
        /// </summary>
        private EntranceCommand _jobCommand;
        /// <summary>How the editor was opened - see <see cref="EntranceEditorMode"/>.</summary>
        public EntranceEditorMode EditorMode { get; private set; } = EntranceEditorMode.Entrance;
        /// <summary>
        /// Starts as Edit. SyncEditorModeFromState can switch it to Create when the state reports a
        /// new entrance, and a successful create-save switches it back to Edit so the next save
        /// updates instead of creating again.
        /// </summary>
        public ModificationMode Mode { get; private set; } = ModificationMode.Edit;
        /// <summary>
        /// Backing field for the Doors tool tab opt-in; the property setter persists changes unless
        /// _suppressDoorsTabOptInPersist is set.
        /// </summary>
        private bool _enableVisualEntranceEditorOnDoorsToolTab;
        /// <summary>
        /// Set while the opt-in is applied from settings, so it isn't written back.
        /// </summary>
        private bool _suppressDoorsTabOptInPersist;
        /// <summary>
        /// Rebuilt in full by RefreshValidationSurface from State.Validation.Issues, highest
        /// severity first; it is empty while there is no state.
        /// </summary>
        public ObservableCollection<EntranceCompatibilityIssue> Issues { get; }
            = new ObservableCollection<EntranceCompatibilityIssue>();
        public UberEntranceViewerViewModel(
            IAppService appService,
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IMapper mapper,
            IMessageDialog messageDialog,
            IEditorPermissionContext editorPermissionContext,
            IActionAlertService actionAlertService,
            IUserSettingsService userSettingsService,
            IDataCacheClient dataCacheClient,
            IJobOperationsService jobOperationsService
        )
            : base(localUserSettingsService, eventAggregator)
        {
            _appService = appService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _mapper = mapper;
            _messageDialog = messageDialog;
            _editorPermissionContext = editorPermissionContext;
            _actionAlertService = actionAlertService;
            _userSettingsService = userSettingsService;
            _dataCacheClient = dataCacheClient;
            _eventAggregator = eventAggregator;
            _jobOperationsService = jobOperationsService;
            // Both handlers registered here are removed in OnNavigatedFrom.
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;
            _eventAggregator
                .GetEvent<DrawingSettingsChangedEvent>()
                .Subscribe(OnDrawingSettingsChanged);
        }
        /// <summary>
        /// Supplied by the host; LoadAsync uses it to go back after a failed load, and close and
        /// save use it to go back with a result.
        /// </summary>
        public IWindowManager WindowManager { get; set; }
        /// <summary>
        /// Used by TryNavigatePanels to put the frame and leaf panels into their regions.
        /// </summary>
        public IRegionManager RegionManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }
        public Notifier QuickToaster { get; set; }
        public string Title
        {
            get => _title;
            // SetProperty raises PropertyChanged only when the value actually changes.
            private set => SetProperty(ref _title, value);
        }
        /// <summary>
        /// True while the editing surface should accept no input - a save, a load, anything
        /// the user must not cut off mid-flight by walking away or saving again.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }
        public string BusyMessage
        {
            get => _busyMessage;
            private set => SetProperty(ref _busyMessage, value);
        }
        /// <summary>Where the loaded object belongs - see <see cref="ObjectScope"/>.</summary>
        public ObjectScope Scope { get; private set; }
        /// <summary>Null until the component(s) have been loaded.</summary>
        public EntranceEditingState State
        {
            get => _state;
            private set
            {
                EntranceEditingState previousState = _state;
                // Assigning the state it already holds changes nothing: no rewiring, no disposal
                // and no refresh.
                if (!SetProperty(ref _state, value))
                {
                    return;
                }
                // The handler is detached from the outgoing state before it is disposed, so the
                // old state can no longer push updates into this view model.
                if (previousState != null)
                {
                    previousState.PropertyChanged -= OnStatePropertyChanged;
                }
                if (value != null)
                {
                    value.PropertyChanged += OnStatePropertyChanged;
                }
                // The old state is disposed only after the new one is hooked up; every state this
                // setter replaces is disposed here.
                previousState?.Dispose();
                // Rebuilds Issues for the new state, or empties it when the value is null.
                RefreshValidationSurface();
                RaisePropertyChanged(nameof(HasState));
                RaisePropertyChanged(nameof(EntranceDescription));
                RaisePropertyChanged(nameof(HasEntranceDescription));
                RaisePropertyChanged(nameof(ShowEntranceDescription));
                RaisePropertyChanged(nameof(ShowTitle));
                // Null-conditional because the command is created lazily and may not exist yet
                // when the first state is assigned.
                _saveEntranceCommand?.RaiseCanExecuteChanged();
            }
        }
        public bool HasState => State != null;
        /// <summary>
        /// Name of the built-in profile. It is always first in DrawingProfiles, and any user
        /// profile with the same name is filtered out so the name is listed only once.
        /// </summary>
        private const string DoorEditorProfileName = "Entrance editor";
        /// <summary>
        /// Either the overlay built by ApplyOverlay or the DeepCopy of a user profile made by
        /// ApplyDrawingProfile, with the session door-description override already applied.
        /// </summary>
        private RoamingDrawingSettings _drawingSettings;
        public RoamingDrawingSettings DrawingSettings
        {
            get => _drawingSettings;
            private set => SetProperty(ref _drawingSettings, value);
        }
        /// <summary>
        /// Starts as an empty list, not null, so bindings have something to show before
        /// LoadDrawingProfiles runs.
        /// </summary>
        private IReadOnlyList<string> _drawingProfiles = System.Array.Empty<string>();
        public IReadOnlyList<string> DrawingProfiles
        {
            get => _drawingProfiles;
            private set => SetProperty(ref _drawingProfiles, value);
        }
        private string _selectedDrawingProfile;
        public string SelectedDrawingProfile
        {
            get => _selectedDrawingProfile;
            set
            {
                // A null value is ignored, and re-selecting the current name does not reapply the
                // profile, because ApplyDrawingProfile runs only when SetProperty reports a
                // change.
                if (value != null && SetProperty(ref _selectedDrawingProfile, value))
                {
                    ApplyDrawingProfile(value);
                }
            }
        }
        #region Door description ribbon controls

        /// <summary>
        /// Session-only toggle, on by default; ApplySessionDoorDescriptionOverride combines it with
        /// the Entrance-mode check.
        /// </summary>
        private bool _showDoorDescription = true;
        /// <summary>
        /// Initial token format. ApplyOverlay replaces it with the overlay's format until the user
        /// edits it through DoorDescriptionFormat.
        /// </summary>
        private string _doorDescriptionFormat =
            "{EntranceDescription}\r\n{Mark}\r\n{HandingAcronym}\r\n{DoorFrameNotes}\r\n{DoorLeafNotes}";
        /// <summary>
        /// Once set, ApplyOverlay stops overwriting the format with the overlay's value, so the
        /// user's text survives profile switches and settings updates.
        /// </summary>
        private bool _doorDescriptionFormatEdited;
        private EntranceDescriptionAlignment _doorDescriptionAlignment;
        /// <summary>
        /// Same role as _doorDescriptionFormatEdited, but for the alignment.
        /// </summary>
        private bool _doorDescriptionAlignmentEdited;
        public HandingConvention HandingConvention
        {
            get => _handingConvention;
            private set => SetProperty(ref _handingConvention, value);
        }
        public bool ShowDoorDescription
        {
            get => _showDoorDescription;
            set
            {
                if (SetProperty(ref _showDoorDescription, value))
                {
                    // Reapplies the selected profile so the toggle reaches DrawingSettings right
                    // away.
                    RefreshActiveDrawingSettings();
                }
            }
        }
        public string DoorDescriptionFormat
        {
            get => _doorDescriptionFormat;
            set
            {
                if (SetProperty(ref _doorDescriptionFormat, value))
                {
                    // Set only when the value really changed, so a binding that echoes the same
                    // text does not mark the format as edited.
                    _doorDescriptionFormatEdited = true;
                    RefreshActiveDrawingSettings();
                }
            }
        }
        public EntranceDescriptionAlignment DoorDescriptionAlignment
        {
            get => _doorDescriptionAlignment;
            set
            {
                if (SetProperty(ref _doorDescriptionAlignment, value))
                {
                    // Marks the alignment as user-chosen so overlay rebuilds stop resetting it.
                    _doorDescriptionAlignmentEdited = true;
                    RefreshActiveDrawingSettings();
                }
            }
        }
        /// <summary>
        /// The value shown for the door mark token: the job command's code in job scope,
        /// otherwise a fixed placeholder.
        /// </summary>
        public string DoorMarkTokenValue
        {
            get
            {
                if (Scope != ObjectScope.Job)
                {
                    return "Door Mark";
                }
                // In Job scope this is null when the request carried no job command.
                return _jobCommand?.Code;
            }
        }
        #endregion
        /// <summary>
        /// Backing field for HandingConvention; LoadAsync sets it from the team settings.
        /// </summary>
        private HandingConvention _handingConvention;
        public string ModeLabel => EditorMode switch
        {
            EntranceEditorMode.Frame => "Frame",
            EntranceEditorMode.Leaf => "Door Leaf",
            _ => "Entrance",
        };
        public bool ShowFrameColumn => EditorMode != EntranceEditorMode.Leaf;
        /// <summary>
        /// Always true: the leaf column shows in every mode, and TryNavigatePanels always navigates
        /// the leaf panel.
        /// </summary>
        public bool ShowLeafColumn => true;
        public bool ShowSaveEntrance => EditorMode == EntranceEditorMode.Entrance;
        /// <summary>
        /// The door description controls show only in Entrance mode.
        /// </summary>
        public bool ShowDoorDescriptionEditor => EditorMode == EntranceEditorMode.Entrance;
        /// <summary>
        /// The entrance's description. Setting it dirties the entrance.
        /// </summary>
        public string EntranceDescription
        {
            get => State?.Entrance?.Description;
            set
            {
                Entrance entrance = State?.Entrance;
                // With no state or entrance the value is dropped, and an equal value returns early
                // so binding echoes do not mark the entrance dirty.
                if (entrance == null || entrance.Description == value)
                {
                    return;
                }
                entrance.Description = value;
                // Flags the entrance in the state as having unsaved changes; this is the only
                // place here that dirties it from the description.
                State.IsEntranceDirty = true;
                RaisePropertyChanged(nameof(EntranceDescription));
                RaisePropertyChanged(nameof(HasEntranceDescription));
            }
        }
        /// <summary>
        /// A description that is empty or only whitespace counts as none.
        /// </summary>
        public bool HasEntranceDescription => !string.IsNullOrWhiteSpace(EntranceDescription);
        /// <summary>
        /// True in Entrance mode once an entrance is loaded.
        /// </summary>
        public bool ShowEntranceDescription =>
            EditorMode == EntranceEditorMode.Entrance && State?.Entrance != null;
        /// <summary>
        /// The title and the entrance description never show together; the title shows whenever the
        /// description is hidden.
        /// </summary>
        public bool ShowTitle => !ShowEntranceDescription;
        public bool EnableVisualEntranceEditorOnDoorsToolTab
        {
            get => _enableVisualEntranceEditorOnDoorsToolTab;
            set
            {
                if (SetProperty(ref _enableVisualEntranceEditorOnDoorsToolTab, value))
                {
                    // Writes the change to roaming settings unless it came from
                    // ApplyDoorsToolTabOptInFromSettings.
                    PersistDoorsToolTabOptIn(value);
                }
            }
        }
        public bool HasIssues => Issues.Count > 0;
        /// <summary>
        /// With no state this counts as orderable; Issues is empty then, so the tag stays hidden
        /// anyway.
        /// </summary>
        public bool IsOrderable => State?.Validation.IsOrderable ?? true;
        public bool ShowValidationTag => HasIssues;
        /// <summary>
        /// Example: if the only issues are ENTRANCE-COMPAT-12 and the entrance is orderable, the
        /// label is "No Leaf"; add any other code and it becomes "Needs Attention"; if it is not
        /// orderable, the label is "Not Valid" whatever the issues. HasMissingLeafOnly checks Count
        /// &gt; 0 because All on an empty list is true.
        /// </summary>
        public string ValidationTagLabel => IsOrderable
            ? (HasMissingLeafOnly ? "No Leaf" : "Needs Attention")
            : "Not Valid";
        /// <summary>
        /// True when the only issue is that the frame has no door leaf yet - the tag shows
        /// "No Leaf" in place of the catch-all "Needs Attention".
        /// </summary>
        private bool HasMissingLeafOnly =>
            Issues.Count > 0 &&
            Issues.All(i => i.Code == "ENTRANCE-COMPAT-12");
        /// <summary>
        /// One line per issue in Issues order, each the severity name in upper case, a colon and
        /// the message, for example "ERROR: message".
        /// </summary>
        public string ValidationTagTooltip => string.Join(Environment.NewLine,
            Issues.Select(i => $"{i.Severity.ToString().ToUpperInvariant()}: {i.Message}"));
        /// <summary>
        /// Catalog saves need catalog edit permission, job saves need edit permission on
        /// the active job; both come from <see cref="IEditorPermissionContext"/>.
        /// </summary>
        public bool CanSaveCurrentScope => Scope switch
        {
            ObjectScope.Catalog => _editorPermissionContext.CanEditCatalog,
            ObjectScope.Job => _editorPermissionContext.CanEditActiveJob,
            _ => true
        };
        /// <summary>
        /// Checks run in order and the first match wins: catalog permission, job permission, then
        /// component ownership when creating an entrance.
        /// </summary>
        public string SaveDisabledReason
        {
            get
            {
                if (Scope == ObjectScope.Catalog && !_editorPermissionContext.CanEditCatalog)
                {
                    return "You don't have permission to edit the catalog.";
                }
                if (Scope == ObjectScope.Job && !_editorPermissionContext.CanEditActiveJob)
                {
                    return "You don't have permission to edit this job.";
                }
                // The ownership rule applies only when an entrance is being created in Entrance
                // mode, either because the mode is Create or because the state reports a new
                // entrance.
                if (EditorMode == EntranceEditorMode.Entrance &&
                    (Mode == ModificationMode.Create || (State?.IsNewEntrance ?? false)))
                {
                    // IsCatalogOwned(null) is false, so a missing frame also blocks. The frame is
                    // checked first, so when neither component is owned the frame message is
                    // shown.
                    if (!IsCatalogOwned(State?.DoorFrame))
                    {
                        return "Save the frame to your catalog before creating an entrance.";
                    }
                    if (!IsCatalogOwned(State?.DoorLeaf))
                    {
                        return "Save the door leaf to your catalog before creating an entrance.";
                    }
                }
                // Null means nothing blocks the save; HasSaveDisabledReason and CanSaveEntrance
                // both test for null.
                return null;
            }
        }
        public bool HasSaveDisabledReason => SaveDisabledReason != null;
        private DelegateCommand _saveEntranceCommand;
        /// <summary>
        /// Created on first access. ObservesProperty requeries CanExecute when IsBusy changes;
        /// state, permission and mode changes call RaiseCanExecuteChanged by hand.
        /// </summary>
        public DelegateCommand SaveEntranceCommand =>
            _saveEntranceCommand ??= new DelegateCommand(async () => await SaveEntranceAction(), CanSaveEntrance)
                .ObservesProperty(() => IsBusy);
        /// <summary>
        /// Every condition must hold: not busy, an entrance loaded, Entrance mode, scope
        /// permission, and no disable reason (which also rechecks permission and component
        /// ownership).
        /// </summary>
        private bool CanSaveEntrance() =>
            !IsBusy
            && State?.Entrance != null
            && EditorMode == EntranceEditorMode.Entrance
            && CanSaveCurrentScope
            && SaveDisabledReason == null;
        private DelegateCommand _closeCommand;
        /// <summary>
        /// Created lazily; closing is always allowed, and CloseAction decides whether to ask first.
        /// </summary>
        public DelegateCommand CloseCommand =>
            _closeCommand ??= new DelegateCommand(CloseAction);
        /// <summary>
        /// Called by the view once it has loaded; the panels are navigated after that.
        /// </summary>
        public void OnViewLoaded()
        {
            // The view may finish loading before or after LoadAsync; TryNavigatePanels navigates
            // only when both are done.
            _isViewLoaded = true;
            TryNavigatePanels();
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Unsubscribing first keeps one handler when the view is navigated to more than once;
            // updates are delivered on the UI thread.
            _eventAggregator
                .GetEvent<EditorSettingsUpdatedEvent>()
                .Unsubscribe(OnEditorSettingsUpdated);
            _eventAggregator
                .GetEvent<EditorSettingsUpdatedEvent>()
                .Subscribe(OnEditorSettingsUpdated, ThreadOption.UIThread);
            // This is an async void handler, so LoadAsync catches its own exceptions and nothing
            // escapes here.
            await LoadAsync(navigationContext);
        }
        /// <summary>
        /// Returning true tells Prism to reuse this instance for any navigation to this view, so
        /// OnNavigatedTo and LoadAsync can run again on the same object.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Detaches the constructor subscriptions and the settings subscription, then disposes
            // the state through the field, skipping the State setter and the refreshes it would
            // raise.
            _editorPermissionContext.ActiveJobChanged -= OnActiveJobPermissionChanged;
            _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Unsubscribe(OnDrawingSettingsChanged);
            _eventAggregator.GetEvent<EditorSettingsUpdatedEvent>().Unsubscribe(OnEditorSettingsUpdated);
            if (_state != null)
            {
                _state.PropertyChanged -= OnStatePropertyChanged;
            }
            _state?.Dispose();
        }
        private async Task LoadAsync(NavigationContext navigationContext)
        {
            // Busy is set before any awaits, so CanSaveEntrance stays false throughout the load.
            BusyMessage = "Loading...";
            IsBusy = true;
            try
            {
                // The "request" parameter must be an UberEntranceViewerRequest; anything else
                // fails the cast, and the catch logs it and goes back.
                UberEntranceViewerRequest request =
                    (UberEntranceViewerRequest) navigationContext.Parameters["request"];
                EditorMode = request.EditorMode;
                Scope = request.Scope;
                Mode = request.Mode;
                _jobCommand = request.JobCommand;
                // These properties depend on the fields set above and have no setters of their own
                // that notify, so their changes are raised by hand.
                RaisePropertyChanged(nameof(EditorMode));
                RaisePropertyChanged(nameof(ModeLabel));
                RaisePropertyChanged(nameof(ShowFrameColumn));
                RaisePropertyChanged(nameof(ShowLeafColumn));
                RaisePropertyChanged(nameof(ShowSaveEntrance));
                RaisePropertyChanged(nameof(ShowDoorDescriptionEditor));
                RaisePropertyChanged(nameof(ShowEntranceDescription));
                RaisePropertyChanged(nameof(ShowTitle));
                RaisePropertyChanged(nameof(CanSaveCurrentScope));
                RaisePropertyChanged(nameof(SaveDisabledReason));
                RaisePropertyChanged(nameof(HasSaveDisabledReason));
                RaisePropertyChanged(nameof(DoorMarkTokenValue));
                // Applies the opt-in read from current settings without writing it back.
                ApplyDoorsToolTabOptInFromSettings(_userSettingsService.RoamingUserSettings);
                // A missing vendor aborts the load through the catch, before any component is
                // read.
                _vendor = await _apiClient.Vendors.GetByIdAsync(request.VendorId);
                if (_vendor == null)
                {
                    throw new InvalidOperationException($"Vendor '{request.VendorId}' was not found.");
                }
                DoorFrame loadedFrame = null;
                DoorLeaf loadedLeaf = null;
                Entrance loadedEntrance = null;
                // Job scope reads the entrance from the open job without any API call; the other
                // scopes load by mode through the API.
                if (Scope == ObjectScope.Job)
                {
                    LoadJobComponents(request, out loadedEntrance, out loadedFrame, out loadedLeaf);
                }
                else
                {
                    switch (EditorMode)
                    {
                        case EntranceEditorMode.Frame:
                            // Outside a job, Frame mode loads only the frame and leaves the leaf
                            // null.
                            loadedFrame = await LoadFrameAsync(request);
                            Title = FormatBetaTitle("Door Frame - " + Describe(loadedFrame.Description));
                            break;
                        case EntranceEditorMode.Leaf:
                            loadedLeaf = await LoadLeafAsync(request);
                            Title = FormatBetaTitle("Door Leaf - " + Describe(loadedLeaf.Description));
                            break;
                        default:
                            // In Entrance mode the frame and leaf come from the loaded entrance,
                            // which LoadEntranceAsync has already resolved from their ids when
                            // needed.
                            loadedEntrance = await LoadEntranceAsync(request);
                            loadedFrame = loadedEntrance.DoorFrame;
                            loadedLeaf = loadedEntrance.DoorLeaf1;
                            Title = FormatBetaTitle("Entrance");
                            break;
                    }
                }
                TeamWbpSettings userSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                // When the team settings are missing, the Legacy convention is used.
                HandingConvention handingConvention = userSettings?.HandingConvention ?? HandingConvention.Legacy;
                HandingConvention = handingConvention;
                // This runs before State exists, so SetActiveDrawingSettings only sets
                // DrawingSettings; the plan-view flag reaches the state through its constructor
                // below instead.
                LoadDrawingProfiles();
                // Without a dataset id the load fails and the catch sends the view back.
                string datasetId =
                    _appService.DatasetId ??
                    throw new InvalidOperationException("Cannot load catalog parts without a dataset.");
                List<Part> parts =
                    await _dataCacheClient.GetParts(_vendor.Id, datasetId);
                // Assigning State hooks the state's PropertyChanged, disposes any previous state
                // and fills Issues from the new validation.
                State = new EntranceEditingState(
                    EditorMode, loadedFrame, loadedLeaf, loadedEntrance, _vendor.IsMetric, IncludesPlanView(DrawingSettings));
                // One context is shared by both panels, so they edit the same state object.
                _panelContext = new EntranceEditorContext(
                    State, _vendor, Scope, Mode, request.IsPredefined, handingConvention, parts, request.EntranceId, request.JobCommand);
                // Reset so the new context is navigated even if an earlier load already navigated
                // the panels.
                _panelsNavigated = false;
                TryNavigatePanels();
            }
            catch (Exception ex)
            {
                // Any failure is logged and the view goes back with a null result; the finally
                // still clears IsBusy.
                await _errorLogger.Catch(ex, true);
                WindowManager.GoBack(null);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// For example, an empty or blank description gives the title "Door Frame - (unnamed) β".
        /// </summary>
        private static string Describe(string description) =>
            string.IsNullOrWhiteSpace(description) ? "(unnamed)" : description;
        private void OnEditorSettingsUpdated(RoamingUserSettings settings)
        {
            ApplyDoorsToolTabOptInFromSettings(settings);
        }
        private void ApplyDoorsToolTabOptInFromSettings(RoamingUserSettings settings)
        {
            // Uses the event's settings first, then the service's current roaming settings, then
            // false when neither has EditorSettings.
            bool optedIn = settings?.EditorSettings?.EnableVisualEntranceEditorOnDoorsToolTab
                ?? _userSettingsService.RoamingUserSettings?.EditorSettings?.EnableVisualEntranceEditorOnDoorsToolTab
                ?? false;
            // Suppresses persisting while assigning, so a value read from settings is not written
            // back and republished through EditorSettingsUpdatedEvent, which this view model also
            // receives.
            _suppressDoorsTabOptInPersist = true;
            try
            {
                EnableVisualEntranceEditorOnDoorsToolTab = optedIn;
            }
            finally
            {
                // Cleared in finally so a throwing setter cannot leave persisting switched off.
                _suppressDoorsTabOptInPersist = false;
            }
        }
        private void PersistDoorsToolTabOptIn(bool optedIn)
        {
            if (_suppressDoorsTabOptInPersist)
            {
                return;
            }
            try
            {
                RoamingUserSettings roaming = _userSettingsService.RoamingUserSettings;
                // With no EditorSettings the change stays in memory only and nothing is published.
                if (roaming?.EditorSettings == null)
                {
                    return;
                }
                roaming.EditorSettings.EnableVisualEntranceEditorOnDoorsToolTab = optedIn;
                _userSettingsService.UpdateRoamingUserSettings(roaming);
                // Published after the update so other listeners pick up the stored value; this
                // instance receives it too, but the value is unchanged so SetProperty does
                // nothing.
                _eventAggregator.GetEvent<EditorSettingsUpdatedEvent>().Publish(roaming);
            }
            catch (Exception exception)
            {
                // Failures are logged and not rethrown; the property keeps the new value even
                // though it was not stored.
                _errorLogger.Catch2(exception, true, null);
            }
        }
        /// <summary>
        /// An item counts as catalog-owned once it has an id and a dataset id.
        /// </summary>
        private static bool IsCatalogOwned(IVendorObject item) =>
            item != null
            && !string.IsNullOrEmpty(item.Id)
            && item.DatasetId != null;
        /// <summary>
        /// Lists the built-in profile first, then the user's own profiles sorted by name,
        /// and selects the built-in one.
        /// </summary>
        private void LoadDrawingProfiles()
        {
            // Blank names and the built-in name are dropped, duplicates removed and the rest
            // sorted. Example: "B", "Entrance editor", "A", "A" gives "Entrance editor", "A", "B".
            var userProfiles = _userSettingsService.RoamingUserSettings.DrawingSettingsConfigurations
                .Select(c => c.Name)
                .Where(n => !string.IsNullOrWhiteSpace(n) && n != DoorEditorProfileName)
                .Distinct()
                .OrderBy(n => n);
            DrawingProfiles = Enumerable
                .Concat(new[] { DoorEditorProfileName }, userProfiles)
                .ToList();
            // The overlay is applied directly and the field set without the setter, which would
            // otherwise run ApplyDrawingProfile and build the overlay a second time.
            ApplyOverlay();
            _selectedDrawingProfile = DoorEditorProfileName;
            RaisePropertyChanged(nameof(SelectedDrawingProfile));
        }
        private void ApplyDrawingProfile(string name)
        {
            // The built-in name maps to an overlay rebuilt from the user's current drawing
            // settings, not to a stored configuration.
            if (name == DoorEditorProfileName)
            {
                ApplyOverlay();
                return;
            }
            RoamingDrawingSettings profile = _userSettingsService.RoamingUserSettings
                .DrawingSettingsConfigurations
                .FirstOrDefault(c => c.Name == name);
            // If the named configuration no longer exists, the active settings and the selected
            // name stay as they are.
            if (profile == null)
            {
                return;
            }
            // The session override is applied to the DeepCopy result, not to the configuration
            // object held in roaming settings.
            RoamingDrawingSettings copy = profile.DeepCopy();
            ApplySessionDoorDescriptionOverride(copy);
            SetActiveDrawingSettings(copy);
        }
        private void ApplyOverlay()
        {
            RoamingDrawingSettings overlay = RoamingDrawingSettings.CreateDoorEditorOverlay(
                _userSettingsService.RoamingUserSettings.GetDrawingSettings());
            // Unedited values follow the overlay. The backing fields are set directly, so the
            // edited flags stay false and the setters' RefreshActiveDrawingSettings does not run
            // again.
            if (!_doorDescriptionFormatEdited)
            {
                _doorDescriptionFormat = overlay.EntranceDescriptionFormat;
                RaisePropertyChanged(nameof(DoorDescriptionFormat));
            }
            if (!_doorDescriptionAlignmentEdited)
            {
                _doorDescriptionAlignment = overlay.EntranceDescriptionAlignment;
                RaisePropertyChanged(nameof(DoorDescriptionAlignment));
            }
            // The session override is applied last, so the ribbon's show, format and alignment
            // values take precedence over the overlay's.
            ApplySessionDoorDescriptionOverride(overlay);
            SetActiveDrawingSettings(overlay);
        }
        private void ApplySessionDoorDescriptionOverride(RoamingDrawingSettings settings)
        {
            // In Frame or Leaf mode the description is forced off, whatever the
            // ShowDoorDescription toggle says.
            bool show = ShowDoorDescriptionEditor && ShowDoorDescription;
            RoamingDrawingSettings.ApplyDoorEditorDescriptionOverride(
                settings, show, _doorDescriptionFormat, _doorDescriptionAlignment);
        }
        /// <summary>
        /// Reapplies the selected profile. A no-op before any profile is selected.
        /// </summary>
        private void RefreshActiveDrawingSettings()
        {
            // Before LoadDrawingProfiles has run there is no selection, so ribbon edits only
            // update their fields.
            if (string.IsNullOrEmpty(_selectedDrawingProfile))
            {
                return;
            }
            ApplyDrawingProfile(_selectedDrawingProfile);
        }
        private void SetActiveDrawingSettings(RoamingDrawingSettings profile)
        {
            DrawingSettings = profile;
            if (State != null)
            {
                // Keeps the state's plan-view flag in step with every profile change once a state
                // exists; before that, LoadAsync passes the flag in through the constructor.
                State.IncludePlanView = IncludesPlanView(profile);
            }
        }
        private void OnDrawingSettingsChanged(DrawingSettingsChangedEventArgs args)
        {
            try
            {
                // With the built-in profile selected, any drawing-settings change rebuilds the
                // overlay; with a user profile, only a change to the configuration of that name
                // reapplies it.
                if (_selectedDrawingProfile == DoorEditorProfileName)
                {
                    ApplyOverlay();
                }
                else if (!string.IsNullOrEmpty(_selectedDrawingProfile) &&
                         args.DrawingSettings.Name == _selectedDrawingProfile)
                {
                    ApplyDrawingProfile(_selectedDrawingProfile);
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown.
                _errorLogger.Catch(exception, false);
            }
        }
        private static bool IncludesPlanView(RoamingDrawingSettings settings) =>
            settings?.DoorPlanViewVisible ?? false;
        private string ParentVendorId()
        {
            // Predefined items are read from the parent vendor's catalog, so a vendor without a
            // parent cannot open them; the exception ends the load through LoadAsync's catch.
            string parentId = _vendor?.ParentId;
            if (parentId == null)
            {
                throw new InvalidOperationException(
                    $"Vendor '{_vendor?.Id}' has no parent vendor, so it has no predefined catalog to read from.");
            }
            return parentId;
        }

        /// <summary>
        /// Loads copies of the job entrance's components for editing.
        /// </summary>
        private void LoadJobComponents(
            UberEntranceViewerRequest request, out Entrance entrance, out DoorFrame doorFrame, out DoorLeaf doorLeaf)
        {
            // Job scope needs an open job, an entrance id, and an entrance with that id in the
            // job; each missing piece throws.
            Job job = _appService.Job
                      ?? throw new InvalidOperationException(
                          "Cannot open this view in Job scope without first opening a job.");
            if (string.IsNullOrEmpty(request.EntranceId))
            {
                throw new InvalidOperationException("Job scope requires an entrance id.");
            }
            Entrance loadedEntrance = job.Entrances.FirstOrDefault(e => e.Id == request.EntranceId)
                ?? throw new InvalidOperationException(
                    $"Entrance '{request.EntranceId}' was not found in the job.");
            // Initialised here because each branch of the switch below sets only some of the out
            // values.
            entrance = null;
            doorFrame = null;
            doorLeaf = null;
            switch (EditorMode)
            {
                case EntranceEditorMode.Frame:
                    // Frame mode requires a frame and also copies the leaf when there is one. The
                    // job's own entrance stays untouched until PersistEntranceToJobAsync writes
                    // the edits back.
                    DoorFrame frame = loadedEntrance.DoorFrame?.DeepCopy()
                        ?? throw new InvalidOperationException("The job entrance does not have a door frame.");
                    doorFrame = frame;
                    doorLeaf = loadedEntrance.DoorLeaf1?.DeepCopy();
                    Title = FormatBetaTitle("Door Frame - " + Describe(doorFrame.Description));
                    break;
                case EntranceEditorMode.Leaf:
                    // Leaf mode requires a leaf, and the frame stays null.
                    DoorLeaf leaf = loadedEntrance.DoorLeaf1?.DeepCopy()
                        ?? throw new InvalidOperationException("The job entrance does not have a door leaf.");
                    doorLeaf = leaf;
                    Title = FormatBetaTitle("Door Leaf - " + Describe(doorLeaf.Description));
                    break;
                default:
                    // Entrance mode copies the whole entrance, and the frame and leaf are taken
                    // from that copy so all three refer to the same object graph.
                    entrance = loadedEntrance.DeepCopy();
                    doorFrame = entrance.DoorFrame;
                    doorLeaf = entrance.DoorLeaf1;
                    Title = FormatBetaTitle("Entrance");
                    break;
            }
        }
        private async Task<DoorFrame> LoadFrameAsync(UberEntranceViewerRequest request)
        {
            // With no frame id a blank frame is created in the request's vendor and the current
            // dataset, rather than fetched.
            if (request.DoorFrameId == null)
            {
                return new DoorFrame(string.Empty)
                {
                    VendorId = request.VendorId,
                    DatasetId = _appService.DatasetId,
                };
            }
            // IsPredefined chooses the parent vendor's predefined catalog; otherwise the frame is
            // read from the vendor's own catalog.
            DoorFrame frame = request.IsPredefined
                ? await _apiClient.DoorFrames.GetPredefinedAsync(request.DoorFrameId, ParentVendorId())
                : await _apiClient.DoorFrames.GetByIdAsync(request.DoorFrameId, _vendor.Id);
            // A null result from either call is treated as not found.
            return frame ?? throw new InvalidOperationException(
                $"Door frame '{request.DoorFrameId}' was not found in vendor '{_vendor.Id}'.");
        }
        private async Task<DoorLeaf> LoadLeafAsync(UberEntranceViewerRequest request)
        {
            // With no leaf id a blank leaf is created in the request's vendor and the current
            // dataset.
            if (request.DoorLeafId == null)
            {
                return new DoorLeaf
                {
                    VendorId = request.VendorId,
                    DatasetId = _appService.DatasetId,
                };
            }
            DoorLeaf leaf = request.IsPredefined
                ? await _apiClient.DoorLeaves.GetPredefinedAsync(request.DoorLeafId, ParentVendorId())
                : await _apiClient.DoorLeaves.GetByIdAsync(request.DoorLeafId, _vendor.Id);
            return leaf ?? throw new InvalidOperationException(
                $"Door leaf '{request.DoorLeafId}' was not found in vendor '{_vendor.Id}'.");
        }
        private async Task<Entrance> LoadEntranceAsync(UberEntranceViewerRequest request)
        {
            // In Entrance mode an entrance id is required; the exception ends the load through
            // LoadAsync's catch.
            if (request.EntranceId == null)
            {
                throw new InvalidOperationException(
                    "Entrance mode requires an entrance to open. Creating an entrance from scratch is not supported here yet.");
            }
            Entrance entrance = request.IsPredefined
                ? await _apiClient.Entrances.GetPredefinedAsync(request.EntranceId)
                : await _apiClient.Entrances.GetAsync(request.EntranceId);
            if (entrance == null)
            {
                throw new InvalidOperationException($"Entrance '{request.EntranceId}' was not found.");
            }
            // Resolve the frame and leaf when only their ids came back.
            if (entrance.DoorFrame == null && !string.IsNullOrEmpty(entrance.DoorFrameId))
            {
                entrance.DoorFrame = request.IsPredefined
                    ? await _apiClient.DoorFrames.GetPredefinedAsync(entrance.DoorFrameId, ParentVendorId())
                    : await _apiClient.DoorFrames.GetByIdAsync(entrance.DoorFrameId, _vendor.Id);
            }
            if (entrance.DoorLeaf1 == null && !string.IsNullOrEmpty(entrance.DoorLeaf1Id))
            {
                entrance.DoorLeaf1 = request.IsPredefined
                    ? await _apiClient.DoorLeaves.GetPredefinedAsync(entrance.DoorLeaf1Id, ParentVendorId())
                    : await _apiClient.DoorLeaves.GetByIdAsync(entrance.DoorLeaf1Id, _vendor.Id);
            }
            return entrance;
        }
        /// <summary>
        /// Navigates the panels once, after the view has loaded and the panel context exists.
        /// </summary>
        private void TryNavigatePanels()
        {
            // Runs once per panel context, and only after both the view load and LoadAsync have finished,
            // whichever comes last.
            if (_panelsNavigated || !_isViewLoaded || _panelContext == null)
            {
                return;
            }
            // Set before the navigation requests, so a second call during navigation does not
            // navigate again.
            _panelsNavigated = true;
            // The frame panel is skipped in Leaf mode; the leaf panel is navigated in every mode.
            if (ShowFrameColumn)
            {
                NavigateWhenRegionExists("EntranceFramePanelRegion", "FramePropertiesPanel",
                    new NavigationParameters { { "request", _panelContext } });
            }

            NavigateWhenRegionExists("EntranceLeafPanelRegion", "LeafPropertiesPanel",
                new NavigationParameters { { "request", _panelContext } });
        }
        private void NavigateWhenRegionExists(string regionName, string viewName, NavigationParameters parameters)
        {
            // When the region is already registered, navigation happens right away.
            if (RegionManager.Regions.ContainsRegionWithName(regionName))
            {
                RegionManager.RequestNavigate(regionName, viewName, OnPanelNavigated, parameters);
                return;
            }
            // Otherwise this local handler waits for the region to be registered, then removes
            // itself and navigates, so it triggers at most one navigation.
            void OnRegionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (!RegionManager.Regions.ContainsRegionWithName(regionName))
                {
                    return;
                }
                RegionManager.Regions.CollectionChanged -= OnRegionsCollectionChanged;
                RegionManager.RequestNavigate(regionName, viewName, OnPanelNavigated, parameters);
            }
            RegionManager.Regions.CollectionChanged += OnRegionsCollectionChanged;
        }
        private void OnPanelNavigated(NavigationResult result)
        {
            // Panel navigation errors are logged and do not stop the editor.
            if (result.Error != null)
            {
                _errorLogger.Catch(result.Error, true);
            }
        }
        private void OnStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name means all properties changed, so it triggers every refresh in
            // this handler.
            if (e.PropertyName == nameof(EntranceEditingState.Validation) || e.PropertyName == null)
            {
                RefreshValidationSurface();
            }

            // Mode, entrance and component changes can move the editor between modes, so mode,
            // title and the derived flags are resynced.
            if (e.PropertyName == nameof(EntranceEditingState.Mode) ||
                e.PropertyName == nameof(EntranceEditingState.Entrance) ||
                e.PropertyName == nameof(EntranceEditingState.IsNewEntrance) ||
                e.PropertyName == nameof(EntranceEditingState.DoorFrame) ||
                e.PropertyName == nameof(EntranceEditingState.DoorLeaf) ||
                e.PropertyName == null)
            {
                SyncEditorModeFromState();
            }

            // Dirtiness and component changes can change SaveDisabledReason, for example when a
            // component gains an id, so save availability is requeried.
            if (e.PropertyName == nameof(EntranceEditingState.IsAnythingDirty) ||
                e.PropertyName == nameof(EntranceEditingState.DoorFrame) ||
                e.PropertyName == nameof(EntranceEditingState.DoorLeaf) ||
                e.PropertyName == null)
            {
                RaisePropertyChanged(nameof(SaveDisabledReason));
                RaisePropertyChanged(nameof(HasSaveDisabledReason));
                _saveEntranceCommand?.RaiseCanExecuteChanged();
            }
        }

        private void SyncEditorModeFromState()
        {
            if (State == null)
            {
                return;
            }
            // The previous mode is kept so the Create/Edit rule below and the drawing refresh can
            // detect a transition.
            EntranceEditorMode previous = EditorMode;
            EditorMode = State.Mode;
            bool modeChanged = previous != EditorMode;
            // A state that reports a new entrance forces Create. Going from Entrance back to Frame
            // without a new entrance forces Edit. Every other transition keeps the current Mode.
            if (State.IsNewEntrance && Mode != ModificationMode.Create)
            {
                Mode = ModificationMode.Create;
            }
            else if (!State.IsNewEntrance &&
                     previous == EntranceEditorMode.Entrance &&
                     EditorMode == EntranceEditorMode.Frame)
            {
                Mode = ModificationMode.Edit;
            }
            // The title is only updated here for Entrance mode and for Frame mode with a frame; in
            // Leaf mode it keeps its previous value.
            if (EditorMode == EntranceEditorMode.Entrance)
            {
                Title = FormatBetaTitle("Entrance");
            }
            else if (EditorMode == EntranceEditorMode.Frame && State.DoorFrame != null)
            {
                Title = FormatBetaTitle("Door Frame - " + Describe(State.DoorFrame.Description));
            }
            RaisePropertyChanged(nameof(EditorMode));
            RaisePropertyChanged(nameof(ModeLabel));
            RaisePropertyChanged(nameof(ShowFrameColumn));
            RaisePropertyChanged(nameof(ShowLeafColumn));
            RaisePropertyChanged(nameof(ShowSaveEntrance));
            RaisePropertyChanged(nameof(ShowDoorDescriptionEditor));
            RaisePropertyChanged(nameof(ShowEntranceDescription));
            RaisePropertyChanged(nameof(ShowTitle));
            RaisePropertyChanged(nameof(EntranceDescription));
            RaisePropertyChanged(nameof(HasEntranceDescription));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            _saveEntranceCommand?.RaiseCanExecuteChanged();
            // Drawing settings are reapplied only when the mode changed, because the description
            // override depends on Entrance mode.
            if (modeChanged)
            {
                RefreshActiveDrawingSettings();
            }
        }
        private void RefreshValidationSurface()
        {
            // Issues are cleared and refilled in full. OrderByDescending is stable, so issues of
            // equal Severity keep the state's order.
            Issues.Clear();
            if (State != null)
            {
                foreach (EntranceCompatibilityIssue issue in State.Validation.Issues
                             .OrderByDescending(i => i.Severity))
                {
                    Issues.Add(issue);
                }
            }
            RaisePropertyChanged(nameof(HasIssues));
            RaisePropertyChanged(nameof(IsOrderable));
            RaisePropertyChanged(nameof(ShowValidationTag));
            RaisePropertyChanged(nameof(ValidationTagLabel));
            RaisePropertyChanged(nameof(ValidationTagTooltip));
        }
        /// <summary>
        /// A change to job permissions only affects save availability, so only those properties are
        /// raised.
        /// </summary>
        private void OnActiveJobPermissionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanSaveCurrentScope));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            _saveEntranceCommand?.RaiseCanExecuteChanged();
        }
        private async Task SaveEntranceAction()
        {
            // With no entrance there is nothing to save; the command is disabled in that case
            // anyway.
            if (State?.Entrance == null)
            {
                return;
            }
            // Outside a job only the entrance record is written, so unsaved component
            // changes are asked about first.
            if (Scope != ObjectScope.Job && (State.IsFrameDirty || State.IsLeafDirty) &&
                !_messageDialog.Prompt(
                    "The frame and/or door leaf have unsaved changes. Those are saved from their own panels. Save the entrance anyway?",
                    "Unsaved component changes"))
            {
                return;
            }
            BusyMessage = "Saving...";
            IsBusy = true;
            bool close = false;
            try
            {
                Entrance entrance = State.Entrance;
                // Before writing, the entrance is stamped with the vendor, the dataset and the
                // current component ids. The frame id falls back to the entrance's own value,
                // while a missing leaf clears DoorLeaf1Id.
                entrance.VendorId = _vendor.Id;
                entrance.DatasetId = _appService.DatasetId;
                entrance.DoorFrameId = State.DoorFrame?.Id ?? entrance.DoorFrameId;
                entrance.DoorLeaf1Id = State.DoorLeaf?.Id;
                // Job scope writes into the open job; otherwise a create or an update goes through
                // the API, depending on Mode and the state's new-entrance flag.
                if (Scope == ObjectScope.Job)
                {
                    await PersistEntranceToJobAsync(entrance);
                }
                else if (Mode == ModificationMode.Create || State.IsNewEntrance)
                {
                    Entrance created = await _apiClient.Entrances.CreateAsync(
                        _mapper.Map<CreateEntranceRequest>(entrance));
                    // The new id is kept on the entrance, and Mode becomes Edit so a later save
                    // updates this record.
                    entrance.Id = created.Id;
                    Mode = ModificationMode.Edit;
                    State.MarkEntranceSaved();
                }
                else
                {
                    await _apiClient.Entrances.UpdateAsync(entrance);
                    State.IsEntranceDirty = false;
                }
                // Recorded on every successful path; GoBackWithSavedResult hands it back in
                // Entrance mode.
                State.LastSavedResult = entrance;
                RecordOrderability(entrance);
                // The editor closes only after a successful save; a failure is logged and the
                // editor stays open. Going back happens after finally, so IsBusy is already false.
                close = true;
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                IsBusy = false;
            }
            if (close)
            {
                GoBackWithSavedResult();
            }
        }

        private async Task PersistEntranceToJobAsync(Entrance entrance)
        {
            // Throws without a state, without an open job, without an entrance id, or when the id
            // is not in the job; SaveEntranceAction catches all of these.
            EntranceEditingState state = State
                                         ?? throw new InvalidOperationException("Cannot save without an editing state.");
            Job job = _appService.Job
                      ?? throw new InvalidOperationException("Cannot save. The current job is null.");
            if (string.IsNullOrEmpty(entrance.Id))
            {
                throw new InvalidOperationException("Cannot save a job entrance without an id.");
            }
            Entrance jobEntrance = job.Entrances.FirstOrDefault(e => e.Id == entrance.Id)
                                   ?? throw new InvalidOperationException(
                                       $"Entrance '{entrance.Id}' was not found in the job.");
            DoorFrame frame = state.DoorFrame;
            DoorLeaf leaf = state.DoorLeaf;
            // The parts used by the frame and leaf are ensured in the job before the entrance is
            // rewired; this step is skipped when there is no JobDataCache.
            if (_appService.JobDataCache != null)
            {
                if (frame != null)
                {
                    await _jobOperationsService.EnsureDoorFramePartsAreInJob(
                        _appService.JobDataCache, frame);
                }
                if (leaf != null)
                {
                    await _jobOperationsService.EnsureDoorLeafPartsAreInJob(
                        _appService.JobDataCache, leaf);
                }
            }

            // Values are copied onto the job's own entrance object, so the job holds the edits and
            // not just the copy this editor worked on.
            jobEntrance.Description = entrance.Description;
            jobEntrance.VendorId = entrance.VendorId;
            jobEntrance.DatasetId = entrance.DatasetId;
            jobEntrance.DoorFrameId = frame?.Id ?? entrance.DoorFrameId;
            jobEntrance.DoorLeaf1Id = leaf?.Id;
            // The frame is replaced only when the state has one, but the leaf is always assigned,
            // so a null leaf removes it from the job entrance.
            if (frame != null)
            {
                entrance.DoorFrame = frame;
                jobEntrance.DoorFrame = frame;
            }
            entrance.DoorLeaf1 = leaf;
            jobEntrance.DoorLeaf1 = leaf;
            // Every elevation with a command that uses this entrance is marked dirty, so it picks
            // up the changed entrance.
            MarkElevationsUsingEntranceDirty(job, jobEntrance.Id);
            if (frame != null)
            {
                // The saved markers are set only after the job entrance has been updated.
                state.MarkFrameSaved(frame);
            }
            if (leaf != null)
            {
                state.MarkLeafSaved(leaf);
            }
            state.MarkEntranceSaved();
        }
        private static void MarkElevationsUsingEntranceDirty(Job job, string entranceId)
        {
            foreach (Elevation elevation in job.Elevations)
            {
                // An elevation counts when any of its EntranceCommand entries has this entrance
                // id; other command types are ignored.
                if (elevation.Commands.OfType<EntranceCommand>()
                    .Any(c => c.EntranceId == entranceId))
                {
                    elevation.IsDirty = true;
                }
            }
        }
        private void RecordOrderability(Entrance entrance)
        {
            EntranceEditingState state = State;
            // Only issues with BlocksOrder count. With none, any earlier alert for this entrance
            // id is resolved; otherwise one alert is raised with their messages joined by spaces,
            // so "A." and "B." give "A. B.".
            var ungettable = state?.Validation.Issues.Where(i => i.BlocksOrder).ToList()
                             ?? new List<EntranceCompatibilityIssue>();
            if (ungettable.Count == 0)
            {
                _actionAlertService.Resolve("ENTRANCE_NOT_ORDERABLE", null, entrance.Id);
                return;
            }
            string detail = string.Join(" ", ungettable.Select(i => i.Message));
            _actionAlertService.Raise(new ActionAlert(
                "ENTRANCE_NOT_ORDERABLE",
                "Entrance configuration needs attention",
                $"'{Describe(entrance.Description)}' was saved, but it cannot be ordered yet. {detail}",
                "Review Entrance",
                null,
                entrance.Id));
        }
        /// <summary>
        /// For example, "Entrance" becomes "Entrance β".
        /// </summary>
        private static string FormatBetaTitle(string headline) => $"{headline} β";
        /// <summary>
        /// Closing asks first only when something is actually unsaved.
        /// </summary>
        private void CloseAction()
        {
            // Comparing with true also covers a null state, which closes without asking.
            if (State?.IsAnythingDirty == true &&
                !_messageDialog.Prompt(
                    "This entrance has unsaved changes. Close and discard them?",
                    "Discard changes?"))
            {
                return;
            }
            GoBackWithSavedResult();
        }
        /// <summary>
        /// Goes back, handing the last saved object of the current mode to the previous view.
        /// </summary>
        private void GoBackWithSavedResult()
        {
            // Frame mode returns LastSavedFrame, Leaf mode LastSavedLeaf, and Entrance mode
            // LastSavedResult; any of these is null when nothing was saved or there is no state.
            object goBackResult = EditorMode switch
            {
                EntranceEditorMode.Frame => State?.LastSavedFrame,
                EntranceEditorMode.Leaf => State?.LastSavedLeaf,
                _ => State?.LastSavedResult,
            };
            WindowManager.GoBack(goBackResult);
        }
    }
}
