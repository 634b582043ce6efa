/*
 * Runs the window that creates a new elevation, or edits an existing one, in the job currently
 * open in the app service. An elevation is either a regular one tied to a framing system or a
 * punched opening tied to an entrance. OnNavigatedTo reads the job and a
 * CreateEditElevationRequest, fills the finish, entrance and framing-system lists, wraps the
 * elevation, and resets the in-progress entrance builder. Property setters and picker commands
 * keep the elevation type, entrance builder, labor choice and Save enablement in step by
 * re-raising change notifications and SaveCommand.RaiseCanExecuteChanged. Save writes the
 * elevation and any needed entrance or framing system into the job cache, publishes events,
 * patches the job through the API, reprocesses the elevation and goes back with the saved model.
 */
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Labor;
using CalvaVex.MVVM.Controls;

namespace FendeVio.Modules.Main.UI.Elevations;

/// <summary>
/// The constructor does not set RegionManager, WindowManager or the three Notifier properties; they
/// are public settable members exposed through the aware interfaces. The commands call
/// WindowManager, and ElevationTypeWarning calls QuickToaster without a null check, so both must be
/// assigned before those paths run.
/// </summary>
public class NewElevationViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware,
    IToasterAware
{
    #region Dependency Injection

    private readonly IWindowNavigationService _navigationService;
    private readonly IAppService _appService;
    private readonly IMessageDialog _messageDialog;
    private readonly IErrorLogger _errorLogger;
    private readonly IEventAggregator _eventAggregator;
    private readonly IJobOperationsService _jobOperationsService;
    private readonly IApiClient _apiClient;
    private readonly IUserSettingsService _userSettingsService;
    private readonly ILocalUserSettingsService _localUserSettingsService;
    private readonly ILaborRulesetOptionService _laborConfigOptionService;

    #endregion

    #region Constructor

    public NewElevationViewModel(IWindowNavigationService navigationService, IAppService appService,
        IMessageDialog messageDialog, IErrorLogger errorLogger, IEventAggregator eventAggregator,
        IJobOperationsService jobOperationsService, IApiClient apiClient, IUserSettingsService userSettingsService,
        ILocalUserSettingsService localUserSettingsService, ILaborRulesetOptionService laborConfigOptionService)
    {
        _appService = appService;
        _messageDialog = messageDialog;
        _errorLogger = errorLogger;
        _navigationService = navigationService;
        _eventAggregator = eventAggregator;
        _jobOperationsService = jobOperationsService;
        _apiClient = apiClient;
        _userSettingsService = userSettingsService;
        _localUserSettingsService = localUserSettingsService;
        _laborConfigOptionService = laborConfigOptionService;
        // The three selection lists are created once here and later only cleared and refilled,
        // never replaced, so the bound collection instances stay the same across navigations.
        _framingSystemSelections = new ObservableCollection<FramingSystemSelection>();
        _entrancesSelections = new ObservableCollection<Entrance>();
        _entrancesWTransomSelections = new ObservableCollection<Entrance>();
    }

    #endregion
    #region Properties

    public IRegionManager RegionManager { get; set; }
    public IWindowManager WindowManager { get; set; }
    public Notifier Toaster { get; set; }
    public Notifier QuickToaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

    private string _title = "New Elevation";

    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    private string _vendorId;

    public string VendorId
    {
        get { return _vendorId; }
        set { SetProperty(ref _vendorId, value); }
    }

    private Vendor _vendor;

    public Vendor Vendor
    {
        get { return _vendor; }
        set { SetProperty(ref _vendor, value); }
    }

    private bool _isBusy;

    public bool IsBusy
    {
        get { return _isBusy; }
        set
        {
            // Save must not run while a save or a door frame fetch is in flight, so every change
            // to the busy flag re-queries CanSave, which returns false first when busy.
            SetProperty(ref _isBusy, value);
            SaveCommand.RaiseCanExecuteChanged();
        }
    }


    private ObservableCollection<FramingSystemSelection> _framingSystemSelections;

    public ObservableCollection<FramingSystemSelection> FramingSystemSelections
    {
        get { return _framingSystemSelections; }
        set { SetProperty(ref _framingSystemSelections, value); }
    }

    private ObservableCollection<Entrance> _entrancesSelections;

    public ObservableCollection<Entrance> EntrancesSelections
    {
        get { return _entrancesSelections; }
        set { SetProperty(ref _entrancesSelections, value); }
    }

    private ObservableCollection<Entrance> _entrancesWTransomSelections;

    public ObservableCollection<Entrance> EntrancesWTransomSelections
    {
        get { return _entrancesWTransomSelections; }
        set { SetProperty(ref _entrancesWTransomSelections, value); }
    }

    /// <summary>
    /// Computed from the effective type: PunchedOpeningWithTransom returns the list OnNavigatedTo
    /// filled with FrameWithTransomHeader entrances, and any other type returns the
    /// FrameWithoutTransom list. It has no backing field, so OnElevationTypeChanged and
    /// OnNavigatedTo raise its change notification by hand.
    /// </summary>
    public ObservableCollection<Entrance> EntranceSelections =>
        EffectiveElevationType == ElevationTypesEnum.PunchedOpeningWithTransom
            ? EntrancesWTransomSelections
            : EntrancesSelections;

    /// <summary>
    /// Uses the wrapper/model when available so we never show a different state than what was persisted.
    /// </summary>
    public ElevationTypesEnum EffectiveElevationType => Elevation?.ElevationType ?? SelectedElevationType;

    /// <summary>
    /// The only door frame type an entrance may use for the current punched opening type.
    /// </summary>
    public DoorFrameType RequiredDoorFrameType => EffectiveElevationType == ElevationTypesEnum.PunchedOpeningWithTransom
        ? DoorFrameType.FrameWithTransomHeader
        : DoorFrameType.FrameWithoutTransom;

    /// <summary>
    /// Starts in Build mode; ResetEntranceBuilder overwrites this from the saved preference and
    /// whether any existing entrance is available.
    /// </summary>
    private bool _isBuildNewEntrance = true;

    public bool IsBuildNewEntrance
    {
        get { return _isBuildNewEntrance; }
        set
        {
            SetProperty(ref _isBuildNewEntrance, value);
            // UseExistingEntrance is only the inverse of this flag, so the UI sees its change only
            // through this explicit notification.
            RaisePropertyChanged(nameof(UseExistingEntrance));

            if (value)
            {
                // Switching to Build discards any entrance picked in From Job mode, so a later
                // switch back starts with no selection and CanSave asks for a fresh pick.
                SelectedEntrance = null;
            }

            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    public bool UseExistingEntrance
    {
        get { return !IsBuildNewEntrance; }
        set
        {
            // Ignoring a repeated value keeps the local setting from being rewritten when the
            // binding echoes the current state.
            if (value == UseExistingEntrance)
            {
                return;
            }

            IsBuildNewEntrance = !value;
            // Only a change made through this property is persisted. ResetEntranceBuilder and
            // OnElevationTypeChanged set IsBuildNewEntrance directly, so when Build mode is forced
            // because no entrance exists, the saved preference for From Job is kept.
            _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.NewElevationUseExistingEntrance, value);
        }
    }

    /// <summary>
    /// True when the entrance list for the current elevation type has at least one entry. Computed,
    /// so callers raise it after filling lists or changing type.
    /// </summary>
    public bool CanUseExistingEntrance => EntranceSelections.Count > 0;

    public string EntranceModeToolTip
    {
        get
        {
            // The wording depends on whether From Job currently has anything to offer.
            if (!CanUseExistingEntrance)
            {
                return
                    "Build assembles this entrance from a door frame and a door leaf. Once this job has an entrance to reuse, you can switch to From Job and pick it here.";
            }

            return
                "Build assembles this entrance from a door frame and a door leaf. Switch to From Job to reuse an entrance already set up in this job.";
        }
    }

    /// <summary>
    /// The in-progress DataRow for the entrance being built. Created when the view is navigated to.
    /// </summary>
    private EntranceDataRow _newEntrance;

    /// <summary>
    /// The EntranceDataRow that the door frame and door leaf pickers write into.
    /// ResetEntranceBuilder replaces it with a new row wrapping an empty Entrance that has a fresh
    /// id and the job's vendor.
    /// </summary>
    public EntranceDataRow NewEntrance
    {
        get { return _newEntrance; }
        set { SetProperty(ref _newEntrance, value); }
    }

    private string _newEntranceDescription;

    /// <summary>
    /// Set by the first non-seeded write to NewEntranceDescription. While set, mark changes no
    /// longer reseed the entrance name; ResetEntranceBuilder clears it.
    /// </summary>
    private bool _entranceDescriptionWasEditedByUser;

    /// <summary>
    /// True only while SeedNewEntranceDescriptionFromMark writes the description, so that write is
    /// not mistaken for user typing.
    /// </summary>
    private bool _isSeedingEntranceDescription;

    public string NewEntranceDescription
    {
        get { return _newEntranceDescription; }
        set
        {
            // Once someone types over the suggested name, stop overwriting it with
            // the elevation mark as they keep editing. Only user keystrokes count -
            // the programmatic seed in SeedNewEntranceDescriptionFromMark must not trip this.
            if (!_isSeedingEntranceDescription)
            {
                _entranceDescriptionWasEditedByUser = true;
            }

            SetProperty(ref _newEntranceDescription, value);

            if (NewEntrance != null)
            {
                // The description is mirrored into the row as it changes;
                // BuildAndAddNewEntranceToJob also copies NewEntranceDescription onto the entrance
                // model at save time.
                NewEntrance.Description = value;
            }
        }
    }

    /// <summary>
    /// Bound state for the frame and leaf slots. These are also the CanExecute conditions of the
    /// select, edit and clear commands.
    /// </summary>
    public bool HasSelectedDoorFrame => NewEntrance?.DoorFrame != null;

    public bool HasSelectedDoorLeaf => NewEntrance?.DoorLeaf1 != null;

    public string NewEntranceValidationMessage
    {
        // Returns null until a frame is chosen. A frame type that differs from
        // RequiredDoorFrameType is reported before any size check. Otherwise the invalid fields
        // are joined in a fixed order: for example, invalid width and hand give "Door frame and
        // door leaf must have matching width, hand."
        get
        {
            EntranceDataRow entrance = NewEntrance;

            if (entrance?.DoorFrame == null)
            {
                return null;
            }

            if (entrance.DoorFrame.FrameType != RequiredDoorFrameType)
            {
                return "The selected door frame style is not compatible with this punched opening type.";
            }

            List<string> mismatches = new List<string>();

            if (entrance.IsWidthInvalid) mismatches.Add("width");
            if (entrance.IsHeightInvalid) mismatches.Add("height");
            if (entrance.IsHandInvalid) mismatches.Add("hand");

            if (mismatches.Count == 0)
            {
                return null;
            }

            return "Door frame and door leaf must have matching " + string.Join(", ", mismatches) + ".";
        }
    }

    private List<LaborRulesetOption> _laborConfigOptions = new List<LaborRulesetOption>();

    public List<LaborRulesetOption> LaborConfigOptions
    {
        get { return _laborConfigOptions; }
        set { SetProperty(ref _laborConfigOptions, value); }
    }

    private LaborRulesetOption _selectedLaborConfigOption;

    public LaborRulesetOption SelectedLaborConfigOption
    {
        get { return _selectedLaborConfigOption; }
        set
        {
            // Divider rows in the options list are headings, not choices, so picking one leaves
            // the current selection untouched.
            if (value?.IsDivider == true)
                return;

            SetProperty(ref _selectedLaborConfigOption, value);
        }
    }

    private Entrance _selectedEntrance;

    public Entrance SelectedEntrance
    {
        get { return _selectedEntrance; }
        set
        {
            // Picking an entrance can make Save possible or impossible, and for the transom type
            // can trigger the compatibility warning toast.
            SetProperty(ref _selectedEntrance, value);
            SaveCommand.RaiseCanExecuteChanged();
            ElevationTypeWarning();
        }
    }


    private ElevationTypesEnum _selectedElevationType;

    public ElevationTypesEnum SelectedElevationType
    {
        get { return _selectedElevationType; }
        set
        {
            // SetProperty reports whether the value really changed. The wrapper is updated so
            // EffectiveElevationType follows the pick, and the UI refresh runs every time. The
            // default labor choice is only re-evaluated on a real change, because it depends on
            // the punched or regular category.
            bool valueChanged = SetProperty(ref _selectedElevationType, value);
            if (Elevation != null) Elevation.ElevationType = SelectedElevationType;
            OnElevationTypeChanged();

            if (valueChanged)
            {
                ApplyDefaultLaborConfigForCurrentSelection();
            }
        }
    }

    private FramingSystemSelection _framingSystemSelection;

    public FramingSystemSelection FramingSystemSelection
    {
        get { return _framingSystemSelection; }
        set
        {
            // A new framing system can change the labor category (see
            // ResolveNewElevationLaborRateCategory), so a real change re-applies the default labor
            // configuration.
            bool valueChanged = SetProperty(ref _framingSystemSelection, value);
            SaveCommand.RaiseCanExecuteChanged();

            if (valueChanged)
            {
                ApplyDefaultLaborConfigForCurrentSelection();
            }
        }
    }

    public int FramingSystemCount => FramingSystemSelections.Count;

    private ObservableCollection<Finish> _finishSelections = new ObservableCollection<Finish>();

    public ObservableCollection<Finish> FinishSelections
    {
        get { return _finishSelections; }
        set { SetProperty(ref _finishSelections, value); }
    }

    private Finish _selectedFinish;

    public Finish SelectedFinish
    {
        get { return _selectedFinish; }
        set
        {
            SetProperty(ref _selectedFinish, value);

            // The "Use Job Finish" entry has a null Id, so choosing it stores a null FinishId on
            // the elevation, which means the job's finish applies.
            if (Elevation != null)
            {
                if (value?.Id == null) Elevation.FinishId = null;
                else Elevation.FinishId = value.Id;
            }
            RaisePropertyChanged(nameof(EffectiveFinishName));
            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Determines the finish name that will actually be applied to this elevation.
    /// </summary>
    public string EffectiveFinishName
    {
        // Prefers the explicit pick. With no pick, the job's FinishId is looked up in
        // FinishSelections; a missing match or a missing job gives "Unknown". For example, with no
        // pick and a job finish named Bronze in the list, the result is "Bronze".
        get
        {
            if (SelectedFinish != null)
            {
                return SelectedFinish.Name;
            }

            if (Job != null)
            {
                return FinishSelections.FirstOrDefault(f => f.Id == Job.FinishId)?.Name ?? "Unknown";
            }

            return "Unknown";
        }
    }

    private NewElevationWrapper _elevation;

    public NewElevationWrapper Elevation
    {
        get { return _elevation; }
        set
        {
            // Unhook from the old wrapper before swapping - otherwise every property
            // change while this dialog lives would keep poking SaveCommand forever.
            if (_elevation != null)
            {
                _elevation.PropertyChanged -= OnAddElevationFieldsChanged;
            }

            SetProperty(ref _elevation, value);
            SaveCommand.RaiseCanExecuteChanged();

            // Keep Save-enablement in step as the required fields come into being. CanSave is
            // only ever consulted when SaveCommand itself is raised, so without this the button
            // sat greyed-out even once the required fields for the current mode were all valid.
            if (_elevation != null)
            {
                _elevation.PropertyChanged += OnAddElevationFieldsChanged;
            }
        }
    }

    private Job _job;

    public Job Job
    {
        get { return _job; }
        set
        {
            // EffectiveFinishName falls back to the job's finish, so it must be refreshed whenever
            // the job changes.
            SetProperty(ref _job, value);
            RaisePropertyChanged(nameof(EffectiveFinishName));
        }
    }

    private ModificationMode _mode;

    public ModificationMode Mode
    {
        get { return _mode; }
        set { SetProperty(ref _mode, value); }
    }

    /// <summary>
    /// The mark the elevation had when opened in Edit mode; it stays null in Create mode. Save
    /// passes it with the new mark to ElevationCodeValidation.IsItValid.
    /// </summary>
    private string _currentCode;

    public string CurrentCode
    {
        get { return _currentCode; }
        set { SetProperty(ref _currentCode, value); }
    }

    /// <summary>
    /// Filled from the model's OriginalHeight in Edit mode. In Create mode it is handed to
    /// AddPunchedElevationWithEntrance for punched openings.
    /// </summary>
    private double _openingHeight;

    public double OpeningHeight
    {
        get { return _openingHeight; }
        set { SetProperty(ref _openingHeight, value); }
    }

    /// <summary>
    /// Set only by TryToAutoSelectALaborConfig. While false,
    /// ApplyDefaultLaborConfigForCurrentSelection does nothing.
    /// </summary>
    private bool _showLaborConfigOption;

    public bool ShowLaborConfigOption
    {
        get { return _showLaborConfigOption; }
        set { SetProperty(ref _showLaborConfigOption, value); }
    }

    #endregion

    #region INavigationAware Implementation

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Rebuilds all dialog state from the open job and the "request" navigation parameter. The
    /// method is async void, so a failure is caught and passed to Catch2, and the fields set before
    /// the failure stay as they were.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
            Job = _appService.Job;
            if (Job == null)
            {
                throw new InvalidOperationException("No job is open. Cannot open NewElevationView.");
            }

            if (Job.VendorId == null)
            {
                throw new InvalidOperationException("Job.VendorId cannot be null.");
            }

            var request = (CreateEditElevationRequest)navigationContext.Parameters["request"];
            Mode = request.Mode;
            VendorId = Job.VendorId;
            Vendor = Job.Vendor;
            // Clearing before refilling keeps the lists from duplicating entries when the view is
            // navigated to again.
            FramingSystemSelections.Clear();
            EntrancesSelections.Clear();
            EntrancesWTransomSelections.Clear();
            FinishSelections.Clear();
            // A synthetic Finish with a null Id is placed first as the "Use Job Finish" option.
            // Its label embeds the job finish name, for example "Bronze (Use Job Finish)", or
            // "Unknown (Use Job Finish)" when the job's FinishId matches none of its finishes.
            Finish jobFinish = Job.Finishes.FirstOrDefault(f => f.Id == Job.FinishId);
            Finish defaultFromJob = new Finish(null, Job.VendorId, $"{jobFinish?.Name ?? "Unknown"} (Use Job Finish)");
            FinishSelections.Add(defaultFromJob);
            FinishSelections.AddRange(Job.Finishes);

            // Job entrances are split by door frame type into the two lists EntranceSelections
            // chooses between. An entrance whose frame is of another type lands in neither list.
            // Every entrance is expected to have a DoorFrame.
            foreach (var entrance in Job.Entrances)
            {
                if (entrance.DoorFrame.FrameType == DoorFrameType.FrameWithoutTransom)
                {
                    EntrancesSelections.Add(entrance);
                }

                if (entrance.DoorFrame.FrameType == DoorFrameType.FrameWithTransomHeader)
                {
                    EntrancesWTransomSelections.Add(entrance);
                }
            }

            if (Mode == ModificationMode.Edit)
            {
                Title = "Edit Elevation Details...";
                if (request.Elevation == null)
                {
                    throw new NullReferenceException(
                        $"{nameof(NewElevationView)} was opened in Edit mode but the {nameof(CreateEditElevationRequest.Elevation)} property of the request was null.");
                }

                // The wrapper holds a deep copy, so edits made in the dialog do not touch the
                // job's elevation. The Edit branch of Save writes the accepted values onto the
                // cached model instead.
                Elevation = new NewElevationWrapper(request.Elevation.DeepCopy());
                CurrentCode = Elevation.Mark;

                if (!string.IsNullOrEmpty(Elevation.FinishId))
                {
                    SelectedFinish = FinishSelections.FirstOrDefault(f => f.Id == Elevation.FinishId);
                }
                else
                {
                    SelectedFinish = FinishSelections.FirstOrDefault(f => f.Id == null); // Default/"Use Job Finish" generic option
                }

                // The entrance in use is recovered from the first EntranceCommand and matched by
                // id in the list for the elevation's type. If the entrance is not in that list,
                // SelectedEntrance stays null and From Job Save stays disabled.
                if (Elevation.IsPunchOpening)
                {
                    EntranceCommand entranceCommand = Elevation.Model.Commands
                        .OfType<EntranceCommand>()
                        .FirstOrDefault();

                    if (entranceCommand != null)
                    {
                        if (Elevation.ElevationType == ElevationTypesEnum.PunchedOpeningWithTransom)
                        {
                            SelectedEntrance = EntrancesWTransomSelections.FirstOrDefault(e =>
                                e.Id == entranceCommand.EntranceId);
                        }

                        if (Elevation.ElevationType == ElevationTypesEnum.PunchedOpening)
                        {
                            SelectedEntrance = EntrancesSelections.FirstOrDefault(e =>
                                e.Id == entranceCommand.EntranceId);
                        }
                    }
                }

                OpeningHeight = Elevation.Model.OriginalHeight;
            }
            else
            {
                Title = "New Elevation";
                Elevation = new NewElevationWrapper();
                // Options must be loaded before the auto-select, because TrySelectLaborConfig
                // searches LaborConfigOptions.
                await LoadLaborConfigurations();
                await TryToAutoSelectALaborConfig();

                // New elevations start on the "Use Job Finish" entry, and the wrapper's FinishId
                // is set to null to match.
                SelectedFinish = FinishSelections.FirstOrDefault(f => f.Id == null);
                Elevation.FinishId = null;

                RoamingUserSettings uset = await _userSettingsService.GetRoamingUserSettings();

                if (uset?.EditorSettings?.MakeUnmodifiedPanelsEqualForNewElevations ?? false)
                {
                    Elevation.Model.MakeUnmodifiedPanelsEqual = true;
                }
            }

            // Runs after Elevation and the entrance lists are set, because it reads
            // CanUseExistingEntrance and seeds the entrance name from Elevation.Mark.
            ResetEntranceBuilder();
            // Framing systems already used by job elevations are listed first with a "Used by:"
            // note, then the job's remaining systems marked "Unused". Catalog picks are appended
            // later by AddSystemToDropDown.
            PopulateUsedFramingSystemsFromJob();
            PopulateUnusedFramingSystemsFromJob();
            RaisePropertyChanged(nameof(FramingSystemSelections));
            RaisePropertyChanged(nameof(FramingSystemCount));
            RaisePropertyChanged(nameof(EntranceSelections));
            RaisePropertyChanged(nameof(CanUseExistingEntrance));
            RaisePropertyChanged(nameof(EntranceModeToolTip));

            // A regular elevation gets a framing system preselected only when the job already has
            // elevations. In Create mode the choice comes from the last regular elevation and
            // returns early; in Edit mode it is the entry whose FrameId matches the elevation's
            // own.
            if (!Elevation.IsPunchOpening && Job.Elevations.Count > 0)
            {
                if (Mode == ModificationMode.Create)
                {
                    SelectFrameAndLaborFromLastElevationIfNoOtherSelectionWasMade();
                    return;
                }

                FramingSystemSelection =
                    FramingSystemSelections.FirstOrDefault(s => s.FrameId == Elevation.FrameId);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// Preselects the framing system of the job's last non-punched elevation, if one exists. When
    /// no labor option is selected yet, it tries a fallback id. For example, with no recorded
    /// last-applied id and a last elevation whose Labor.RulesetId is R, the first non-divider
    /// option whose Configuration.Id is R is chosen.
    /// </summary>
    private void SelectFrameAndLaborFromLastElevationIfNoOtherSelectionWasMade()
    {
        if (Job == null)
        {
            throw new InvalidOperationException("Cannot call this function without first setting the Job property");
        }

        var regularElevations = Job.Elevations.Where(e => !e.IsPunchOpening);
        Elevation lastRegularElevation = regularElevations.Any() ? regularElevations.Last() : null;
        string lastFrameId = lastRegularElevation?.FrameId;

        if (lastFrameId != null)
        {
            FramingSystemSelection = FramingSystemSelections.FirstOrDefault(s => s.FrameId == lastFrameId);
        }

        if (SelectedLaborConfigOption == null)
        {
            // Fall back to the labor config this user applied to their last new
            // elevation, then to whatever the last non-punch elevation
            // already references.
            string fallbackId = _laborConfigOptionService.LastAppliedLaborConfigId
                                ?? lastRegularElevation?.Labor?.RulesetId;

            if (fallbackId != null)
            {
                SelectedLaborConfigOption = LaborConfigOptions.FirstOrDefault(o =>
                    !o.IsDivider && o.Configuration?.Id == fallbackId);
            }
        }
    }

    private async Task TryToAutoSelectALaborConfig()
    {
        // The labor picker is hidden unless the roaming setting
        // ShowLaborConfigurationsInNewElevation is on and the mode is Create. Missing settings
        // count as off.
        ShowLaborConfigOption = false;

        RoamingUserSettings uset = await _userSettingsService.GetRoamingUserSettings();
        bool shouldApplyDefaultLaborConfig = (uset?.EditorSettings.ShowLaborConfigurationsInNewElevation ?? false) &&
                                             Mode == ModificationMode.Create;

        if (!shouldApplyDefaultLaborConfig)
        {
            return;
        }

        ShowLaborConfigOption = true;
        ApplyDefaultLaborConfigForCurrentSelection();
    }

    /// <summary>
    /// Applies only in Create mode with the labor picker shown. It tries the job's default
    /// configuration for the current labor category, then the configuration last applied by this
    /// user. If neither resolves to an option in LaborConfigOptions, the selection is cleared.
    /// </summary>
    private void ApplyDefaultLaborConfigForCurrentSelection()
    {
        if (Mode != ModificationMode.Create || !ShowLaborConfigOption)
        {
            return;
        }

        LaborSettings laborSettings = _appService?.JobDataCache?.Model.LaborConfiguration;
        LaborRateCategory? category = ResolveNewElevationLaborRateCategory();

        if (TrySelectLaborConfig(laborSettings?.GetDefaultLaborConfigurationId(category)))
        {
            return;
        }

        if (TrySelectLaborConfig(_laborConfigOptionService.LastAppliedLaborConfigId))
        {
            return;
        }

        SelectedLaborConfigOption = null;
    }

    private LaborRateCategory? ResolveNewElevationLaborRateCategory()
    {
        // Punched openings map straight to the PunchedOpening category. Regular ones use the
        // selected framing system's category, and null means no frame is chosen yet.
        if (Elevation?.IsPunchOpening == true)
        {
            return LaborRateCategory.PunchedOpening;
        }

        FramingSystem frame = FramingSystemSelection?.Model;

        if (frame != null)
        {
            return LaborRateCategoryMapping.FromFrameCategory(frame.Category);
        }

        return null;
    }

    /// <summary>
    /// Returns false for a null or empty id, or for an id that matches no non-divider option. On
    /// success the option becomes the selection.
    /// </summary>
    private bool TrySelectLaborConfig(string configId)
    {
        if (string.IsNullOrEmpty(configId))
        {
            return false;
        }

        LaborRulesetOption option = LaborConfigOptions.FirstOrDefault(o =>
            !o.IsDivider && o.Configuration?.Id == configId);

        if (option == null)
        {
            return false;
        }

        SelectedLaborConfigOption = option;
        return true;
    }

    private async Task LoadLaborConfigurations()
    {
        LaborConfigOptions = await _laborConfigOptionService.BuildOptionsAsync(Job);
    }

    private void PopulateUsedFramingSystemsFromJob()
    {
        if (Job == null)
        {
            throw new InvalidOperationException("Cannot call this function without first setting the Job property");
        }

        // Elevations are grouped by FrameId into one "Used by" line per framing system. For
        // example, elevations A1 and A2 on the same frame build "Used by: A1, A2, ", and the
        // trailing two characters are removed to give "Used by: A1, A2". A group is never empty,
        // so the removal stays in range. Groups whose FrameId matches no job framing system add no
        // entry.
        foreach (IGrouping<string, Elevation> group in Job.Elevations.GroupBy(e => e.FrameId))
        {

            var elevationsUsingMe = new StringBuilder();
            elevationsUsingMe.Append("Used by: ");

            FramingSystem framingSystem = Job.FramingSystems.Find(fs => fs.Id == group.Key);

            foreach (Elevation el in group)
            {
                elevationsUsingMe.Append(el.Code);
                elevationsUsingMe.Append(", ");
            }

            elevationsUsingMe.Remove(elevationsUsingMe.Length - 2, 2);

            if (framingSystem != null)
            {
                FramingSystemSelections.Add(new FramingSystemSelection(framingSystem.Id, framingSystem.Description,
                    elevationsUsingMe.ToString(), VendorObjectCopySource.Job, framingSystem));
            }
        }
    }

    private void PopulateUnusedFramingSystemsFromJob()
    {
        if (Job == null)
        {
            throw new InvalidOperationException("Cannot call this function without first setting the Job property");
        }

        foreach (FramingSystem framingSystem in Job.FramingSystems)
        {
            // A framing system counts as used when any job elevation references its Id. Those
            // systems were already listed by PopulateUsedFramingSystemsFromJob, so only the rest
            // are added.
            bool used = Job.Elevations.ToList().Any(elevation => elevation.FrameId == framingSystem.Id);

            if (!used)
            {
                FramingSystemSelections.Add(
                    new FramingSystemSelection(framingSystem.Id, framingSystem.Description, "Unused",
                        VendorObjectCopySource.Job, framingSystem));
            }
        }
    }

    /// <summary>
    /// Warns with a toast only when the elevation is the transom type and the chosen entrance's
    /// frame is not FrameWithTransomHeader. It does not block anything itself; CanSave refuses Save
    /// in that same case.
    /// </summary>
    private void ElevationTypeWarning()
    {
        if (Elevation == null)
        {
            return;
        }

        if (Elevation.ElevationType == ElevationTypesEnum.PunchedOpeningWithTransom)
        {
            if (SelectedEntrance != null)
            {
                if (SelectedEntrance.DoorFrame.FrameType != DoorFrameType.FrameWithTransomHeader)
                {
                    QuickToaster.ShowWarning(
                        "This punched opening type is not compatible with non-transom entrance configurations.");
                }
            }
        }
    }

    #endregion

    #region Commands

    private DelegateCommand _saveCommand;

    public DelegateCommand SaveCommand
    {
        // Created lazily on first access. The setters call RaiseCanExecuteChanged on it, and this
        // getter guarantees an instance exists for those calls.
        get { return _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave)); }
    }

    /// <summary>
    /// Save needs a non-busy state and an elevation with a mark. A punched opening also needs
    /// either a valid built entrance or a picked one. A regular elevation needs a framing system
    /// selection.
    /// </summary>
    private bool CanSave()
    {
        if (IsBusy)
        {
            return false;
        }

        if (Elevation == null || Elevation.Mark == null)
        {
            return false;
        }

        if (Elevation.IsPunchOpening)
        {
            if (IsBuildNewEntrance)
            {
                // In Build mode the in-progress entrance needs a frame of the required type and
                // must report itself valid, which covers the size and hand checks shown by
                // NewEntranceValidationMessage.
                if (NewEntrance?.DoorFrame == null ||
                    NewEntrance.DoorFrame.FrameType != RequiredDoorFrameType ||
                    !NewEntrance.IsValid)
                {
                    return false;
                }
            }
            else
            {
                if (SelectedEntrance == null)
                {
                    return false;
                }

                if (Elevation.ElevationType == ElevationTypesEnum.PunchedOpeningWithTransom &&
                    SelectedEntrance.DoorFrame.FrameType != DoorFrameType.FrameWithTransomHeader)
                {
                    return false;
                }
            }
        }
        else
        {
            if (FramingSystemSelection == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Async void command handler. Guard failures throw into the catch and are logged. The
    /// wrapper's Validate failing or a duplicate mark returns before IsBusy is set, and the finally
    /// block clears IsBusy either way.
    /// </summary>
    private async void Save()
    {
        try
        {
            if (Job == null)
            {
                throw new InvalidOperationException("No job is open. Cannot open NewElevationView.");
            }

            if (_appService.JobDataCache == null)
            {
                throw new InvalidOperationException("_appService.JobDataCache. Cannot be null.");
            }

            if (Elevation == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the Elevation property");
            }

            // Failed wrapper validation stops the save silently; the wrapper is relied on to
            // surface its own errors.
            if (!Elevation.Validate())
            {
                return;
            }

            if (!ElevationCodeValidation.IsItValid(Job, Elevation.Mark, CurrentCode))
            {
                _messageDialog.ShowMessage("Elevation mark is already in use.\r\nThe mark must be unique.",
                    "Needs Unique Mark");
                return;
            }

            IsBusy = true;

            Elevation elevationModel;

            if (Mode == ModificationMode.Create)
            {
                // A new elevation saves its wrapper's own model. The chosen labor ruleset is
                // deep-copied into the job if the job lacks a ruleset with that Id, and the
                // elevation only stores the ruleset id.
                elevationModel = Elevation.Model;

                LaborRuleset selectedConfig = SelectedLaborConfigOption?.Configuration;

                if (selectedConfig != null)
                {
                    Job activeJob = _appService.Job;

                    if (activeJob != null && activeJob.LaborRulesets.All(c => c.Id != selectedConfig.Id))
                    {
                        activeJob.LaborRulesets.Add(selectedConfig.DeepCopy());
                    }

                    elevationModel.Labor = new ElevationLaborRules() { RulesetId = selectedConfig.Id };

                    // Recording the id makes it LastAppliedLaborConfigId, the fallback used for
                    // the next new elevation's default labor choice.
                    _laborConfigOptionService.RecordApplied(selectedConfig.Id);
                    _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Publish();
                }
            }
            else
            {
                // Edit mode writes to the cached elevation model found by matching ElevationId to
                // the wrapper model's Id, not to the deep copy the dialog edited.
                ElevationDataCache elevationDataCache = _appService.JobDataCache.Elevations
                    .FirstOrDefault(e => e.Value.ElevationId == Elevation.Model.Id).Value;

                elevationModel = elevationDataCache.Model;
            }


            if (Elevation.IsPunchOpening)
            {
                // A punched opening is tied to an entrance rather than a framing system, so its
                // frame id is cleared.
                Elevation.FrameId = null;
                JobDataCache jobCache = _appService.JobDataCache;

                if (Job == null)
                {
                    throw new InvalidOperationException("Cannot call this function without first setting the Job property");
                }

                Entrance entrance;

                if (IsBuildNewEntrance)
                {
                    entrance = await BuildAndAddNewEntranceToJob(jobCache);
                }
                else
                {
                    if (SelectedEntrance == null)
                    {
                        throw new InvalidOperationException(
                            "Cannot call this function for a punched opening when the SelectedEntrance property is null");
                    }

                    // An entrance already in the job is reused as is. Otherwise a copy is fetched
                    // and added to the job: a null DatasetId takes the predefined fetch, and any
                    // other value takes the dataset fetch.
                    Entrance jobEntrance = Job.Entrances.FirstOrDefault((e) => e.Id == SelectedEntrance.Id);

                    if (jobEntrance != null)
                    {
                        entrance = jobEntrance;
                    }
                    else if (SelectedEntrance.DatasetId == null)
                    {
                        entrance = await SaveTheCalvobexEntranceToTheJob(jobCache);
                    }
                    else
                    {
                        entrance = await SaveTheDatasetEntranceToTheJob(jobCache);
                    }
                }

                Elevation.EntranceId = entrance.Id;

                if (Mode == ModificationMode.Create)
                {
                    // New punched openings are created through the job operations service with the
                    // entrance and opening height, then announced as added and made the active
                    // elevation.
                    _jobOperationsService.AddPunchedElevationWithEntrance(jobCache, elevationModel, entrance, OpeningHeight);
                    _eventAggregator.GetEvent<ElevationAddedEvent>().Publish(elevationModel.Id);
                    _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(new ElevationWrapper(Elevation.Model));
                }
                else
                {
                    // Editing a punched opening repoints its first EntranceCommand to the
                    // entrance, resizes the elevation to the entrance's door frame, copies name
                    // and mark, and marks it dirty.
                    elevationModel.Commands.OfType<EntranceCommand>().First().EntranceId = entrance.Id;
                    elevationModel.OriginalWidth = entrance.DoorFrame.Width;
                    elevationModel.OriginalHeight = entrance.DoorFrame.Height;
                    elevationModel.Name = Elevation.Description;
                    elevationModel.Code = Elevation.Mark;
                    elevationModel.IsDirty = true;
                }
            }
            else
            {
                if (FramingSystemSelection == null)
                {
                    throw new InvalidOperationException(
                        "Cannot call this function for a punched opening when the FramingSystemSelection property is null");
                }

                FramingSystem frame;

                // A selection already from the job uses that framing system as is. A catalog
                // selection's model is given a new Id, with the catalog Id kept in OriginalId, and
                // is added to the job along with its parts before the elevation references it.
                if (FramingSystemSelection.Source == VendorObjectCopySource.Job)
                {
                    frame = FramingSystemSelection.Model;
                }
                else
                {
                    frame = FramingSystemSelection.Model;
                    frame.OriginalId = frame.Id; // Only required when creating from a copy
                    frame.Id = ObjectId.GenerateNewId().ToString();
                    Job activeJob = Job ?? throw new InvalidOperationException("No job is open. Cannot open NewElevationView.");
                    await _jobOperationsService.AddFramingSystemAndParts(activeJob, frame);
                }

                // A null Id identifies an elevation not yet in the job. It receives a fresh
                // ObjectId and the frame id, is added to the cache, and is announced as added and
                // active.
                if (elevationModel.Id == null)
                {
                    elevationModel.Id = ObjectId.GenerateNewId().ToString();
                    elevationModel.FrameId = frame.Id;
                    _appService.JobDataCache.AddElevation(elevationModel);
                    _eventAggregator.GetEvent<ElevationAddedEvent>().Publish(elevationModel.Id);
                    _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(new ElevationWrapper(Elevation.Model));
                }
                else
                {
                    elevationModel.Name = Elevation.Description;
                    elevationModel.Code = Elevation.Mark;
                    elevationModel.FinishId = Elevation.FinishId;


                    // The framing system is only re-applied when the chosen one differs from the
                    // elevation's current FrameId.
                    if (FramingSystemSelection.FrameId != elevationModel.FrameId)
                    {
                        await _jobOperationsService.ApplyFramingSystemToElevation(_appService.JobDataCache, elevationModel, frame);
                    }

                    elevationModel.IsDirty = true;
                }
            }

            // If the active elevation's framing system object no longer matches its model's
            // FrameId, for example after the edit above changed the frame, it is re-resolved from
            // the job's framing systems.
            if (_appService.ActiveElevation != null && _appService.Job != null)
            {
                if (_appService.ActiveElevation.FramingSystem?.Id != _appService.ActiveElevation.Model.FrameId)
                {
                    _appService.ActiveElevation.FramingSystem = _appService.Job.FramingSystems.FirstOrDefault(fs => fs.Id == _appService.ActiveElevation.Model.FrameId);
                }
            }

            // The job is patched to the API first, then the elevation is reprocessed, and only
            // then does the window go back with the saved model as its result.
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            await _appService.ProcessElevation(Elevation.Model);
            WindowManager.GoBack(elevationModel);
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Builds a new standalone entrance (door frame + optional door leaf) from the in-progress entrance,
    /// gives it fresh ids and adds it to this job.
    /// </summary>
    private async Task<Entrance> BuildAndAddNewEntranceToJob(JobDataCache jobCache)
    {
        if (Job?.VendorId == null)
        {
            throw new InvalidOperationException("Cannot call this function without first setting the Job property");
        }

        if (NewEntrance?.DoorFrame == null)
        {
            throw new InvalidOperationException("Cannot build an entrance before a door frame has been selected");
        }

        // The in-progress model becomes the saved entrance. It gets the job's vendor, the app's
        // dataset and the typed description. The entrance, its frame and any leaf all get fresh
        // ObjectIds, so the job copy shares no ids with the frame or leaf it was built from. The
        // foreign-key ids are rewritten to match.
        Entrance entrance = NewEntrance.Model;
        entrance.VendorId = Job.VendorId;
        entrance.DatasetId = _appService.DatasetId;
        entrance.Description = NewEntranceDescription;
        entrance.Id = ObjectId.GenerateNewId().ToString();
        entrance.DoorFrame.Id = ObjectId.GenerateNewId().ToString();
        entrance.DoorFrameId = entrance.DoorFrame.Id;

        if (entrance.DoorLeaf1 != null)
        {
            entrance.DoorLeaf1.Id = ObjectId.GenerateNewId().ToString();
            entrance.DoorLeaf1Id = entrance.DoorLeaf1.Id;
        }
        else
        {
            entrance.DoorLeaf1Id = null;
        }

        await AddEntranceWithPartsToJob(entrance, jobCache);

        return entrance;
    }

    /// <summary>
    /// Fetches the full entrance, its door frame and any leaf by id from the dataset API. It throws
    /// if the frame cannot be found, then gives the entrance a new Id before adding it with its
    /// parts to the job.
    /// </summary>
    private async Task<Entrance> SaveTheDatasetEntranceToTheJob(JobDataCache jobCache)
    {
        if (SelectedEntrance == null)
        {
            throw new InvalidOperationException(
                "Cannot call this function for a punched opening when the SelectedEntrance property is null");
        }

        Entrance entrance = await _apiClient.Entrances.GetAsync(SelectedEntrance.Id);
        entrance.DoorFrame = await _apiClient.DoorFrames.GetByIdAsync(entrance.DoorFrameId, entrance.VendorId);

        if (entrance.DoorFrame == null)
        {
            throw new Exception(
                $"Unable to find door frame '{entrance.DoorFrameId}' for creating new punched opening.");
        }

        if (entrance.DoorLeaf1Id != null)
        {
            entrance.DoorLeaf1 = await _apiClient.DoorLeaves.GetByIdAsync(entrance.DoorLeaf1Id, entrance.VendorId);
        }

        entrance.Id = ObjectId.GenerateNewId().ToString();

        await AddEntranceWithPartsToJob(entrance, jobCache);

        return entrance;
    }

    /// <summary>
    /// Same steps as SaveTheDatasetEntranceToTheJob, but through the predefined endpoints and
    /// without a null check on the fetched frame.
    /// </summary>
    private async Task<Entrance> SaveTheCalvobexEntranceToTheJob(JobDataCache jobCache)
    {
        if (SelectedEntrance == null)
        {
            throw new InvalidOperationException(
                "Cannot call this function for a punched opening when the SelectedEntrance property is null");
        }

        Entrance entrance = await _apiClient.Entrances.GetPredefinedAsync(SelectedEntrance.Id);
        entrance.DoorFrame = await _apiClient.DoorFrames.GetPredefinedAsync(entrance.DoorFrameId, entrance.VendorId);

        if (entrance.DoorLeaf1Id != null)
        {
            entrance.DoorLeaf1 = await _apiClient.DoorLeaves.GetPredefinedAsync(entrance.DoorLeaf1Id, entrance.VendorId);
        }

        entrance.Id = ObjectId.GenerateNewId().ToString();

        await AddEntranceWithPartsToJob(entrance, jobCache);

        return entrance;
    }


    /// <summary>
    /// The frame's parts, and the leaf's parts when there is a leaf, are ensured in the job before
    /// the entrance itself is added to the cache.
    /// </summary>
    private async Task AddEntranceWithPartsToJob(Entrance entrance, JobDataCache jobCache)
    {
        await _jobOperationsService.EnsureDoorFramePartsAreInJob(jobCache, entrance.DoorFrame);

        if (entrance.DoorLeaf1 != null)
        {
            await _jobOperationsService.EnsureDoorLeafPartsAreInJob(jobCache, entrance.DoorLeaf1);
        }

        jobCache.AddEntrance(entrance);
    }

    private DelegateCommand _cancelCommand;

    public DelegateCommand CancelCommand
    {
        get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel)); }
    }

    private void Cancel()
    {
        // Leaves without a result, so nothing is saved.
        WindowManager.GoBack();
    }

    private DelegateCommand _browseEntrance;

    public DelegateCommand BrowseEntranceCommand
    {
        get { return _browseEntrance ?? (_browseEntrance = new DelegateCommand(BrowseEntrance)); }
    }

    /// <summary>
    /// Opens the entrance list filtered to the frame type for this elevation type. Any type other
    /// than PunchedOpening uses the transom filter. A picked entrance is appended to the matching
    /// list, the From Job state is refreshed, and the entrance becomes the selection.
    /// </summary>
    private void BrowseEntrance()
    {
        try
        {
            if (Elevation == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the Elevation property");
            }

            if (VendorId == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the VendorId property");
            }

            NavigationParameters parameters;

            if (Elevation.ElevationType == ElevationTypesEnum.PunchedOpening)
            {
                parameters = new NavigationParameters()
                {
                    {
                        "request",
                        new EntrancesListViewRequest(VendorId, true, DoorFrameType.FrameWithoutTransom, null)
                    }
                };
            }
            else
            {
                parameters = new NavigationParameters()
                {
                    {
                        "request",
                        new EntrancesListViewRequest(VendorId, true, DoorFrameType.FrameWithTransomHeader, null)
                    }
                };
            }

            Entrance selectedEntrance = (Entrance)WindowManager.ShowDialog("EntrancesListView", parameters);

            if (selectedEntrance == null)
            {
                return;
            }

            if (Elevation.Model.ElevationType == ElevationTypesEnum.PunchedOpening)
            {
                EntrancesSelections.Add(selectedEntrance);
            }
            else
            {
                EntrancesWTransomSelections.Add(selectedEntrance);
            }

            RaisePropertyChanged(nameof(CanUseExistingEntrance));
            RaisePropertyChanged(nameof(EntranceModeToolTip));
            SelectedEntrance = selectedEntrance;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _browseEntranceTemplateCommand;

    public DelegateCommand BrowseEntranceTemplateCommand
    {
        get { return _browseEntranceTemplateCommand ?? (_browseEntranceTemplateCommand = new DelegateCommand(BrowseEntranceTemplate)); }
    }

    /// <summary>
    /// Uses a picked entrance only as a template: its frame and leaf are copied into the
    /// in-progress entrance, while the builder's own id and description stay. A pick without a door
    /// frame is ignored.
    /// </summary>
    private void BrowseEntranceTemplate()
    {
        try
        {
            if (VendorId == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the VendorId property");
            }

            if (NewEntrance == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the NewEntrance property");
            }

            NavigationParameters parameters = new NavigationParameters()
            {
                {
                    "request",
                    new EntrancesListViewRequest(VendorId, true, RequiredDoorFrameType, null)
                }
            };

            Entrance selectedEntrance = (Entrance)WindowManager.ShowDialog("EntrancesListView", parameters);

            if (selectedEntrance?.DoorFrame == null)
            {
                return;
            }

            NewEntrance.DoorFrame = selectedEntrance.DoorFrame;
            NewEntrance.DoorFrameId = selectedEntrance.DoorFrame.Id;
            NewEntrance.DoorLeaf1 = selectedEntrance.DoorLeaf1;
            NewEntrance.DoorLeaf1Id = selectedEntrance.DoorLeaf1?.Id;
            NewEntrance.Validate();
            RefreshEntranceBuilderState();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _selectDoorFrameCommand;

    public DelegateCommand SelectDoorFrameCommand
    {
        get { return _selectDoorFrameCommand ?? (_selectDoorFrameCommand = new DelegateCommand(SelectDoorFrame)); }
    }

    /// <summary>
    /// The catalog picker is filtered to RequiredDoorFrameType. The full frame is then fetched:
    /// with a null DatasetId it comes from the predefined endpoint under the vendor's ParentId,
    /// otherwise it is fetched by id under the job's vendor.
    /// </summary>
    private async void SelectDoorFrame()
    {
        try
        {
            if (VendorId == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the VendorId property");
            }

            if (NewEntrance == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the NewEntrance property");
            }

            var request = new DoorFramesPickerRequest(VendorId, ObjectScope.Catalog)
            {
                DoorFrameTypeFilter = RequiredDoorFrameType
            };
            DoorFrame selectedFrame =
                (DoorFrame)WindowManager.ShowDialog("DoorFramesPickerView", request);

            if (selectedFrame == null)
            {
                return;
            }

            IsBusy = true;
            DoorFrame frame = selectedFrame.DatasetId == null
                ? await _apiClient.DoorFrames.GetPredefinedAsync(selectedFrame.Id, Vendor.ParentId)
                : await _apiClient.DoorFrames.GetByIdAsync(selectedFrame.Id, VendorId);

            // A fresh frame choice starts clean - a leaf picked against the old frame has no
            // meaning against a new one, frame type included.
            NewEntrance.DoorLeaf1 = null;
            NewEntrance.DoorLeaf1Id = null;
            NewEntrance.DoorFrame = frame;
            NewEntrance.DoorFrameId = frame.Id;
            NewEntrance.Validate();
            RefreshEntranceBuilderState();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private DelegateCommand _selectDoorLeafCommand;

    public DelegateCommand SelectDoorLeafCommand
    {
        get
        {
            return _selectDoorLeafCommand ?? (_selectDoorLeafCommand =
                new DelegateCommand(SelectDoorLeaf, () => HasSelectedDoorFrame));
        }
    }

    /// <summary>
    /// Enabled only once a frame exists. The leaf picker receives the current frame, and a leaf
    /// picked there replaces any earlier leaf.
    /// </summary>
    private void SelectDoorLeaf()
    {
        try
        {
            if (VendorId == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the VendorId property");
            }

            if (NewEntrance?.DoorFrame == null)
            {
                throw new InvalidOperationException(
                    "Cannot select a door leaf before a door frame has been selected");
            }

            var request = new DoorLeavesPickerRequest(VendorId, NewEntrance.DoorFrame);
            DoorLeaf selectedLeaf =
                (DoorLeaf)WindowManager.ShowDialog("DoorLeavesPickerView", request);

            if (selectedLeaf == null)
            {
                return;
            }

            NewEntrance.DoorLeaf1 = selectedLeaf;
            NewEntrance.DoorLeaf1Id = selectedLeaf.Id;
            NewEntrance.Validate();
            RefreshEntranceBuilderState();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _editDoorFrameCommand;

    public DelegateCommand EditDoorFrameCommand
    {
        get
        {
            return _editDoorFrameCommand ?? (_editDoorFrameCommand =
                new DelegateCommand(EditDoorFrame, () => HasSelectedDoorFrame));
        }
    }

    /// <summary>
    /// Opens the frame editor on the current frame. A null result means the editor was closed
    /// without a result, and the entrance is left unchanged.
    /// </summary>
    private void EditDoorFrame()
    {
        try
        {
            if (VendorId == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the VendorId property");
            }

            if (NewEntrance?.DoorFrame == null)
            {
                return;
            }

            var request = new EditDoorFrameNavigationRequest(VendorId, NewEntrance.DoorFrame);
            DoorFrame editedFrame =
                (DoorFrame)WindowManager.ShowDialog("EditDoorFrameView", request);

            if (editedFrame == null)
            {
                return;
            }

            NewEntrance.DoorFrame = editedFrame;
            NewEntrance.DoorFrameId = editedFrame.Id;
            NewEntrance.Validate();
            RefreshEntranceBuilderState();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _editDoorLeafCommand;

    public DelegateCommand EditDoorLeafCommand
    {
        get
        {
            return _editDoorLeafCommand ?? (_editDoorLeafCommand =
                new DelegateCommand(EditDoorLeaf, () => HasSelectedDoorLeaf));
        }
    }

    /// <summary>
    /// Same pattern as EditDoorFrame, applied to the first door leaf.
    /// </summary>
    private void EditDoorLeaf()
    {
        try
        {
            if (VendorId == null)
            {
                throw new InvalidOperationException(
                    "Cannot call this function without first setting the VendorId property");
            }

            if (NewEntrance?.DoorLeaf1 == null)
            {
                return;
            }

            var request = new EditDoorLeafNavigationRequest(VendorId, NewEntrance.DoorLeaf1);
            DoorLeaf editedLeaf =
                (DoorLeaf)WindowManager.ShowDialog("EditDoorLeafView", request);

            if (editedLeaf == null)
            {
                return;
            }

            NewEntrance.DoorLeaf1 = editedLeaf;
            NewEntrance.DoorLeaf1Id = editedLeaf.Id;
            NewEntrance.Validate();
            RefreshEntranceBuilderState();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private DelegateCommand _clearDoorFrameCommand;

    public DelegateCommand ClearDoorFrameCommand
    {
        get
        {
            return _clearDoorFrameCommand ?? (_clearDoorFrameCommand =
                new DelegateCommand(ClearDoorFrame, () => HasSelectedDoorFrame));
        }
    }

    private void ClearDoorFrame()
    {
        if (NewEntrance == null)
        {
            return;
        }

        // A leaf is sized against the frame, so clearing the frame invalidates it - clear both.
        NewEntrance.DoorLeaf1 = null;
        NewEntrance.DoorLeaf1Id = null;
        NewEntrance.DoorFrame = null;
        NewEntrance.DoorFrameId = null;
        RefreshEntranceBuilderState();
    }

    private DelegateCommand _clearDoorLeafCommand;

    public DelegateCommand ClearDoorLeafCommand
    {
        get
        {
            return _clearDoorLeafCommand ?? (_clearDoorLeafCommand =
                new DelegateCommand(ClearDoorLeaf, () => HasSelectedDoorLeaf));
        }
    }

    /// <summary>
    /// Drops only the leaf; the frame and its validation stay.
    /// </summary>
    private void ClearDoorLeaf()
    {
        if (NewEntrance == null)
        {
            return;
        }

        NewEntrance.DoorLeaf1 = null;
        NewEntrance.DoorLeaf1Id = null;
        RefreshEntranceBuilderState();
    }

    private DelegateCommand<object> _findFramingSystemCommand;

    public DelegateCommand<object> FindFramingSystemCommand
    {
        get
        {
            return _findFramingSystemCommand ??
                   (_findFramingSystemCommand = new DelegateCommand<object>(FindFramingSystem));
        }
    }

    private DelegateCommand _importShapeCommand;

    public DelegateCommand ImportShapeCommand
    {
        get { return _importShapeCommand ?? (_importShapeCommand = new DelegateCommand(ImportShape)); }
    }

    /// <summary>
    /// Opens the bulk elevation import. A true result means an import went ahead, so this window
    /// closes too. Failures are logged and shown in a message dialog.
    /// </summary>
    private void ImportShape()
    {
        try
        {
            var parameters = new NavigationParameters();
            var result = WindowManager.ShowDialog("BulkElevationImportView", parameters);
            if (result is bool open && open)
            {
                WindowManager.GoBack();
            }
        }
        catch (Exception ex)
        {
            _errorLogger.LogSync(ex);
            _messageDialog.ShowException(ex);
        }
    }

    /// <summary>
    /// Lets the user pick a framing system from the vendor catalog. An entry already in the list
    /// with the same FrameId, or a copy whose OriginalFrameId is that id, counts as the same
    /// system. That case is settled by the saved choice or by the bifurcation dialog.
    /// </summary>
    private void FindFramingSystem(object item)
    {
        if (Job == null)
        {
            throw new InvalidOperationException($"{nameof(Job)}. Cannot be null.");
        }

        var request = new FramingSystemsPickerRequest(Job.VendorId, false);

        var parameters = new NavigationParameters()
        {
            { "request", request }
        };

        FramingSystem selectedFrame =
            (FramingSystem)WindowManager.ShowDialog("FramingSystemsPickerView", parameters);

        if (selectedFrame == null)
        {
            return;
        }

        FramingSystemSelection existingSelectionInDropDown = FramingSystemSelections.FirstOrDefault(fs =>
                                                                 fs.FrameId == selectedFrame.Id) ??
                                                             FramingSystemSelections.FirstOrDefault(fs =>
                                                                 fs.OriginalFrameId == selectedFrame.Id);

        // Copies made from the selector carry their catalog source. Re-selecting one of
        // those still has to go through the split/reference prompt rather than silently
        // attaching the existing local copy.
        if (existingSelectionInDropDown != null)
        {
            // With "do not ask again" on, the saved preference decides between adding another copy
            // and reusing the existing entry.
            if (_userSettingsService.RoamingUserSettings.EditorSettings.DoNotAskAgainSystemBifurcation)
            {
                if (_userSettingsService.RoamingUserSettings.EditorSettings
                    .SelectingTheSameSystemFromCatalogForElevationCreatesNewReference)
                {
                    // Each further copy is numbered by how many list entries already came from
                    // this catalog system. For example, with one earlier copy a system described
                    // as X becomes "X(Copy:1)".
                    var iteration =
                        FramingSystemSelections.Count(fs => fs.OriginalFrameId == selectedFrame.Id);
                    selectedFrame.Description += $"(Copy:{iteration})";
                    AddSystemToDropDown(selectedFrame);
                }
                else
                {
                    FramingSystemSelection = existingSelectionInDropDown;
                }

                return;
            }

            Window dialogWindow = ThemedDialogWindow.Create("Splitting Similar Elevation System References", 820, 400);
            var uc = new SystemBifurcationDialog(dialogWindow);
            uc.SystemDescription = selectedFrame.Description;
            ThemedDialogWindow.SetDialogContent(dialogWindow, uc);
            var dialogOk = dialogWindow.ShowDialog() == true;
            var ret = uc.Result;

            // A null dialog result means no choice was made, and the existing entry is reused.
            if (ret == null)
            {
                FramingSystemSelection = existingSelectionInDropDown;
            }
            else
            {
                // "Make this default" stores the choice and turns on "do not ask again", so later
                // picks of the same system skip this dialog.
                if (ret.MakeThisDefault)
                {
                    RoamingUserSettings settings = _userSettingsService.RoamingUserSettings;
                    if (settings != null)
                    {
                        settings.EditorSettings
                            .SelectingTheSameSystemFromCatalogForElevationCreatesNewReference = ret.CreateNewSystem;

                        settings.EditorSettings.DoNotAskAgainSystemBifurcation = true;
                        _userSettingsService.UpdateRoamingUserSettings(settings);
                    }
                }

                if (ret.CreateNewSystem)
                {
                    var iteration = FramingSystemSelections.Count(fs => fs.OriginalFrameId == selectedFrame.Id);
                    selectedFrame.Description += $"(Copy:{iteration})";
                    AddSystemToDropDown(selectedFrame);
                }
                else
                {
                    FramingSystemSelection = existingSelectionInDropDown;
                }
            }
        }
        else
        {
            AddSystemToDropDown(selectedFrame);
        }
    }

    /// <summary>
    /// Adds a catalog framing system as a "*Create Copy From Catalog*" entry. Its source is
    /// UserCatalog when DatasetId is null and PredefinedCatalog otherwise; because the source is
    /// not Job, Save copies it into the job. The count and list notifications are raised by hand,
    /// then the first entry with the same FrameId is selected.
    /// </summary>
    public void AddSystemToDropDown(FramingSystem selectedFrame)
    {
        if (selectedFrame == null)
        {
            return;
        }

        FramingSystemSelections.Add(
            new FramingSystemSelection(
                selectedFrame.Id,
                selectedFrame.Description,
                "*Create Copy From Catalog*",
                selectedFrame.DatasetId == null
                    ? VendorObjectCopySource.UserCatalog
                    : VendorObjectCopySource.PredefinedCatalog,
                selectedFrame));

        RaisePropertyChanged(nameof(FramingSystemCount));
        RaisePropertyChanged(nameof(FramingSystemSelections));
        FramingSystemSelection =
            FramingSystemSelections.FirstOrDefault(s => s.FrameId == selectedFrame.Id);
    }


    /// <summary>
    /// Listens to the current wrapper. Changes to the fields that affect CanSave re-query Save, and
    /// a mark change also reseeds the suggested entrance name.
    /// </summary>
    private void OnAddElevationFieldsChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NewElevationWrapper.Description) ||
            e.PropertyName == nameof(NewElevationWrapper.FrameId) ||
            e.PropertyName == nameof(NewElevationWrapper.Mark) ||
            e.PropertyName == nameof(NewElevationWrapper.IsPunchOpening) ||
            e.PropertyName == nameof(NewElevationWrapper.EntranceId))
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        if (e.PropertyName == nameof(NewElevationWrapper.Mark))
        {
            SeedNewEntranceDescriptionFromMark();
        }
    }

    /// <summary>
    /// Prepares a fresh entrance builder for each navigation. Build mode is used unless the user
    /// saved a preference for From Job and there is an entrance to reuse. The name seeding is
    /// re-armed, and the command and validation state is refreshed.
    /// </summary>
    private void ResetEntranceBuilder()
    {
        if (Job?.VendorId == null)
        {
            throw new InvalidOperationException("Cannot call this function without first setting the Job property");
        }

        IsBuildNewEntrance = !LoadUseExistingEntrancePreference() || !CanUseExistingEntrance;

        NewEntrance = new EntranceDataRow(new Entrance()
        {
            Id = ObjectId.GenerateNewId().ToString(),
            VendorId = Job.VendorId
        });

        _entranceDescriptionWasEditedByUser = false;
        SeedNewEntranceDescriptionFromMark();
        RefreshEntranceBuilderState();
    }

    private bool LoadUseExistingEntrancePreference()
    {
        // A missing setting defaults to false, and a stored value that is not a bool also counts
        // as false.
        object savedPreference =
            _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.NewElevationUseExistingEntrance, false);

        return savedPreference is bool useExisting && useExisting;
    }

    /// <summary>
    /// Derives a default entrance name from the elevation mark, eg "Entrance B-1", without
    /// overwriting a name the user has already taken ownership of.
    /// </summary>
    private void SeedNewEntranceDescriptionFromMark()
    {
        // Does nothing once the user has typed a name, or when no job is set. A blank mark gives
        // "New Entrance". Otherwise the first unused numeric suffix is chosen: with mark B and a
        // job entrance already named "Entrance B-1", the loop settles on "Entrance B-2".
        if (_entranceDescriptionWasEditedByUser || Job == null)
        {
            return;
        }

        string mark = Elevation?.Mark;

        if (string.IsNullOrWhiteSpace(mark))
        {
            // The seeding flag is reset in finally, so a failing setter cannot leave later user
            // edits treated as seeding.
            _isSeedingEntranceDescription = true;
            try
            {
                NewEntranceDescription = "New Entrance";
            }
            finally
            {
                _isSeedingEntranceDescription = false;
            }

            return;
        }

        string baseName = "Entrance " + mark + "-";
        int suffix = 1;

        while (Job.Entrances.Any(entrance => entrance.Description == baseName + suffix))
        {
            suffix++;
        }

        _isSeedingEntranceDescription = true;
        try
        {
            NewEntranceDescription = baseName + suffix;
        }
        finally
        {
            _isSeedingEntranceDescription = false;
        }
    }

    /// <summary>
    /// Refreshes every value derived from the elevation type. It forces Build mode when the new
    /// type has no entrances to reuse, drops a built frame that no longer fits, and re-queries all
    /// builder commands and Save.
    /// </summary>
    private void OnElevationTypeChanged()
    {
        RaisePropertyChanged(nameof(EffectiveElevationType));
        RaisePropertyChanged(nameof(EntranceSelections));
        RaisePropertyChanged(nameof(RequiredDoorFrameType));
        RaisePropertyChanged(nameof(CanUseExistingEntrance));
        RaisePropertyChanged(nameof(EntranceModeToolTip));

        if (!CanUseExistingEntrance)
        {
            IsBuildNewEntrance = true;
        }

        DiscardIncompatibleDoorFrame();
        RefreshEntranceBuilderState();
        SaveCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// If the elevation type changes and the in-progress frame no longer matches it,
    /// drop the frame (and any leaf sized against it) rather than letting it sit there
    /// silently blocking Save.
    /// </summary>
    private void DiscardIncompatibleDoorFrame()
    {
        DoorFrame frame = NewEntrance?.DoorFrame;

        if (frame == null || frame.FrameType == RequiredDoorFrameType)
        {
            return;
        }

        // ClearDoorFrame removes the leaf as well and refreshes the builder state. The toast is
        // skipped when QuickToaster is not set.
        ClearDoorFrame();
        QuickToaster?.ShowWarning(
            "The selected door frame is not compatible with this punched opening type and has been cleared.");
    }

    /// <summary>
    /// Central refresh after any builder change. It re-raises the computed frame and leaf flags and
    /// the validation message, and every command whose CanExecute depends on them.
    /// </summary>
    private void RefreshEntranceBuilderState()
    {
        RaisePropertyChanged(nameof(HasSelectedDoorFrame));
        RaisePropertyChanged(nameof(HasSelectedDoorLeaf));
        RaisePropertyChanged(nameof(NewEntranceValidationMessage));
        SelectDoorLeafCommand.RaiseCanExecuteChanged();
        EditDoorFrameCommand.RaiseCanExecuteChanged();
        EditDoorLeafCommand.RaiseCanExecuteChanged();
        ClearDoorFrameCommand.RaiseCanExecuteChanged();
        ClearDoorLeafCommand.RaiseCanExecuteChanged();
        SaveCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Returns true when any job elevation's Code equals the wrapper's current mark. Unlike
    /// ElevationCodeValidation.IsItValid, it takes no account of CurrentCode. Throws when Job or
    /// Elevation is not set.
    /// </summary>
    private bool CheckForElevationCodeDuplicates()
    {
        if (Job == null)
        {
            throw new InvalidOperationException("Cannot call this function without first setting the Job property");
        }

        if (Elevation == null)
        {
            throw new InvalidOperationException(
                "Cannot call this function without first setting the Elevation property");
        }

        return Job.Elevations.Any(e => e.Code == Elevation.Mark);
    }

    #endregion

}
