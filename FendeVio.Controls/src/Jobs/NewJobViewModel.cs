/*
 * Drives the dialog that creates a job or edits an existing job's name and default finish.
 * OnDialogOpening loads the finish list and reads a mode parameter: 'edit' maps the passed job
 * into Job and preloads Name and SelectedFinish, while any other mode only picks the first finish.
 * CreateCommand validates the inputs, builds a new JobModel seeded from the user's defaults and
 * the current catalog, inserts it and closes with its Id. UpdateJobCommand validates, saves what
 * changed and, when the finish changes, pushes it to every elevation in the store and in the
 * cached current job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Mappers;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Jobs
{
    public class NewJobViewModel : ViewModelBase, IDialogAware
    {
        private readonly IFinishService finishService;
        private readonly IJobService jobService;
        private readonly IMessageDialog messageDialog;
        private readonly IAppService appService;
        private readonly IUserDefaultsService userDefaultsService;
        private readonly IJobMapper jobMapper;
        private readonly IElevationService elevationService;

        public NewJobViewModel(IFinishService finishService, IJobService jobService, IMessageDialog messageDialog,
                                      IAppService appService, IUserDefaultsService userDefaultsService, IJobMapper jobMapper, IElevationService elevationService)
        {
            this.finishService = finishService;
            this.jobService = jobService;
            this.messageDialog = messageDialog;
            this.appService = appService;
            this.userDefaultsService = userDefaultsService;
            this.jobMapper = jobMapper;
            this.elevationService = elevationService;
        }

        #region View Properties
        private string _Title = "New Job";
        public string Title { get { return _Title; } set { Set(ref _Title, value); } }
        public event Action<object> RequestClose;
        /// <summary>
        /// Set only in edit mode; the update command reads its Id, Name and DefaultFinish to decide
        /// what changed.
        /// </summary>
        public JobModel Job { get; set; }
        private string _Name;
        public string Name { get { return _Name; } set { Set(ref _Name, value); } }
        private Finish _SelectedFinish;
        public Finish SelectedFinish { get { return _SelectedFinish; } set { Set(ref _SelectedFinish, value); } }
        private string _NameValidationMessage;
        public string NameValidationMessage { get { return _NameValidationMessage; } set { Set(ref _NameValidationMessage, value); } }
        private string _FinishErrorMessage;
        public string FinishValidationMessage { get { return _FinishErrorMessage; } set { Set(ref _FinishErrorMessage, value); } }
        private List<Finish> _Finishes;
        public List<Finish> Finishes { get { return _Finishes; } set { Set(ref _Finishes, value); } }
        private string _Mode;
        public string Mode { get { return _Mode; } set { Set(ref _Mode, value); } }
        #endregion

        #region IDialogAware
        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// A missing mode defaults to 'create'. In edit mode the job parameter reaches the mapper
        /// even when null, but Name and SelectedFinish are filled only when it is present, and the
        /// finish is matched by exact name and stays null if none matches. Other modes preselect
        /// the first finish, or none when the list is empty. Any failure shows an error and asks
        /// the host to close.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            try
            {
                Finishes = finishService.Find();
                Mode = parameters.GetValue<string>("mode") ?? "create";
                var job = parameters.GetValue<Job>("job");

                if (Mode == "edit")
                {
                    Job = jobMapper.MapToModel(job);

                    if (job != null)
                    {
                        Name = job.Name;
                        SelectedFinish = Finishes.FirstOrDefault(f => f.Name == job.DefaultFinish);
                    }
                }
                else
                {
                    // Set default Finish...
                    SelectedFinish = Finishes.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                messageDialog.ShowError("Error loading New Job view", e);
                RequestClose?.Invoke(null);
            }
        }

        #endregion

        #region UpdateJobCommand

        private RelayCommand _updateJobCommand;
        public RelayCommand UpdateJobCommand
        {
            get
            {
                return _updateJobCommand ?? (_updateJobCommand = new RelayCommand(ExecuteUpdateJobCommand));
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: the trimmed name must be non-empty,
        /// no other job may hold it (a match with the same Id is this job, so keeping the name
        /// passes), then a finish must be chosen. Each message is cleared only once its own check
        /// passes.
        /// </summary>
        private void ExecuteUpdateJobCommand()
        {
            try
            {
                // Trimming makes '  Shop A ' compare and save as 'Shop A'.
                var name = Name?.Trim();

                if (string.IsNullOrEmpty(name))
                {
                    NameValidationMessage = "Name is required.";
                    return;
                }

                var existingJob = jobService.FindByName(name);

                if (existingJob != null && existingJob.Id != Job.Id)
                {
                    NameValidationMessage = "A job with this name already exists";
                    return;
                }

                NameValidationMessage = null;

                if (SelectedFinish == null)
                {
                    FinishValidationMessage = "Finish is required.";
                    return;
                }

                FinishValidationMessage = null;

                // Both flags are computed against Job before anything is assigned, and declining
                // the finish prompt returns before Job is touched, so nothing is saved.
                var updateName = Job.Name != name;
                var updateFinish = Job.DefaultFinish != SelectedFinish.Name;
                var currentJob = appService.CurrentJob;

                if (updateFinish && (MessageBoxResult.No == messageDialog.Show($"Change all elevations in this job to the finish '{SelectedFinish.Name}'?", "Change Job Finish?", MessageBoxButton.YesNo)))
                {
                    return;
                }

                // Assigned even when unchanged, since it then equals the value already held.
                Job.DefaultFinish = SelectedFinish.Name;

                if (updateName)
                {
                    Job.Name = name;
                }

                // The job row is written only when the name or finish differs; with neither
                // changed, the command leaves the store alone.
                if (updateName || updateFinish)
                {
                    jobService.Update(Job);
                }

                if (updateFinish)
                {
                    // The finish's Index is stored with its name on each elevation, and the cached
                    // job is then updated so the open job matches the store without a reload.
                    elevationService.UpdateFinishByJobId(Job.Id, SelectedFinish.Name, SelectedFinish.Index);
                    UpdateFinishesInCachedJob();
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error updating job.", ex);
            }
        }

        /// <summary>
        /// Copies the new finish to appService.CurrentJob and each of its elevations, setting
        /// FinishColor to the name and FinishColumn to the Index, and marks each elevation IsDirty.
        /// </summary>
        private void UpdateFinishesInCachedJob()
        {
            appService.CurrentJob.DefaultFinish = Job.DefaultFinish;

            foreach (var e in appService.CurrentJob.Elevations)
            {
                e.FinishColor = SelectedFinish.Name;
                e.FinishColumn = SelectedFinish.Index;
                e.IsDirty = true;
            }
        }

        #endregion

        #region CreateCommand

        private RelayCommand _createCommand;
        public RelayCommand CreateCommand
        {
            get
            {
                return _createCommand ?? (_createCommand = new RelayCommand(ExecuteCreateCommand));
            }
        }

        /// <summary>
        /// A missing app service, user or current catalog throws, which the catch turns into an
        /// error message without closing. Unlike the update path, any existing job with the same
        /// name blocks creation.
        /// </summary>
        private void ExecuteCreateCommand()
        {
            try
            {
                if (appService == null)
                {
                    throw new Exception("AppService is not set.");
                }

                if (appService.User == null)
                {
                    throw new Exception("AppService.User is not properly set while creating a job.");
                }

                if (appService.CurrentCatalog == null)
                {
                    throw new Exception("AppService.CurrentCatalog is not properly set while creating a job.");
                }

                var name = Name?.Trim();

                if (string.IsNullOrEmpty(name))
                {
                    NameValidationMessage = "Name is required.";
                    return;
                }

                var existingJob = jobService.FindByName(name);

                if (existingJob != null)
                {
                    NameValidationMessage = "A job with this name already exists";
                    return;
                }

                NameValidationMessage = null;

                if (SelectedFinish == null)
                {
                    FinishValidationMessage = "Finish is required.";
                    return;
                }

                FinishValidationMessage = null;

                // Estimator comes from appService.User's FullName and DefaultFinish from the
                // selected finish's name.
                var newJob = new JobModel
                {
                    Name = name,
                    Estimator = appService.User.FullName,
                    DefaultFinish = SelectedFinish.Name
                };

                // Defaults are looked up by the user's Id; without them the job cannot be seeded,
                // so creation stops with an error before anything is inserted.
                var userDefaults = userDefaultsService.FindOne(appService.User.Id);

                if (userDefaults == null)
                {
                    throw new Exception("Unable to find markup defaults for this user.");
                }

                // The markup defaults, and Settings from the user defaults.
                ApplyDefaultsToJobModel(newJob, userDefaults);

                newJob.VendorPath = appService.CurrentCatalog.FullPath;

                jobService.Insert(newJob);

                // The dialog result is the Id read from newJob after Insert; CancelCommand closes
                // with null instead.
                RequestClose?.Invoke(newJob.Id);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error creating job", ex);
            }
        }

        /// <summary>
        /// Copies the markup rates first, then replaces Settings with a new JobSettings holding
        /// only ProratePackagePrices from the defaults.
        /// </summary>
        private void ApplyDefaultsToJobModel(JobModel job, UserDefaults userDefaults)
        {
            ApplyMarkupDefaultsToJobModel(job, userDefaults);
            job.Settings = new JobSettings();
            job.Settings.ProratePackagePrices = userDefaults.ProratePackagePrices;
        }

        /// <summary>
        /// Field names differ between the two types: the Metal markup and tax rates fill Stock
        /// fields, OtherCosts rates fill Other fields, and the company exclusions and notes become
        /// the job's Exclusions and Notes.
        /// </summary>
        private void ApplyMarkupDefaultsToJobModel(JobModel job, UserDefaults userDefaults)
        {
            job.StockMarkupRate = userDefaults.MetalMarkupRate;
            job.StockTaxRate = userDefaults.MetalTaxRate;
            job.MetalSurchargeRate = userDefaults.MetalSurchargeRate;
            job.LaborTaxRate = userDefaults.LaborTaxRate;
            job.LaborMarkupRate = userDefaults.LaborMarkupRate;
            job.GlassMarkupRate = userDefaults.GlassMarkupRate;
            job.GlassTaxRate = userDefaults.GlassTaxRate;
            job.GlassSurchargeRate = userDefaults.GlassSurchargeRate;
            job.OtherMarkupRate = userDefaults.OtherCostsMarkupRate;
            job.OtherTaxRate = userDefaults.OtherCostsTaxRate;
            job.SurchargeTaxRate = userDefaults.SurchargeTaxRate;
            job.Exclusions = userDefaults.CompanyExclusions;
            job.Notes = userDefaults.CompanyNotes;
        }

        #endregion

        #region CancelCommand

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand));
            }
        }

        /// <summary>
        /// Closes with a null result without saving anything.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            RequestClose?.Invoke(null);
        }

        #endregion
    }
}
