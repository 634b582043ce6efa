/*
 * Extends the editor view model with several tasks: sending the current job to tech support, the
 * software-update banner, view toggles saved to roaming user settings, patch notes,
 * window-position reset, and a review prompt for in-swing doors. The toggle setters share the
 * _isInitializing flag and SaveEditorSetting. During initialization, assigning a property only
 * updates the view and does not write back to settings. The async void handlers catch their own
 * exceptions, log them and show toasts, because no caller can observe a failure.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ValvoTec.Controls;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using FendeVio.Api.Models;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.UI.Common.Events;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Api.Models.Hubs;
using FendeVio.LocalCache;
using FendeVio.UI.Common.Settings;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware,
                                       IToasterAware {

	private static readonly TimeSpan DealWithLaterDelay = TimeSpan.FromMinutes(2);

	/// <summary>
	/// The Interactive preset prompts when the job is in use, does not take control, and shows
	/// popups.
	/// </summary>
	private readonly record struct OpenJobOptions(bool PromptIfInUse, bool TakeControl, bool ShowPopups) {
		public static OpenJobOptions Interactive { get; } = new(true, false, true);
	}

	/// <summary>
	/// Asks for optional notes, then resolves which team to send to through a team-link invite,
	/// then sends the job. Each failure path shows a toast and returns early.
	/// </summary>
	private async void SendJobToTechSupport() {
		try {
			if (Job is null) return;

			var jobName = Job.Name;
			var fields = new Dictionary<string, string> { { "Notes for developers", "" } };
			var input = MessageDialog.InputModal("Send Job to Tech Support", fields, "Send to Tech Support",
				"A copy of '" + jobName + "' will be sent to the Fabrikam Tech Support team.\r\n" +
				"A Team Link will be created automatically if one does not already exist.\r\n\r\n" +
				"Describe the issue or leave blank:");
			// A null result means the dialog was cancelled, so nothing is sent.
			if (input is null) return;

			var userNotes = input["Notes for developers"]?.Trim();
			var elevationCode = _appService.ActiveElevation?.Code;
			// For example, an elevation code "E1" and notes "door sticks" give "Active Elevation:
			// E1\r\ndoor sticks". With no active elevation, the user's notes are used unchanged.
			var notes = !string.IsNullOrEmpty(elevationCode)
				? "Active Elevation: " + elevationCode + "\r\n" + userNotes
				: userNotes;
			var jobId = Job.Id;
			string? targetTeamId = null;
			var bridgeCreated = false;

			// With no error, a new link was made and its target team is used. TEAM_ALREADY_LINKED
			// looks up an existing unrevoked link by company-name match. CANNOT_ADD_OWN_TEAM stops
			// with an info toast. Any other error stops with its detail shown.
			var inviteResult = await _teamLinkService.SendInvite(new TeamLinkSendInviteRequest(TECH_SUPPORT_LINK_CODE));
			if (inviteResult.Error is null) {
				targetTeamId = inviteResult.Invite.TargetTeamId;
				bridgeCreated = true;
			} else if (inviteResult.Error.Type == "TEAM_ALREADY_LINKED") {
				var links = await _teamLinkService.GetLinks();
				var link = links.FirstOrDefault(l =>
					!l.Revoked && l.TargetCompanyName.Contains("calvobex", StringComparison.OrdinalIgnoreCase));
				if (link is null) {
					Toaster.ShowError("Could not identify the Tech Support team link.\r\nPlease contact development.");
					return;
				}

				targetTeamId = link.TargetTeamId;
			} else if (inviteResult.Error.Type == "CANNOT_ADD_OWN_TEAM") {
				Toaster.ShowInformation("You are on the Tech Support team — no transfer needed.");
				return;
			} else {
				Toaster.ShowError("Failed to connect to Tech Support: " + inviteResult.Error.Detail);
				return;
			}

			// Notes are sent as null only when there is no elevation code and the user left the
			// field blank or entered only whitespace.
			var request = new SendJobRequest(jobId, targetTeamId) {
				Notes = string.IsNullOrEmpty(notes) ? null : notes
			};

			// A false result falls through to the generic failure toast below.
			if (await _apiClient.Transfers.SendJobAsync(request)) {
				if (bridgeCreated)
					Toaster.ShowSuccess("Team Link created and job '" + jobName + "' sent to Tech Support.");
				else
					Toaster.ShowSuccess("Job '" + jobName + "' sent to Tech Support.");
				return;
			}

			Toaster.ShowError("Failed to send job to Tech Support.");
		} catch (ApiException ex) {
			// A 402 status means no active subscription. It gets its own message and is not
			// logged.
			if (ex.StatusCode == 402) {
				Toaster.ShowError("An active subscription is required to send jobs.");
				return;
			}

			_errorLogger.Catch2(ex, true, null);
			Toaster.ShowError("An error occurred sending the job to Tech Support.");
		} catch (Exception ex) {
			_errorLogger.Catch2(ex, true, null);
			Toaster.ShowError("An unexpected error occurred sending the job to Tech Support.");
		}
	}

	public bool IsUpdateBannerVisible {
		get => _isUpdateBannerVisible;
		set => SetProperty(ref _isUpdateBannerVisible, value);
	}

	public string UpdateBannerHeader {
		get => _updateBannerHeader;
		set => SetProperty(ref _updateBannerHeader, value);
	}

	public string UpdateReleaseNotes {
		get => _updateReleaseNotes;
		set => SetProperty(ref _updateReleaseNotes, value);
	}

	public bool HasReleaseNotes {
		get => _hasReleaseNotes;
		set => SetProperty(ref _hasReleaseNotes, value);
	}

	public AppUpdateInfo AvailableUpdate {
		get => _availableUpdate;
		set => SetProperty(ref _availableUpdate, value);
	}

	/// <summary>
	/// Release notes are fetched before the banner is shown, so the banner appears with its text
	/// already in place. HasReleaseNotes is false when the fetched text is null or whitespace.
	/// </summary>
	private async void OnUpdateAvailable(AppUpdateInfo info) {
		AvailableUpdate = info;
		UpdateBannerHeader = "Software Update: " + info.LatestVersion;
		UpdateReleaseNotes = await GetLatestUpdateMessageAsync(info);
		HasReleaseNotes = !string.IsNullOrWhiteSpace(UpdateReleaseNotes);
		IsUpdateBannerVisible = true;
	}

	/// <summary>
	/// Uses the newest news post by PostDate. Its trimmed header and body are joined with a blank
	/// line between them. If there is no post, the post has no text, or any exception occurs, it
	/// falls back to the update's own release notes, one per line. It returns null if those are
	/// missing too.
	/// </summary>
	private async Task<string?> GetLatestUpdateMessageAsync(AppUpdateInfo info) {
		try {
			var posts = await _apiClient.NewsFeed.GetAllAsync();
			var latestPost = posts?.OrderByDescending(post => post.PostDate).FirstOrDefault();
			if (latestPost is null)
				return info.ReleaseNotes != null ? string.Join("\r\n", info.ReleaseNotes) : null;

			var parts = new List<string>();
			if (!string.IsNullOrWhiteSpace(latestPost.HeaderText))
				parts.Add(latestPost.HeaderText.Trim());
			if (!string.IsNullOrWhiteSpace(latestPost.BodyText))
				parts.Add(latestPost.BodyText.Trim());

			var message = string.Join("\r\n\r\n", parts);
			if (string.IsNullOrWhiteSpace(message))
				return info.ReleaseNotes != null ? string.Join("\r\n", info.ReleaseNotes) : null;

			return message;
		} catch (Exception ex) {
			await _errorLogger.Catch(ex, false);
			return info.ReleaseNotes != null ? string.Join("\r\n", info.ReleaseNotes) : null;
		}
	}

	public DelegateCommand UpdateNowCommand => _updateNowCommand ??= new DelegateCommand(UpdateNow);

	/// <summary>
	/// Any open job is saved and closed before the update is applied and the app restarts. The
	/// banner is hidden first, so it stays hidden even if saving or updating throws.
	/// </summary>
	private async void UpdateNow() {
		try {
			IsUpdateBannerVisible = false;
			if (_appService.Job is not null)
				await _appService.SaveAndCloseJob();

			await _appUpdateCheckService.ApplyUpdateAndRestartAsync();
		} catch (Exception ex) {
			await _errorLogger.Catch(ex, true);
		}
	}

	public DelegateCommand DismissUpdateCommand => _dismissUpdateCommand ??= new DelegateCommand(DismissUpdate);

	private void DismissUpdate() {
		IsUpdateBannerVisible = false;
	}

	public DelegateCommand SimulateUpdateAvailableCommand =>
		_simulateUpdateAvailableCommand ??= new DelegateCommand(SimulateUpdateAvailable);

	/// <summary>
	/// Publishes made-up update info on the event aggregator. This drives whatever subscribes to
	/// UpdateAvailableEvent exactly as a real update notice would.
	/// </summary>
	private void SimulateUpdateAvailable() {
		var info = new AppUpdateInfo {
			CurrentVersion = "16.25.1",
			LatestVersion = "16.25.2",
			ReleaseNotes = new List<string> { "Bug fixes and stability improvements." },
			RestartRequired = true
		};
		EventAggregator.GetEvent<UpdateAvailableEvent>().Publish(info);
	}

	/// <summary>
	/// SetProperty returns false when the value is unchanged, so a save happens only on a real
	/// change made outside initialization. The same pattern is used by the toggles below.
	/// </summary>
	public bool ShowElevationTotals {
		get => _showElevationTotals;
		set {
			if (SetProperty(ref _showElevationTotals, value) && !_isInitializing)
				SaveEditorSetting(s => s.ShowElevationTotals = value);
		}
	}

	public bool ShowLayerSettings {
		get => _showLayerSettings;
		set {
			if (SetProperty(ref _showLayerSettings, value) && !_isInitializing)
				SaveEditorSetting(s => s.ShowSettingsDockOnStartup = value);
		}
	}

	public bool ShowToolTabs {
		get => _showToolTabs;
		set {
			if (SetProperty(ref _showToolTabs, value) && !_isInitializing)
				SaveEditorSetting(s => s.ShowToolTabs = value);
		}
	}

	public bool SuspendLayoutSaving { get; set; }

	public bool ShowReportExplorer {
		get => _showReportExplorer;
		set {
			if (SetProperty(ref _showReportExplorer, value) && !_isInitializing)
				SaveEditorSetting(s => s.ShowReportsExplorer = value);
		}
	}

	public bool IsAdmin { get; }

	public bool CanViewChangeLog => _userPermissionsService.CanViewChangeLog;

	/// <summary>
	/// The preference is saved before the permission check, so it is stored even for users who
	/// cannot view the change log. Only the window show/close depends on permission.
	/// </summary>
	public bool ShowChangeLog {
		get => _showChangeLog;
		set {
			if (!SetProperty(ref _showChangeLog, value) || _isInitializing) return;

			SaveEditorSetting(s => s.ShowChangeLog = value);
			if (!CanViewChangeLog) return;

			if (value)
				_changeLogWindowService.Show(OnChangeLogWindowClosed);
			else
				_changeLogWindowService.Close();
		}
	}

	/// <summary>
	/// Closing the window from its own side runs back through the ShowChangeLog setter. That saves
	/// false and calls Close on the window service.
	/// </summary>
	private void OnChangeLogWindowClosed() {
		ShowChangeLog = false;
	}

	/// <summary>
	/// Does nothing when roaming settings or their EditorSettings are missing. Otherwise it changes
	/// the settings object in place and passes the whole object back to be stored.
	/// </summary>
	internal void SaveEditorSetting(Action<EditorSettings> mutate) {
		var settings = _userSettingsService.RoamingUserSettings;
		if (settings?.EditorSettings is null) return;

		mutate(settings.EditorSettings);
		_userSettingsService.UpdateRoamingUserSettings(settings);
	}

	public DelegateCommand OpenPatchNotesCommand => _openPatchNotesCommand ??= new DelegateCommand(OpenPatchNotes);

	private void OpenPatchNotes() {
		WindowManager.ShowSingleInstance("PatchNotesView");
	}

	/// <summary>
	/// Returns early if the user turned off automatic patch notes. Otherwise it takes the first
	/// published entry among up to 50 summaries from offset 0 as the latest post, and opens the
	/// window only when that id differs from the locally stored last-seen id. Errors are logged
	/// without awaiting and never reach the caller.
	/// </summary>
	internal async Task OpenPatchNotesIfUnseenAsync() {
		try {
			if (_userSettingsService.RoamingUserSettings?.EditorSettings?.SuppressPatchNotesWindowOnUpdates ?? false)
				return;

			var summaries = await _apiClient.UpdatePosts.GetSummariesAsync(0, 50);
			var latestPostId = summaries?.FirstOrDefault(s => s.IsPublished)?.Id;
			if (string.IsNullOrWhiteSpace(latestPostId)) return;

			var lastSeenPostId = _localUserSettingsService
				.LoadLocalSetting(LocalSettingConstants.LastSeenUpdatePostId, string.Empty, null)?.ToString();
			// The comparison is ordinal and the stored default is an empty string. So a user who
			// has never seen a post, with stored "" and latest "p7", gets the window.
			if (string.Equals(lastSeenPostId, latestPostId, StringComparison.Ordinal)) return;

			if (OpenPatchNotesCommand.CanExecute())
				OpenPatchNotes();
		} catch (Exception ex) {
			_ = _errorLogger.Catch(ex, false);
		}
	}

	public DelegateCommand ResetWindowPositionsCommand =>
		_resetWindowPositionsCommand ??= new DelegateCommand(ResetWindowPositions);

	/// <summary>
	/// Nothing is reset unless the user confirms. QuickToaster may be null, so both toasts are
	/// skipped in that case.
	/// </summary>
	private void ResetWindowPositions() {
		try {
			if (!MessageDialog.Prompt("All windows will be reset to default size and will open on the main app window.",
				    "Confirm Reset")) return;

			_formSettingsService.ResetFormPositions();
			QuickToaster?.ShowSuccess("Window positions have successfully been reset.");
		} catch (Exception ex) {
			QuickToaster?.ShowError("Window positions reset was unsuccesful. An error log was sent to Fabrikam.");
			_ = _errorLogger.Catch(ex, false);
		}
	}

    /// <summary>
    /// Only DoorLeaf1 of each entrance is checked. A flagged door that no elevation references
    /// through an EntranceCommand has its flag set to null in memory and is dropped from the count.
    /// For example, 3 flagged doors where 1 is unreferenced gives a dialog count of 2.
    /// </summary>
    private async Task CheckForInSwingDoorChanges()
    {
        try
        {
            if (Job?.Entrances == null) return;
            //we only want to check for doors that have the needsreview flag set to true
            var doorsNeedsReview = new List<DoorLeaf>();
            foreach (var entrance in Job.Entrances)
            {
                if (entrance.DoorLeaf1?.NeedsReview == true)
                {
                    string entranceId = entrance.Id;
                    //let's see if any of the elevations have a command associated with this door
                    var doorElevations = Job.Elevations
                        .Where(e => e.Commands.OfType<EntranceCommand>().Any(c => c.EntranceId == entranceId))
                        .ToList();
                    //if there are no elevations the review flag is cleared
                    if (!doorElevations.Any())
                    {
                        entrance.DoorLeaf1.NeedsReview = null;
                        continue;
                    }
                    doorsNeedsReview.Add(entrance.DoorLeaf1);
                }
            }
            //if there are doors that need review, let's show the notification
            if (doorsNeedsReview.Count > 0)
            {             
                var dialogParams = new NavigationParameters
                {
                    { "NumberOfInSwingDoors", doorsNeedsReview.Count }
                };
                // Only a false result clears the counted doors' flags to false and patches the job
                // to the server. A true or null result leaves them flagged, so they are counted
                // again the next time this check runs.
                var result = WindowManager.ShowDialog("InSwingDoorChangeNotificationView", dialogParams);
                if(result is false)
                {
                    foreach (var doorLeaf in doorsNeedsReview)
                    {
                        doorLeaf.NeedsReview = false;
                    }
                    await _apiClient.JobPatchClient.UpdateJob(Job);
                }
            }
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }
}
