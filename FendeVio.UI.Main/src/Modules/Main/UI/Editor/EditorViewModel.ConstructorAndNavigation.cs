/*
 * Builds the editor view model from injected services and runs the editor's startup when Prism
 * navigates to it. The constructor stores every service, hooks the remote job sync events, sets
 * the admin flag and sets the main window title. OnNavigatedTo then loads roaming settings and
 * permissions, refreshes vendors and extensions, and, on a fresh sign-in, resolves the user,
 * checks terms and hands off to ContinueStartup. ContinueStartup opens the dockable document
 * views, subscribes the event handlers, restores pane visibility and layout, and reopens the last
 * job. The remaining properties raise extra change and CanExecute notifications so that dependent
 * bindings and commands refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DryIoc;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.Modules.Main.UI.Setup;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;

#nullable disable
namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
  #region Private Fields

  private string _proposalImageStatusText = "";
  private string _jobUpdateStatusText = "";

  private string _errorModalMessage = "";
  /// <summary>
  /// These pane flags start true and are overwritten from the roaming editor settings during
  /// ContinueStartup; until then the panes count as shown.
  /// </summary>
  private bool _showElevationTotals = true;
  private bool _showToolTabs = true;
  private bool _showReportExplorer = true;
  #endregion Private Fields

  public EditorViewModel(
    IRegionManager regionManager,
    IMessageDialog messageDialog,
    IEventAggregator eventAggregator,
    IAppService appService,
    IUserSettingsService userSettingsService,
    ILocalUserSettingsService localUserSettingsService,
    IJobUpdateService jobUpdateService,
    IJobExportService exportService,
    IFileService fileService,
    IErrorLogger errorLogger,
    IJobImportService jobImportService,
    IApiClient apiClient,
    IErrorListService errorListService,
    IReportReadinessService reportReadinessService,
    ITelemetry telemetery,
    IFinalPartsService finalPartsService,
    IFinalGlassService finalGlassService,
    IReportService reportService,
    ICutListGenerator cutListGenerator,
    IModuleManager moduleManager,
    IFormSettingsService formSettingsService,
    IFendeVioReportDataSource fendeVioReportDataSource,
    IExtensionService extensionService,
    IExtensionInstaller extensionInstaller,
    IContainer container,
    IContainerProvider containerProvider,
    ILogger<EditorViewModel> logger,
    INavigationTelemetryTracker navigationTelemetryTracker,
    IAppUpdateCheckService appUpdateCheckService,
    ITeamLinkService teamLinkService,
    IThemeManager themeManager,
    IUserPermissionsService userPermissionsService,
    IRemoteJobSyncService remoteJobSyncService,
    IChangeLogWindowService changeLogWindowService,
    IEditorJobGate editorJobGate)
  {
    MessageDialog = messageDialog;
    EventAggregator = eventAggregator;
    _appService = appService;
    _userSettingsService = userSettingsService;
    _localUserSettingsService = localUserSettingsService;
    _exportService = exportService;
    _fileService = fileService;
    _errorLogger = errorLogger;
    _importService = jobImportService;
    _apiClient = apiClient;
    _errorListService = errorListService;
    _reportReadinessService = reportReadinessService;
    _telemetry = telemetery;
    _finalPartsService = finalPartsService;
    _finalGlassService = finalGlassService;
    _reportService = reportService;
    _moduleManager = moduleManager;
    _formSettingsService = formSettingsService;
    _fendeVioReportDataSource = fendeVioReportDataSource;
    _extensionService = extensionService;
    _extensionInstaller = extensionInstaller;
    _container = container;
    _containerProvider = containerProvider;
    _logger = logger;
    _navigationTelemetryTracker = navigationTelemetryTracker;
    _appUpdateCheckService = appUpdateCheckService;
    _teamLinkService = teamLinkService;
    _themeManager = themeManager;
    _userPermissionsService = userPermissionsService;
    _remoteJobSyncService = remoteJobSyncService;
    _changeLogWindowService = changeLogWindowService;
    _editorJobGate = editorJobGate;

    // Subscribed in the constructor, before any navigation, so remote document replacement and
    // apply completion reach this instance as soon as it exists.
    _remoteJobSyncService.DocumentReplaced += OnRemoteJobDocumentReplaced;
    _remoteJobSyncService.ApplyCompleted += OnRemoteJobApplyCompleted;

    JobUpdateStatus = JobUpdateStatusKind.Pending;
    StatusBarJobAlertsColor = Colors.Transparent;

    // Anything other than a ClaimsPrincipal on the current thread, including no principal, leaves
    // IsAdmin false.
    IsAdmin = Thread.CurrentPrincipal is ClaimsPrincipal user && user.IsInRole("admin");

    // The entry assembly's version feeds the window title; a null version stops construction with
    // an exception.
    Version assemblyVersion = Assembly.GetEntryAssembly().GetName().Version
      ?? throw new NullReferenceException("Version was unexpected null");
    // A path containing the preview install folder gives a title with the major version and the
    // revision padded to three digits; for example, major 16 and revision 7 give "v16-b007" plus
    // the preview suffix. Every other install shows only the major version.
    if (Assembly.GetEntryAssembly().Location.Contains(@"\FendeVio16-Preview\"))
    {
      _windowTitleBase = string.Format("FendeVio v{0}-b{1:000} (Preview)",
        assemblyVersion.Major, assemblyVersion.Revision);
    }
    else
    {
      _windowTitleBase = string.Format("FendeVio v{0}", assemblyVersion.Major);
    }
    // Application.Current.MainWindow must already exist when the container builds this view model,
    // or this line throws.
    Application.Current.MainWindow.Title = _windowTitleBase;
  }
  /// <summary>
  /// Always Collapsed, so anything bound to it stays hidden.
  /// </summary>
  public static Visibility IsDebug => Visibility.Collapsed;
  public IRegionManager RegionManager { get; set; }
  public IWindowManager WindowManager { get; set; }
  public Notifier Toaster { get; set; }
  public Notifier QuickToaster { get; set; }
  public Notifier ToasterQuickTip { get; set; }

  /// <summary>
  /// Setting this raises CanExecuteChanged on the three job-dependent commands on every set, even
  /// when the value is unchanged, so their enabled state is re-evaluated.
  /// </summary>
  public bool HasOpenJob
  {
    get => _hasOpenJob;

    set
    {
      SetProperty(ref _hasOpenJob, value);
      OpenJobErrorsCommand.RaiseCanExecuteChanged();
      OpenElevationFabrication3DCommand.RaiseCanExecuteChanged();
      ProcessAllElevationFabricationCommand.RaiseCanExecuteChanged();
    }
  }

  public bool EnableBetaFeatures
  {
    get => _enableBetaFeatures;
    set => SetProperty(ref _enableBetaFeatures, value);
  }

  public bool HubConnectionLost
  {
    get => _hubConnectionLost;
    set => SetProperty(ref _hubConnectionLost, value);
  }

  public string Name { get => _name; set => SetProperty(ref _name, value); }

  public string CompanyName
  {
    get => _companyName;

    set
    {
      // AccountName is computed from both names, so each of the two setters raises its
      // notification.
      SetProperty(ref _companyName, value);
      RaisePropertyChanged(nameof(AccountName));
    }
  }

  public string TeamName
  {
    get => _teamName;
    set
    {
      SetProperty(ref _teamName, value);
      RaisePropertyChanged(nameof(AccountName));
    }
  }

  /// <summary>
  /// The team is omitted only for the exact name "Default Team"; for example, company "North" with
  /// team "Glass" gives "North (Glass)", while team "Default Team" gives just "North".
  /// </summary>
  public string AccountName => TeamName == "Default Team" ? CompanyName : CompanyName + " (" + TeamName + ")";

  public User User
  {
    get => _user;
    set
    {
      // DeveloperToolsEnabled reads the user's email, so a new user re-raises it.
      SetProperty(ref _user, value);
      RaisePropertyChanged(nameof(DeveloperToolsEnabled));
    }
  }

  /// <summary>
  /// Returns true when logged in with an email of the company's own domain,
  /// unless developer tools are switched off by environment variable.
  /// Used to show/hide developer or admin-only tools in the UI.
  /// </summary>
  public bool DeveloperToolsEnabled
  {
    get
    {
      // Machine-level opt-out takes priority.
      if (Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.Machine) == "0")
        return false;

      // Only the exact value "0" disables the tools; an unset variable or any other value falls
      // through to the email check.
      if (Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.User) == "0")
        return false;

      // The match is a case-insensitive comparison of the label before the top-level domain of the
      // address's domain part. A null user or email gives false.
      var email = _user?.Email;
      // LastIndexOf takes the last '@', so only the text after it is treated as the domain.
      var at = email?.LastIndexOf('@') ?? -1;
      if (at < 0)
        return false;
      var labels = email.Substring(at + 1).Split('.');
      return labels.Length >= 2 && string.Equals(labels[labels.Length - 2], "valvotec", StringComparison.OrdinalIgnoreCase);
    }
  }

  public bool PriorConnection
  {
    get => _priorConnection;
    set => SetProperty(ref _priorConnection, value);
  }

  public ObservableCollection<Vendor> Vendors { get => _vendors; set => SetProperty(ref _vendors, value); }

  public Job Job
  {
    get => _job;

    set
    {
      SetProperty(ref _job, value);
      OpenNewElevationCommand.RaiseCanExecuteChanged();
      ExportJobToFileCommand.RaiseCanExecuteChanged();
    }
  }

  public string VendorCatalogName { get => _vendorCatalogName; set => SetProperty(ref _vendorCatalogName, value); }

  public ObservableCollection<VendorMenuItemViewModel> VendorMenuItems
  {
    get => _vendorMenuItems;
    set => SetProperty(ref _vendorMenuItems, value);
  }

  public ObservableCollection<ExtensionMenuItemViewModel> ExtensionMenuItems
  {
    get => _extensionMenuItems;
    set => SetProperty(ref _extensionMenuItems, value);
  }

  public bool HasExtensions
  {
    get => _hasExtensions;
    set => SetProperty(ref _hasExtensions, value);
  }
  public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }
  public string BusyMessage { get => _busyMessage; set => SetProperty(ref _busyMessage, value); }
  public Vendor Vendor { get => _vendor; set => SetProperty(ref _vendor, value); }

  #region IViewModel implementation

  /// <summary>
  /// Being async void, any exception thrown here, including the InvalidOperationExceptions below,
  /// is not returned to the Prism caller; it is raised on the UI synchronization context.
  /// </summary>
  public async void OnNavigatedTo(NavigationContext navigationContext)
  {
    // A return to the editor does nothing more, so settings, subscriptions and the open job are
    // left as they are.
    if (navigationContext.Parameters.GetValue<bool>("returningToEditor"))
    {
      return;
    }

    if (_appService.Dataset == null)
    {
      throw new InvalidOperationException("Cannot navigate to editor window without a dataset");
    }

    if (_userSettingsService is null)
    {
      throw new InvalidOperationException("Cannot navigate to editor window without a user settings service");
    }

    // A missing parameter reads as false, which selects the fresh sign-in path below.
    PriorConnection = navigationContext.Parameters.GetValue<bool>("priorConnection");

    string teamSwitchSuccess = navigationContext.Parameters.GetValue<string>("teamSwitchSuccess");
    if (!string.IsNullOrEmpty(teamSwitchSuccess))
    {
      // Any open job is saved and closed before the team switch success toast appears. Toaster
      // must already be set through IToasterAware.
      if (_appService.Job != null)
      {
        await _appService.SaveAndCloseJob();
      }

      Toaster.ShowSuccess(teamSwitchSuccess);
    }

    await _userSettingsService.LoadRoamingUserSettings();
    await _userPermissionsService.LoadUserPermissions();
    // Raised once permissions are loaded so that bindings re-read CanViewChangeLog with the new
    // permissions.
    RaisePropertyChanged(nameof(CanViewChangeLog));
    await RefreshVendorList();
    await RefreshExtensionsList();

    PublishEditorSessionStarted();

    // With a prior connection this whole block is skipped, including ContinueStartup, and only the
    // company and team names are refreshed below.
    if (!PriorConnection)
    {
      User = Thread.CurrentPrincipal?.GetUserFromPrincipal()
      ?? throw new InvalidOperationException("Cannot navigate to editor window without a user principal");

      Name = User.FirstName + " " + User.LastName;
      _navigationTelemetryTracker.Start(_apiClient, _appService.SessionId, Environment.MachineName, _appService.AppStartTime);
      // The update event is subscribed before the check service starts, so an update found on its
      // first check already has a handler.
      EventAggregator.GetEvent<UpdateAvailableEvent>()
        .Subscribe(OnUpdateAvailable, ThreadOption.UIThread);
      _appUpdateCheckService.Start();

      // Load user settings.
      if (_userSettingsService.RoamingUserSettings == null)
      {
        // With no saved roaming settings, a fresh set is created for this user, given its drawing
        // settings and saved.
        RoamingUserSettings roamingUserSettings = new(User.Id);
        roamingUserSettings.EnsureActiveDrawingSettings();
        await _userSettingsService.SaveRoamingUserSettings(roamingUserSettings);
      }

      // If the save above leaves RoamingUserSettings null, the terms check and ContinueStartup are
      // both skipped.
      if (_userSettingsService.RoamingUserSettings != null)
      {
        // Settings saved before the Terms block existed have none; create it
        // so the terms check below can read it.
        if (_userSettingsService.RoamingUserSettings.Terms == null)
        {
          _userSettingsService.RoamingUserSettings.Terms = new Terms();
        }

        // Apply Beta/Experimental Features
        Application.Current.Resources["BetaEnabled"] = EnableBetaFeatures = _userSettingsService.RoamingUserSettings.EditorSettings.EnableBetaFeatures;

        // check terms and privacy
        if (_userSettingsService.RoamingUserSettings.Terms.DateUserAgreed is null)
        {
          // With no agreement date the terms view opens and the method returns here, so
          // ContinueStartup and the company and team name assignments are skipped in this call.
          // Only the UserAgreedToTermsEvent subscription is left to react to the agreement.
          RegionManager.RequestNavigate(Core.Constants.RegionNames.EditorPopUpRegion, nameof(TermsAndPrivacyView));
          EventAggregator.GetEvent<UserAgreedToTermsEvent>().Subscribe(OnUserAgreedToTerms, ThreadOption.UIThread);
          return;
        }
        await ContinueStartup();
      }
    }

    // Runs on both the prior-connection and fresh paths; a null company or team name throws.
    CompanyName = _appService.Dataset.CompanyName
      ?? throw new NullReferenceException("Dataset.CompanyName unexpectedly null");
    TeamName = _appService.Dataset.TeamName
      ?? throw new NullReferenceException("Dataset.TeamName unexpectedly null");

    if (PriorConnection)
    {
      // On the fresh path ContinueStartup already sends this notification, so it is sent here only
      // for a prior connection.
      GetEditorView()?.NotifyStartupDocumentsReady();
    }
  }

  /// <summary>
  /// Continuation of OnNavigatedTo's startup work: vendor verification,
  /// region navigations, event subscriptions, layout load and opening of
  /// the last job.
  /// </summary>
  private async System.Threading.Tasks.Task ContinueStartup()
  {
    // Check Vendors file
    if (Vendors is null)
    {
      // Vendors is expected to be filled by RefreshVendorList in OnNavigatedTo; a null list stops
      // startup.
      throw new InvalidOperationException("Vendors is null");
    }

    // Subscribed before the setup wizard can open, so vendor changes made in the wizard reach
    // AvailableVendorsChanged.
    EventAggregator.GetEvent<AvailableVendorsChangedEvent>().Subscribe(AvailableVendorsChanged, ThreadOption.UIThread);

    if (Vendors.Count == 0)
    {
      // With no vendors the setup wizard opens in the pop-up region. Its welcome page is navigated
      // to only if that first navigation reported no error.
      RegionManager.RequestNavigate(Core.Constants.RegionNames.EditorPopUpRegion, nameof(SetupWizardView),
        nr =>
        {
          if (nr.Error == null)
          {
            RegionManager.RequestNavigate(Core.Constants.RegionNames.SetupWizardRegion, nameof(Modules.Main.UI.Setup.SetupWelcomeView));
          }
        });
    }

    // One parameter set, with "Activate" false and the current user, is shared by every document
    // view opened below.
    var navParams = new NavigationParameters { { "Activate", false }, { "user", User } };
    // The application resource is true only while the document views are requested and is reset to
    // false right after the last request.
    Application.Current.Resources[Core.Constants.AppResourceNames.EditorInitializingDocumentRegions] = true;
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(JobExplorerView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(QuickReports.ReportsExplorerView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Modules.Main.UI.Editor.Totals.ElevationTotalsView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Modules.Main.UI.Editor.ToolTabs.ElevationToolTabView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Modules.Main.UI.Editor.ToolTabs.Panel.PanelToolTabContainer), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Modules.Main.UI.Editor.ToolTabs.HorizontalToolTabContainer), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Modules.Main.UI.Editor.ToolTabs.DoorsToolTabContainer), navParams);

    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Editor.ToolTabs.Splice.SpliceToolTabContainer), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Editor.ToolTabs.Merge.MergeToolTabContainer), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Editor.ToolTabs.Rake.RakeToolTabContainerView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(FendeVio.UI.Main.UI.Editor.ToolTabs.Arches.ArchesToolTabContainer), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Editor.ToolTabs.Assembly.AssemblyToolTabContainer), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Editor.ToolTabs.Exclude.ExcludeToolTabContainer), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Editor.ToolTabs.GlassToolTabView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters.StopAdapterToolTabView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows.OperableWindowToolTabContainerView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations.AnnotationToolTabContainerView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(FendeVio.UI.Main.UI.Editor.ToolTabs.Joints.JointsToolTabContainerView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Editor.ToolTabs.Labor.LaborToolTabView), navParams);
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion, nameof(Main.UI.Settings.SettingsDockView), navParams);
    Application.Current.Resources[Core.Constants.AppResourceNames.EditorInitializingDocumentRegions] = false;

    EventAggregator.GetEvent<TestEvent>().Subscribe(RunTestEvent, ThreadOption.UIThread);
    EventAggregator.GetEvent<ConcurrentDeviceSigninEvent>().Subscribe(OnConcurrentDeviceSignin, ThreadOption.UIThread);
    EventAggregator.GetEvent<HubReconnectingEvent>().Subscribe(OnHubReconnecting, ThreadOption.UIThread);
    EventAggregator.GetEvent<HubConnectionClosedEvent>().Subscribe(OnHubConnectionClosed, ThreadOption.UIThread);
    EventAggregator.GetEvent<HubReconnectedEvent>().Subscribe(OnHubReconnected, ThreadOption.UIThread);
    EventAggregator.GetEvent<JobChangedEvent>().Subscribe(OnJobChanged, ThreadOption.UIThread);
    EventAggregator.GetEvent<RequestOpenJobEvent>().Subscribe(RequestOpenJob, ThreadOption.UIThread);
    // The gate receives OpenForAgent as its open callback.
    _editorJobGate.Attach(OpenForAgent);

    EventAggregator.GetEvent<RequestOpenPatchNotesEvent>().Subscribe(OpenPatchNotes, ThreadOption.UIThread);
    EventAggregator.GetEvent<NewElevationEvent>().Subscribe(OpenNewElevation, ThreadOption.UIThread);
    EventAggregator.GetEvent<ElevationActivatedEvent>().Subscribe(OnActiveElevationActivated);
    EventAggregator.GetEvent<ElevationDeactivatedEvent>().Subscribe(OnActiveElevationDeactivated);
    EventAggregator.GetEvent<ElevationContentChangedEvent>().Subscribe(OnActiveElevationContentChanged);
    // Unlike the other subscriptions, this handler runs synchronously on the publisher's thread.
    // The aggregator also keeps a strong reference to it, so it is not dropped while this instance
    // is still alive.
    EventAggregator.GetEvent<Core.Processing.ElevationFabricationExportAllRequestedEvent>()
      .Subscribe(PublishElevationFabricationExportAllSnapshot, ThreadOption.PublisherThread, keepSubscriberReferenceAlive: true);
    // A null payload passes a null id, which matches no elevation and gives a null model.
    EventAggregator.GetEvent<ElevationOpenedEvent>().Subscribe(wrapper => OnElevationOpened(wrapper?.Id), ThreadOption.UIThread);
    EventAggregator.GetEvent<JobOpenedEvent>().Subscribe(OnJobOpened, ThreadOption.UIThread);
    EventAggregator.GetEvent<JobUpdatedEvent>().Subscribe(OnJobUpdatedForReadOnlyMenu, ThreadOption.UIThread);
    EventAggregator.GetEvent<Jobs.JobDeletedEvent>().Subscribe(OnJobDeleted, ThreadOption.UIThread);
    EventAggregator.GetEvent<OpenJobRequestMessage>().Subscribe(OnOpenJobRequested, ThreadOption.UIThread);

    EventAggregator.GetEvent<ErrorListService.ErrorsChangedEvent>().Subscribe(UpdateJobAlertNumber, ThreadOption.UIThread);
    EventAggregator.GetEvent<JobClosingEvent>().Subscribe(JobClosingHandler);
    EventAggregator.GetEvent<JobClosedEvent>().Subscribe(JobClosedHandler);
    EventAggregator.GetEvent<Modules.Main.UI.Settings.EditorSettingsUpdatedEvent>().Subscribe(OnEditorSettingsUpdated, ThreadOption.UIThread);

    EventAggregator.GetEvent<AutomaticSpliceEvent>().Subscribe(AddAutomaticSpliceCommands, ThreadOption.UIThread);

    // Two separate handlers are subscribed to the same metadata event: one checks for conflicts
    // and one refreshes the job-aware panes.
    EventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnMetadataGeneratedCheckForConflicts, ThreadOption.UIThread);

    EventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnMetadataGeneratedRefreshJobAwarePanes, ThreadOption.UIThread);

    EventAggregator.GetEvent<Modules.Main.UI.Common.JobFramingSystemsChangedEventArgs.ProposalImageStatusEvent>().Subscribe(OnProposalImageStatus, ThreadOption.UIThread);

    _apiClient.JobPatchClient.JobUpdateCompleted += OnJobPatchUpdateCompleted;
    _apiClient.JobPatchClient.JobUpdatePending += OnJobPatchUpdatePending;
    _apiClient.JobPatchClient.JobUpdateSending += OnJobPatchUpdateSending;
    _apiClient.JobPatchClient.JobUpdateFailed += (sender, args) => OnJobPatchUpdateFailed(sender, args);

    // Wire the help context event to the event aggregator
    Help.HelpContext.SendEvent = args => EventAggregator.GetEvent<Help.HelpContextChangedEvent>().Publish(args);

    try
    {
      // Don't trigger any updates when we're loading user data
      _isInitializing = true;
      // The continuation is scheduled on the captured UI synchronization context, so the pane
      // flags and their notifications change on the UI thread. If the settings load fails,
      // r.Result throws, and that exception reaches the catch below and is logged.
      await _userSettingsService.GetRoamingUserSettings().ContinueWith(r =>
      {
        var roamingUserSettings = r.Result;
        // The backing fields are written directly and each change is raised by hand, so the setter
        // logic of these properties does not run during the load. _isInitializing covers the same
        // span.
        _showElevationTotals = roamingUserSettings.EditorSettings.ShowElevationTotals;
        RaisePropertyChanged(nameof(ShowElevationTotals));

        _showLayerSettings = roamingUserSettings.EditorSettings.ShowSettingsDockOnStartup;
        RaisePropertyChanged(nameof(ShowLayerSettings));

        _showToolTabs = roamingUserSettings.EditorSettings.ShowToolTabs;
        RaisePropertyChanged(nameof(ShowToolTabs));

        _showReportExplorer = roamingUserSettings.EditorSettings.ShowReportsExplorer;
        RaisePropertyChanged(nameof(ShowReportExplorer));

        _showChangeLog = roamingUserSettings.EditorSettings.ShowChangeLog;
        RaisePropertyChanged(nameof(ShowChangeLog));

        return roamingUserSettings;
      },
      TaskScheduler.FromCurrentSynchronizationContext());
    }
    catch (Exception e)
    {
      _errorLogger.Log(e);
    }
    finally
    {
      _isInitializing = false;

      // Runs in finally, so the change log window opens even when the settings load failed, based
      // on the ShowChangeLog value in effect at that point.
      if (CanViewChangeLog && ShowChangeLog)
      {
        _changeLogWindowService.Show(OnChangeLogWindowClosed);
      }
    }

    // The layout is loaded only after the document views above were requested, and it is awaited
    // before any job opens.
    var editorView = GetEditorView();
    if (editorView != null)
    {
      await editorView.LoadLayoutAfterPanesCreatedAsync();
    }

    // The last job is reopened only on a fresh sign-in; a prior connection uses OpenExistingJob
    // instead.
    var lastJob = (string)_localUserSettingsService.LoadLocalSetting(LocalSettingConstants.LastJobSettingName, null);
    if (lastJob is not null && !PriorConnection)
    {
      try
      {
        // isOpeningJob stays true for the whole open attempt and is reset in finally, whatever the
        // outcome.
        isOpeningJob = true;

        // open from last viewed state
        await OpenJob(lastJob);

        // The stored last job is cleared after a successful open as well. Every path clears it
        // except the missing API version case, which keeps it for the next start.
        _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null, CreateShowErrorAction(Toaster));
      }
      catch(ApiException e)
      {
        Api.Models.ProblemDetails problem = null;
        try
        {
          // A body that is not valid problem details JSON is ignored here and leaves problem null.
          problem = Newtonsoft.Json.JsonConvert.DeserializeObject<Api.Models.ProblemDetails>(e.Response);
        }
        catch
        {
        }
        // If the response body cannot be parsed as problem details, has no type, or has a type other
        // than a missing API version, the error is treated like any other failure: the last-job
        // setting is cleared and the error is logged.
        if (problem is null || problem.Type is null || !problem.Type.EndsWith("missing_api_version"))
        {
          _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null, CreateShowErrorAction(Toaster));
          _errorLogger.Catch2(e, true);

        }
        else if(problem.Type.EndsWith("missing_api_version"))
        {
          // Reached only when the problem type ends with "missing_api_version". The user is told
          // to update, and the stored last job and the error log are left untouched.
          MessageDialog.ShowMessage("The application appears to be using an older API Version and requires an update. Try restarting the application. Contact tech support if the issue persists after restarting it.", "Application Requires Update");
        }
      }
      catch (Exception e)
      {
        _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null, CreateShowErrorAction(Toaster));
        _errorLogger.Catch2(e, true);
      }
      finally { isOpeningJob = false; }
    }
    else if (PriorConnection)
    {
      OpenExistingJob();
    }

    // Navigated again with empty parameters, so this navigation does not carry the "Activate"
    // false setting used during the initial region setup.
    RegionManager.RequestNavigate(Core.Constants.RegionNames.DocumentsRegion,
      nameof(Main.UI.Editor.ToolTabs.ElevationToolTabView),
      new Prism.Regions.NavigationParameters());

    GetEditorView()?.NotifyStartupDocumentsReady();

    // Closes the navigation telemetry started in OnNavigatedTo, once the job open attempt and the
    // final navigation are done.
    _navigationTelemetryTracker.MarkReady();
}

  public bool IsNavigationTarget(NavigationContext navigationContext)
  {
    // Always true, so Prism reuses this single instance for every navigation to the editor view.
    // This is why OnNavigatedTo checks returningToEditor.
    return true;
  }

  /// <summary>
  /// Nothing is unsubscribed or saved when the editor is left.
  /// </summary>
  public void OnNavigatedFrom(NavigationContext navigationContext)
  {
  }

  #endregion IViewModel implementation

  /// <summary>
  /// The three handlers ignore the id they receive and re-read the current active elevation from
  /// the app service, which may be null.
  /// </summary>
  private void OnActiveElevationActivated(string elevationId)
  {
    HandleActiveElevation(_appService.ActiveElevation?.Model);
  }

  private void OnActiveElevationDeactivated()
  {
    HandleActiveElevation(_appService.ActiveElevation?.Model);
  }

  private void OnActiveElevationContentChanged(string elevationId)
  {
    HandleActiveElevation(_appService.ActiveElevation?.Model);
  }

  private void OnElevationOpened(string elevationId)
  {
    // The elevation is looked up by id in the open job. A null Job, a null Elevations list or no
    // match passes null.
    HandleActiveElevation(Job?.Elevations?.FirstOrDefault(e => e.Id == elevationId));
  }
}
