/*
 * Implements the editor's job menu commands and the workflow that opens a job. Most menu handlers
 * either call the API, show a dialog or single-instance window through WindowManager, or navigate
 * the documents region through RegionManager, and most can-execute checks read Job and requery
 * when Job changes. Opening runs from a list or new-job dialog that returns a job id, through
 * TryOpenJobAndReportFailureToTheUser, into OpenJob. OpenJob saves and closes the current job,
 * takes the job's socket lock, loads the job and its vendor, and runs sanitizers that may patch
 * the job back to the server. It then sets Job, the window title and application-wide resources,
 * publishes JobOpenedEvent and opens the first elevation. Shared state includes _appService.Job,
 * Job, HasOpenJob, IsBusy and BusyMessage.
 */
#region Usings

using ValvoTec.Controls.Icons;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using DryIoc;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Windows;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Socket;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

#endregion

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
	/// <summary>
	/// Created once and cached; ObservesProperty on Job requeries CanToggleJobReadOnly when Job
	/// raises a change, although the check itself reads _appService.Job.
	/// </summary>
	public DelegateCommand ToggleJobReadOnlyCommand => _toggleJobReadOnlyCommand ??= new DelegateCommand(ExecuteToggleJobReadOnly, CanToggleJobReadOnly)
		.ObservesProperty(() => Job);

	/// <summary>
	/// With no job open the null-conditional yields null, which is not true, so the header reads
	/// "Lock Job"; the icon below follows the same rule.
	/// </summary>
	public string ToggleJobReadOnlyHeader => _appService.Job?.IsReadOnly == true ? "Unlock Job" : "Lock Job";

	public PathIconKind ToggleJobReadOnlyIconKind =>
		_appService.Job?.IsReadOnly == true ? PathIconKind.Unlock : PathIconKind.Lock;

	/// <summary>
	/// Enabled only when a job is loaded and the permission service allows updating jobs of that
	/// job's owner.
	/// </summary>
	private bool CanToggleJobReadOnly()
	{
		return _appService.Job is not null && _userPermissionsService.CanUpdateJob(_appService.Job.Owner);
	}

	/// <summary>
	/// Every step runs inside the try, so a failed API call or handler exception is logged rather
	/// than leaving this async void method.
	/// </summary>
	private async void ExecuteToggleJobReadOnly()
	{
		var job = _appService.Job;
		if (job == null)
			return;
		try
		{
			var newValue = !job.IsReadOnly;
			// The server is updated first; the local flag, the event and the toast follow only if
			// this call completes without throwing, so a failure leaves the local job unchanged.
			await _apiClient.Jobs.UpdateIsReadOnlyAsync(job.Id, newValue);
			job.IsReadOnly = newValue;
			EventAggregator.GetEvent<JobUpdatedEvent>().Publish(job);
			QuickToaster.ShowSuccess("Job " + job.Name + " is now " + (newValue ? "locked" : "unlocked"));
		}
		catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
	}

	/// <summary>
	/// True when the job is marked read-only or the user cannot update it; false when no job is
	/// open. LockedStatusTooltip checks the same conditions in the same order, so the read-only
	/// message wins when both apply.
	/// </summary>
	public bool ShowLockedStatus
	{
		get
		{
			var job = _appService.Job;
			if (job == null)
				return false;
			if (job.IsReadOnly)
				return true;
			return !_userPermissionsService.CanUpdateJob(job.Owner);
		}
	}

	public string LockedStatusTooltip
	{
		get
		{
			var job = _appService.Job;
			if (job == null)
				return string.Empty;
			if (job.IsReadOnly)
				return "This job is marked Read Only. Anyone with permission to update this job can unlock it from the Job menu (Unlock Job) or by editing Job Details and unchecking Read Only.";
			return "You don't have permission to edit this job. Contact your company admin to request job update privileges.";
		}
	}

	public DelegateCommand? EditJobDetailsCommand => _editJobDetailsCommand ??= new DelegateCommand(ExecuteEditJobDetails, IsJobOpen).ObservesProperty(() => Job);
    private void ExecuteEditJobDetails()
    {
        _telemetry.TrackPageView(TrackedPages.EditJobDetails.DescriptionAttr());

        // Unlike most handlers here, this throw is not caught locally.
        if (WindowManager == null)
            throw new InvalidOperationException("Cannot open EditJobDetailsView. WindowManager is null.");

        WindowManager.ShowDialog(Windows.EditJobDetailsView);
    }

	public DelegateCommand? OpenJobPartsCommand => _openJobPartsCommand ??= new DelegateCommand(OpenJobParts, IsJobOpen).ObservesProperty(() => Job);
	private void OpenJobParts()
	{
		try
		{
			// Both the job and its vendor are required; either null throws, the catch below logs
			// it, and no window opens.
			var vendor = (_appService.Job ?? throw new InvalidOperationException("Job is null")).Vendor ?? throw new NullReferenceException($"Job.Vendor is null");
			_telemetry.TrackPageView(TrackedPages.EditJobParts.DescriptionAttr());
			var request = new RequestOpenPartsWindowEventArgs(PartsWindowTab.Job, vendor.Id);
			OpenPartsWindow(request);
		}
		catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
	}

    /// <summary>
    /// Passes the request to the window as the "request" navigation parameter; the
    /// RequestOpenPartsWindowEvent is published with the same request only when ShowSingleInstance
    /// returns true.
    /// </summary>
    private void OpenPartsWindow(RequestOpenPartsWindowEventArgs request)
    {
        if (WindowManager == null)
            throw new InvalidOperationException("Cannot open PartsWindowView. WindowManager is null.");

        var parameters = new NavigationParameters { { "request", request } };
        if (WindowManager.ShowSingleInstance(Windows.PartsWindowView, parameters))
        {
            EventAggregator.GetEvent<RequestOpenPartsWindowEvent>().Publish(request);
        }
    }

    /// <summary>
    /// Needs both a job and JobDataCache, but only Job is observed, so a change to JobDataCache
    /// alone does not requery this command.
    /// </summary>
    public DelegateCommand? OpenJobLaborCommand => _openJobLaborCommand ??= new DelegateCommand(OpenJobLaborOverview, () => Job != null && _appService.JobDataCache != null).ObservesProperty(() => Job);
	private void OpenJobLaborOverview()
	{
		try
		{
			// Opens LaborHubView on the LaborRules tab with filterByActiveElevation set to false.
			RegionManager.RequestNavigate(Regions.DocumentsRegion, nameof(LaborHubView), LaborHubNavigation.Create(LaborHubTab.LaborRules, null, filterByActiveElevation: false));
		}
		catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
	}

    public DelegateCommand? OpenJobFinishesCommand => _openJobFinishesCommand ??= new DelegateCommand(OpenJobFinishes, () => Job != null).ObservesProperty(() => Job);

    private void OpenJobFinishes()
    {
        // No try/catch here, so an exception from OpenPartsWindow, such as a null WindowManager,
        // is not caught in this method.
        if (Job == null)
            return;
        // Prefers the id of the loaded Vendor object and falls back to the job's VendorId when
        // Vendor is null; ExpandFinishes is the only difference from OpenJobParts' request.
        var vendorId = Job.Vendor?.Id ?? Job.VendorId;
        var request = new RequestOpenPartsWindowEventArgs(PartsWindowTab.Job, vendorId) { ExpandFinishes = true };
        OpenPartsWindow(request);
    }

    public DelegateCommand OpenJobCommand => _openJobCommand ??= new DelegateCommand(OpenExistingJob, CanOpenJob);
    /// <summary>
    /// Always true, so the command is always enabled and observes nothing.
    /// </summary>
    private bool CanOpenJob()
	{
		return true;
	}

	/// <summary>
	/// Requires a signed-in User, shows the job list, and opens the chosen id; the dialog result is
	/// cast to string, with null meaning no selection.
	/// </summary>
	private async void OpenExistingJob()
	{
		try
		{
			if (User is null)
				throw new InvalidOperationException($"{nameof(User)} is null");

			_telemetry.TrackPageView(TrackedPages.OpenJob.DescriptionAttr());

			var parameters = new NavigationParameters { { "request", new JobListNavigationRequest(User) } };
			var jobId = (string?)WindowManager.ShowDialog(Windows.JobsListView, parameters);
			if (jobId == null)
				return; // The user closed the window without selecting a job

			var openedJob = await TryOpenJobAndReportFailureToTheUser(jobId);
			if (openedJob == null)
				return;

			// A job that loads with zero elevations goes straight to the new-elevation dialog; a
			// job with one or more elevations already had its first one opened inside OpenJob.
			if (openedJob.Elevations.Count == 0)
				OpenNewElevation();
		}
		catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
	}



	public DelegateCommand OpenNewJobCommand => _openNewJobCommand ??= new DelegateCommand(OpenNewJob, CanOpenNewJob);
    private bool CanOpenNewJob()
    {
        return true;
    }
    /// <summary>
    /// Same flow as OpenExistingJob but through NewJobView, and the new-elevation dialog is shown
    /// after every successful open, not just for empty jobs.
    /// </summary>
    private async void OpenNewJob()
	{
		try
		{
			if (User is null)
				throw new InvalidOperationException($"{nameof(User)} is null");

			_telemetry.TrackPageView(TrackedPages.NewJob.DescriptionAttr());

			var parameters = new NavigationParameters { { "request", new NewJobNavigationRequest(User) } };
			var jobId = (string?)WindowManager.ShowDialog(Windows.NewJobView, parameters);
			if (jobId == null)
				return; // The user closed the window without selecting a job

			var job = await TryOpenJobAndReportFailureToTheUser(jobId);
			if (job == null)
				return;

			OpenNewElevation();

		}
		catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
	}

	public DelegateCommand OpenNewElevationCommand => _openNewElevationCommand ??= new DelegateCommand(OpenNewElevation, CanOpenElevation);
	private bool CanOpenElevation()
	{
		return Job != null;
	}
	/// <summary>
	/// Rechecks Job even though CanOpenElevation does, because the open flows call this method
	/// directly rather than through the command.
	/// </summary>
	private void OpenNewElevation()
	{
		if (Job is null)
		{
			MessageDialog.ShowMessage("Cannot create a new elevation without a job.");
			return;
		}

		_telemetry.TrackPageView(TrackedPages.NewElevation.DescriptionAttr());

		var request = new CreateEditElevationRequest(null, ModificationMode.Create);
		var parameters = new NavigationParameters { { "request", request } };
		// The dialog returns the created Elevation, or null when cancelled, in which case nothing
		// is opened.
		var result = (Elevation?)WindowManager.ShowDialog(Windows.NewElevationView, parameters);

		if (result is null)
			return;

		OpenElevation(result);
	}

	public DelegateCommand? ImportElevationFromJobCommand => _importElevationFromJobCommand ??= new DelegateCommand(ImportElevationFromJob, IsJobOpen)
		.ObservesProperty(() => Job);

	private void ImportElevationFromJob()
	{
		try
		{
			// Navigates by view type name, with no navigation parameters.
			RegionManager.RequestNavigate(Regions.DocumentsRegion, nameof(ImportElevationView));
		}
		catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
	}

	public DelegateCommand? ImportElevationFromShapeExchangeCommand => _importElevationFromShapeExchangeCommand ??= new DelegateCommand(ImportElevationFromShapeExchange, IsJobOpen)
		.ObservesProperty(() => Job);

	private void ImportElevationFromShapeExchange()
	{
		try
		{
			// Shows BulkElevationImportView as a dialog with an empty parameter set.
			WindowManager.ShowDialog(Windows.BulkElevationImportView, new NavigationParameters());
		}
		catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
	}

	/// <summary>
	/// Can-execute reads HasOpenJob rather than Job, and the command observes no property.
	/// </summary>
	public DelegateCommand? OpenJobErrorsCommand => _openJobErrorsCommand ??= new DelegateCommand(OpenJobErrors, () => HasOpenJob);
	private void OpenJobErrors()
	{
		_telemetry.TrackPageView(TrackedPages.JobAlerts.DescriptionAttr());
		RegionManager.RequestNavigate(Regions.DocumentsRegion, Views.ErrorListView);
	}

	public DelegateCommand? OpenGlassCutsCommand => _openGlassCutsCommand ??= new DelegateCommand(OpenGlassCuts, IsJobOpen).ObservesProperty(() => Job);
    private void OpenGlassCuts()
    {
        try
        {
            // With no job the method returns before tracking telemetry or navigating.
            if (Job is null)
                return;

            _telemetry.TrackPageView(TrackedPages.EditJobGlass.DescriptionAttr());
			RegionManager.RequestNavigate(Regions.DocumentsRegion, nameof(GlassCutsTableView));
		}
        catch (Exception ex)
		{
			_errorLogger.Catch(ex);
		}
    }

	/// <summary>
	/// Enabled only with an open job and a JobDataCache; requeries when HasOpenJob changes.
	/// </summary>
	public DelegateCommand NextElevationCommand => _nextElevationCommand ??= new DelegateCommand(NextElevation, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob);

    /// <summary>
    /// Only publishes the NextElevation event; moving between elevations is left to its
    /// subscribers. PrevElevation works the same way.
    /// </summary>
    public void NextElevation()
    {
        EventAggregator.GetEvent<NextElevation>().Publish();
    }

	public DelegateCommand PrevElevationCommand => _prevElevationCommand ??= new DelegateCommand(PrevElevation, () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob);

	public void PrevElevation()
	{
		EventAggregator.GetEvent<PrevElevation>().Publish();
	}

    private bool IsJobOpen()
    {
        return Job != null;
    }

	/// <summary>
	/// Turns every outcome other than success into null. JOB_IN_USE failures return null silently;
	/// any other failure is toasted, logged with the job id and reported, and an exception is
	/// reported with the job id but no toast.
	/// </summary>
	private async Task<Job?> TryOpenJobAndReportFailureToTheUser(string jobId)
    {
        try
        {
            _logger.LogInformation("Opening job '{JobId}'", jobId);
            var openJobResult = await OpenJob(jobId);
            if (openJobResult.Succeeded)
                return openJobResult.Job;

            switch (openJobResult.FailureType)
            {
                case JobResponse.JOB_IN_USE:
                    //Specifically DO NOT report this to the user - nothing bad has happened
                    break;
                default:
                    Toaster.ShowError($"Error opening job: {openJobResult.FailureMessage}");
                    _logger.LogError("Unable to load job with JobId '{JobId}'. Message: {FailureMessage}", jobId, openJobResult.FailureMessage);
                    _errorLogger.Catch2(new Exception(openJobResult.FailureMessage), false, data: new() { { "JobId", jobId } });
                    break;
            }

            return null;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, data: new() { { "JobId", jobId } });
            return null;
        }
    }

    /// <summary>
    /// The one-argument overload always uses OpenJobOptions.Interactive.
    /// </summary>
    private Task<OpenJobResult> OpenJob(string jobId) => OpenJob(jobId, OpenJobOptions.Interactive);

    private async Task<OpenJobResult> OpenJob(string jobId, OpenJobOptions options)
    {
        // When PromptIfInUse is false and the requested id is already open, the current job is
        // returned with WasAlreadyOpen set and nothing is reloaded; when it is true, the same id
        // goes through the full close, lock and reload path.
        if(!options.PromptIfInUse && _appService.Job?.Id == jobId)
        {
            //Do nothing - we're already on this job
            return new OpenJobResult(_appService.Job)
            {
                WasAlreadyOpen = true
            };
        }

        // The finally block clears IsBusy and BusyMessage on every exit, including the early
        // failure returns below.
        this.IsBusy = true;
        this.BusyMessage = "Loading...";
        try
        {
            //Close and save previously open job before opening the selected job
            if (_appService.Job != null)
            {
                // The current job is saved and closed before the lock is attempted, so a later
                // lock or load failure returns after this call has already run.
                await _appService.SaveAndCloseJob();
            }

            //The job we are about to open could be locked, from another API user or socket. Attempt to take it over no matter what.
            var socketService = _container.Resolve<ISocketClientService>();
            // The first attempt passes false; the second call below passes true and is only made
            // once taking control has been chosen.
            var jobLockResponse = await socketService.LockJob(jobId, false);
            if (!jobLockResponse.DidSucceed)
            {
                // A failed lock with no error info becomes an exception, which
                // TryOpenJobAndReportFailureToTheUser catches and reports.
                if (jobLockResponse.Error == null)
                    throw new Exception("An error occurred locking the job, but no error info was sent back");

                if (jobLockResponse.Error.Name == "JOB_IN_USE")
                {
                    var takeControl = options.TakeControl;
                    // With PromptIfInUse the user's answer replaces options.TakeControl; otherwise
                    // the option decides alone.
                    if (options.PromptIfInUse)
                    {
                        takeControl = MessageDialog.Prompt($"Would you like to take control of the job? This will kick out anyone else currently accessing the job.",
                            $"Job appears to be in use");
                    }

                    // Declining returns the lock error's name and message as the failure without
                    // loading anything.
                    if (!takeControl)
                    {
                        //Bail out - don't open this job.
                        return new OpenJobResult(jobLockResponse.Error.Name, jobLockResponse.Error.Message);
                    }

                    var takeControlResponse = await socketService.LockJob(jobId, true);
                    if (!takeControlResponse.DidSucceed)
                    {
                        return new OpenJobResult(takeControlResponse.Error.Name, takeControlResponse.Error.Message);
                    }
                }
                else
                {
                    // Any lock error other than JOB_IN_USE fails the open with no take-over
                    // attempt.
                    return new OpenJobResult(jobLockResponse.Error.Name, jobLockResponse.Error.Message);
                }
            }

			JobModel selectedJobModel;
			try
			{
				// An ApiException with status 204 is treated as a missing job; any other exception
				// escapes to the caller's catch.
				selectedJobModel = await _apiClient.Jobs.GetByJobIdAsync(jobId);
			}
			catch (ApiException api) when (api.StatusCode == 204)
			{
				return new OpenJobResult(JobResponse.JOB_NOT_FOUND, "The job could not be found.");
			}

			// The patch client is given the loaded model before any sanitizer changes the job and
			// calls UpdateJob on it.
			_apiClient.JobPatchClient.SetSavedJobState(selectedJobModel);

			var selectedJob = selectedJobModel.Job;

            // Vendor and _appService.Job are set before the sanitizers, while the Job property is
            // set only after them, so commands that observe Job requery once the job has been
            // cleaned.
            Vendor = await _apiClient.Vendors.GetByIdAsync(selectedJob.VendorId);
            _appService.Job = selectedJob;

			// Order matters: missing data is filled first, then duplicate parts, excessive splices
			// and null part numbers are handled, each working on the same job object.
			await PopulateMissingJobData(selectedJob);
            await SanitizeDuplicateParts(selectedJob);
            await SanitizeExcessiveSplices(selectedJob);
            await SanitizeNullPartNumbers(selectedJob);

            Job = selectedJob;

            // The title uses the separately fetched Vendor, while the resources below use
            // selectedJob.Vendor.
            Application.Current.MainWindow.Title = _windowTitleBase + " - " + Vendor.Name;
            HasOpenJob = true;

			VendorCatalogName = selectedJob.Vendor.Name + " Catalog";

			Application.Current.Resources["JobVendor"] = selectedJob.Vendor;
			Application.Current.Resources["UsingMetricSystem"] = selectedJob.Vendor.IsMetric;

			// Metric vendors always get "Decimal". Otherwise the stored setting "Fraction" maps to
			// "Fractional", and any other value, including null, maps to "Decimal".
			if (selectedJob.Vendor.IsMetric)
			{
				Application.Current.Resources["UnitFormat"] = "Decimal";
			}
			else
			{
				//Load the preference from the roaming user settings - design intention is that when we have access to the user settings service we will always
				//feed it the setting on job load, and the user settings service is always kept up to date, saving it when the setting changes, and that is handled
				//by a Prism event aggregator, that the user settings view sends when it closes.
				var unitFormat = GetUnitFormatSettingValue();
				if (unitFormat == "Fraction")
					Application.Current.Resources["UnitFormat"] = "Fractional";
				else
					Application.Current.Resources["UnitFormat"] = "Decimal"; //Default value
			}

			// Stores the id as the last job; failures while saving are shown through an action
			// built from the Toaster.
			_localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, jobId, CreateShowErrorAction(Toaster));

			// Published before the active elevation is set and before the first elevation is
			// opened.
			EventAggregator.GetEvent<JobOpenedEvent>().Publish(Job);

			// The first elevation becomes active wrapped in an ElevationWrapper; an empty job sets
			// the active elevation to null.
			if (Job.Elevations.Any())
			{
				var elevationWrapper = new ElevationWrapper(Job.Elevations.First());
				_appService.SetActiveElevation(elevationWrapper);
			}
			else
			{
				_appService.SetActiveElevation(null);
			}

            if (Job.Elevations.Count > 0)
                OpenElevation(Job.Elevations[0]);

			_appService.ProcessElevations(Job.Elevations, 0);
            // Busy state is cleared here, before the optional in-swing door check and the
            // user-flags call, and again in finally.
            IsBusy = false;
            BusyMessage = null;
            if (options.ShowPopups)
                await CheckForInSwingDoorChanges();
			if (User != null)
			{
				//Update flags to indicate (preliminaryy) that the user has now accessed this job for the given vendor catalog,
				//which should clear the notification shown in the client app saying that the catalog has been updated since the
				//user last accessed a job that is centered around that catalog
				if (_userSettingsService?.RoamingUserSettings != null)
				{
					if (Job.Vendor != null)
					{
						// The vendor id sent is the job vendor's ParentId, not its Id.
						var catalogUpdatedRequest = new UserFlagsVendorAccessRequest() { UserId = _userSettingsService.RoamingUserSettings.UserId, VendorId = Job.Vendor.ParentId };
						var newVendorWorkOrders = await _apiClient.UserFlags.SetUserHasAccessedJobAsync(catalogUpdatedRequest);
						NewVendorWorkOrders = newVendorWorkOrders == null ? null : new ObservableCollection<CatalogChangeSetData>(newVendorWorkOrders);
						if (options.ShowPopups && _newVendorWorkOrders != null)
						{
							// A popup needs at least one work order whose IsSilentUpdate is false
							// or null, plus the user setting enabled; for example, two work orders
							// both marked silent show nothing.
							if (_newVendorWorkOrders.Any(w => w.IsSilentUpdate != true))
							{
								if (_userSettingsService.RoamingUserSettings?.EditorSettings.ShowAutomaticVendorUpdatePopups == true)
								{
									ShowVendorUpdatePopup(_newVendorWorkOrders.ToList(), "openJobPrompt");
								}
							}
						}
					}
				}
			}

			return new OpenJobResult(selectedJob);
        }
        finally
        {
            this.IsBusy = false;
            this.BusyMessage = null;

        }
    }

    /// <summary>
    /// Reads two flags kept on _appService; if either is set the job is patched once, then one
    /// diagnostic is logged per set flag with the job name, company and framing-system count.
    /// </summary>
    private async Task SanitizeDuplicateParts(Job job)
    {
        if (_appService.JobNeedsUpdateAfterRemovingDuplicateParts || _appService.JobNeedsUpdateAfterRemovingDuplicateGlassProduct)
        {
            await _apiClient.JobPatchClient.UpdateJob(job);
        }
        if (_appService.JobNeedsUpdateAfterRemovingDuplicateParts)
        {
            _errorLogger.Log(new Exception("Added To See Extent Of: Duplicate parts were removed from a job"),
                new Dictionary<string, object>
                {
                    { "Job", job.Name },
                    { "Company", job.CompanyName ?? "" },
                    { "#FS", job.FramingSystems.Count() },
				});
		}
        if (_appService.JobNeedsUpdateAfterRemovingDuplicateGlassProduct)
        {
            _errorLogger.Log(new Exception("Added To See Extent Of: Duplicate glass products were removed from a job"),
                new Dictionary<string, object>
                {
                    { "Job", job.Name },
                    { "Company", job.CompanyName ?? "" },
                    { "#FS", job.FramingSystems.Count() },
				});
        }
    }

    /// <summary>
    /// Only elevations with more than 200 automatically generated splices are checked; fewer are
    /// left alone even if out of range. Manual splices and splice types other than vertical and
    /// horizontal are never removed.
    /// </summary>
    private async Task SanitizeExcessiveSplices(Job job)
    {
        bool anyElevationModified = false;
        int totalSplicesRemoved = 0;
        var elevationsWithIssues = new List<(string ElevationName, int SplicesBeforeRemove, int SplicesRemoved)>();

        foreach (var elevation in job.Elevations)
        {
            var autoSpliceCount = elevation.Commands
                .OfType<SpliceCommand>()
                .Where(c => c.IsAutomaticallyGenerated)
                .ToList();

            // Example: 250 automatic splices of which 30 are vertical at position -5 yields 30
            // removals and the entry (name, 250, 30).
            if (autoSpliceCount.Count > 200)
            {
                var invalidSplices = new List<SpliceCommand>();

                foreach (var splice in autoSpliceCount)
                {
                    bool isInvalid = false;

                    if (splice.Type == SpliceType.Vertical)
                    {
                        // Vertical splices must lie within 0 to OriginalWidth and horizontal ones
                        // within 0 to OriginalHeight; positions exactly at 0 or at the limit are
                        // kept.
                        if (splice.SplicePosition < 0 || splice.SplicePosition > elevation.OriginalWidth)
                        {
                            isInvalid = true;
                        }
                    }
                    else if (splice.Type == SpliceType.Horizontal)
                    {
                        if (splice.SplicePosition < 0 || splice.SplicePosition > elevation.OriginalHeight)
                        {
                            isInvalid = true;
                        }
                    }

                    if (isInvalid)
                    {
                        invalidSplices.Add(splice);
                    }
                }

                // The scan walks the ToList snapshot, not elevation.Commands, and removal happens
                // only after it, so Commands is never changed during enumeration.
                if (invalidSplices.Count > 0)
                {
                    foreach (var invalidSplice in invalidSplices)
                    {
                        elevation.Commands.Remove(invalidSplice);
                    }

                    // Each modified elevation is marked dirty, and a single UpdateJob below covers
                    // every modified elevation.
                    elevation.IsDirty = true;
                    anyElevationModified = true;
                    totalSplicesRemoved += invalidSplices.Count;
                    elevationsWithIssues.Add((
                        elevation.Name ?? "Unnamed",
                        autoSpliceCount.Count,
                        invalidSplices.Count
                    ));
                }
            }
        }

        if (anyElevationModified)
        {
            await _apiClient.JobPatchClient.UpdateJob(job);
            // Produces text such as "North (30/250), Unnamed (5/210)", giving removed over
            // automatic splices per elevation, with "Unnamed" used when the name is null.
            var elevationDetails = string.Join(", ", elevationsWithIssues.Select(e => $"{e.ElevationName} ({e.SplicesRemoved}/{e.SplicesBeforeRemove})"));
            _errorLogger.Log(new Exception($"Excessive automatically generated splices removed from job during load. Total removed: {totalSplicesRemoved}"),
                new Dictionary<string, object>
                {
                    { "Job", job.Name },
                    { "Company", job.CompanyName ?? "" },
                    { "TotalSplicesRemoved", totalSplicesRemoved },
                    { "ElevationsAffected", elevationsWithIssues.Count },
                    { "Details", elevationDetails }
                });
        }
    }

}
