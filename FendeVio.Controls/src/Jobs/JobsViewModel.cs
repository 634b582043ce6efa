/*
 * Backs the Jobs dialog, which lists the jobs of the current catalog and runs actions on them:
 * open, create, delete, copy, export, import, phase creation, finish and framing changes, and
 * copying to another vendor catalog. OnDialogOpening loads the list from the job service and picks
 * a first selection. Each command then works through injected services or services resolved on
 * demand from the kernel, and most refresh the list and reselect a job afterwards. Results go back
 * to whoever opened the dialog through RequestClose, whose argument is a job id, null, or a
 * copy-to-catalog result. Shared application state such as the current job, catalog, connection
 * and user lives on the app service and is read and sometimes replaced here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Ninject;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Controls.CopyToCatalogService;
using FendeVio.Core.Services;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Data;
using FendeVio.Services.IO;
using FendeVio.Services.Mappers;
using FendeVio.Services.Settings;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Jobs
{
  public class JobsViewModel : ViewModelBase, IDialogAware
  {
    private readonly ILog logger;
    private readonly IJobService jobService;
    private readonly IMessageDialog messageDialog;
    private readonly IAppService appService;
    private readonly IRecentJobsStore recentJobsStore;
    private readonly IFormNavigationService navigationService;
    private readonly IFramingSystemService framingSystemService;
    private readonly IDoorFrameService doorFrameService;
    private readonly IDoorService doorService;
    private readonly IJobPartSyncService jobPartSyncService;
    private readonly IJobMapper jobMapper;
    private readonly IElevationService elevationService;
    private readonly ICopyJobToVendorService copyJobToVendorService;
    /// <summary>
    /// Container used to resolve services lazily inside commands; every Get call happens at
    /// execution time, not at construction.
    /// </summary>
    private readonly IKernel kernel;

    public string Title { get; set; } = "Jobs";

    /// <summary>
    /// Single focused row; drives the can-execute state of the commands whose
    /// RaiseCanExecuteChanged is called in the setter.
    /// </summary>
    private JobModel _SelectedJob;

    /// <summary>
    /// Multi-selection set used by delete and multi-job export, kept separately from the single
    /// SelectedJob.
    /// </summary>
    private ObservableCollection<JobModel> _SelectedJobs = new ObservableCollection<JobModel>();

    private List<JobModel> _Jobs;

    private bool _JobIsOpen;

    #region Public Constructor

    /// <summary>
    /// Leaves all service fields and the logger null; only the second constructor assigns them.
    /// </summary>
    public JobsViewModel()
    {
    }

    public JobsViewModel(
      IJobService jobService,
      IMessageDialog messageDialog,
      IAppService appService,
      IRecentJobsStore recentJobsStore,
      IFormNavigationService navigationService,
      IFramingSystemService framingSystemService,
      IDoorFrameService doorFrameService,
      IDoorService doorService,
      IJobPartSyncService jobPartSyncService,
      IJobMapper jobMapper,
      IElevationService elevationService,
      ICopyJobToVendorService copyJobToVendorService,
      IKernel kernel)
    {
      logger = LogManager.GetLogger("JobsViewModel");
      this.jobService = jobService;
      this.messageDialog = messageDialog;
      this.appService = appService;
      this.recentJobsStore = recentJobsStore;
      this.navigationService = navigationService;
      this.framingSystemService = framingSystemService;
      this.doorFrameService = doorFrameService;
      this.doorService = doorService;
      this.jobPartSyncService = jobPartSyncService;
      this.jobMapper = jobMapper;
      this.elevationService = elevationService;
      this.copyJobToVendorService = copyJobToVendorService;
      this.kernel = kernel;
    }

    #endregion

    #region Public Events
    
    /// <summary>
    /// Raised to close the dialog, carrying its result: a job id to open, null for a plain close,
    /// or a CopyToCatalogResult.
    /// </summary>
    public event Action<object> RequestClose;

    #endregion
    
    #region Public Properties

    /// <summary>
    /// Setting this raises CanExecuteChanged on five commands so buttons bound to them enable or
    /// disable as the selection changes.
    /// </summary>
    public JobModel SelectedJob
    {
      get { return _SelectedJob; }
      set
      {
        Set(ref _SelectedJob, value);
        OpenCommand.RaiseCanExecuteChanged();
        DeleteJobCommand.RaiseCanExecuteChanged();
        CopyJobCommand.RaiseCanExecuteChanged();
        ImportFromFileCommand.RaiseCanExecuteChanged();
        ExportToFileCommand.RaiseCanExecuteChanged();
      }
    }
    
    public ObservableCollection<JobModel> SelectedJobs
    {
      get { return _SelectedJobs; }
      set { Set(ref _SelectedJobs, value); }
    }

    public List<JobModel> Jobs
    {
      get { return _Jobs; }
      set { Set(ref _Jobs, value); }
    }

    public bool JobIsOpen
    {
      get { return _JobIsOpen; }
      set { Set(ref _JobIsOpen, value); }
    }
    
    #endregion

    #region Dialog Behaviors

    /// <summary>
    /// RefreshJobs must run first because the initial selection searches the freshly loaded Jobs
    /// list.
    /// </summary>
    public void OnDialogOpening(DialogParameters parameters)
    {
      RefreshJobs();
      TryToSelectAnInitialJob();

      if (appService.CurrentJob != null)
        JobIsOpen = true;
    }

    /// <summary>
    /// Priority order: the open job, then the last job recorded for the current catalog, then the
    /// first job in the list; with none of these, the selection is left as is.
    /// </summary>
    private void TryToSelectAnInitialJob()
    {
      // Either the current catalog job
      if (appService.CurrentJob != null)
      {
        SelectJob(appService.CurrentJob.Id);
        return;
      }

      // Or the user's last catalog's last used job
      var catalogPath = appService.CurrentCatalog?.FullPath;
      // CurrentCatalog may be null, in which case a null path is passed to the store.
      var recentJob = recentJobsStore.GetLastVendorJob(catalogPath);
      if (recentJob != null)
      {
        SelectJob(recentJob.JobId);
        return;
      }
      
      // Or the first job in the catalog
      if (Jobs.Count > 0)
      {
        SelectJob(Jobs.FirstOrDefault().Id);
        return;
      }
    }

    /// <summary>
    /// If no job has the given id (for example, a recent job since deleted), SelectedJob becomes
    /// null; a null Jobs list leaves the selection untouched.
    /// </summary>
    private void SelectJob(int id)
    {
      if (Jobs != null)
        SelectedJob = Jobs.FirstOrDefault(j => j.Id == id);
    }
    
    /// <summary>
    /// Replaces the whole list, so existing JobModel references held by SelectedJob no longer
    /// belong to it; callers reselect by id afterwards.
    /// </summary>
    private void RefreshJobs() { Jobs = jobService.Find().ToList(); }

    #endregion

    #region Commands

    #region Open Command

    private RelayCommand _openCommand;

    /// <summary>
    /// Closes the dialog with the selected job's id as its result; only enabled while a job is
    /// selected.
    /// </summary>
    public RelayCommand OpenCommand =>
      _openCommand ?? (_openCommand =
        new RelayCommand(
          () => { RequestClose?.Invoke(SelectedJob.Id); },
          () => SelectedJob != null));

    #endregion

    #region Close Command

    private RelayCommand _closeCommand;

    /// <summary>
    /// Closes with a null result, meaning no job was chosen.
    /// </summary>
    public RelayCommand CloseCommand =>
      _closeCommand ?? (_closeCommand =
        new RelayCommand(
          () => { RequestClose?.Invoke(null); }));

    #endregion

    #region Delete Job Command

    private RelayCommand _deleteJobCommand;

    public RelayCommand DeleteJobCommand =>
      _deleteJobCommand ?? (_deleteJobCommand =
        new RelayCommand(ExecuteDeleteJobCommand, CanExecuteDeleteJobCommand));

    /// <summary>
    /// Deletes every job in SelectedJobs after one confirmation, then reloads the list; any
    /// exception stops the loop, so jobs before the failing one stay deleted.
    /// </summary>
    private void ExecuteDeleteJobCommand()
    {
      try
      {
        if (SelectedJobs.Count == 0)
          return;

        // Pluralises the prompt, e.g. 1 gives "delete the selected 1 job?" and 3 gives "3 jobs?".
        var suffix = SelectedJobs.Count > 1 ? "s" : "";
        var message = $"Are you sure you want to delete the selected {SelectedJobs.Count} job{suffix}?";
        if (messageDialog.Show(message, "Delete jobs?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
          return;

        foreach (var job in SelectedJobs)
        {
          // Door frames, framing systems and doors tied to the job are removed before the job
          // record itself.
          doorFrameService.DeleteByJobId(job.Id);
          framingSystemService.DeleteByJobId(job.Id);
          doorService.DeleteByJobId(job.Id);
          jobService.DeleteById(job.Id);

          // Was this the opened job?  Close it
          if (appService.CurrentJob?.Id == job.Id)
            appService.CurrentJob = null;
        }

        RefreshJobs();
      }
      catch (Exception ex)
      {
        logger.Error("Error deleting 1 or more jobs.", ex);
        messageDialog.ShowError("Error deleting 1 or more jobs.", ex);
      }
    }

    /// <summary>
    /// Enablement follows SelectedJob, while the action itself works on SelectedJobs.
    /// </summary>
    private bool CanExecuteDeleteJobCommand() { return SelectedJob != null; }

    #endregion

    #region Dialog Interactions

    public bool CanCloseDialog() { return true; }

    #endregion

    #region New Job Command

    private RelayCommand _newJobCommand;

    public RelayCommand NewJobCommand =>
      _newJobCommand ?? (_newJobCommand =
        new RelayCommand(ExecuteNewJobCommand));

    /// <summary>
    /// Opens the New Job dialog; a positive id handed back closes this dialog with that id so the
    /// new job gets opened.
    /// </summary>
    private void ExecuteNewJobCommand()
    {
      try
      {
        navigationService.ShowDialog(
          "NewJobView",
          result =>
          {
            try
            {
              // Non-int or null results become 0, which is treated as "no job created" and leaves
              // this dialog open.
              var newJobId = (result as int?).GetValueOrDefault();
              if (newJobId == 0)
                return;

              RequestClose?.Invoke(newJobId);
            }
            catch (Exception ex)
            {
              messageDialog.ShowError("Error while returning from the New Job view.", ex);
            }
          });
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error opening New Job view", ex);
      }
    }

    #endregion

    #region "Sync to pricing list" command

    private RelayCommand _syncCatalogToJobPartsCommand;

    public RelayCommand SyncCatalogToJobPartsCommand => _syncCatalogToJobPartsCommand ??
      (_syncCatalogToJobPartsCommand =
        new RelayCommand(ExecuteSyncCatalogToJobPartsCommand));

    /// <summary>
    /// Acts on the app's open job, not on the selected row, and only after the user confirms that
    /// job part edits will be lost.
    /// </summary>
    private void ExecuteSyncCatalogToJobPartsCommand()
    {
      try
      {
        if (messageDialog.Show(
          "You are about to overwrite this job's parts. Changes to the parts in the job including multipliers will be lost. Do you wish to continue?",
          "Overwrite Job Parts?",
          MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          jobPartSyncService.UpdateJobPartsFromCatalog(appService.CurrentJob.Id);
          messageDialog.Show("The job was updated successfully.", "Successful sync");
        }
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error syncing parts.", ex);
      }
    }

    #endregion

    #region Change Default Finish

    private RelayCommand _changeDefaultFinishCommand;

    public RelayCommand ChangeDefaultFinishCommand => _changeDefaultFinishCommand ??
      (_changeDefaultFinishCommand = new RelayCommand(ExecuteChangeDefaultFinishCommand));

    /// <summary>
    /// Lets the user pick a finish, then applies it as the open job's default and to each of its
    /// elevations before saving.
    /// </summary>
    private void ExecuteChangeDefaultFinishCommand()
    {
      try
      {
        var finishParams = new DialogParameters();
        // Asks the finishes dialog to act as a picker and return a Finish.
        finishParams.Add("selectMode", true);

        Finish finish = null;
        navigationService.ShowDialog(
          "FinishesView",
          finishParams,
          result => { finish = result as Finish; });

        // The result is read right after ShowDialog returns, so this relies on the callback having
        // already run; a cancelled or non-Finish result leaves finish null and nothing changes.
        if (finish == null)
          return;

        var job = appService.CurrentJob;
        job.DefaultFinish = finish.Name;
        job.DefaultFinishIndex = finish.Index;

        foreach (var elev in job.Elevations)
        {
          elev.FinishColor = finish.Name;
          elev.FinishColumn = finish.Index;
          // Marks each elevation changed so later saving of the in-memory job treats it as
          // modified.
          elev.IsDirty = true;
        }

        // The job row and the stored elevations are written separately: the mapped job first, then
        // the finish columns of every elevation of that job id.
        jobService.Update(jobMapper.MapToModel(job, false));
        elevationService.UpdateFinishByJobId(job.Id, finish.Name, finish.Index);

        RefreshJobs();
        // Reselects by id because RefreshJobs created new JobModel instances.
        SelectedJob = this.Jobs.FirstOrDefault(j => j.Id == job.Id);
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error applying finish to job.", ex);
      }
    }

    #endregion

    #region Copy Job to Vendor

    private RelayCommand _CopyJobToVendorCommand;

    public RelayCommand CopyJobToVendorCommand => _CopyJobToVendorCommand ??
      (_CopyJobToVendorCommand = new RelayCommand(ExecuteCopyJobToVendorCommand,
        () => SelectedJob != null));

    /// <summary>
    /// Shows the copy-to-vendor dialog for the open job; depending on the result it may switch the
    /// whole app to the target catalog and open the copied job there.
    /// </summary>
    private void ExecuteCopyJobToVendorCommand()
    {
      try
      {
        CopyToCatalogResult result = null;

        var parameters = new DialogParameters();
        parameters.Add("jobId", appService.CurrentJob.Id);

        navigationService.ShowDialog(
          "CopyJobToVendorView",
          parameters,
          resultObj => { result = resultObj as CopyToCatalogResult; });

        // A null result means the dialog was cancelled; a result without TargetCatalog ends the
        // command without closing this dialog.
        if (result == null)
          return;

        if (result.TargetCatalog != null)
        {
          try
          {
            // Switching catalogs: the user id is captured first, the lock on the current job is
            // released, and the old connection is closed before the vendor connection is repointed
            // to the target catalog.
            if (result.StartChangeFrameAction)
            {
              var userId = appService.User.Id;

              kernel.Get<IJobLockService>().ReleaseJobLock(appService.CurrentJob.Id, appService.User.Uid);
              appService.CatalogConnection?.Close();

              kernel.Get<IConnectionManager>().SetVendorConnection(result.TargetCatalog.FullPath);
              appService.CatalogConnection = kernel.Get<IConnectionManager>().GetVendorConnection();
              appService.CurrentCatalog = result.TargetCatalog;

              // Defaults and drawing settings are read after the switch, through the new
              // connection, before loading the copied job from the target catalog.
              var userDefaults = kernel.Get<IUserDefaultsService>().FindOne(userId);
              var settings = kernel.Get<IDrawingSettingsService>().FindByUserId(userId);
              var job = kernel.Get<IJobLoaderService>().Load(
                result.TargetJobId, userDefaults, appService.CurrentCatalog.FullPath,
                settings.HorizontalGlassStopsRunFullLength);

              var model = kernel.Get<IJobMapper>().MapToViewModel(job);
              // The copied job becomes the app's open job, and the framing-system swap is started
              // on it straight away.
              appService.CurrentJob = model;
              ChangeFramesCommand.Execute(null);

              // Warns only when at least one elevation of the copied job has door frames.
              if (model.Elevations.Any(e => e.DoorFrames.Count > 0))
              {
                MessageBox.Show(
                  "'Copy to Vendor' copies entrances *without* parts. You may want to go to each entrance and use the 'Swap' or 'Edit' buttons in the 'Doors' tool tab to replace or edit them.",
                  "Reminder about Entrances");
              }
            }

            // Closes with the result both on success and, in the catch below, after an error, so
            // the caller always learns the copy happened.
            RequestClose?.Invoke(result);

          }
          catch (Exception ex)
          {
            messageDialog.ShowError("Error applying frame to new job.", ex);
            RequestClose?.Invoke(result);
            return;
          }
        }
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error copying job to vendor.", ex);
        return;
      }
    }

    #endregion

    #region Copy Job Command

    private RelayCommand _copyJobCommand;
    
    public RelayCommand CopyJobCommand
    {
      get
      {
        return _copyJobCommand ?? (_copyJobCommand = new RelayCommand(
          ExecuteCopyJobCommand));
      }
    }

    /// <summary>
    /// Loads the selected job in full, copies it, then reloads the list and selects the copy by its
    /// new id.
    /// </summary>
    private void ExecuteCopyJobCommand()
    {
      try
      {
        var userDefaults = kernel.Get<IUserDefaultsService>().FindOne(appService.User.Id);
        var settings = kernel.Get<IDrawingSettingsService>().FindByUserId(appService.User.Id);
        var model = kernel.Get<IJobLoaderService>().Load(
          SelectedJob.Id, userDefaults, appService.CurrentCatalog.FullPath,
          settings.HorizontalGlassStopsRunFullLength);

        var newJobId = kernel.Get<IJobCopyService>().Copy(model, appService.AppVersion);

        // An id of 0 or less is reported, but the list is still refreshed; the id lookup then
        // finds no job and SelectedJob becomes null.
        if (newJobId <= 0)
        {
          messageDialog.ShowError("Copy Job Failed",
            $"An unknown problem occurred while copying the job. Id returned was '{newJobId}'.");
        }

        // Reload the jobs list and try to select our newly copied job
        RefreshJobs();

        SelectedJob = Jobs.FirstOrDefault(j => j.Id == newJobId);
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Copy Job Failed", ex);
      }
    }

    #endregion

    #region Export to File Command

    private RelayCommand _exportToFileCommand;
    
    public RelayCommand ExportToFileCommand
    {
      get
      {
        return _exportToFileCommand ?? (_exportToFileCommand =
          new RelayCommand(ExecuteExportToFile,
                           () => SelectedJob != null)
        );
      }
    }

    /// <summary>
    /// Multi-selection exports each job as a file into a chosen folder; otherwise only SelectedJob
    /// is exported through the service's own single-job flow.
    /// </summary>
    private void ExecuteExportToFile()
    {
      try
      {
        if (SelectedJobs.Count > 1)
        {
          var fileService = kernel.Get<IFileService>();
          // The suggested folder is a Jobs folder beside the catalog file, e.g. a catalog at
          // Data\cat.mdb suggests Data\Jobs, and it is created if missing.
          var catalogDir = Path.GetDirectoryName(appService.CurrentCatalog.FullPath);
          var defaultSaveLocation = Path.Combine(catalogDir, "Jobs");
          fileService.EnsureDirectoryExists(defaultSaveLocation);

          var openFileDialoService = kernel.Get<IOpenFileDialogService>();
          var saveDirectory = openFileDialoService.ShowOpenDirectoryDialog(
            "Save Location", defaultSaveLocation);
          
          // Null means the folder picker was cancelled, and nothing is exported.
          if (saveDirectory == null)
            return;

          // Defaults and settings are read once and reused for every job in the loop.
          var userDefaults = kernel.Get<IUserDefaultsService>().FindOne(appService.User.Id);
          var settings = kernel.Get<IDrawingSettingsService>().FindByUserId(appService.User.Id);
          foreach (JobModel job in SelectedJobs)
          {
            var model = kernel.Get<IJobLoaderService>().Load(
              job.Id, userDefaults, appService.CurrentCatalog.FullPath,
              settings.HorizontalGlassStopsRunFullLength);
            kernel.Get<IJobExportService>().ExportJobToDirectory(
              model, appService.AppVersion, saveDirectory);
          }

          fileService.OpenFileLocation(saveDirectory);
        }
        else
        {
          var userDefaults = kernel.Get<IUserDefaultsService>().FindOne(appService.User.Id);
          var settings = kernel.Get<IDrawingSettingsService>().FindByUserId(appService.User.Id);
          var model = kernel.Get<IJobLoaderService>().Load(
            SelectedJob.Id, userDefaults, appService.CurrentCatalog.FullPath,
            settings.HorizontalGlassStopsRunFullLength);

          kernel.Get<IJobExportService>().ExportJob(model, appService.AppVersion);
        }
      }
      catch (JobExportException jeex)
      {
        // Export problems raised as JobExportException show their own message as a plain notice;
        // anything else is shown as an unexpected error.
        messageDialog.Show("Issue exporting job", jeex.Message);
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Unexpected error exporting job", ex);
      }
    }

    #endregion

    #region Import from File Command

    private RelayCommand _importFromFileCommand;
    
    public RelayCommand ImportFromFileCommand
    {
      get
      {
        return _importFromFileCommand ?? (_importFromFileCommand =
          new RelayCommand(ExecuteImportFromFileCommand,
                           () => true)
        );
      }
    }

    /// <summary>
    /// Accepts either a single exported job file or a legacy backup database, chosen by file
    /// extension.
    /// </summary>
    private void ExecuteImportFromFileCommand()
    {
      try
      {
        var filePath = kernel.Get<IFileService>().OpenFileDialog(
          "FendeVio Job (.wbpj)|*.wbpj|Backup DB (.mdb)|*.mdb");
        
        if (filePath == null)
          return;

        var extension = Path.GetExtension(filePath);
        // The comparison is exact, so an extension in another letter case, such as .WBPJ, reaches
        // the final branch.
        if (extension == ".wbpj")
        {
          kernel.Get<IJobImportService>().ImportJob(filePath, appService.AppVersion);
          RefreshJobs();
          // Selects the first job of the refreshed list.
          SelectedJob = Jobs.FirstOrDefault();
        }
        else if (extension == ".mdb")
        {
          var parameters = new DialogParameters();
          parameters.Add("backupPath", filePath);
          // The restore dialog's result is ignored; the list is reloaded afterwards either way.
          navigationService.ShowDialog("RestoreBackupView", parameters, result => { });
          RefreshJobs();
        }
        else
        {
          messageDialog.Show("Not a valid job file",
            "You must select a valid job with extension .wbpj or a legacy backup database with extension .mdb");
        }
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error importing job", ex);
      }
    }

    #endregion
    
    #region Update Job Command

    private RelayCommand<GridViewRowEditEndedEventArgs> _updateJobCommand;
    
    public RelayCommand<GridViewRowEditEndedEventArgs> UpdateJobCommand
    {
      get
      {
        return _updateJobCommand ?? (
          _updateJobCommand = new RelayCommand<GridViewRowEditEndedEventArgs>(
            ExecuteUpdateJobCommand));
      }
    }

    /// <summary>
    /// Saves inline grid edits of a job row; cancelled edits are ignored.
    /// </summary>
    private void ExecuteUpdateJobCommand(GridViewRowEditEndedEventArgs e)
    {
      try
      {
        if (e.EditAction == GridViewEditAction.Cancel)
          return;

        var job = (JobModel)e.NewData;
        jobService.UpdateEditableJobSummaryFields(job);

        // Copies the edited name and bid date onto the open job so the app's in-memory copy
        // matches what was saved.
        if (appService.CurrentJob?.Id == job.Id)
        {
          appService.CurrentJob.Name = job.Name;
          appService.CurrentJob.BidDate = job.BidDate;
        }
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error saving catalog item", ex);
        return;
      }
    }
    
    #endregion

    #region Validate Job Command

    private RelayCommand<GridViewRowValidatingEventArgs> _validateJobCommand;
    
    public RelayCommand<GridViewRowValidatingEventArgs> ValidateJobCommand
    {
      get
      {
        return _validateJobCommand ?? (_validateJobCommand =
          new RelayCommand<GridViewRowValidatingEventArgs>(ExecuteValidateJobCommand)
        );
      }
    }

    /// <summary>
    /// Only rows being inserted are checked; edits to existing rows pass without these rules.
    /// </summary>
    private void ExecuteValidateJobCommand(GridViewRowValidatingEventArgs e)
    {
      try
      {
        if (e.EditOperationType == GridViewEditOperationType.Insert)
        {
          var job = (JobModel)e.Row.Item;
          // The checks are independent, so one row can collect several errors, e.g. an empty name
          // and an empty estimator give two results.
          if (string.IsNullOrWhiteSpace(job.Name))
          {
            e.IsValid = false;
            e.ValidationResults.Add(new GridViewCellValidationResult
            {
              PropertyName = "Name", ErrorMessage = "Name is required."
            });
          }
          // Reference inequality skips the row itself; names are compared exactly, so "Job A" and
          // "job a" are not duplicates.
          if (this.Jobs.Any(j => j != job && j.Name == job.Name))
          {
            e.IsValid = false;
            e.ValidationResults.Add(new GridViewCellValidationResult
            {
              PropertyName = "Name", ErrorMessage = "Another job with this name already exists."
            });
          }
          if (string.IsNullOrWhiteSpace(job.Estimator))
          {
            e.IsValid = false;
            e.ValidationResults.Add(new GridViewCellValidationResult
            {
              PropertyName = "Estimator", ErrorMessage = "Estimator is required."
            });
          }
        }
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error validating catalog row", ex);
        // Any failure during validation rejects the row rather than letting it through unchecked.
        e.IsValid = false;
        return;
      }
    }

    #endregion

    #region Cell Double-Clicked Command

    private RelayCommand<JobModel> _jobDoubleClickedCommand;
    
    public RelayCommand<JobModel> JobDoubleClickedCommand
    {
      get
      {
        return _jobDoubleClickedCommand ?? (_jobDoubleClickedCommand =
          new RelayCommand<JobModel>(ExecuteJobDoubleClickedCommand)
        );
      }
    }

    /// <summary>
    /// Opens the job only when the double-clicked row is the current selection, avoiding opening a
    /// row that was not selected.
    /// </summary>
    private void ExecuteJobDoubleClickedCommand(JobModel job)
    {
      if (SelectedJob != null && SelectedJob == job)
        OpenCommand.Execute(null);
    }

    #endregion

    #region Make Phase From Job Command

    private RelayCommand _copyJobToPhaseCommand;

    public RelayCommand CopyJobToPhaseCommand => _copyJobToPhaseCommand ??
      (_copyJobToPhaseCommand = new RelayCommand(ExecuteCopyJobToPhaseCommand));

    /// <summary>
    /// The phase dialog returns the new phase job's id as an int; anything else is treated as
    /// cancelled.
    /// </summary>
    private void ExecuteCopyJobToPhaseCommand()
    {
      try
      {
        if (SelectedJob == null)
          return;

        int? result = null;
        var parameters = new DialogParameters();
        parameters.Add("jobId", SelectedJob.Id);

        navigationService.ShowDialog(
          "CopyToPhaseView",
          parameters,
          dialogResult => { result = dialogResult as int?; });

        if (!result.HasValue)
          return;

        RefreshJobs();

        // Reselects by the returned id in the reloaded list.
        SelectedJob = Jobs.FirstOrDefault(j => j.Id == result.Value);
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error Creating a Phase from Job", ex);
      }
    }
    #endregion

    #region Change Framing Systems Command

    private RelayCommand _changeFramesCommand;

    public RelayCommand ChangeFramesCommand => _changeFramesCommand ??
      (_changeFramesCommand = new RelayCommand(ExecuteChangeFramesCommand));

    /// <summary>
    /// Starts the framing-system swap on the app's open job; also called right after a copy to a
    /// vendor switches the open job.
    /// </summary>
    private void ExecuteChangeFramesCommand()
    {
      try
      {
        kernel.Get<IElevationFramingSystemSwapAction>().StartSwapAction();
      }
      catch (Exception ex)
      {
        messageDialog.ShowError("Error Changing Framing Systems for Current Job", ex);
      }
    }

    #endregion

    #endregion

  }
}
