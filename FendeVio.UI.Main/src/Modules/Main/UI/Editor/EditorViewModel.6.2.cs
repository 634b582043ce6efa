/*
 * Handles the editor's job lifecycle and job-related menu commands: opening, creating, closing and
 * locking jobs, and routing to the help, parts, labor, glass, error and elevation views. Commands
 * are created lazily on first access. Most are enabled only while `Job` is set. Opening converges
 * on TryOpenJobAndReportFailureToTheUser, and new or empty jobs then lead to the new-elevation
 * dialog. The job-closing and job-closed handlers tear down tabs and reset job state. The
 * read-only display properties read `_appService.Job` directly, so RefreshJobReadOnlyMenu must be
 * called whenever that job or its lock flag changes.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.SimpleTypes;
using FendeVio.Modules.Main.Events;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using ToastNotifications;
using ToastNotifications.Messages;
using ValvoTec.Controls.Icons;
using ToastNotifications.Position;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services.Exchange;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.EditorTabs.LaborTab;
using FendeVio.Modules.Main.UI.ElementEditor;
using FendeVio.Modules.Main.UI.Elevation;
using FendeVio.Modules.Main.UI.Files;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Main.UI.GlobalMods;
using FendeVio.Modules.Main.UI.Hardware;
using FendeVio.Modules.Main.UI.Import.Parts;
using FendeVio.Modules.Main.UI.Import.Shapes;
using FendeVio.Modules.Main.UI.ImportElevation;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.Modules.Main.UI.Lighting;
using FendeVio.Modules.Main.UI.Material;
using FendeVio.Modules.Main.UI.Optimization;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.Modules.Main.UI.Pricing;
using FendeVio.Modules.Main.UI.Screens;
using FendeVio.UI.Common.Settings;
using FendeVio.Modules.Main.UI.ShapeLibrary;
using FendeVio.Modules.Main.UI.Utilities;
using FendeVio.Modules.Main.UI.Utilities.JobPartsList;
using FendeVio.Modules.Main.UI.Wood;
using FendeVio.Modules.Main.UI.Screens.Frames_TS_SS;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.UI;
using FendeVio.Data.Services.LocalCache;


namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    public DelegateCommand OpenDocumentationCommand => _openDocumentationCommand ??= new DelegateCommand(OpenDocumentation);
    private void OpenDocumentation()
    {
        // Launching the documentation page goes through the shell, so failures such as no
        // registered browser surface as an exception; they become an error toast instead of
        // escaping the command.
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://docs.estimator.example/docs/16/getting-started/",
                UseShellExecute = true
            });
        }
        catch (System.Exception e)
        {
            QuickToaster.ShowError(e.Message);
        }
    }

    public DelegateCommand ShowHelpWindowCommand => _showHelpWindowCommand ??= new DelegateCommand(ShowHelpWindow);

    private void ShowHelpWindow()
    {
        // AppService.HelpWindow is non-null only while a help window is open, because the Closed
        // handler resets it. A second request just brings the existing window forward, marshalled
        // onto that window's own dispatcher.
        if (AppService.HelpWindow != null)
        {
            AppService.HelpWindow.Dispatcher.InvokeAsync(() =>
                AppService.HelpWindow.Activate()
            );

            return;
        }

        // The help module is loaded before any help types are constructed on the new thread.
        _moduleManager.LoadModule("HelpModule");

        // The help window lives on its own thread with its own dispatcher loop, so it stays
        // responsive independently of the main UI thread.
        var thread = new Thread(() =>
        {
            var w = ThemedDialogWindow.Create(
                "Help",
                400,
                800,
                width: null,
                height: null,
                resizeMode: System.Windows.ResizeMode.CanResize,
                startupLocation: System.Windows.WindowStartupLocation.CenterScreen,
                owner: null,
                showOptionsButton: false);

            // The reference is published as soon as the window exists, so later calls take the
            // activate-only path above.
            AppService.HelpWindow = w;

            var v = new FendeVio.Help.HelpView(EventAggregator, _formSettingsService);
            v.DataContext = new FendeVio.Help.HelpViewModel(EventAggregator);

            ThemedDialogWindow.SetDialogContent(w, v);

            w.Topmost = true;

            // A saved position for the "HelpView" key restores the last size and location.
            // Otherwise it defaults to 400 by 800, centred on screen.
            var pos = _formSettingsService.Load("HelpView");

            if (pos != null)
            {
                w.Width = pos.Width;
                w.Height = pos.Height;
                w.Top = pos.Top;
                w.Left = pos.Left;
            }
            else
            {
                w.Width = 400;
                w.Height = 800;
                w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }

            // Captured here so the Closed handler can reach the main application's dispatcher from
            // the help thread.
            var appOnMainThread = Application.Current;

            // When the application exits, the help window is closed on its own thread. The handler
            // runs on the main thread, so the close is marshalled through the window's dispatcher.
            ExitEventHandler exitHandler = (_, __) =>
            {
                if (w.CheckAccess())
                {
                    w.Close();
                    return;
                }

                w.Dispatcher.Invoke(() => w.Close());
            };

            // Save position
            w.Closing += (_, __) =>
            {
                // Writes the current bounds under the same "HelpView" key that is loaded above,
                // just before the window closes.
                _formSettingsService.Save(new FormPosition
                {
                    Left = w.Left,
                    Top = w.Top,
                    Height = w.Height,
                    Width = w.Width
                }, "HelpView");
            };

            // Cleanup after close
            w.Closed += (sender, e) =>
            {
                try 
                { 
                    // Clearing the reference first lets the next help request create a fresh
                    // window.
                    AppService.HelpWindow = null;

                    // Exit handlers are added and removed on the main thread, matching how the
                    // handler was registered below.
                    appOnMainThread.Dispatcher.InvokeAsync(() =>
                    {
                        appOnMainThread.Exit -= exitHandler;
                    });
                }
                catch (System.Exception e2)
                {
                    _errorLogger.Catch(e2);
                }

                // Ends the Dispatcher.Run loop started below, which lets the help thread finish.
                w.Dispatcher.InvokeShutdown();
            };
            
            // Registration is marshalled synchronously onto the main thread before the window is
            // shown.
            appOnMainThread.Dispatcher.Invoke(() =>
            {
                appOnMainThread.Exit += exitHandler;
            });

            w.Show();
            // Blocks this thread, pumping the help window's messages until InvokeShutdown is
            // called from the Closed handler.
            System.Windows.Threading.Dispatcher.Run();
        });

        // WPF windows require a single-threaded apartment thread.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    private void OnJobOpened(Job job)
    {
        // Navigation is queued on the UI dispatcher, so this handler can be called from any
        // thread.
        Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
        {
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(ElevationToolTabView), result =>
            {
            });
        }));

        // This flag is set when a job opens and cleared in JobClosedHandler.
        _pendingJobDataCacheInitialization = true;
        RefreshJobReadOnlyMenu();
    }

    /// <summary>
    /// The job argument is ignored, because every refreshed property reads `_appService.Job`.
    /// </summary>
    private void OnJobUpdatedForReadOnlyMenu(Job _) => RefreshJobReadOnlyMenu();

    /// <summary>
    /// The header, icon, lock status and tooltip are computed from `_appService.Job.IsReadOnly`,
    /// which raises no change notification here. The toggle command only observes this view model's
    /// `Job`, so its enabled state is re-queried explicitly as well.
    /// </summary>
    private void RefreshJobReadOnlyMenu()
    {
        RaisePropertyChanged(nameof(ToggleJobReadOnlyHeader));
        RaisePropertyChanged(nameof(ToggleJobReadOnlyIconKind));
        RaisePropertyChanged(nameof(ShowLockedStatus));
        RaisePropertyChanged(nameof(LockedStatusTooltip));
        ToggleJobReadOnlyCommand.RaiseCanExecuteChanged();
    }

    private async void OnJobDeleted()
    {
        try
        {
            // Reloads the dataset's job list. If the currently open job is no longer in that list,
            // it is closed without saving. The error list is cleared either way.
            var jobs = await _apiClient.Jobs.GetByDatasetIdAsync();

            _errorListService.ClearAllErrors();

            if (!jobs.Contains(Job))
            {
                _appService.CloseJobWithoutSaving();
            }
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    private void JobClosingHandler()
    {
        try
        {
            // Tabs are closed while the job is still closing. Resetting `Job` and the pane state
            // waits for JobClosedHandler.
            CloseTabsFromPreviousJob();
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    private void JobClosedHandler()
    {
        HasOpenJob = false;
        Job = null;
        _pendingJobDataCacheInitialization = false;
        // Panes that track the active job are notified before the automation data is cleared and
        // the menu refreshed.
        RefreshJobAwareDocumentPanes(p => p.OnActiveJobClosed());
        ClearAutomationTrackingData();
        RefreshJobReadOnlyMenu();
    }

    private async void RequestOpenJob(RequestOpenJobEventArgs request)
    {
        // Re-entrancy guard: a second request that arrives while one is being handled is dropped.
        if (isOpeningJob)
            return;

        try
        {
            isOpeningJob = true;
            #region data loading

            _logger.LogInformation("Handling RequestOpenJobEvent of type {JobType}. JobId='{JobId}'", request.SelectedOption, request.JobId);
            // An explicit JobId takes precedence over SelectedOption. Only "NewJob" and "OpenJob"
            // are handled otherwise; any other option does nothing.
            if (request.JobId != null)
            {
                var job = await TryOpenJobAndReportFailureToTheUser(request.JobId);
                return;
            }

            if(request.SelectedOption == "NewJob")
            {
                // OpenNewJob and OpenExistingJob are async void, so control returns here at their
                // first await. The finally block can therefore run before the job has finished
                // loading.
                OpenNewJob();
                return;
            }

            if(request.SelectedOption == "OpenJob")
            {
                OpenExistingJob();
                return;
            }
            #endregion

        }
        catch (System.Exception e)
        {
            await _errorLogger.Catch(e);
            Toaster.ShowError("Job couldn't be found");
        }
        finally
        {
            // Always resets the guard and runs the fixed-panel entrance check, whether the request
            // succeeded, failed or was ignored.
            isOpeningJob = false;
            CheckForFixedPanelEntranceConflicts();
        }
    }

    public DelegateCommand CloseJobCommand => _closeJobCommand ??= new DelegateCommand(CloseJobCommandExecute, IsJobOpen).ObservesProperty(() => Job);

    private void CloseJobCommandExecute()
    {
        _appService.CloseJobWithoutSaving();
    }

    /// <summary>Toggles <see cref="Job.IsReadOnly"/> via <see cref="JobClient.UpdateIsReadOnlyAsync"/>.</summary>
    public DelegateCommand ToggleJobReadOnlyCommand => _toggleJobReadOnlyCommand ??=
        new DelegateCommand(ExecuteToggleJobReadOnly, CanToggleJobReadOnly).ObservesProperty(() => Job);

    public string ToggleJobReadOnlyHeader => _appService.Job?.IsReadOnly == true ? "Unlock Job" : "Lock Job";

    public PathIconKind ToggleJobReadOnlyIconKind =>
        _appService.Job?.IsReadOnly == true ? PathIconKind.KeyOutline : PathIconKind.LockOutline;

    /// <summary>
    /// Locking or unlocking requires an open job whose owner the current user may update.
    /// </summary>
    private bool CanToggleJobReadOnly()
    {
        if (_appService.Job == null)
            return false;

        return _userPermissionsService.CanUpdateJob(_appService.Job.Owner);
    }

    private async void ExecuteToggleJobReadOnly()
    {
        var job = _appService.Job;

        if (job == null)
            return;

        try
        {
            // The server is updated first. If UpdateIsReadOnlyAsync throws, the local flag stays
            // unchanged, no event is published and the error is only logged.
            var newValue = !job.IsReadOnly;
            await _apiClient.Jobs.UpdateIsReadOnlyAsync(job.Id, newValue);

            job.IsReadOnly = newValue;
            // Publishing JobUpdatedEvent lets job-aware listeners, including the read-only menu,
            // see the new state.
            EventAggregator.GetEvent<JobUpdatedEvent>().Publish(job);
            QuickToaster.ShowSuccess(
                $"Job {job.Name} is now {(newValue ? "locked" : "unlocked")}");
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    /// <summary>True when the job is read-only or the signed-in user cannot update it (cannot lock/unlock).</summary>
    public bool ShowLockedStatus
    {
        // The three cases: no job gives false; a read-only job gives true; otherwise the result is
        // true only when the user lacks update permission for the job's owner.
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
        // Branches in the same order as ShowLockedStatus. With a job that is writable and
        // updatable by the user, it still returns the permission text, but ShowLockedStatus is
        // false in that case.
        get
        {
            var job = _appService.Job;
            if (job == null)
                return string.Empty;

            if (job.IsReadOnly)
            {
                return "This job is marked Read Only. Anyone with permission to update this job can unlock it from the Job menu (Unlock Job) or by editing Job Details and unchecking Read Only.";
            }

            return "You don't have permission to edit this job. Contact your company admin to request job update privileges.";
        }
    }

    public DelegateCommand EditJobDetailsCommand => _editJobDetailsCommand ??= new DelegateCommand(ExecuteEditJobDetails, IsJobOpen).ObservesProperty(() => Job);

    private void ExecuteEditJobDetails()
    {
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.EditJobDetailsView));
        // Throws outside any try, so a missing WindowManager propagates out of the command.
        if (WindowManager == null)
            throw new InvalidOperationException("Cannot open EditJobDetailsView. WindowManager is null.");

        WindowManager.ShowDialog(nameof(EditJobDetailsView));
    }

    public DelegateCommand OpenJobPartsCommand => _openJobPartsCommand ??=
        new DelegateCommand(OpenJobParts, IsJobOpen)
            .ObservesProperty(() => Job);

    private void OpenJobParts()
    {
        try
        {
            // The job and its vendor are both required. Either missing throws, and the exception
            // is caught and logged below, so no window opens.
            var vendor = (_appService.Job ?? throw new System.InvalidOperationException("Job is null"))
                             .Vendor ??
                         throw new System.NullReferenceException("Job.Vendor is null");

            _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.PartsWindowView));
            OpenPartsWindow(new RequestOpenPartsWindowEventArgs(PartsWindowTab.Job, vendor.Id));
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    private void OpenPartsWindow(RequestOpenPartsWindowEventArgs request)
    {
        // Unlike the callers that wrap this in try/catch, OpenJobFinishes lets this exception
        // propagate.
        if (WindowManager == null)
            throw new InvalidOperationException("Cannot open PartsWindowView. WindowManager is null.");

        // The request travels as the "request" navigation parameter. It is also published on
        // RequestOpenPartsWindowEvent, but only when ShowSingleInstance returns true.
        var parameters = new NavigationParameters { { "request", request } };
        if (WindowManager.ShowSingleInstance(nameof(PartsWindowView), parameters))
        {
            EventAggregator.GetEvent<RequestOpenPartsWindowEvent>().Publish(request);
        }
    }

    /// <summary>
    /// Also requires the job data cache. The command observes only `Job`, so a cache that appears
    /// later does not re-enable it until CanExecute is re-queried.
    /// </summary>
    public DelegateCommand OpenJobLaborCommand => _openJobLaborCommand ??=
        new DelegateCommand(OpenJobLaborOverview, () => Job != null && _appService.JobDataCache != null)
            .ObservesProperty(() => Job);

    private void OpenJobLaborOverview()
    {
        try
        {
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(LaborHubView),
                LaborHubNavigation.Create(LaborHubTab.LaborRules));
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    public DelegateCommand OpenJobFinishesCommand => _openJobFinishesCommand ??=
        new DelegateCommand(OpenJobFinishes, () => Job != null)
            .ObservesProperty(() => Job);

    private void OpenJobFinishes()
    {
        if (Job == null)
            return;

        // Falls back to the job's VendorId when the Vendor object is not loaded.
        var vendorId = Job.Vendor?.Id ?? Job.VendorId;
        OpenPartsWindow(new RequestOpenPartsWindowEventArgs(PartsWindowTab.Job, vendorId)
        {
            ExpandFinishes = true
        });
    }

    public DelegateCommand OpenJobCommand => _openJobCommand ??= new DelegateCommand(OpenExistingJob, CanOpenJob);

    private bool CanOpenJob()
    {
        return true;
    }

    private async void OpenExistingJob()
    {
        try
        {
            if (User == null)
                throw new InvalidOperationException("User is null");

            _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.JobsListView));

            var p = new NavigationParameters();
            p.Add("request", new JobListNavigationRequest(User));
            // The dialog returns the chosen job id, or null when nothing was chosen.
            var jobId = (string)WindowManager.ShowDialog(nameof(JobsListView), p);

            if (jobId == null)
                return; 
            
            var job = await TryOpenJobAndReportFailureToTheUser(jobId);  // If user has no jobs, dialog will return null, do not attempt to open a job
            if (job == null) // job was not found
                return;

            // A job with no elevations goes straight to the new-elevation dialog.
            if (job.Elevations.Count == 0)
            {
                OpenNewElevation();
            }
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    public DelegateCommand OpenNewJobCommand => _openNewJobCommand ??= new DelegateCommand(OpenNewJob, CanOpenNewJob);

    private bool CanOpenNewJob()
    {
        return true;
    }

    private async void OpenNewJob()
    {
        try
        {
            if (User == null)
                throw new InvalidOperationException("User is null");
            
            _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.NewJobView));

            var p = new NavigationParameters();
            p.Add("request", new NewJobNavigationRequest(User));
            // The dialog returns the new job's id, or null on cancel.
            var jobId = (string)WindowManager.ShowDialog(nameof(NewJobView), p);

            if(jobId == null) // user cancelled job creation
                return;
            
            var job = await TryOpenJobAndReportFailureToTheUser(jobId);
            if (job == null)
                return;

            // A freshly created job always continues into the new-elevation dialog.
            OpenNewElevation();
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    public DelegateCommand OpenNewElevationCommand => _openNewElevationCommand ??= new DelegateCommand(OpenNewElevation, CanOpenElevation);

    private bool CanOpenElevation()
    {
        return Job != null;
    }

    private void OpenNewElevation()
    {
        // This runs as a command and also after opening or creating a job, so it rechecks for a
        // job and explains the refusal instead of failing silently.
        if(Job == null)
        {
            MessageDialog.ShowMessage("Cannot create a new elevation without a job.");
            return;
        }

        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.NewElevationView));
        var p = new NavigationParameters();
        // A null elevation combined with ModificationMode.Create asks the dialog to create rather
        // than edit.
        p.Add("request", new CreateEditElevationRequest( null, ModificationMode.Create));
        // The dialog returns the created Elevation, or null when cancelled.
        var elevation = (Elevation)WindowManager.ShowDialog(nameof(NewElevationView), p);
        
        if(elevation == null)
            return;

        OpenElevation(elevation);
    }

    public DelegateCommand ImportElevationFromJobCommand => _importElevationFromJobCommand ??=
        new DelegateCommand(ImportElevationFromJob, IsJobOpen)
            .ObservesProperty(() => Job);

    private void ImportElevationFromJob()
    {
        try
        {
            RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(ImportElevationView));
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    public DelegateCommand ImportElevationFromShapeExchangeCommand => _importElevationFromShapeExchangeCommand ??=
        new DelegateCommand(ImportElevationFromShapeExchange, IsJobOpen)
            .ObservesProperty(() => Job);

    private void ImportElevationFromShapeExchange()
    {
        try
        {
           WindowManager.ShowDialog(nameof(BulkElevationImportView), new NavigationParameters());
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }
    
    /// <summary>
    /// Enabled only by HasOpenJob. No property is observed, so the enabled state refreshes only
    /// when CanExecute is re-queried.
    /// </summary>
    public DelegateCommand OpenJobErrorsCommand => _openJobErrorsCommand ??= new DelegateCommand(OpenJobErrors, () =>
    {
        if (!HasOpenJob)
            return false;

        return true;
    });
    private void OpenJobErrors()
    {
        _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.Errors));
        RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(ErrorListView));
    }

    public DelegateCommand OpenGlassCutsCommand => _openGlassCutsCommand ??=
        new DelegateCommand(OpenGlassCuts, IsJobOpen)
            .ObservesProperty(() => Job);

    private void OpenGlassCuts()
    {
        try
        {
            // Rechecked inside the method as well as in the command's CanExecute.
            if (Job != null)
            {
                _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.GlassCutsView));
                RegionManager.RequestNavigate(RegionNames.DocumentsRegion, nameof(GlassCutsTableView));
            }
        }
        catch (System.Exception e)
        {
            _errorLogger.Catch(e);
        }
    }

    /// <summary>
    /// Next and previous only publish explorer events. Both need an open job and a loaded job data
    /// cache, and both are re-evaluated when HasOpenJob changes.
    /// </summary>
    public DelegateCommand NextElevationCommand => _nextElevationCommand ??=
        new DelegateCommand(NextElevation, () => HasOpenJob && _appService.JobDataCache != null)
            .ObservesProperty(() => HasOpenJob);

    public void NextElevation()
    {
        EventAggregator.GetEvent<FendeVio.Modules.Main.UI.Editor.Explorer.NextElevation>().Publish();
    }

    public DelegateCommand PrevElevationCommand => _prevElevationCommand ??=
    new DelegateCommand(PrevElevation, () => HasOpenJob && _appService.JobDataCache != null)
        .ObservesProperty(() => HasOpenJob);

    public void PrevElevation()
    {
        EventAggregator.GetEvent<FendeVio.Modules.Main.UI.Editor.Explorer.PrevElevation>().Publish();
    }


    /// <summary>
    /// Shared CanExecute for most job commands; these commands re-query through ObservesProperty on
    /// `Job`.
    /// </summary>
    private bool IsJobOpen()
    {
        return Job != null;
    }

    /// <summary>
    /// Returns the opened job, or null on any failure, so every caller must check for null.
    /// </summary>
    private async Task<Job> TryOpenJobAndReportFailureToTheUser(string jobId)
    {
        try
        {
            _logger.LogInformation("Opening job '{JobId}'", jobId);

            var result = await OpenJob(jobId);

            if (!result.Succeeded)
            {
                switch (result.FailureType)
                {
                    // A job already in use is treated as handled: no toast, log entry or error
                    // report is produced here.
                    case "JOB_IN_USE":
                        break;

                    case "ACCESS_DENIED":
                    case "JOB_NOT_FOUND":
                    case "JOB_LOCK_FAILED":
                    // Access denied, not found, lock failure and any unrecognised failure code
                    // share one path. It shows a toast, writes a log entry and reports the failure
                    // message with the JobId attached.
                    default:
                        Toaster.ShowError("Error opening job: " + result.FailureMessage);
                        _logger.LogError("Unable to load job with JobId '{JobId}'. Message: {FailureMessage}", jobId, result.FailureMessage);

                        _errorLogger.Catch(
                            new System.Exception(result.FailureMessage),
                            false,
                            new Dictionary<string, object> { { "JobId", jobId } });
                        break;
                }

                return null;
            }

            return result.Job;
        }
        catch (System.Exception e)
        {
            // Unexpected exceptions are reported with the flag set to true, unlike the
            // failure-result path above, and also yield null.
            _errorLogger.Catch(e, true, new Dictionary<string, object> { { "JobId", jobId } });
            return null;
        }
    }
}
