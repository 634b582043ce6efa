/*
 * Part of the editor's main view model: this portion opens a job on an agent's request, applies
 * automatic splices to elevations whose cuts are too long, and watches the job error list for
 * fixed panel entrance conflicts. Agent opens are moved onto the WPF dispatcher thread and refused
 * while another open is in progress. That same isOpeningJob flag also suppresses conflict checks
 * while a job is loading. Automatic splicing runs only when a prompt, governed by job and editor
 * settings, allows it; it then rewrites splice commands and reprocesses each affected elevation.
 * Conflict checks run after every metadata generation and hand the first E035 error to a resolver
 * dialog, unless the user opted out this session, deferred the check, or one is already open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Modularity;
using Prism.Regions;
using Telerik.Windows;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Core;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Reports;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Entrances;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Splice;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using PdfSharp.Pdf.IO;
using Telerik.ReportViewer.Wpf;
using CalvaVex.MVVM.Controls;
using TelerikWindow = Telerik.Windows.Controls.RadWindow;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    // Fixed panel entrance conflict resolution state
    private bool _autoSpliceCurrentlyRunning = false;
    /// <summary>
    /// Set just before a conflict dialog is triggered so that further metadata events do not stack
    /// prompts; nothing in this portion clears it again.
    /// </summary>
    private bool _fixedPanelConflictCurrentlyRunning = false;
    private FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances.FixedPanelConflictResolver? _fixedPanelConflictResolver;
    /// <summary>
    /// When set and still in the future (compared against local DateTime.Now), conflict checks are
    /// skipped; the check clears it once that time has passed.
    /// </summary>
    private DateTime? _fixedPanelConflictDeferredUntil;

    private ObservableCollection<CatalogChangeSetData> _newVendorWorkOrders;
    private DelegateCommand _openGlassPickerCommand;
    private DelegateCommand _manageVendorsCommand;
    private DelegateCommand<string> _openVendorDetailsCommand;
    private DelegateCommand<string> _openVendorPartListCommand;
    private DelegateCommand<string> _openVendorFramingSystemsListCommand;
    private DelegateCommand<string> _openVendorPartTypesListCommand;
    private DelegateCommand<string> _openWindowTemplatesListCommand;
    private DelegateCommand _openContactsListCommand;
    private DelegateCommand<string> _openVendorFinishesListCommand;
    private DelegateCommand<string> _openVendorDoorListCommand;
    private DelegateCommand<string> _openEntrancesListCommand;
    private DelegateCommand<string> _openDoorframesListCommand;
    private DelegateCommand<string> _openVendorCadDetailsListCommand;
    private DelegateCommand<string> _openVendorRecentUpdatesCommand;

    public readonly IMessageDialog MessageDialog;
    public readonly IEventAggregator EventAggregator;
    public readonly IAppService _appService;
    public readonly IUserSettingsService _userSettingsService;
    public readonly ILocalUserSettingsService _localUserSettingsService;
    private readonly IJobExportService _exportService;
    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;
    private readonly IJobImportService _importService;
    private readonly IApiClient _apiClient;
    private readonly IErrorListService _errorListService;
    private readonly IReportReadinessService _reportReadinessService;
    private readonly ITelemetry _telemetry;
    private readonly IFinalPartsService _finalPartsService;
    private readonly IFinalGlassService _finalGlassService;
    private readonly FendeVio.UI.Main.Reports.IReportService _reportService;
    private readonly IModuleManager _moduleManager;
    private readonly IFormSettingsService _formSettingsService;
    private readonly IFendeVioReportDataSource _fendeVioReportDataSource;
    private readonly IExtensionService _extensionService;
    private readonly IExtensionInstaller _extensionInstaller;
    private readonly DryIoc.IContainer _container;
    private readonly IContainerProvider _containerProvider;
    private readonly ILogger<EditorViewModel> _logger;
    private readonly INavigationTelemetryTracker _navigationTelemetryTracker;
    private readonly IAppUpdateCheckService _appUpdateCheckService;
    private readonly FendeVio.Data.Services.SignalR.ITeamLinkService _teamLinkService;
    private readonly IUserPermissionsService _userPermissionsService;
    private readonly IThemeManager _themeManager;
    private readonly IRemoteJobSyncService _remoteJobSyncService;
    private readonly IChangeLogWindowService _changeLogWindowService;
    private string _windowTitleBase = ApplicationMetadata.ApplicationName;
    private readonly IEditorJobGate _editorJobGate;
    private bool _hasOpenJob;
    private bool _enableBetaFeatures;
    private bool _hubConnectionLost;

    private string _name;
    private string _companyName;
    private string _teamName;
    private User _user;
    private bool _priorConnection = false;
    private ObservableCollection<Vendor> _vendors;
    private Job _job;
    private string _vendorCatalogName;
    private ObservableCollection<VendorMenuItemViewModel> _vendorMenuItems;
    private ObservableCollection<ExtensionMenuItemViewModel> _extensionMenuItems;
    private bool _hasExtensions;

    private bool _isBusy;
    private string _busyMessage;
    private Vendor _vendor;
    private DelegateCommand _manageAccountCommand;
    private DelegateCommand _signOutCommand;
    private DelegateCommand _teamMenuCommand;
    private DelegateCommand _openEntranceBuilderCommand;
    private DelegateCommand _openElevationFabrication3DCommand;
    private DelegateCommand _processAllElevationFabricationCommand;
    private IReadOnlyDictionary<string, ICommand>? _hostCommands;
    private DelegateCommand _exportJobToFileCommand;
    private DelegateCommand _importJobCommand;
    private DelegateCommand _importFramingSystemCommand;
    private DelegateCommand _importSampleJobCommand;
    private DelegateCommand _addToSampleJobsCommand;
    private DelegateCommand _uploadTitleBlockCommand;
    private DelegateCommand _throwSimpleError;
    private DelegateCommand _throwNestedError;
    private DelegateCommand _throwRuntimeError;
    private DelegateCommand _throwApiValidationError;
    private DelegateCommand _throwApiServerError;
    private DelegateCommand _testWindowCommand;
    private DelegateCommand _exportUserSettingsCommand;
    private DelegateCommand _importUserSettingsCommand;
    private DelegateCommand _openFormPositionsFolderCommand;
    private DelegateCommand _openLogFolderCommand;
    private DelegateCommand _copyDatasetIdAndJobIdCommand;
    private DelegateCommand _clearFirstElevationMetadataCommand;
    private DelegateCommand _toggleSoftwareRenderingCommand;
    private DelegateCommand _toggleHighPerformanceGpuCommand;
    private DelegateCommand _sendSystemInformationCommand;
    private DelegateCommand _refresh;
    private DelegateCommand _openShopDrawingsCommand;
    private DelegateCommand _openCoverPageViewCommand;
    private DelegateCommand _openGlassDrawingsCommand;
    private DelegateCommand _exportElevationsCommand;
    private DelegateCommand _openAboutCommand;
    private DelegateCommand _openSupportCommand;
    private DelegateCommand _openLeaveFeedbackCommand;
    private DelegateCommand _openBugReportCommand;
    private DelegateCommand _reportIssueCommand;
    private DelegateCommand _startTrainingVideosCommand;
    private DelegateCommand _openDocumentationCommand;
    private DelegateCommand _showHelpWindowCommand;
    /// <summary>
    /// Shared guard: true while OpenForAgentOnUi is awaiting OpenJob, which both rejects a second
    /// agent open with BUSY and makes CheckForFixedPanelEntranceConflicts return early.
    /// </summary>
    private bool isOpeningJob = false;
    private bool _pendingJobDataCacheInitialization = false;
    private DelegateCommand _closeJobCommand;
    private DelegateCommand _editJobDetailsCommand;
    private DelegateCommand _openJobPartsCommand;
    private DelegateCommand _openJobLaborCommand;
    private DelegateCommand _openJobFinishesCommand;
    private DelegateCommand _openJobCommand;
    private DelegateCommand _openNewJobCommand;
    private DelegateCommand _openNewElevationCommand;
    private DelegateCommand _openJobErrorsCommand;
    private DelegateCommand _openGlassCutsCommand;
    private DelegateCommand _nextElevationCommand;
    private DelegateCommand _prevElevationCommand;
    private DelegateCommand _toggleJobReadOnlyCommand;
    private DelegateCommand _importElevationFromJobCommand;
    private DelegateCommand _importElevationFromShapeExchangeCommand;
    private DelegateCommand _openJobCutsCommand;
    private DelegateCommand _openReportsViewCommand;
    private DelegateCommand _openLabelReportCommand;
    private DelegateCommand _openJobFinalPartsCommand;
    private DelegateCommand _exportReportsToThirdPartyAppCommand;
    private DelegateCommand _markupCommand;
    private DelegateCommand _openStockItemsCommand;
    private DelegateCommand _openOperableWindowListCommand;
    private DelegateCommand _openJobEntrancesCommand;
    private DelegateCommand _elevationsOverviewCommand;
    private DelegateCommand _openJobLaborBreakdownCommand;
    private DelegateCommand _printCutListCommand;
    private DelegateCommand _printLaborReportCommand;
    private DelegateCommand _costPerElevationReportCommand;
    private DelegateCommand _partsPerElevationReportCommand;
    private DelegateCommand _finalGlassReportCommand;
    private DelegateCommand _glassPerElevationReportCommand;
    private DelegateCommand _glassToOrderReportCommand;
    private DelegateCommand _glassQuoteReportCommand;
    private DelegateCommand _finalPartsReportCommand;
    private DelegateCommand _linealPartsReportCommand;
    private DelegateCommand _finalSummaryReportExportCommand;
    private DelegateCommand _finalSummaryAtMarkupExportCommand;
    private DelegateCommand _finalSummaryReportCommand;
    private DelegateCommand _finalSummaryAtMarkupReportCommand;
    private DelegateCommand _proposalReportCommand;
    private DelegateCommand _proposalCommand;
    private DelegateCommand _finalMetalRecapReportCommand;
    private DelegateCommand _operableWindowReportCommand;
    private DelegateCommand _openLaborConfigurationsCommand;
    private DelegateCommand _openEditorSettingsCommand;
    private DelegateCommand _openSettingsDockCommand;
    private DelegateCommand _openTeamSettingsCommand;
    private DelegateCommand _openTeamLinksCommand;
    private DelegateCommand _toggleThemeCommand;
    private JobUpdateStatusKind _jobUpdateStatus;
    private int _statusBarJobAlerts;
    private Color _statusBarJobAlertsColor;
    private bool _jobAlertContainsErrors;
    private bool _noJobAlerts;
    private bool _isErrorModalVisible;
    private DelegateCommand _dismissErrorModalCommand;
    private const string TECH_SUPPORT_LINK_CODE = "HELPME";
    private DelegateCommand _sendJobToTechSupportCommand;
    private bool _isUpdateBannerVisible;
    private string _updateBannerHeader;
    private string _updateReleaseNotes;
    private bool _hasReleaseNotes;
    private AppUpdateInfo _availableUpdate;
    private DelegateCommand _updateNowCommand;
    private DelegateCommand _dismissUpdateCommand;
    private DelegateCommand _simulateUpdateAvailableCommand;
    private bool _isInitializing;
    private bool _showLayerSettings;
    private bool _showChangeLog;
    private DelegateCommand _openPatchNotesCommand;
    private DelegateCommand _resetWindowPositionsCommand;

    private Task<EditorJobOpenOutcome> OpenForAgent(string jobId, bool takeControl, CancellationToken cancellationToken)
    {
        // Application.Current is null when no WPF application object exists, so the open fails at
        // once with InvalidOperationException rather than queuing.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null)
            throw new InvalidOperationException("FendeVio 16 has no window.");

        // Already on the UI thread: call directly, because blocking or re-dispatching here would
        // not be needed and the async method starts on the right thread.
        if (dispatcher.CheckAccess())
            return OpenForAgentOnUi(jobId, takeControl, cancellationToken);

        // InvokeAsync of a Task-returning lambda yields a DispatcherOperation whose Task is
        // Task<Task<EditorJobOpenOutcome>>; Unwrap flattens it so the caller awaits the open
        // itself rather than just its scheduling.
        return dispatcher.InvokeAsync(() => OpenForAgentOnUi(jobId, takeControl, cancellationToken)).Task.Unwrap();
    }

    private async Task<EditorJobOpenOutcome> OpenForAgentOnUi(string jobId, bool takeControl, CancellationToken cancellationToken)
    {
        // Cancellation is observed only here, before any work starts; once OpenJob is awaited the
        // token is not consulted again.
        cancellationToken.ThrowIfCancellationRequested();

        // A second open while one is running is reported as a failure with code BUSY instead of
        // waiting, so the agent must retry.
        if (isOpeningJob)
            return EditorJobOpenOutcome.Failed("BUSY", "FendeVio 16 is already opening a job. Retry open_job in a moment.");

        isOpeningJob = true;
        try
        {
            // Only takeControl comes from the caller; the other two options are fixed at false for
            // every agent open.
            var result = await OpenJob(jobId, new OpenJobOptions(false, takeControl, false));
            // A result that claims success but carries no Job is treated as a failure, passing
            // through whatever FailureType and FailureMessage it has.
            if (!result.Succeeded || result.Job is null)
                return EditorJobOpenOutcome.Failed(result.FailureType, result.FailureMessage);

            return EditorJobOpenOutcome.Opened(result.Job, result.WasAlreadyOpen);
        }
        finally
        {
            // Reset in finally so an exception from OpenJob does not leave the editor refusing all
            // later opens as BUSY.
            isOpeningJob = false;
        }
    }

    /// <summary>
    /// Runs as async void from an event, so every exception must be caught inside; the catch clears
    /// the running flag and hands the error to the error logger.
    /// </summary>
    private async void AddAutomaticSpliceCommands(AutomaticSpliceEventArgs args)
    {
        try
        {
            // Drops the event when an auto-splice pass is already under way; the flag is only
            // raised after the prompt and null checks below.
            if (_autoSpliceCurrentlyRunning)
                return;

            if (!await AutoSplicePrompt())
                return;

            if (_appService.JobDataCache == null)
                return;
            if (_appService.Job == null)
                return;

            var job = _appService.Job;
            _autoSpliceCurrentlyRunning = true;
            // Each group holds cut length errors for one elevation; the first entry's ElevationId
            // identifies which elevation the whole group belongs to.
            var groups = args.GroupedCutLengthErrors.ToList();
            foreach (var group in groups)
            {
                var elevationId = group.First().ElevationId;
                var elevation = job.Elevations.FirstOrDefault(e => e.Id == elevationId);
                // Elevations missing from the job are skipped, as are those whose settings disable
                // auto splice; a null Settings object counts as allowed because the test is !=
                // true.
                if (elevation is not null && elevation.Settings?.DisableAutoSplice != true)
                {
                    ElevationWrapper elevationContainer;
                    // For the elevation open in the editor the live wrapper is reused so its
                    // command list is edited in place; other elevations get a fresh wrapper whose
                    // FramingSystem is looked up by FrameId and may be null.
                    if (elevationId == _appService.ActiveElevation?.Id)
                    {
                        elevationContainer = _appService.ActiveElevation;
                    }
                    else
                    {
                        elevationContainer = new ElevationWrapper(elevation)
                        {
                            FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId)
                        };
                    }
                    // Splicing needs the elevation's generated metadata from the job data cache;
                    // if that metadata is null the group is skipped without changes.
                    var elevationcache = _appService.JobDataCache.Elevations.FirstOrDefault(e => e.Key == elevationId).Value.Metadata;
                    if (elevationcache is not null)
                    {
                        // Cut assembly types pick the splice kinds: Receptor or Mullion cuts need
                        // receptor splices, Interlock, LockLeg or Keycap cuts need vertical
                        // splices. For example a group with a Mullion cut and a LockLeg cut
                        // produces both Receptor and Vertical.
                        var assemblyTypes = group.Select(x => x.Cut.AssemblyType).ToList();
                        var involvesReceptorOrMullion = assemblyTypes.Any(a => a == AssemblyType.Receptor || a == AssemblyType.Mullion);
                        var involvesVertical = assemblyTypes.Any(a => a == AssemblyType.Interlock || a == AssemblyType.LockLeg || a == AssemblyType.Keycap);
                        var spliceCommandTypes = new List<SpliceType>();
                        if (involvesReceptorOrMullion)
                        {
                            spliceCommandTypes.Add(SpliceType.Receptor);
                        }
                        if (involvesVertical)
                        {
                            spliceCommandTypes.Add(SpliceType.Vertical);
                        }
                        // If any existing splice command of a chosen kind was made by the user
                        // rather than generated, the user must confirm that it will be
                        // overwritten.
                        if (
                            elevationContainer.ElevationCommands.OfType<SpliceCommand>()
                                .Where(c => spliceCommandTypes.Contains(c.Type))
                                .ToList()
                                .Any(c => c.IsAutomaticallyGenerated == false)
                            && !MessageDialog.Prompt("Auto splice logic wants to redo splices but sees that a user added/edited splice commands will be removed. Do you want to continue?", "Allow Splice Command Overwrite?"))
                        {
                            // Declining abandons the whole pass, including groups for elevations
                            // not yet visited, not just the current elevation.
                            _autoSpliceCurrentlyRunning = false;
                            return;
                        }
                        // Receptor splices are applied before vertical splices when a group needs
                        // both.
                        if (involvesReceptorOrMullion)
                            AutoSplice.AutoApplyReceptorSplices(elevationcache, elevationContainer, _appService, _apiClient, QuickToaster, _errorLogger);
                        if (involvesVertical)
                            AutoSplice.AutoApplyVerticalSplices(elevationcache, elevationContainer, _appService, _apiClient, QuickToaster, _errorLogger);
                        // The raw elevation model is reprocessed after its splice commands change,
                        // so metadata and errors reflect the new splices.
                        await _appService.ProcessElevation(elevation);
                    }
                }
            }

            // Reached only after every group is handled; the early return and the catch clear the
            // flag on their own paths.
            _autoSpliceCurrentlyRunning = false;
        }
        catch (Exception ex)
        {
            _autoSpliceCurrentlyRunning = false;
            await _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// Resets the fixed-panel-conflict deferral time and the session
    /// "don't remind again" flag.
    /// </summary>
    private void ClearAutomationTrackingData()
    {
        _fixedPanelConflictDeferredUntil = null;
        // The flag is static on the resolver type, so clearing it re-enables reminders for every
        // editor in the process, not only this instance.
        FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances.FixedPanelConflictResolver.DoNotRemindThisSession = false;
    }

    /// <summary>
    /// Decides from the job's settings, possibly after asking, whether auto splice may run. Throws
    /// if no job is open. Cases: do-not-ask set with auto splice off returns false; auto splice on
    /// returns true whether or not do-not-ask is set; both off shows the dialog.
    /// </summary>
    private async Task<bool> AutoSplicePrompt()
    {
        var job = _appService.Job ?? throw new InvalidOperationException("Job is null");

        if (job.Settings.DoNotAskAgainAutoSplice && !job.Settings.AutoSpliceAtLength)
            return false;

        // Only the case where neither setting is set falls through to the dialog; every other
        // combination reaching here has AutoSpliceAtLength true.
        if (job.Settings.DoNotAskAgainAutoSplice == false && job.Settings.AutoSpliceAtLength == false)
        {
            var elevationPopup = ThemedDialogWindow.Create(
                "Automatic Splice Setting",
                width: 640,
                height: 300,
                resizeMode: ResizeMode.NoResize,
                startupLocation: WindowStartupLocation.CenterOwner);
            var d = new AutomaticSpliceDialog(elevationPopup);
            ThemedDialogWindow.SetDialogContent(elevationPopup, d);
            // ShowDialog blocks until the user closes the window; the choice is then read from the
            // dialog content's Result.
            elevationPopup.ShowDialog();
            var asdr = d.Result;
            // A null result, such as closing the window without choosing, is treated as a refusal
            // and nothing is saved.
            if (asdr is null)
                return false;
            // The per-job choice is written to the job's settings and sent to the server, so the
            // next cut length event for this job skips the dialog.
            if (asdr.DoNotAskAgainForJob)
            {
                job.Settings.DoNotAskAgainAutoSplice = true;
                job.Settings.AutoSpliceAtLength = asdr.AllowAutomaticSplice;
                await _apiClient.JobPatchClient.UpdateJob(job);
            }
            // The permanent choice is passed to SaveEditorSetting as a callback that updates the
            // editor settings, independent of the per-job choice.
            if (asdr.DoNotShowAgainEver)
            {
                SaveEditorSetting(s =>
                {
                    s.DoNotAskAgainAutoSplice = true;
                    s.AutoSpliceAtLength = asdr.AllowAutomaticSplice;
                });
            }
            // The answer is returned whichever persistence options were ticked, so a one-time yes
            // or no only affects this run.
            return asdr.AllowAutomaticSplice;
        }
        return true;
    }

    /// <summary>
    /// Calculates the actual width a door frame occupies in the assembly, including subframe assemblies when applicable.
    /// </summary>
    /// <param name="entrance">The entrance containing the door frame.</param>
    /// <param name="elevation">The elevation containing the entrance.</param>
    /// <returns>The actual door frame width including subframe components for SubFrame frames.</returns>
    private double CalculateActualDoorFrameWidth(Entrance entrance, Elevation elevation)
    {
        // A null entrance or an entrance without a door frame yields a width of 0 rather than
        // throwing.
        if (entrance?.DoorFrame is null)
            return 0;

        var width = entrance.DoorFrame.Width;

        // If this is a SubFrame frame, add the subframe assembly widths
        if (entrance.DoorFrame.FrameType == DoorFrameType.Subframe)
        {
            // A new SharedGenerator is created per call to build the left and right jamb
            // assemblies for this frame and elevation; only their Profile values are used.
            var generator = new SharedGenerator();
            var doorJambVerticalLeft = generator.GetDoorJambAssembly(entrance.DoorFrame, AssemblyType.LeftDoorJamb, elevation);
            var doorJambVerticalRight = generator.GetDoorJambAssembly(entrance.DoorFrame, AssemblyType.RightDoorJamb, elevation);

            var leftProfile = doorJambVerticalLeft.Profile;
            var rightProfile = doorJambVerticalRight.Profile;

            // Example: a Subframe frame of width 36 with jamb profiles of 1.75 each, left caulk
            // 0.25 and no right caulk gives 36 + 1.75 + 1.75 + 0.25 = 39.75. Other frame types
            // return Width unchanged.
            width += leftProfile + rightProfile;
            if (entrance.DoorFrame.CaulkBetweenSubFrameLeft.HasValue)
                width += entrance.DoorFrame.CaulkBetweenSubFrameLeft.Value;
            if (entrance.DoorFrame.CaulkBetweenSubFrameRight.HasValue)
                width += entrance.DoorFrame.CaulkBetweenSubFrameRight.Value;
        }

        return width;
    }

    /// <summary>
    /// Handles the ElevationsMetadataGenerated event to check for fixed panel entrance conflicts
    /// </summary>
    private void OnMetadataGeneratedCheckForConflicts(ElevationsMetadataGeneratedEventArgs args)
    {
        // The event arguments are ignored; every metadata generation triggers a check of the whole
        // job error list.
        CheckForFixedPanelEntranceConflicts();
    }

    /// <summary>
    /// Checks for fixed panel entrance conflicts by looking for E035 errors
    /// </summary>
    private void CheckForFixedPanelEntranceConflicts()
    {
        try
        {
            // Conflicts are not raised while a job is being opened, since the error list is still
            // being rebuilt then.
            if (isOpeningJob)
                return;

            // Dedupe against an in-flight prompt.
            if (_fixedPanelConflictCurrentlyRunning)
            {
                System.Diagnostics.Debug.WriteLine("[EditorViewModel] CheckForFixedPanelEntranceConflicts - Skipping: a conflict resolution is already in progress");
                return;
            }
            
            // Opt-out: user clicked "Don't Remind Me Again" earlier this session.
            if (FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances.FixedPanelConflictResolver.DoNotRemindThisSession)
            {
                System.Diagnostics.Debug.WriteLine("[EditorViewModel] CheckForFixedPanelEntranceConflicts - No-remind flag set for session, skipping");
                return;
            }

            // Skip if user chose "Check Again Later"
            if (_fixedPanelConflictDeferredUntil.HasValue && DateTime.Now < _fixedPanelConflictDeferredUntil.Value)
            {
                System.Diagnostics.Debug.WriteLine($"[EditorViewModel] CheckForFixedPanelEntranceConflicts - Deferred until {_fixedPanelConflictDeferredUntil.Value}");
                return;
            }

            // Clear deferred time when processing starts
            _fixedPanelConflictDeferredUntil = null;

            // Look for fixed panel conflict errors (E035)
            var fixedPanelErrors = _errorListService.JobErrors
                .Where(e => e.Code == "E035") // DoorFrameFixedPanelConflict error code
                .ToList();

            if (fixedPanelErrors.Count == 0)
            {
                System.Diagnostics.Debug.WriteLine("[EditorViewModel] CheckForFixedPanelEntranceConflicts - No fixed panel conflicts found");
                return;
            }

            // Find the first error with an ElevationId
            var firstError = fixedPanelErrors.FirstOrDefault(e => !string.IsNullOrEmpty(e.ElevationId));
            if (firstError is not null)
            {
                System.Diagnostics.Debug.WriteLine($"[EditorViewModel] CheckForFixedPanelEntranceConflicts - Found {fixedPanelErrors.Count} conflicts, triggering resolver for EntranceId: {firstError.EntranceId}, ElevationId: {firstError.ElevationId}");
                // Raised before the dialog is triggered so that checks fired while it is open are
                // skipped by the guard above.
                _fixedPanelConflictCurrentlyRunning = true;
                TriggerFixedPanelConflictDialogFromError(firstError);
            }
        }
        catch (Exception ex)
        {
            // The method is synchronous, so the task from the error logger is discarded instead of
            // awaited and the check ends without rethrowing.
            _ = _errorLogger.Catch(ex, true);
        }
    }

}
