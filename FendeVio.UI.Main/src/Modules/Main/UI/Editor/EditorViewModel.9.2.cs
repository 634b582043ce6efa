/*
 * Part of the editor view model that turns job-save, alert, realtime-sync, hub-connection and
 * app-update signals into bindable status, banner and modal state, and runs a few editor commands.
 * When a job save fails, the error modal explains the failure, and dismissing it calls
 * RestoreJobFromServer, which closes the job without saving and publishes a reopen request. Remote
 * job changes for the open job are queued on the sync service. Its replacement and completion
 * callbacks set and then clear the busy state, and fall back to the same restore path when a fetch
 * or rebind fails. Panel toggles write to roaming editor settings only when their value really
 * changes outside initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using ToastNotifications;
using ToastNotifications.Messages;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Newtonsoft.Json;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Hubs;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.UI;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    private static readonly TimeSpan DealWithLaterDelay = TimeSpan.FromMinutes(2);

    /// <summary>
    /// The target comes from EffectiveTheme, not the stored mode. So in Auto with a Light OS theme,
    /// one click calls SetMode(Dark), which leaves Auto behind for good.
    /// </summary>
    private void ToggleTheme()
    {
        // Flip the combined Auto/Dark/Light mode: from Auto, jump to the
        // opposite of the current OS theme (so the toggle visibly does
        // something on first click); from Dark/Light, swap back.
        var newMode = _themeManager.EffectiveTheme == Core.Infrastructure.Theming.EffectiveTheme.Dark
            ? Core.Infrastructure.Theming.ThemeMode.Light
            : Core.Infrastructure.Theming.ThemeMode.Dark;
        _themeManager.SetMode(newMode);
    }

    #region Job Update Status

    //Job Update Display information in StatusBar
    public string JobUpdateStatusText
    {
        get => _jobUpdateStatusText;
        set => SetProperty(ref _jobUpdateStatusText, value);
    }

    public string ProposalImageStatusText
    {
        get => _proposalImageStatusText;
        set => SetProperty(ref _proposalImageStatusText, value);
    }

    public bool IsProposalImageBannerVisible => !string.IsNullOrWhiteSpace(ProposalImageStatusText);

    public JobUpdateStatusKind JobUpdateStatus
    {
        get => _jobUpdateStatus;
        set => SetProperty(ref _jobUpdateStatus, value);
    }


    public int StatusBarJobAlerts
    {
        get => _statusBarJobAlerts;
        set => SetProperty(ref _statusBarJobAlerts, value);
    }

    public Color StatusBarJobAlertsColor
    {
        get => _statusBarJobAlertsColor;
        set => SetProperty(ref _statusBarJobAlertsColor, value);
    }

    public bool JobAlertContainsErrors
    {
        get => _jobAlertContainsErrors;
        set
        {
            SetProperty(ref _jobAlertContainsErrors, value);
            RaisePropertyChanged(nameof(JobAlertContainsErrors));
        }
    }

    public bool JobAlerts
    {
        get => _noJobAlerts;
        set
        {
            SetProperty(ref _noJobAlerts, value);
            RaisePropertyChanged(nameof(JobAlerts));
        }
    }


    /// <summary>
    /// With no job, only JobAlerts is cleared, and the count and colour keep their last values.
    /// Example: three JobErrors, one of them a silenced warning and one an unsilenced Error, gives
    /// a count of 2, JobAlerts true, a red colour and JobAlertContainsErrors true.
    /// </summary>
    private void UpdateJobAlertNumber()
    {
        if (Job == null)
        {
            JobAlerts = false;
            return;
        }

        // Codes in Job.SilencedCodes are left out of the count, so muted entries never raise the
        // indicator.
        StatusBarJobAlerts = _errorListService.JobErrors
            .Where(a => !Job.SilencedCodes.Contains(a.Code))
            .Count();

        if (StatusBarJobAlerts == 0)
        {
            JobAlerts = false;
            return;
        }

        JobAlerts = true;

        // Only unsilenced Error-severity entries turn the indicator red.
        if (_errorListService.JobErrors.Where(e => e.Severity == ErrorSeverity.Error && !Job.SilencedCodes.Contains(e.Code)).Count() > 0)
        {
            StatusBarJobAlertsColor = Colors.Red;
            JobAlertContainsErrors = true;
        }
        else
        {
            StatusBarJobAlertsColor = Colors.DarkOrange;
            JobAlertContainsErrors = false;
        }
    }

    /// <summary>
    /// A null message becomes an empty string, which makes IsProposalImageBannerVisible false and
    /// hides the banner.
    /// </summary>
    private void OnProposalImageStatus(string message)
    {
        ProposalImageStatusText = message ?? "";
        // IsProposalImageBannerVisible is computed and is not notified by the
        // ProposalImageStatusText setter, so it is raised here to refresh the banner binding.
        RaisePropertyChanged(nameof(IsProposalImageBannerVisible));
    }

    // Job Save / Error status handling methods

    private void OnJobPatchUpdateFailed(object sender, JobUpdateFailedEventArgs args)
    {
        // A forbidden failure shows the server's message if it isn't blank, otherwise a default
        // permission text. The CONTINUE button runs DismissErrorModalAction, which reloads the job
        // and drops local edits.
        if (args.OriginalException.TryGetForbiddenDetails(out _, out var details))
        {
            var message = !string.IsNullOrWhiteSpace(details?.Message)
                ? details!.Message
                : "You do not have permission to edit jobs you did not create.";
            ErrorModalMessage = message + "\n\nClick CONTINUE to discard your unsaved changes and reload the job from the server.";
            IsErrorModalVisible = true;
            _errorLogger.Catch(args.OriginalException);
        }
        else if (args.OriginalException is ApiException apiEx)
        {
            ProblemDetails problem = null;
            // A body that isn't ProblemDetails JSON is swallowed, leaving problem null, so the
            // code falls through to the generic failure text below.
            try { problem = JsonConvert.DeserializeObject<ProblemDetails>(apiEx.Response); }
            catch { }

            // A problem type such as "…/api_version_too_old" means the client's API version was
            // rejected. Only this branch asks for a restart, and it does not log the exception.
            if (problem?.Type is { } type && (type.EndsWith("/missing_api_version") || type.EndsWith("/api_version_too_old")))
            {
                ErrorModalMessage = """
                                    Failed to update Job.
                                    
                                    The application appears to be using an older API Version and requires an update. Try restarting the application. Contact tech support if the issue persists after restarting it.
                                    """;
                IsErrorModalVisible = true;
            }
            else
            {
                // The generic text embeds args.ErrorMessage, and the exception is logged, as in
                // the non-API branch below.
                ErrorModalMessage = $"""
                                     Failed to update job.
                                     
                                     Error log sent to CALVOBEX.

                                     If you are seeing this in a consistent manner contact support with the job name and the nature of the occurrence.

                                     {args.ErrorMessage}

                                     Click CONTINUE to restore to last saved state.
                                     """;
                IsErrorModalVisible = true;
                _errorLogger.Catch(args.OriginalException);
            }
        }
        else
        {
            // Exceptions that are neither forbidden nor ApiException get the same generic modal
            // and logging as an unparsed API error.
            ErrorModalMessage = $"""
                                Failed to update job.
                                
                                Error log sent to CALVOBEX.

                                If you are seeing this in a consistent manner contact support with the job name and the nature of the occurrence.

                                {args.ErrorMessage}

                                Click CONTINUE to restore to last saved state.
                                """;
            IsErrorModalVisible = true;
            _errorLogger.Catch(args.OriginalException);
        }
    }

    /// <summary>
    /// Sending marks the job as Saving; Pending (below) marks edits not yet sent, and Completed
    /// marks Saved.
    /// </summary>
    private void OnJobPatchUpdateSending(object sender, EventArgs args)
    {
        JobUpdateStatus = JobUpdateStatusKind.Saving;
        JobUpdateStatusText = "Job saving...";
    }

    private void OnJobPatchUpdatePending(object sender, EventArgs args)
    {
        JobUpdateStatus = JobUpdateStatusKind.Pending;
        JobUpdateStatusText = "Job modified...";
    }

    private void OnJobPatchUpdateCompleted(object sender, EventArgs args)
    {
        JobUpdateStatus = JobUpdateStatusKind.Saved;
        // Uses local time in "h:mm tt" form, e.g. "Job saved at 3:07 PM".
        JobUpdateStatusText = "Job saved at " + DateTime.Now.ToString("h:mm tt");
    }

    public bool IsErrorModalVisible
    {
        get => _isErrorModalVisible;
        set => SetProperty(ref _isErrorModalVisible, value);
    }

    public DelegateCommand DismissErrorModalCommand
    {
        // Created on first access and reused afterwards.
        get => _dismissErrorModalCommand ?? (_dismissErrorModalCommand = new DelegateCommand(DismissErrorModalAction));
    }

    /// <summary>
    /// Every error-modal path ends here, so dismissing always discards unsaved edits and reloads
    /// the job, whichever message was shown.
    /// </summary>
    private void DismissErrorModalAction()
    {
        IsErrorModalVisible = false;
        ErrorModalMessage = "";
        RestoreJobFromServer();
    }

    public string ErrorModalMessage
    {
        get => _errorModalMessage;
        set => SetProperty(ref _errorModalMessage, value);
    }

    // Restores the open job to its last saved server state.
    // Discards all unsaved in-memory edits, closes the open job, and reopens it
    // from the server. Does NOT send a SaveJobAsync.
    private void RestoreJobFromServer(bool announceRestore = true)
    {
        try
        {
            if (_appService.Job == null)
            {
                MessageDialog.ShowMessage("No job is currently open to restore.", "Restore Job");
                return;
            }

            // Id and name are read before the close so the reopen request and the confirmation
            // message can still use them.
            var id = _appService.Job.Id;
            var name = _appService.Job.Name;

            // Closes the job in memory without saving, then triggers the same
            // OpenJobAsync flow used by the Job Manager / reopen.
            _appService.CloseJobWithoutSaving();

            var args = new RequestOpenJobEventArgs("OpenJob", id);
            // The reopen is only requested through the event aggregator. The confirmation dialog
            // appears right after publishing, whether or not a subscriber has finished opening the
            // job.
            EventAggregator.GetEvent<RequestOpenJobEvent>().Publish(args);

            if (announceRestore)
            {
                MessageDialog.ShowMessage(
                    $"The job '{name}' has been reopened from the server with the last saved state.",
                    "Job Restored");
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true, new Dictionary<string, object> { { "Operation", "RestoreJobFromServer" } });
            MessageDialog.ShowMessage("An error occurred while restoring the job from the server.", "Restore Job");
        }
    }

    #endregion Job Update Status


    #region Realtime Job Sync


    private void OnJobChanged(Api.Models.Notifications.JobChangedNotification change)
    {
        // Ignores notifications when no job is open, and, using ordinal string comparison, any
        // notification for a different job id.
        if (_appService.Job == null || change == null) return;
        if (!string.Equals(_appService.Job.Id, change.JobId)) return;
        // Changes are queued on the sync service rather than applied on the notification thread;
        // its callbacks below finish the work.
        _remoteJobSyncService.Enqueue(change);
    }

    private void OnRemoteJobDocumentReplaced(object sender, RemoteJobDocumentReplacedEventArgs e)
    {
        // The busy state set here is cleared in OnRemoteJobApplyCompleted's finally block.
        Job = e.Job;
        _pendingJobDataCacheInitialization = true;
        IsBusy = true;
        BusyMessage = "Updating elevations...";
        // Blank fields fall back to defaults. For example, an empty actor with command "Resize"
        // shows "Job updated by another session (Resize), elevations redrawing".
        var actor = string.IsNullOrWhiteSpace(e.Notification.Actor) ? "another session" : e.Notification.Actor;
        var command = string.IsNullOrWhiteSpace(e.Notification.Command) ? "an update" : e.Notification.Command;
        Toaster?.ShowInformation($"Job updated by {actor} ({command}), elevations redrawing");
    }

    private void OnRemoteJobApplyCompleted(object sender, RemoteJobApplyCompletedEventArgs e)
    {
        try
        {
            // A failed fetch can't be rebound incrementally, so the job is reloaded from the
            // server without a dialog.
            if (e.FetchFailed)
            {
                RestoreJobFromServer(false);
                return;
            }

            // The previous active elevation id lets the rebind select the same elevation again
            // after the sync.
            RebindElevationsAfterRemoteSync(e.PreviousActiveElevationId);
        }
        catch (Exception ex)
        {
            // Any failure while rebinding is logged and followed by a full silent reload, so the
            // editor is not left half-synced.
            _errorLogger.Catch(ex, true, new Dictionary<string, object> { { "Operation", "RemoteJobSync" } });
            RestoreJobFromServer(false);
        }
        finally
        {
            // Runs on every path, including the early return, so the "Updating elevations..."
            // overlay always clears.
            IsBusy = false;
            BusyMessage = null;
        }
    }

    private void OnHubReconnected(string message)
    {
        HubConnectionLost = false;
        BusyMessage = null;
        IsBusy = false;
    }

    private void OnHubReconnecting(string message)
    {
        // Reconnecting shows a busy overlay, and OnHubReconnected clears it.
        HubConnectionLost = true;
        BusyMessage = "Connection interrupted. Attempting to reconnect...";
        IsBusy = true;
    }

    private void OnHubConnectionClosed(string obj)
    {
        // A closed connection only changes the message, so the overlay raised while reconnecting
        // stays up showing the failure.
        BusyMessage = "Connection interrupted. Failed to reconnect.";
    }

    #endregion Realtime Job Sync


    #region Send Job to Tech Support

    /// <summary>
    /// Enabled only while a job is open; ObservesProperty re-runs the check whenever HasOpenJob
    /// changes.
    /// </summary>
    public DelegateCommand SendJobToTechSupportCommand =>
        _sendJobToTechSupportCommand ??= new DelegateCommand(SendJobToTechSupport, () => HasOpenJob)
            .ObservesProperty(() => HasOpenJob);

    /// <summary>
    /// As an async void command handler, it catches every exception itself and reports it as a
    /// toast.
    /// </summary>
    private async void SendJobToTechSupport()
    {
        try
        {
            if (Job == null) return;

            var jobName = Job.Name;
            var msg = new Dictionary<string, string> { { "Notes for developers", "" } };
            var response = MessageDialog.InputModal(
                "Send Job to Tech Support", msg, "Send to Tech Support",
                $"""
                 A copy of '{jobName}' will be sent to the CALVOBEX Tech Support team.
                 A Team Link will be created automatically if one does not already exist.

                 Describe the issue or leave blank:
                 """);

            // A null response means the user cancelled the input modal. The "Notes for developers"
            // key read next must match the dictionary key passed in.
            if (response == null) return;

            var description = response["Notes for developers"]?.Trim();
            var elevationCode = _appService.ActiveElevation?.Code;
            // Example: elevation "E1" and description "crash" give "Active Elevation:
            // E1\r\ncrash". With no elevation and a blank description, notes is empty and Notes is
            // sent as null.
            var notes = !string.IsNullOrEmpty(elevationCode)
                ? $"Active Elevation: {elevationCode}\r\n{description}"
                : description;

            var jobId = Job.Id;

            // Try to create a Team Link. If the link already exists, find it.
            string targetTeamId = null;
            var bridgeCreated = false;

            // Outcomes of the invite: success gives the target team and a new link;
            // TEAM_ALREADY_LINKED looks up the existing link; CANNOT_ADD_OWN_TEAM stops because
            // the user is already on that team; any other error stops with its detail.
            var inviteResult = await _teamLinkService.SendInvite(new TeamLinkSendInviteRequest(TECH_SUPPORT_LINK_CODE));
            if (inviteResult.Error == null)
            {
                targetTeamId = inviteResult.Invite.TargetTeamId;
                bridgeCreated = true;
            }
            else if (inviteResult.Error.Type == "TEAM_ALREADY_LINKED")
            {
                var links = await _teamLinkService.GetLinks();
                // Picks the first non-revoked link whose target company name contains the support
                // company's name, ignoring case.
                var techLink = links.FirstOrDefault(l => !l.Revoked && l.TargetCompanyName.Contains("calvobex", StringComparison.OrdinalIgnoreCase));
                if (techLink != null)
                {
                    targetTeamId = techLink.TargetTeamId;
                }
                else
                {
                    Toaster.ShowError("Could not identify the Tech Support team link.\r\nPlease contact development.");
                    return;
                }
            }
            else if (inviteResult.Error.Type == "CANNOT_ADD_OWN_TEAM")
            {
                Toaster.ShowInformation("You are on the Tech Support team — no transfer needed.");
                return;
            }
            else
            {
                Toaster.ShowError($"Failed to connect to Tech Support: {inviteResult.Error.Detail}");
                return;
            }

            var request = new SendJobRequest(jobId, targetTeamId)
            {
                Notes = string.IsNullOrEmpty(notes) ? null : notes,
            };

            // SendJobAsync reports success as a bool, and the success toast also mentions whether
            // a link was just created.
            var ok = await _apiClient.Transfers.SendJobAsync(request);
            if (ok)
            {
                if (bridgeCreated)
                    Toaster.ShowSuccess($"Team Link created and job '{jobName}' sent to Tech Support.");
                else
                    Toaster.ShowSuccess($"Job '{jobName}' sent to Tech Support.");
            }
            else
                Toaster.ShowError("Failed to send job to Tech Support.");
        }
        catch (ApiException ex)
        {
            // A 402 status means no active subscription. It is shown without logging, while other
            // API errors are logged.
            if (ex.StatusCode == 402)
            {
                Toaster.ShowError("An active subscription is required to send jobs.");
                return;
            }

            _errorLogger.Catch(ex, true, null);
            Toaster.ShowError("An error occurred sending the job to Tech Support.");
        }
        catch (Exception e)
        {
            _errorLogger.Catch(e, true, null);
            Toaster.ShowError("An unexpected error occurred sending the job to Tech Support.");
        }
    }

    #endregion


    #region Update Banner

    public bool IsUpdateBannerVisible
    {
        get => _isUpdateBannerVisible;
        set => SetProperty(ref _isUpdateBannerVisible, value);
    }

    public string UpdateBannerHeader
    {
        get => _updateBannerHeader;
        set => SetProperty(ref _updateBannerHeader, value);
    }

    public string UpdateReleaseNotes
    {
        get => _updateReleaseNotes;
        set => SetProperty(ref _updateReleaseNotes, value);
    }

    public bool HasReleaseNotes
    {
        get => _hasReleaseNotes;
        set => SetProperty(ref _hasReleaseNotes, value);
    }

    public AppUpdateInfo AvailableUpdate
    {
        get => _availableUpdate;
        set => SetProperty(ref _availableUpdate, value);
    }

    /// <summary>
    /// As an async void handler, it shows the banner only after the release-notes fetch finishes.
    /// The header uses LatestVersion.
    /// </summary>
    private async void OnUpdateAvailable(AppUpdateInfo info)
    {
        AvailableUpdate = info;
        UpdateBannerHeader = $"Software Update: {info.LatestVersion}";

        // Fetch the latest UpdatePost to get its header and body
        UpdateReleaseNotes = await GetLatestUpdateMessageAsync(info);
        HasReleaseNotes = !string.IsNullOrWhiteSpace(UpdateReleaseNotes);

        IsUpdateBannerVisible = true;
    }

    /// <summary>
    /// Fetches the latest UpdatePost from the API and returns its header and body.
    /// </summary>
    private async Task<string> GetLatestUpdateMessageAsync(AppUpdateInfo info)
    {
        try
        {
            var posts = await _apiClient.NewsFeed.GetAllAsync();
            var latest = posts?.OrderByDescending(p => p.PostDate).FirstOrDefault();

            if (latest == null)
                return info.ReleaseNotes != null ? string.Join("\r\n", info.ReleaseNotes) : null;

            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(latest.HeaderText))
                parts.Add(latest.HeaderText.Trim());

            if (!string.IsNullOrWhiteSpace(latest.BodyText))
                parts.Add(latest.BodyText.Trim());

            var message = string.Join("\r\n\r\n", parts);
            if (string.IsNullOrWhiteSpace(message))
                return info.ReleaseNotes != null ? string.Join("\r\n", info.ReleaseNotes) : null;
            return message;
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, false);
            //always fallback to the default message if the fetch fails
            return info.ReleaseNotes != null ? string.Join("\r\n", info.ReleaseNotes) : null;
        }
    }

    public DelegateCommand UpdateNowCommand =>
        _updateNowCommand ??= new DelegateCommand(UpdateNow);

    /// <summary>
    /// The banner is hidden first. Any open job is saved and closed before the update restarts the
    /// app, so edits survive the restart, and any failure is logged.
    /// </summary>
    private async void UpdateNow()
    {
        try
        {
            IsUpdateBannerVisible = false;

            if (_appService.Job != null)
                await _appService.SaveAndCloseJob();

            await _appUpdateCheckService.ApplyUpdateAndRestartAsync();
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(e, true);
        }
    }

    public DelegateCommand DismissUpdateCommand =>
        _dismissUpdateCommand ??= new DelegateCommand(DismissUpdate);

    private void DismissUpdate()
    {
        IsUpdateBannerVisible = false;
    }

    public DelegateCommand SimulateUpdateAvailableCommand =>
        _simulateUpdateAvailableCommand ??= new DelegateCommand(SimulateUpdateAvailable);

    /// <summary>
    /// Publishes a fixed AppUpdateInfo on UpdateAvailableEvent, so its subscribers run exactly as
    /// they do for any other update notice.
    /// </summary>
    private void SimulateUpdateAvailable()
    {
        var mockInfo = new AppUpdateInfo
        {
            CurrentVersion  = "16.25.1",
            LatestVersion   = "16.25.2",
            ReleaseNotes    = new List<string> { "Bug fixes and stability improvements." },
            RestartRequired = true,
        };

        EventAggregator.GetEvent<UpdateAvailableEvent>().Publish(mockInfo);
    }

    #endregion

    #region Elevation Settings Properties

    public bool ShowElevationTotals
    {
        get => _showElevationTotals;
        set
        {
            // SetProperty returns true only when the value changed, and _isInitializing stops
            // values loaded from settings from being written straight back. The other panel
            // toggles follow the same rule.
            if (SetProperty(ref _showElevationTotals, value) && !_isInitializing)
                SaveEditorSetting(s => s.ShowElevationTotals = value);
        }
    }
    public bool ShowLayerSettings
    {
        get => _showLayerSettings;
        set
        {
            // This toggle is saved under ShowSettingsDockOnStartup, not under a name matching the
            // property.
            if (SetProperty(ref _showLayerSettings, value) && !_isInitializing)
                SaveEditorSetting(s => s.ShowSettingsDockOnStartup = value);
        }
    }

    public bool ShowToolTabs
    {
        get => _showToolTabs;
        set
        {
            if (SetProperty(ref _showToolTabs, value) && !_isInitializing)
                SaveEditorSetting(s => s.ShowToolTabs = value);
        }
    }

    public bool SuspendLayoutSaving { get; set; }

    public bool IsAdmin { get; }

    public bool CanViewChangeLog => _userPermissionsService.CanViewChangeLog;

    public bool ShowReportExplorer
    {
        get => _showReportExplorer;
        set
        {
            if (SetProperty(ref _showReportExplorer, value) && !_isInitializing)
                SaveEditorSetting(s => s.ShowReportsExplorer = value);
        }
    }

    public bool ShowChangeLog
    {
        get => _showChangeLog;
        set
        {
            // The setting is saved even without permission, but the window is shown or closed only
            // when CanViewChangeLog is true. The window's close callback sets this property to
            // false, which saves false and calls Close.
            if (!SetProperty(ref _showChangeLog, value) || _isInitializing) return;
            SaveEditorSetting(s => s.ShowChangeLog = value);
            if (!CanViewChangeLog) return;
            if (value)
                _changeLogWindowService.Show(OnChangeLogWindowClosed);
            else
                _changeLogWindowService.Close();
        }
    }

    private void OnChangeLogWindowClosed() => ShowChangeLog = false;

    /// <summary>
    /// Returns silently when roaming settings or their EditorSettings are missing. The mutation
    /// edits the loaded object in place before the update is started without being awaited.
    /// </summary>
    internal void SaveEditorSetting(Action<EditorSettings> mutate)
    {
        var roaming = _userSettingsService.RoamingUserSettings;
        if (roaming?.EditorSettings == null) return;
        mutate(roaming.EditorSettings);
        _userSettingsService.UpdateRoamingUserSettings(roaming); // fire-and-forget async
    }

    #endregion

    #region Patch Notes

    public DelegateCommand OpenPatchNotesCommand =>
        _openPatchNotesCommand ??= new DelegateCommand(OpenPatchNotes);

    private void OpenPatchNotes()
    {
        WindowManager.ShowSingleInstance("PatchNotesView");
    }

    /// <summary>
    /// If the latest published UpdatePost differs
    /// from what was last seen, auto-opens the Patch Notes window.
    /// </summary>
    internal async Task OpenPatchNotesIfUnseenAsync()
    {
        try
        {
            // Users who turned on SuppressPatchNotesWindowOnUpdates never get the automatic
            // window.
            if (_userSettingsService.RoamingUserSettings?.EditorSettings?.SuppressPatchNotesWindowOnUpdates == true)
                return;

            var summaries = await _apiClient.UpdatePosts.GetSummariesAsync(0, 50);
            // Uses the first published entry among the first 50 summaries as the latest post.
            var latestId = summaries?.FirstOrDefault(s => s.IsPublished)?.Id;
            if (string.IsNullOrWhiteSpace(latestId)) return;

            var lastSeen = _localUserSettingsService
                .LoadLocalSetting(LocalSettingConstants.LastSeenUpdatePostId, string.Empty)
                ?.ToString();

            // Compares ids ordinally with the locally stored last-seen id; a match means the user
            // has already seen this post.
            if (string.Equals(lastSeen, latestId, StringComparison.Ordinal))
                return;

            if (OpenPatchNotesCommand.CanExecute())
                OpenPatchNotes();
        }
        catch (Exception ex)
        {
            // Failures are logged only, so the editor opens normally without patch notes.
            _errorLogger.Catch(ex, false);
        }
    }

    #endregion

    #region Reset Window Positions

    public DelegateCommand ResetWindowPositionsCommand =>
        _resetWindowPositionsCommand ??= new DelegateCommand(ResetWindowPositions);

    private void ResetWindowPositions()
    {
        try
        {
            // Nothing is reset unless the user confirms. Failures both toast and log.
            if (!MessageDialog.Prompt(
                    "All windows will be reset to default size and will open on the main app window.",
                    "Confirm Reset"))
                return;

            _formSettingsService.ResetFormPositions();
            QuickToaster?.ShowSuccess("Window positions have successfully been reset.");
        }
        catch (Exception e)
        {
            QuickToaster?.ShowError("Window positions reset was unsuccesful. An error log was sent to CALVOBEX.");
            _errorLogger.Catch(e, false);
        }
    }

    #endregion
}
