/*
 * Backs the empty-state panel with a list of recently modified jobs, a switch between the user's
 * own jobs and all jobs, and a toggle that expands the list from five to ten entries. Jobs are
 * fetched from the API whenever the view becomes visible or a job-deleted event arrives, and are
 * sorted newest first into _allJobs. ApplyVisibleJobs then derives the filtered and visible lists
 * and every dependent flag. The new, open and patch-notes commands only publish request events on
 * the event aggregator. The my-jobs choice is read from roaming user settings at construction and
 * written back when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Core.Infrastructure;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.Models;
using Newtonsoft.Json;


namespace FendeVio.Modules.Main.UI.Editor.DocumentsEmptyState
{
	public class DocumentsEmptyStateViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IApiClient _apiClient;
		private readonly IErrorLogger _errorLogger;
		private readonly IMessageDialog _messageDialog;
		private readonly ILocalUserSettingsService _localUserSettingsService;
		private readonly IUserSettingsService _userSettingsService;
		private readonly IUserPermissionsService _userPermissionsService;

		private const int CollapsedCount = 5;
		private const int ExpandedCount = 10;

		/// <summary>
		/// _allJobs holds the full sorted fetch, _filteredJobs holds the owner-filtered subset, and
		/// _visibleJobs holds the first five or ten of that subset.
		/// </summary>
		private List<JobMetadata> _visibleJobs = new List<JobMetadata>();
		private List<JobMetadata> _allJobs = new List<JobMetadata>();
		private List<JobMetadata> _filteredJobs = new List<JobMetadata>();
		private bool _hasJobs;
		private bool _showExpanded;
		private bool _showMyJobsOnly;
		private bool _showRecentModeToggle;

		public DocumentsEmptyStateViewModel(IEventAggregator eventAggregator, IApiClient apiClient, IErrorLogger errorLogger, IMessageDialog messageDialog, ILocalUserSettingsService localUserSettingsService, IUserSettingsService userSettingsService, IUserPermissionsService userPermissionsService)
		{
			_eventAggregator = eventAggregator;
			_apiClient = apiClient;
			_errorLogger = errorLogger;
			_messageDialog = messageDialog;
			_localUserSettingsService = localUserSettingsService;
			_userSettingsService = userSettingsService;
			_userPermissionsService = userPermissionsService;
			// Defaults to showing only the user's jobs when the roaming settings or their editor
			// section are missing.
			_showMyJobsOnly = _userSettingsService.RoamingUserSettings?.EditorSettings?.DocumentsPaneShowOnlyMyJobs ?? true;


			// A deletion triggers a reload so the list drops the removed job.
			_eventAggregator.GetEvent<JobDeletedEvent>().Subscribe(OnJobDeleted);
		}

		public List<JobMetadata> VisibleJobs
		{
			get => _visibleJobs;
			private set => SetProperty(ref _visibleJobs, value);
		}

		public bool HasJobs
		{
			get => _hasJobs;
			private set => SetProperty(ref _hasJobs, value);
		}

		public bool ShowExpanded
		{
			get => _showExpanded;
			set
			{
				// SetProperty returns false when the value is unchanged, so setting the same value
				// again does not re-filter the list.
				if (SetProperty(ref _showExpanded, value))
				{
					ApplyVisibleJobs();
					RaisePropertyChanged(nameof(CanExpandMore));
					RaisePropertyChanged(nameof(ShowExpandToggle));
				}
			}
		}

		public bool ShowMyJobsOnly
		{
			get => _showMyJobsOnly;
			set
			{
				if (SetProperty(ref _showMyJobsOnly, value))
				{
					ApplyVisibleJobs();
					RaisePropertyChanged(nameof(RecentSectionTitle));
					RaisePropertyChanged(nameof(RecentModeToggleText));
					// Runs only on a real change, including flips made by ToggleRecentMode.
					SaveJobFilterSetting();
				}
			}
		}

		public bool ShowRecentModeToggle
		{
			get => _showRecentModeToggle;
			private set => SetProperty(ref _showRecentModeToggle, value);
		}

		public string RecentSectionTitle => ShowMyJobsOnly ? "My Jobs" : "All Jobs";

		public string RecentModeToggleText => ShowMyJobsOnly ? "All Jobs" : "My Jobs";

		/// <summary>
		/// Compares against the filtered count, not the visible count. For example, 7 filtered jobs
		/// in collapsed mode show 5 and allow expanding, while 3 jobs do not.
		/// </summary>
		public bool CanExpandMore => (_filteredJobs?.Count ?? 0) > CollapsedCount;

		/// <summary>
		/// Stays true while expanded so the user can collapse again, even when the filtered list
		/// has five or fewer jobs.
		/// </summary>
		public bool ShowExpandToggle => CanExpandMore || ShowExpanded;

		private DelegateCommand _newJobCommand;
		public DelegateCommand NewJobCommand => _newJobCommand ?? (_newJobCommand = new DelegateCommand(NewJob));

		private void NewJob()
		{
			_eventAggregator.GetEvent<FendeVio.Modules.Main.UI.PatchNotes.RequestOpenJobEvent>().Publish(new FendeVio.Modules.Main.UI.PatchNotes.RequestOpenJobEventArgs("NewJob"));
		}

		private DelegateCommand _openJobCommand;
		public DelegateCommand OpenJobCommand => _openJobCommand ?? (_openJobCommand = new DelegateCommand(OpenJob));

		private void OpenJob()
		{
			_eventAggregator.GetEvent<FendeVio.Modules.Main.UI.PatchNotes.RequestOpenJobEvent>().Publish(new FendeVio.Modules.Main.UI.PatchNotes.RequestOpenJobEventArgs("OpenJob"));
		}

		private DelegateCommand _openPatchNotesCommand;
		public DelegateCommand OpenPatchNotesCommand => _openPatchNotesCommand ?? (_openPatchNotesCommand = new DelegateCommand(OpenPatchNotes));

		private void OpenPatchNotes()
		{
			_eventAggregator.GetEvent<FendeVio.Modules.Main.UI.PatchNotes.RequestOpenPatchNotesEvent>().Publish();
		}

		private DelegateCommand _toggleExpandCommand;
		/// <summary>
		/// Can-execute is re-evaluated whenever either observed property raises a change
		/// notification.
		/// </summary>
		public DelegateCommand ToggleExpandCommand => _toggleExpandCommand ?? (_toggleExpandCommand = new DelegateCommand(ToggleExpand, () => CanExpandMore || ShowExpanded).ObservesProperty(() => CanExpandMore).ObservesProperty(() => ShowExpanded));

		private void ToggleExpand()
		{
			ShowExpanded = !ShowExpanded;
		}

		private DelegateCommand _toggleRecentModeCommand;
		public DelegateCommand ToggleRecentModeCommand => _toggleRecentModeCommand ?? (_toggleRecentModeCommand = new DelegateCommand(ToggleRecentMode));

		private void ToggleRecentMode()
		{
			ShowMyJobsOnly = !ShowMyJobsOnly;
		}

		private DelegateCommand<JobMetadata> _openRecentJobCommand;
		public DelegateCommand<JobMetadata> OpenRecentJobCommand => _openRecentJobCommand ?? (_openRecentJobCommand = new DelegateCommand<JobMetadata>(OpenRecentJob));

		private void OpenRecentJob(JobMetadata job)
		{
			// Jobs without an id publish nothing, because the open request carries the id.
			if (job?.Id == null)
			{
				return;
			}

			_eventAggregator.GetEvent<FendeVio.Modules.Main.UI.PatchNotes.RequestOpenJobEvent>().Publish(new FendeVio.Modules.Main.UI.PatchNotes.RequestOpenJobEventArgs("OpenJob", job.Id));
		}

		public void OnVisibilityChanged(bool isVisible)
		{
			if (isVisible)
			{
				// RefreshJobsAsync catches its own exceptions, so its task is not awaited here.
				RefreshJobsAsync();
			}
		}

		private void OnJobDeleted()
		{
			RefreshJobsAsync();
		}


		private async Task RefreshJobsAsync()
		{
			try
			{
				var jobs = await _apiClient.Jobs.GetByDatasetIdJobMetadataAsync(false);

				// Newest first, so the Take in ApplyVisibleJobs keeps the most recently modified
				// jobs.
				_allJobs = jobs.OrderByDescending(j => j.LastModified).ToList();

				ApplyVisibleJobs();

			}
			catch (ApiException ex)
			{
				ProblemDetails problemDetails = null;

				// A body that is not JSON problem details leaves problemDetails null, which sends
				// it to the unknown-source branch.
				try { problemDetails = JsonConvert.DeserializeObject<ProblemDetails>(ex.Response); }catch { }

				if (problemDetails == null || problemDetails.Type == null)
				{
					// No content was supplied in the response body and no problem details could be deserialized from the response content, so the source of the error is unknown.
					_localUserSettingsService?.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, null);

					_errorLogger?.Catch2(ex, true, null);
				}
				else if (problemDetails.Type.EndsWith("/missing_api_version") || problemDetails.Type.EndsWith("/api_version_too_old"))
				{
					// Only problem types ending in the two API-version suffixes show this dialog;
					// every other typed problem is logged below.
					_messageDialog.ShowMessage("The application appears to be using an older API Version and requires an update. Try restarting the application. Contact tech support if the issue persists after restarting it.", "Application Requires Update");
				}
				else
				{
					_errorLogger?.Catch2(ex, true, null);
				}

			}
			catch (Exception ex)
			{
				// Non-API failures are logged here and not rethrown.
				_errorLogger?.Catch(ex, false);
			}
		}

		private void SaveJobFilterSetting()
		{
			try
			{
				var settings = _userSettingsService.RoamingUserSettings;
				// Without roaming settings the choice stays in memory only.
				if (settings == null) return;

				settings.EditorSettings.DocumentsPaneShowOnlyMyJobs = ShowMyJobsOnly;
				_userSettingsService.UpdateRoamingUserSettings(settings);
			}
			catch (Exception ex)
			{
				_errorLogger?.Catch(ex, false);
			}
		}

		private void ApplyVisibleJobs()
		{
			var currentUserId = _userPermissionsService.CurrentUserId;
			// A job counts as owned when its Owner equals the current user id. With an empty id,
			// no job counts as owned.
			var hasOwnedJob = !string.IsNullOrEmpty(currentUserId) && _allJobs.Any(j => j.Owner == currentUserId);

			// Forces all-jobs mode when the user owns none of the loaded jobs. It writes the field
			// directly so the setter does not save the setting or re-enter this method, and raises
			// the notifications by hand.
			if (_showMyJobsOnly && !hasOwnedJob)
			{
				_showMyJobsOnly = false;
				RaisePropertyChanged(nameof(ShowMyJobsOnly));
				RaisePropertyChanged(nameof(RecentSectionTitle));
				RaisePropertyChanged(nameof(RecentModeToggleText));
			}

			IEnumerable<JobMetadata> jobsToShow = _allJobs;
			if (ShowMyJobsOnly && !string.IsNullOrEmpty(currentUserId))
			{
				jobsToShow = jobsToShow.Where(j => j.Owner == currentUserId);
			}

			_filteredJobs = jobsToShow.ToList();

			// Example: with 12 filtered jobs, collapsed mode shows 5 and expanded mode shows 10.
			var count = ShowExpanded ? ExpandedCount : CollapsedCount;
			VisibleJobs = _filteredJobs.Take(count).ToList();
			HasJobs = VisibleJobs.Count > 0;
			// The my/all toggle appears only when something is listed and the user owns at least
			// one job. Without an owned job, my-jobs mode would be forced off again.
			ShowRecentModeToggle = HasJobs && hasOwnedJob;
			RaisePropertyChanged(nameof(CanExpandMore));
			RaisePropertyChanged(nameof(ShowExpandToggle));
			// CanExpandMore is computed, so the command must be told its can-execute state may
			// have changed.
			ToggleExpandCommand.RaiseCanExecuteChanged();
		}
	}
}
