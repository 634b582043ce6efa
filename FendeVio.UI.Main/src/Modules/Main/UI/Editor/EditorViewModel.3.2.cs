/*
 * Drives the editor's startup and its account, team and 3D fabrication commands. OnNavigatedTo
 * loads roaming settings and permissions and refreshes the vendor and extension lists. On a first
 * connection it also sets up the user, telemetry and update checks, and holds at a terms-of-use
 * gate before ContinueStartup runs. ContinueStartup creates the document panes, subscribes the
 * editor to aggregator and job patch client events, applies saved pane visibility, restores the
 * layout and reopens the last job. On a prior connection, OnNavigatedTo skips this setup and only
 * refreshes the company and team names and notifies the view.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CalvaVex.MVVM.Dialogs;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Jobs;
using FendeVio.Api.Models.Notifications;
using FendeVio.Constants;
using FendeVio.Core;
using FendeVio.Core.CutListCreation;
using FendeVio.Core.ErrorListService;
using FendeVio.Core.Extensions;
using FendeVio.Core.Helpers;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.NewJobFactory;
using FendeVio.Core.Processing;
using FendeVio.Core.Processing.FixedPanelConflict;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Data.Services.ApiClients;
using FendeVio.Help;
using FendeVio.Modules.Main.Constants;
using FendeVio.Modules.Main.Helpers;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Account;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.Modules.Main.UI.Setup;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.Modules.Main.UI.Shared;
using FendeVio.Models;
using FendeVio.Processing;
using FendeVio.Processing.Utilities;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.Interactive;
using FendeVio.UI.Common.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Utils;
using FendeVio.UI.Main.Account;
using FendeVio.UI.Main.Utils;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
    {
        /// <summary>
        /// ContinueStartup throws when this is null and opens the setup wizard when it holds no
        /// vendors.
        /// </summary>
        public ObservableCollection<Vendor> Vendors
        {
            get => _vendors;
            set => SetProperty(ref _vendors, value);
        }

        public Job Job
        {
            get => _job;
            set
            {
                SetProperty(ref _job, value);
                // Both commands depend on the current job, so they are told to re-query their
                // can-execute state whenever the job is replaced.
                OpenNewElevationCommand.RaiseCanExecuteChanged();
                ExportJobToFileCommand.RaiseCanExecuteChanged();
            }
        }

        public string VendorCatalogName
        {
            get => _vendorCatalogName;
            set => SetProperty(ref _vendorCatalogName, value);
        }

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

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        /// <summary>
        /// Runs on each navigation to the editor. A navigation flagged returningToEditor keeps the
        /// current state and does nothing else.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            var returningToEditor = navigationContext.Parameters.GetValue<bool>("returningToEditor");
            if (returningToEditor)
                return;
            // A dataset and a user settings service are preconditions; navigating without either
            // throws before any loading starts.
            if (_appService.Dataset == null)
                throw new InvalidOperationException($"Cannot navigate to editor window without a dataset");

            if (_userSettingsService == null)
                throw new InvalidOperationException($"Cannot navigate to editor window without a user settings service");
            // Prism's GetValue returns false for a missing key, so a navigation without this
            // parameter is treated as a first connection.
            PriorConnection = navigationContext.Parameters.GetValue<bool>("priorConnection");
            var teamSwitchSuccess = navigationContext.Parameters.GetValue<string>("teamSwitchSuccess");
            // A non-empty success message means a team switch just finished. Any job still open is
            // saved and closed before the toast is shown.
            if (!string.IsNullOrEmpty(teamSwitchSuccess))
            {
                if (_appService.Job != null)
                {
                    await _appService.SaveAndCloseJob();
                }
                Toaster.ShowSuccess(teamSwitchSuccess);
            }
            await _userSettingsService.LoadRoamingUserSettings();
            await _userPermissionsService.LoadUserPermissions();
            // Raised again after the permission load so that bindings re-read the change-log
            // visibility.
            RaisePropertyChanged(nameof(CanViewChangeLog));
            await RefreshVendorList();
            await RefreshExtensionsList();
            // One-time setup that runs only for a first connection; a reconnection skips straight
            // to the company and team names below.
            if (!PriorConnection)
            {
                // Throws when the current thread has no principal or it yields no user. The
                // display name is the first and last name joined by one space.
                User = Thread.CurrentPrincipal?.GetUserFromPrincipal() ?? throw new InvalidOperationException($"Cannot navigate to editor window without a user principal");
                Name = User.FirstName + " " + User.LastName;
                _navigationTelemetryTracker.Start(_apiClient, _appService.SessionId, Environment.MachineName, _appService.AppStartTime);
                // Update notifications are delivered on the UI thread before the update check
                // service starts, so an early result still reaches the handler.
                EventAggregator.GetEvent<UpdateAvailableEvent>().Subscribe(OnUpdateAvailable, ThreadOption.UIThread);
                _appUpdateCheckService.Start();
                // When the user has no roaming settings yet, a default set with active drawing
                // settings is created for this user id and saved.
                if (_userSettingsService.RoamingUserSettings == null)
                {
                    var roamingUserSettings = new RoamingUserSettings(User.Id);
                    roamingUserSettings.EnsureActiveDrawingSettings();
                    await _userSettingsService.SaveRoamingUserSettings(roamingUserSettings);
                }
                // Checked again after the save. If the service still has no settings, the terms
                // gate and ContinueStartup are both skipped.
                if (_userSettingsService.RoamingUserSettings != null)
                {
                    if (_userSettingsService.RoamingUserSettings.Terms == null)
                    {
                        // Terms are defaulted so the agreement check below never dereferences
                        // null.
                        _userSettingsService.RoamingUserSettings.Terms = new Terms();
                    }

                    // The chained assignment stores the beta flag both as an application resource
                    // and on this view model.
                    Application.Current.Resources["BetaEnabled"] = EnableBetaFeatures = _userSettingsService.RoamingUserSettings.EditorSettings.EnableBetaFeatures;

                    // Without a recorded agreement date, the terms view is shown and startup
                    // resumes in OnUserAgreedToTerms. The early return also skips setting
                    // CompanyName and TeamName on this call.
                    if (!_userSettingsService.RoamingUserSettings.Terms.DateUserAgreed.HasValue)
                    {
                        RegionManager.RequestNavigate("EditorPopUpRegion", nameof(TermsAndPrivacyView));
                        EventAggregator.GetEvent<UserAgreedToTermsEvent>().Subscribe(OnUserAgreedToTerms);
                        return; // do not run rest of code yet. Wait for user to agree to terms.
                    }
                    await ContinueStartup();
                }
            }

            // Reached on reconnection and after ContinueStartup completes. A missing company or
            // team name throws.
            CompanyName = _appService.Dataset.CompanyName ?? throw new NullReferenceException($"{nameof(_appService.Dataset)}.{nameof(_appService.Dataset.CompanyName)} unexpectedly null");
            TeamName = _appService.Dataset.TeamName ?? throw new NullReferenceException($"{nameof(_appService.Dataset)}.{nameof(_appService.Dataset.TeamName)} unexpectedly null");

            if (PriorConnection)
            {
                GetEditorView()?.NotifyStartupDocumentsReady();
            }
        }

        /// <summary>
        /// Second half of startup, run either directly from OnNavigatedTo or after the user agrees
        /// to the terms.
        /// </summary>
        private async Task ContinueStartup()
        {
            if (Vendors == null)
                throw new InvalidOperationException($"{nameof(Vendors)} is null");
            EventAggregator.GetEvent<AvailableVendorsChangedEvent>().Subscribe(AvailableVendorsChanged);
            // With no vendors, the setup wizard opens in the pop-up region. Its inner region is
            // navigated only from the completion callback and only if that navigation reported no
            // error.
            if (Vendors.Count == 0)
            {
                void OnSetupWizardReady(NavigationResult nr)
                {
                    if (nr.Error == null)
                    {
                        RegionManager.RequestNavigate("SetupWizardRegion", nameof(SetupWelcomeView));
                    }
                }

                RegionManager.RequestNavigate("EditorPopUpRegion", nameof(SetupWizardView), OnSetupWizardReady);
            }
            // Every document pane below receives the same parameters: Activate set to false and
            // the current user.
            var parms = new NavigationParameters
            {
                { "Activate", false },
                { "user", User }
            };
            // This resource is true only while the document panes are being requested and is set
            // back to false right after the last request.
            Application.Current.Resources["EditorInitializingDocumentRegions"] = true;
            RegionManager.RequestNavigate("DocumentsRegion", nameof(JobExplorerView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(ReportsExplorerView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(ElevationTotalsView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(ElevationToolTabView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(PanelToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(HorizontalToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(DoorsToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(SpliceToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(MergeToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(RakeToolTabContainerView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(ArchesToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(AssemblyToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(ExcludeToolTabContainer), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(GlassToolTabView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(StopAdapterToolTabView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(OperableWindowToolTabContainerView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(AnnotationToolTabContainerView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(JointsToolTabContainerView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(LaborToolTabView), parms);
            RegionManager.RequestNavigate("DocumentsRegion", nameof(SettingsDockView), parms);

            Application.Current.Resources["EditorInitializingDocumentRegions"] = false;
            // From here the editor subscribes to aggregator events. ActiveElevationChangedEvent
            // and ElevationOpenedEvent share one handler, and ElevationsMetadataGeneratedEvent has
            // two handlers, one for conflict checks and one for refreshing panes.
            EventAggregator.GetEvent<TestEvent>().Subscribe(RunTestEvent);
            EventAggregator.GetEvent<HubReconnectingEvent>().Subscribe(OnHubReconnecting);
            EventAggregator.GetEvent<HubConnectionClosedEvent>().Subscribe(OnHubConnectionClosed);
            EventAggregator.GetEvent<HubReconnectedEvent>().Subscribe(OnHubReconnected);
            EventAggregator.GetEvent<JobChangedEvent>().Subscribe(OnJobChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<NewJobEvent>().Subscribe(OpenNewJob);
            EventAggregator.GetEvent<RequestOpenJobEvent>().Subscribe(RequestOpenJob);
            EventAggregator.GetEvent<RequestOpenPatchNotesEvent>().Subscribe(OpenPatchNotes);
            EventAggregator.GetEvent<NewElevationEvent>().Subscribe(OpenNewElevation);
            EventAggregator.GetEvent<ActiveElevationChangedEvent>().Subscribe(OnActiveElevationChanged);
            EventAggregator.GetEvent<ElevationOpenedEvent>().Subscribe(OnActiveElevationChanged);
            EventAggregator.GetEvent<JobOpenedEvent>().Subscribe(OnJobOpened);
            EventAggregator.GetEvent<JobUpdatedEvent>().Subscribe(OnJobUpdatedForReadOnlyMenu, ThreadOption.UIThread);
            EventAggregator.GetEvent<JobDeletedEvent>().Subscribe(OnJobDeleted);
            EventAggregator.GetEvent<OpenJobRequestMessage>().Subscribe(OnOpenJobRequested);
            EventAggregator.GetEvent<ErrorsChangedEvent>().Subscribe(UpdateJobAlertNumber);
            EventAggregator.GetEvent<JobClosingEvent>().Subscribe(JobClosingHandler);
            EventAggregator.GetEvent<JobClosedEvent>().Subscribe(JobClosedHandler);
            EventAggregator.GetEvent<EditorSettingsUpdatedEvent>().Subscribe(OnEditorSettingsUpdated, ThreadOption.UIThread);
            EventAggregator.GetEvent<AutomaticSpliceEvent>().Subscribe(AddAutomaticSpliceCommands);
            EventAggregator.GetEvent<FixedPanelEntranceConflictEvent>().Subscribe(HandleFixedPanelEntranceConflict);
            EventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnMetadataGeneratedCheckForConflicts);
            EventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnMetadataGeneratedRefreshJobAwarePanes);
            EventAggregator.GetEvent<ProposalImageStatusEvent>().Subscribe(OnProposalImageStatus, ThreadOption.UIThread);
            // Job patch client events report each stage of a job update (pending, sending,
            // completed, failed) to the editor.
            _apiClient.JobPatchClient.JobUpdateCompleted += OnJobPatchUpdateCompleted;
            _apiClient.JobPatchClient.JobUpdatePending += OnJobPatchUpdatePending;
            _apiClient.JobPatchClient.JobUpdateSending += OnJobPatchUpdateSending;
            _apiClient.JobPatchClient.JobUpdateFailed += (sender, args) => { OnJobPatchUpdateFailed(sender, args); };
            // Help context changes are routed through the event aggregator as
            // HelpContextChangedEvent.
            HelpContext.SendEvent = args => EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(args);
            try
            {
                // While _isInitializing is true, the backing fields are assigned directly and
                // notifications are raised by hand, which bypasses the property setters. The
                // continuation runs on the captured synchronization context.
                _isInitializing = true;
                await _userSettingsService.GetRoamingUserSettings().ContinueWith(r =>
                {
                    // If loading the settings failed, reading Result throws here. The awaited
                    // continuation then faults, and the catch below logs the error.
                    var userSettings = r.Result;
                    _showElevationTotals = userSettings.EditorSettings.ShowElevationTotals;
                    RaisePropertyChanged(nameof(ShowElevationTotals));
                    _showLayerSettings = userSettings.EditorSettings.ShowSettingsDockOnStartup;
                    RaisePropertyChanged(nameof(ShowLayerSettings));
                    _showToolTabs = userSettings.EditorSettings.ShowToolTabs;
                    RaisePropertyChanged(nameof(ShowToolTabs));
                    _showReportExplorer = userSettings.EditorSettings.ShowReportsExplorer;
                    RaisePropertyChanged(nameof(ShowReportExplorer));
                    _showChangeLog = userSettings.EditorSettings.ShowChangeLog;
                    RaisePropertyChanged(nameof(ShowChangeLog));
                    return userSettings;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception e)
            {
                _errorLogger.Log(e);
            }
            finally
            {
                // The flag is reset even when loading failed. The change log window opens only if
                // it is both permitted and enabled by whatever ShowChangeLog holds at this point.
                _isInitializing = false;

                // Show the change log window after all settings are loaded to ensure proper initialization
                if (CanViewChangeLog && ShowChangeLog)
                {
                    _changeLogWindowService.Show(OnChangeLogWindowClosed);
                }
            }

            // The saved layout is applied only after all panes above have been requested.
            var editorView = GetEditorView();
            if (editorView != null)
            {
                await editorView.LoadLayoutAfterPanesCreatedAsync();
            }

            // Handle last job preference
            var lastUsedJobId = (string)_localUserSettingsService.LoadLocalSetting(LocalSettingConstants.LastJobSettingName);
            // The last job is reopened only on a first connection. Its stored id is cleared after
            // a successful open and after most failures, so it is not reopened on the next start.
            if (lastUsedJobId != null && !PriorConnection)
            {
                try
                {
                    isOpeningJob = true;
                    await OpenJob(lastUsedJobId);
                    _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null, CreateShowErrorAction(Toaster));
                }
                catch (ApiException ex)
                {
                    // The API error body is parsed as problem details. A parse failure is ignored
                    // and leaves problem null.
                    ProblemDetails problem = null;
                    try
                    {
                        problem = JsonConvert.DeserializeObject<ProblemDetails>(ex.Response);
                    }
                    catch
                    {
                        // ignored
                    }
                    // An error without a problem type clears the stored id and is logged. A
                    // missing_api_version type keeps the id and asks the user to restart. Any
                    // other type clears the id and is logged.
                    if (problem == null || problem.Type == null)
                    {
                        _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null, CreateShowErrorAction(Toaster));
                        _errorLogger.Catch2(ex, true);
                    }
                    else if (problem.Type.EndsWith("missing_api_version"))
                    {
                        MessageDialog.ShowMessage("The application appears to be using an older API Version and requires an update. Try restarting the application. Contact tech support if the issue persists after restarting it.", "Application Requires Update");
                    }
                    else
                    {
                        _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null, CreateShowErrorAction(Toaster));
                        _errorLogger.Catch2(ex, true);
                    }
                }
                catch (Exception ex)
                {
                    _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null, CreateShowErrorAction(Toaster));
                    _errorLogger.Catch2(ex, true);
                }
                finally
                {
                    // The opening flag is reset whatever the outcome of the open attempt.
                    isOpeningJob = false;
                }
            }

            // With a prior connection, the existing job is opened instead of the stored last job.
            if (PriorConnection)
            {
                OpenExistingJob();
            }
            // The elevation tool tab is navigated to again, this time with empty parameters rather
            // than Activate false. The view is then told the startup documents are ready, and
            // telemetry is marked ready.
            RegionManager.RequestNavigate("DocumentsRegion", nameof(ElevationToolTabView), new NavigationParameters());
            GetEditorView()?.NotifyStartupDocumentsReady();
            _navigationTelemetryTracker.MarkReady();
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the editor.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Null elevations are ignored. For any other elevation, the 3D fabrication command
        /// re-queries its can-execute state at the end.
        /// </summary>
        private void OnActiveElevationChanged(ElevationWrapper obj)
        {
            if (obj == null)
                return;

            // Don't navigate when the punch is opening because it will overwrite the defaulting that
            //   the editor will do.
            if (!obj.IsPunchOpening)
            {
                // An elevation with no panels or a zero or negative size gets its tool tab opened.
                // The navigation is queued on the dispatcher rather than run inline.
                if (obj.NumberOfPanels <= 0 || obj.OriginalHeight <= 0 || obj.OriginalWidth <= 0)
                {
                    // ensure the toolbar on this panel is "open"
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RegionManager.RequestNavigate("DocumentsRegion", nameof(ElevationToolTabView), (NavigationResult result) => { });
                    }));
                }
            }
            OpenElevationFabrication3DCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Resumes startup once the terms agreement event arrives.
        /// </summary>
        private async void OnUserAgreedToTerms()
        {
            await ContinueStartup();
        }

        /// <summary>
        /// Commands are created on first access and cached in their backing fields.
        /// </summary>
        public DelegateCommand ManageAccountCommand => _manageAccountCommand ?? (_manageAccountCommand = new DelegateCommand(ManageAccount));

        /// <summary>
        /// Opens the account page through the shell. Any failure to launch it is swallowed.
        /// </summary>
        private void ManageAccount()
        {
            try
            {
                // Launch the accounts URL. (wrap because throws if URL can't be launched)
                Process.Start(new ProcessStartInfo("https://accounts.example/") { UseShellExecute = true });
            }
            catch
            {
                // Ignore.
            }
        }

        public DelegateCommand SignOutCommand => _signOutCommand ?? (_signOutCommand = new DelegateCommand(SignOutCommandExecute));

        /// <summary>
        /// Cancelling the prompt leaves everything unchanged. Otherwise the sign-out window runs
        /// and the application restarts, and any exception is logged.
        /// </summary>
        private async void SignOutCommandExecute()
        {
            try
            {
                if (!MessageDialog.Prompt("Signing out will cause the application to restart and ask for an email and password. Would you like to continue?",
                        "Sign Out and Restart?"))
                {
                    return;
                }
                await new SignOutWindow().Invoke();

                ApplicationRestart.Restart();
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e, true);
            }
        }

        public DelegateCommand TeamMenuCommand => _teamMenuCommand ?? (_teamMenuCommand = new DelegateCommand(TeamMenuCommandExecute));

        /// <summary>
        /// Switches team by sending the window content to the authentication view with Reconnect
        /// set.
        /// </summary>
        private async void TeamMenuCommandExecute()
        {
            // The job is saved and closed before re-authentication, so no pending changes are
            // written under the new team.
            if (_appService.Job != null)
            {
                try
                {
                    await _appService.SaveAndCloseJob();
                }
                catch (Exception e)
                {
                    // A failed save is logged and the job is closed as before, so the switch goes on.
                    await _errorLogger.Catch(e, true);
                    _appService.CloseJobWithoutSaving();
                }
            }
            var parms = new NavigationParameters
            {
                { "Reconnect", true }
            };
            // The Reconnect parameter marks this authentication as a reconnection rather than a
            // first sign-in.
            RegionManager.RequestNavigate("WindowContentRegion", nameof(AuthenticateView), parms);
        }

        public DelegateCommand OpenEntranceBuilderCommand => _openEntranceBuilderCommand ?? (_openEntranceBuilderCommand = new DelegateCommand(OpenEntranceBuilder));

        private void OpenEntranceBuilder()
        {
        }

        /// <summary>
        /// The command re-checks its availability when HasOpenJob changes and when
        /// OnActiveElevationChanged raises it.
        /// </summary>
        public DelegateCommand OpenElevationFabrication3DCommand => _openElevationFabrication3DCommand ?? (_openElevationFabrication3DCommand = new DelegateCommand(async () =>
        {
            await OpenElevationFabrication3DAsync();
        }, CanOpenElevationFabrication3D).ObservesProperty(() => HasOpenJob));

        /// <summary>
        /// Enabled only when there is an active elevation, a job and a job data cache, the
        /// elevation's framing system has engineering details, and the cache holds metadata for
        /// that elevation.
        /// </summary>
        private bool CanOpenElevationFabrication3D()
        {
            if (_appService.ActiveElevation == null || Job == null || _appService.JobDataCache == null)
                return false;

            var framingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == _appService.ActiveElevation.Model.FrameId);
            if (framingSystem?.EngineeringDetails == null)
                return false;

            return _appService.JobDataCache.Elevations.TryGetValue(_appService.ActiveElevation.Id, out var cache) && cache.Metadata != null;
        }

        /// <summary>
        /// Repeats the availability checks at run time and toasts when engineering details are
        /// missing. Opens the window only once the fabrication extension is loaded, and logs any
        /// exception.
        /// </summary>
        private async Task OpenElevationFabrication3DAsync()
        {
            try
            {
                if (WindowManager == null)
                    throw new NullReferenceException("WindowManager was not set.");

                if (_appService.ActiveElevation == null || Job == null)
                    return;

                var framingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == _appService.ActiveElevation.Model.FrameId);
                if (framingSystem?.EngineeringDetails == null)
                {
                    QuickToaster?.ShowError("Active elevation framing system has no engineering details.");
                    return;
                }

                if (!await EnsureExtensionLoadedAsync("fendevio.fabricate", "Fabrication"))
                    return;

                // Millimetre lengths default to false when the job has no vendor, and the vendor
                // name defaults to an empty string.
                var parameters = new NavigationParameters
                {
                    { "elevationId", _appService.ActiveElevation.Id },
                    { "framingSystem", framingSystem },
                    { "elevationCode", _appService.ActiveElevation.Model.Code },
                    { "lengthAddForRakedCuts", Job.LengthAddForRakedCuts },
                    { "jobName", Job.Name },
                    { "vendorName", Job.VendorName ?? string.Empty },
                    { "lengthsAreMillimetres", Job.Vendor?.IsMetric ?? false }
                };
                // Cut list items are passed only when the cache has an entry for the active
                // elevation; otherwise the window gets no cutListItems parameter.
                if (_appService.JobDataCache != null && _appService.JobDataCache.Elevations.TryGetValue(_appService.ActiveElevation.Id, out var cacheEntry))
                {
                    parameters.Add("cutListItems", cacheEntry.GeneratedCutListItems);
                }

                WindowManager.Show(nameof(ElevationFabrication3DView), parameters);
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true);
            }
        }

        /// <summary>
        /// Returns the first active EditorView in the window content region, or null when none is
        /// active.
        /// </summary>
        private EditorView GetEditorView()
        {
            var region = RegionManager.Regions["WindowContentRegion"];
            return region?.ActiveViews.OfType<EditorView>().FirstOrDefault();
        }

        /// <summary>Creates an action that shows an error message to the user.</summary>
        public Action<string, Exception> CreateShowErrorAction(Notifier toaster) => (msg, ex) =>
        {
            // The toast stays frozen while the mouse is over it. Clicking it logs the captured
            // exception through the error logger and closes the toast.
            toaster.ShowError(msg, new MessageOptions
            {
                FreezeOnMouseEnter = true,
                UnfreezeOnMouseLeave = true,
                NotificationClickAction = (x) =>
                {
                    _errorLogger.Catch2(ex, true);
                    x.Close();
                }
            });
        };
    }
}
