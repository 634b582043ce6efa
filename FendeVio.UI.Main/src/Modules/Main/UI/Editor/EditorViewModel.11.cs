/*
 * Holds the editor view model's state and two automated follow-ups to job processing: automatic
 * splicing in reaction to cut length errors, and a dialog for entrances that do not fit the fixed
 * panels they span. AddAutomaticSpliceCommands takes cut length errors grouped by elevation and
 * uses AutoSplicePrompt to decide whether to splice. It then applies receptor and vertical splices
 * through AutoSplice and reprocesses each elevation it handled.
 * OnMetadataGeneratedCheckForConflicts runs CheckForFixedPanelEntranceConflicts, which picks an
 * ENTRANCE-06 job error; TriggerFixedPanelConflictDialogFromError rebuilds that conflict's widths
 * from cached metadata and passes them to HandleFixedPanelEntranceConflict. Each path checks a
 * running flag on entry, and the conflict path also honors a session-wide mute and a deferral
 * time, both of which ClearAutomationTrackingData resets.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using MongoDB.Bson;
using Telerik.Windows.Controls;
using CalvaVex.Core.Enumerable;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using MongoDB.Bson.Serialization.Conventions;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Microsoft.Extensions.Logging;
using ToastNotifications;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using FendeVio.Core.Extensions;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Theming;
using Prism.Modularity;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Metadata.JobTakeOff;
using FendeVio.Core.Metadata.Numbers;
using FendeVio.Core.Metadata.ProcessingData.CutListDetails;
using FendeVio.Core.Processing;
using FendeVio.Core.Processing.FixedPanelConflict;
using FendeVio.Core.Services;
using FendeVio.Core.Settings;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Drawing.Miscellaneous;
using FendeVio.Drawing.Profiles2;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Assemblies.Characteristcs;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Layouts;
using FendeVio.Modules.Main.Utilities;
using FendeVio.Modules.Main.UI.Elevation.Miscellaneous;
using FendeVio.Modules.Main.UI.Editor.ElevationFabrication;
using FendeVio.Modules.Main.UI.Editor.ElevationOverview;
using FendeVio.Modules.Main.UI.Editor.ElevationViewContainer;
using FendeVio.Modules.Main.UI.Editor.Elevations;
using FendeVio.Modules.Main.UI.Editor.Errors;
using FendeVio.Modules.Main.UI.Editor.Extensions;
using FendeVio.Modules.Main.UI.Editor.FileExplorer;
using FendeVio.Modules.Main.UI.Editor.FileExplorer.AttachedFiles;
using FendeVio.Modules.Main.UI.Editor.GlassCuts;
using FendeVio.Modules.Main.UI.Editor.GlassDrawings;
using FendeVio.Modules.Main.UI.Editor.InputHandlers;
using FendeVio.Modules.Main.UI.Editor.InstallLabor;
using FendeVio.Modules.Main.UI.Editor.Jobs;
using FendeVio.Modules.Main.UI.Editor.JobDetails;
using FendeVio.Modules.Main.UI.Editor.Markups;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Modules.Main.UI.Editor.Menu.Toolbar;
using FendeVio.Modules.Main.UI.Editor.Parts;
using FendeVio.Modules.Main.UI.Editor.Parts.LabelReport;
using FendeVio.Modules.Main.UI.Editor.ShopDrawings;
using FendeVio.Modules.Main.UI.Editor.Start;
using FendeVio.Modules.Main.UI.Editor.StockItems.Catalog;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.OperableWindow;
using FendeVio.Modules.Main.UI.Editor.TrainingVideos;
using FendeVio.Modules.Main.UI.Layers2;
using FendeVio.Modules.Main.UI.Windows.ElevationFabrication3DWindow;
using FendeVio.Modules.Main.UI.Windows.FinalPartsReportWindow;
using FendeVio.Modules.Main.UI.Windows.GlassConfigurator;
using FendeVio.Modules.Main.UI.Windows.GlassConfigurator.GlassItemSelections;
using FendeVio.Modules.Main.UI.Windows.GlassConfigurator.Helpers;
using FendeVio.Modules.Parts.Helpers;
using FendeVio.Processing;
using FendeVio.Reports.FinalParts;
using FendeVio.Reports.FinalProductPartsMetalReport;
using FendeVio.Reports.FinalSummary;
using FendeVio.Reports.FinalSummary.AtMarkup;
using FendeVio.Models.Assemblies.AssemblyGenerator;
using FendeVio.Data.Services.Communication;
using FendeVio.Data.Services.Requests;
using FendeVio.Core.Logger;
using HorizontalAlignment = FendeVio.Core.Metadata.Numbers.HorizontalAlignment;
using VerticalAlignment = FendeVio.Core.Metadata.Numbers.VerticalAlignment;
using FendeVio.Core.JobData;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.UI.Common.ElevationExplorer;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances;
using FendeVio.Modules.Main.UI.Common.ClipboardSerialization;
using FendeVio.Core.Metadata.Generators.Assemblies;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Splice;
using FendeVio.UI.Main.Reports;
using FendeVio.Reports.Consolidated;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Models.AssemblyDescription;
using FendeVio.Modules.Main.UI.Common.ElevationValidation;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.Modules.Main.UI.Editor.PartsPerElevation;
using FendeVio.Modules.Main.UI.Editor.FinalProductPartsMetal;
using FendeVio.Models.SimpleTypes.ChangeLog;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.UtilityViews;
using FendeVio.UI.Common.TelerikExtensions;
using FendeVio.UI.Common.UtilityViews.Retries;
using FendeVio.UI.Common.UI;
using FendeVio.Modules.Main.UI.Editor.Settings;
using FendeVio.Api.Models;
using FendeVio.Processing.Registrars;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel : Prism.Mvvm.BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
    {
        // Tracks whether automatic splice logic is currently running to prevent re-entrant execution
        private bool _autoSpliceCurrentlyRunning;
        /// <summary>
        /// Set by CheckForFixedPanelEntranceConflicts just before it starts the dialog path, and
        /// cleared in the finally block of TriggerFixedPanelConflictDialogFromError, so a check
        /// that arrives while a conflict is being handled returns at once.
        /// </summary>
        private bool _fixedPanelConflictCurrentlyRunning;
        private FixedPanelConflictResolver _fixedPanelConflictResolver;
        /// <summary>
        /// While set to a future time, CheckForFixedPanelEntranceConflicts stays silent. Once that
        /// time has passed, the next check clears the field and looks for conflicts again; null
        /// means no deferral is in effect.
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
        private readonly IReportService _reportService;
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
        private readonly ITeamLinkService _teamLinkService;
        private readonly IUserPermissionsService _userPermissionsService;
        private readonly IThemeManager _themeManager;
        private readonly IRemoteJobSyncService _remoteJobSyncService;
        private readonly IChangeLogWindowService _changeLogWindowService;
        private string _windowTitleBase;
        private bool _hasOpenJob;
        private bool _enableBetaFeatures;
        private bool _hubConnectionLost;
        private string _name;
        private string _companyName;
        private string _teamName;
        private User _user;
        private bool _priorConnection;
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
        private IReadOnlyDictionary<string, ICommand> _hostCommands;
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
        /// Read by CheckForFixedPanelEntranceConflicts, which does nothing while a job is being
        /// opened, so metadata events raised during loading bring up no conflict dialog.
        /// </summary>
        private bool isOpeningJob;
        private bool _pendingJobDataCacheInitialization;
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

        /// <summary>
        /// Clears in-memory automation state that must not survive switching jobs.
        /// </summary>
        private void ClearAutomationTrackingData()
        {
            // Drops any pending deferral, so the next conflict check in the new job is not held
            // back by a time set for the previous job.
            _fixedPanelConflictDeferredUntil = null;
            // This flag is static on FixedPanelConflictResolver, so it is shared by all instances
            // and must be reset here to bring the conflict dialog back after a job switch.
            FixedPanelConflictResolver.DoNotRemindThisSession = false;
        }

        /// <summary>
        /// Async void event handler, so every exception must be caught inside it; the catch block
        /// logs the error and clears the running flag. Elevations are handled one after another,
        /// and each is reprocessed before the next group starts.
        /// </summary>
        private async void AddAutomaticSpliceCommands(AutomaticSpliceEventArgs args)
        {
            try
            {
                // Only the flag is checked here. It is set after the prompt and the job checks
                // below, so returns before that point leave it untouched.
                if (_autoSpliceCurrentlyRunning)
                {
                    return;
                }

                // AutoSplicePrompt either shows the settings dialog or answers from the job's
                // saved choices. A false result means no splicing for this whole batch of errors.
                if (!await AutoSplicePrompt())
                {
                    return;
                }

                // Metadata for each elevation is read from JobDataCache below, so without a cache
                // nothing can be spliced.
                if (_appService.JobDataCache == null)
                {
                    return;
                }

                if (_appService.Job == null)
                {
                    return;
                }

                Job job = _appService.Job;
                // From here on, every exit must clear this flag again: the normal end, the early
                // return when the user refuses overwriting splices, and the catch block.
                _autoSpliceCurrentlyRunning = true;
                //group the errors by elevation
                var groupedErrors = args.GroupedCutLengthErrors.ToList();

                //for each elevation
                foreach (IGrouping<string, CutLengthError> eCuts in groupedErrors)
                {
                    // A group is never empty, so First() is safe; the elevation id is read from
                    // the first error rather than from the group key.
                    var elevationId = eCuts.First().ElevationId;

                    // Get the GridInputData from the Job
                    Elevation? gridInputData = job.Elevations.FirstOrDefault(e => e.Id == elevationId);
                    if (gridInputData == null)
                    {
                        continue;
                    }

                    // Elevations whose own settings disable auto splice are skipped, while the
                    // rest of the batch is still processed.
                    if (gridInputData.Settings?.DisableAutoSplice ?? false)
                    {
                        continue;
                    }

                    // Try to get from active elevation if it matches, otherwise reconstruct
                    ElevationWrapper elevationWrapper;
                    // If the erroring elevation is the one open in the editor, the live wrapper is
                    // used so splice commands land on the copy being edited. Otherwise a new
                    // wrapper is built from the job's elevation and given the framing system whose
                    // Id matches its FrameId (null if none matches).
                    if (elevationId == _appService.ActiveElevation?.Id)
                    {
                        elevationWrapper = _appService.ActiveElevation;
                    }
                    else
                    {
                        elevationWrapper = new ElevationWrapper(gridInputData);
                        // Load the framing system from the Job JobData into the elevation wrapper
                        elevationWrapper.FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == gridInputData.FrameId);
                    }

                    // Grab the ElevationMetadata from the JobDataCache based on the ElevationId of the first element
                    ElevationMetadata? elevationMetadata = _appService.JobDataCache.Elevations.FirstOrDefault(e => e.Key == elevationId).Value.Metadata;

                    //figure out which type of auto splices will be need, if any.
                    if (elevationMetadata != null)
                    {
                        // The assembly types of the failing cuts decide which splice kinds are
                        // needed. For example, errors on a ReceptorLast and a HeadMullion select
                        // both FirstReceptor and Vertical splices, while errors only on a
                        // SillMullion select Vertical alone.
                        var assemblyTypes = eCuts.Select(x => x.Cut.AssemblyType).ToList();

                        //if elevation first or last receptor
                        bool useReceptorSplice = assemblyTypes.Any(a => a == AssemblyType.ReceptorFirst || a == AssemblyType.ReceptorLast);

                        //if elevation is one or more Mullion types (4, 5, 6)
                        bool useVerticalSplice = assemblyTypes.Any(a => a == AssemblyType.Mullion || a == AssemblyType.HeadMullion || a == AssemblyType.SillMullion);

                        // Only existing splice commands of the kinds about to be regenerated are
                        // checked, so manual splices of other kinds never trigger the overwrite
                        // prompt.
                        var spliceTypesToCheck = new List<SpliceType>();
                        if (useReceptorSplice)
                        {
                            spliceTypesToCheck.Add(SpliceType.FirstReceptor);
                        }

                        if (useVerticalSplice)
                        {
                            spliceTypesToCheck.Add(SpliceType.Vertical);
                        }

                        // Filter user-created commands by splice types that will be regenerated
                        var userCreatedCommands = elevationWrapper.ElevationCommands
                            .OfType<SpliceCommand>()
                            .Where(c => spliceTypesToCheck.Contains(c.Type))
                            .ToList();
                        // Check if there are user-created (non-auto-generated) splice commands that would be removed
                        var nonAutoGeneratedCommands = userCreatedCommands
                            .Where(c => c.IsAutomaticallyGenerated == false)
                            .ToList();

                        // Any splice command of a regenerated kind with IsAutomaticallyGenerated
                        // false counts as user work, and the user must confirm before it can be
                        // replaced.
                        if (nonAutoGeneratedCommands.Any())
                        {
                            bool userAcceptedRemoval =
                                    MessageDialog.Prompt(
                                        "Auto splice logic wants to redo splices but sees that a user added/edited splice commands will be removed. Do you want to continue?",
                                        "Allow Splice Command Overwrite?");
                            // Declining stops the whole run, not just this elevation, so the
                            // remaining elevation groups are left without splices.
                            if (!userAcceptedRemoval)
                            {
                                _autoSpliceCurrentlyRunning = false;
                                return;
                            }
                        }

                        //apply auto receptor splices if necessary.
                        if (useReceptorSplice)
                        {
                            // Receptor splices are applied before vertical splices when both are
                            // needed, each with the same metadata, wrapper and services.
                            AutoSplice.AutoApplyReceptorSplices(elevationMetadata, elevationWrapper, _appService, _apiClient, QuickToaster, _errorLogger);
                        }

                        //apply vertical splices if necessary
                        if (useVerticalSplice)
                        {
                            AutoSplice.AutoApplyVerticalSplices(elevationMetadata, elevationWrapper, _appService, _apiClient, QuickToaster, _errorLogger);
                        }


                        // Reprocesses the elevation after its splices change, so its cuts and
                        // metadata reflect the new splice commands. This is awaited before the
                        // next elevation is handled.
                        await _appService.ProcessElevation(gridInputData);
                    }
                }

                // Normal completion; the flag is cleared here because it was set only after all
                // the early returns above.
                _autoSpliceCurrentlyRunning = false;
            }
            catch (Exception ex)
            {
                // The flag is cleared before the error is logged, so a failure in one run does not
                // block later auto splice events.
                _autoSpliceCurrentlyRunning = false;
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Decides whether auto splicing may run, using the job's two settings.
        /// DoNotAskAgainAutoSplice set with AutoSpliceAtLength off gives false without a dialog.
        /// Both off shows the dialog. AutoSpliceAtLength on gives true without a dialog, whatever
        /// the other flag says.
        /// </summary>
        private async Task<bool> AutoSplicePrompt()
        {
            // With no open job this throws; in AddAutomaticSpliceCommands the throw is caught and
            // logged by the caller's catch block.
            Job job = _appService.Job ?? throw new InvalidOperationException("Job is null");

            // If "do not ask again" has been set in any way then just return the bool
            if (job.Settings.DoNotAskAgainAutoSplice && !job.Settings.AutoSpliceAtLength)
            {
                return false;
            }

            // Reached only when neither flag is set, which means the user has not yet made a
            // lasting choice for this job.
            if (!job.Settings.DoNotAskAgainAutoSplice && !job.Settings.AutoSpliceAtLength)
            {
                // Show the dialog
                Window window = ThemedDialogWindow.Create("Automatic Splice Setting", 640, 300, ResizeMode.NoResize, WindowStartupLocation.CenterOwner, null, true, null, null);
                // The dialog receives its host window and sets Result from the user's choices
                // before the modal ShowDialog call returns.
                AutomaticSpliceDialog dialog = new AutomaticSpliceDialog(window);
                ThemedDialogWindow.SetDialogContent(window, dialog);

                window.ShowDialog();

                // A null Result means the dialog was closed without a choice, which is treated as
                // a refusal to splice this time.
                AutomaticSpliceDialogReturn? asdr = dialog.Result;

                // Act accordingly
                if (asdr == null)
                {
                    return false;
                }

                // Act on return values
                if (asdr.DoNotAskAgainForJob)
                {
                    // Both flags are saved together for the job. On later calls the early checks
                    // then answer without a dialog: true when splicing was allowed, false when it
                    // was refused.
                    job.Settings.DoNotAskAgainAutoSplice = true;
                    job.Settings.AutoSpliceAtLength = asdr.AllowAutomaticSplice;
                    // The changed job settings are sent through the job patch client, and the API
                    // call is awaited before the answer is returned.
                    await _apiClient.JobPatchClient.UpdateJob(job);
                }

                if (asdr.DoNotShowAgainEver)
                {
                    // Stores the same pair of choices in the editor settings through
                    // SaveEditorSetting, separately from the per-job settings above.
                    SaveEditorSetting(s =>
                    {
                        s.DoNotAskAgainAutoSplice = true;
                        s.AutoSpliceAtLength = asdr.AllowAutomaticSplice;
                    });
                }

                // The current answer follows the dialog even when neither remember option was
                // chosen, so the dialog appears again at the next event.
                return asdr.AllowAutomaticSplice;
            }
            else
            {
                // AutoSpliceAtLength is on, so splicing goes ahead without asking.
                return true;
            }
        }

        /// <summary>
        /// Calculates the actual door frame width needed for set door frames.
        /// Includes door frame width plus sub-frames and caulk gaps.
        /// </summary>
        private double CalculateActualDoorFrameWidth(Entrance entrance, Elevation elevation)
        {
            // A null entrance or an entrance without a door frame gives 0.
            // TriggerFixedPanelConflictDialogFromError treats 0 as a reason not to show the
            // conflict dialog.
            if (entrance?.DoorFrame == null)
                return 0;

            // Start with the door frame width
            var doorFrameWidth = entrance.DoorFrame.Width;

            // If it's a Set door frame type, add sub-frames and caulk gaps
            if (entrance.DoorFrame.FrameType == DoorFrameType.Set)
            {
                // For Set frames, the Profile of the left and right double jamb assemblies from
                // SharedGenerator is added to the frame width, plus any caulk gaps that are set.
                // Example: Width 36, both profiles 1.75, left caulk 0.25, right caulk null gives
                // 36 + 3.5 + 0.25 = 39.75.
                var sharedGenerator = new SharedGenerator();

                // Get double jamb assemblies (left and right)
                var leftSubFrameWidth = ((AssemblyBaseWithProfile)sharedGenerator.GetDoorJambAssembly(
                    entrance.DoorFrame,
                    AssemblyType.DoubleJambLeft,
                    elevation)).Profile;

                var rightSubFrameWidth = ((AssemblyBaseWithProfile)sharedGenerator.GetDoorJambAssembly(
                    entrance.DoorFrame,
                    AssemblyType.DoubleJambRight,
                    elevation)).Profile;

                // Add sub-frame widths
                doorFrameWidth += leftSubFrameWidth + rightSubFrameWidth;

                // Add caulk gaps between sub-frames
                if (entrance.DoorFrame.CaulkBetweenSubFrameLeft.HasValue)
                {
                    // Caulk gaps are optional on each side; a side with no value adds nothing.
                    doorFrameWidth += entrance.DoorFrame.CaulkBetweenSubFrameLeft.Value;
                }

                if (entrance.DoorFrame.CaulkBetweenSubFrameRight.HasValue)
                {
                    doorFrameWidth += entrance.DoorFrame.CaulkBetweenSubFrameRight.Value;
                }
            }

            // For any frame type other than Set, this is just the door frame's own Width.
            return doorFrameWidth;
        }

        /// <summary>
        /// Called when metadata generation completes.
        /// Checks for fixed panel entrance conflicts and delegates to CheckForFixedPanelEntranceConflicts.
        /// </summary>
        private void OnMetadataGeneratedCheckForConflicts(ElevationsMetadataGeneratedEventArgs args)
        {
            // The event args are not used; every metadata-generated event runs the same job-wide
            // check.
            CheckForFixedPanelEntranceConflicts();
        }

        /// <summary>
        /// Runs a series of guards, then picks at most one conflict error per call, so only one
        /// dialog appears even if several entrances conflict.
        /// </summary>
        private void CheckForFixedPanelEntranceConflicts()
        {
            try
            {
                // Suppressed while a job is opening, and also while a previous conflict is still
                // being handled.
                if (isOpeningJob)
                {
                    return;
                }

                if (_fixedPanelConflictCurrentlyRunning)
                {
                    return;
                }

                // Set on the resolver for the rest of the session; only
                // ClearAutomationTrackingData turns it back off.
                if (FixedPanelConflictResolver.DoNotRemindThisSession)
                {
                    return;
                }

                // Uses local time. While the deferral time lies in the future, the check returns;
                // once it has passed, the deferral is cleared below and the check continues.
                if (_fixedPanelConflictDeferredUntil.HasValue && DateTime.Now < _fixedPanelConflictDeferredUntil.Value)
                {
                    return;
                }
                _fixedPanelConflictDeferredUntil = null;

                // Find JobErrors for fixed panel entrance conflicts
                var conflictErrors = _errorListService.JobErrors
                    .Where(e => e.Code == "ENTRANCE-06")
                    .ToList();

                // The error list is the source of truth, so a conflict raises the dialog only once
                // the error service lists an ENTRANCE-06 error.
                if (conflictErrors.Count == 0)
                {
                    return;
                }

                // Use the first error that has an elevation
                JobError error = conflictErrors.FirstOrDefault(e => !string.IsNullOrEmpty(e.ElevationId));
                // Errors without an ElevationId are ignored, because the dialog data is rebuilt
                // from that elevation; if no such error exists, nothing happens.
                if (error != null)
                {
                    // TriggerFixedPanelConflictDialogFromError clears this flag in its finally
                    // block, so the flag covers only this synchronous call.
                    _fixedPanelConflictCurrentlyRunning = true;
                    TriggerFixedPanelConflictDialogFromError(error);
                }
            }
            catch (Exception ex)
            {
                // The returned task is not awaited here, because this method is synchronous.
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Recreates FixedPanelEntranceConflictEventArgs from JobError and triggers the resolution dialog.
        /// </summary>
        private void TriggerFixedPanelConflictDialogFromError(JobError error)
        {
            // Each missing piece of data ends the method quietly with no dialog; the finally block
            // still clears the running flag in every case.
            try
            {
                // Metadata for the elevation and the entrance definition both come from
                // JobDataCache, so nothing can be rebuilt without it.
                if (_appService.JobDataCache == null)
                    return;

                if (_appService.Job == null)
                    return;

                // Find elevation
                var elevation = _appService.Job.Elevations.FirstOrDefault(e => e.Id == error.ElevationId);
                if (elevation == null)
                    return;

                // The mark and description are taken from the job's elevation and shown as the
                // elevation's label in the conflict event.
                var elevationMark = Elevation.GetMarkAndDescription(elevation);

                // Get elevation metadata from cache
                if (error.ElevationId == null || !_appService.JobDataCache.Elevations.TryGetValue(error.ElevationId, out var elevationData))
                    return;

                // Panel widths and vertical profiles below come from this cached metadata, so a
                // cache entry whose metadata is still null stops the dialog.
                var elevationMetadata = elevationData.Metadata;
                if (elevationMetadata == null)
                    return;

                // Parse exData to recreate conflict panel info
                // exData starts with [startPanel, endPanel]
                if (error.ExData == null || error.ExData.Length < 2)
                    return;

                // The first two ExData entries hold the 1-based start and end panels of the
                // entrance. Each is turned into a string and parsed, so an entry that is null or
                // not an integer stops the dialog.
                if (!int.TryParse(error.ExData[0]?.ToString(), out int startPanel) ||
                    !int.TryParse(error.ExData[1]?.ToString(), out int endPanel))
                    return;

                // Find the entrance command that creates this conflict
                var entranceCommand = elevation.Commands.OfType<EntranceCommand>()
                    .FirstOrDefault(c => c.StartPanel == startPanel && c.EndPanel == endPanel);

                // The entrance command must cover exactly the same panel span as the error; a
                // command spanning other panels does not match.
                if (entranceCommand == null)
                    return;

                // Calculate available panel width
                double availablePanelWidth = 0;
                // Adds up the panel widths across the span, plus the verticals between neighboring
                // panels. Panels are 1-based, so panel i is Panels[i - 1], and the vertical after
                // panel i is Verticals[i]. Example: span 2 to 3 with panel widths 40 and 38 and
                // Verticals[2].Profile 2 gives 40 + 2 + 38 = 80.
                for (int i = startPanel; i <= endPanel; i++)
                {
                    // Panel numbers beyond the metadata are skipped, not treated as an error, so
                    // the sum then covers only the panels that exist.
                    if (i - 1 < elevationMetadata.Panels.Count)
                    {
                        availablePanelWidth += elevationMetadata.Panels[i - 1].Width;

                        // Add vertical between panels
                        if (i != endPanel && i < elevationMetadata.Verticals.Count)
                        {
                            // No vertical is added after the end panel, so the jambs on the outer
                            // edges of the span are not counted in the available width.
                            availablePanelWidth += elevationMetadata.Verticals[i].Profile;
                        }
                    }
                }

                // Find the entrance and calculate actual door frame width
                var entrance = _appService.JobDataCache.Entrances.FirstOrDefault(e => e.Id == entranceCommand.EntranceId);
                // The entrance is looked up in the cache by the id stored on the entrance command;
                // no match means no dialog.
                if (entrance == null)
                    return;

                // For Set frames this includes the sub-frames and caulk gaps, so the comparison
                // uses the full width the frame takes up.
                double requiredDoorFrameWidth = CalculateActualDoorFrameWidth(entrance, elevation);

                // A zero on either side means nothing could be measured, so no dialog is shown
                // rather than one built on a zero width.
                if (requiredDoorFrameWidth == 0 || availablePanelWidth == 0)
                    return;

                // Create the event args to pass to the handler
                var eventArgs = new FixedPanelEntranceConflictEventArgs(
                    error.ElevationId,
                    elevationMark,
                    startPanel,
                    endPanel,
                    requiredDoorFrameWidth,
                    availablePanelWidth,
                    true
                );

                // Hands the rebuilt required and available widths, with the elevation id, mark and
                // panel span, to HandleFixedPanelEntranceConflict, which is called synchronously
                // inside the try block.
                HandleFixedPanelEntranceConflict(eventArgs);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the next conflict check is
                // not blocked.
                _fixedPanelConflictCurrentlyRunning = false;
            }
        }
        // Set aside from EditorViewModel.9.cs: its second declarations of fields EditorViewModel.cs and
        // EditorViewModel.3.cs hold (those build).
        private string _jobUpdateStatusText;
        string _proposalImageStatusText;
        private JobUpdateStatusKind _jobUpdateStatus = JobUpdateStatusKind.Idle;
        private string _errorModalMessage;
    }
}
