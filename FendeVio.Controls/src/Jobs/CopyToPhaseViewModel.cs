/*
 * Backs a dialog that creates a new job from chosen elevations of an existing job. On opening, it
 * reads the job id from the dialog parameters and loads the full job using the current user's
 * defaults, drawing settings and catalog path. It then proposes a name and wraps each elevation in
 * an unchecked checkbox item. The copy command checks the selection and name, then calls the copy
 * service and closes the dialog with the new job id; cancel closes with null. Load and copy
 * failures are shown through the message dialog, not thrown.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Data;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Jobs
{
    public class CopyToPhaseViewModel : ViewModelBase, IDialogAware
    {
        private readonly IAppService appService;
        private readonly IMessageDialog messageDialog;
        private readonly IJobLoaderService jobLoaderService;
        private readonly IJobCopyService jobCopyService;
        private readonly IUserDefaultsService userDefaultsService;
        private readonly IDrawingSettingsService drawingSettingsService;

        /// <summary>
        /// Set in OnDialogOpening and reused by the copy command; stays null if loading failed.
        /// </summary>
        private JobModel jobModel;
        /// <summary>
        /// Assigned from the dialog parameters before LoadJob runs, because LoadJob reads it from
        /// this field.
        /// </summary>
        private int jobId;

        public string Title { get; set; } = "Create Job from Selected Elevations";

        public CopyToPhaseViewModel(IAppService appService, IMessageDialog messageDialog, IJobLoaderService jobLoaderService,
            IJobCopyService jobCopyService, IUserDefaultsService userDefaultsService, IDrawingSettingsService drawingSettingsService)
        {
            this.appService = appService;
            this.messageDialog = messageDialog;
            this.jobLoaderService = jobLoaderService;
            this.jobCopyService = jobCopyService;
            this.userDefaultsService = userDefaultsService;
            this.drawingSettingsService = drawingSettingsService;
        }

        private string _JobName;
        public string JobName
        {
            get => _JobName;
            set => Set(ref _JobName, value);
        }

        /// <summary>
        /// The copy command reads its elevation ids from this collection; it starts empty, so
        /// copying is refused until items are added to it.
        /// </summary>
        private ObservableCollection<ElevationCheckboxItem> _SelectedElevations = new ObservableCollection<ElevationCheckboxItem>();
        public ObservableCollection<ElevationCheckboxItem> SelectedElevations
        {
            get => _SelectedElevations;
            set => Set(ref _SelectedElevations, value);
        }

        /// <summary>
        /// One item per elevation of the loaded job, each created unchecked; this class does not
        /// read the IsChecked values.
        /// </summary>
        private List<ElevationCheckboxItem> _Elevations;
        public List<ElevationCheckboxItem> Elevations
        {
            get => _Elevations;
            set => Set(ref _Elevations, value);
        }

        public event Action<object> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            try
            {
                jobId = parameters.GetValue<int>("jobId");

                jobModel = LoadJob();

                // For a job named "Lobby" this proposes "Phase of Lobby"; the user can edit it
                // before copying.
                JobName = $"Phase of {jobModel.Name}";

                Elevations = jobModel.Elevations.Select(e => new ElevationCheckboxItem
                {
                    Elevation = e,
                    IsChecked = false,
                }).ToList();
            }
            catch (Exception ex)
            {
                // Errors are shown rather than rethrown, so the dialog stays open with whatever
                // was set before the failure.
                messageDialog.ShowError("Issue Loading Job for Copy To Phase", ex);
            }
        }

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                // Created once on first access; the false argument is MvvmLight's keepTargetAlive
                // flag.
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(
                    () => ExecuteCancelCommand(), false));
            }
        }
        private void ExecuteCancelCommand()
        {
            // Closes with a null result, unlike the copy path, which closes with the new job id.
            RequestClose?.Invoke(null);
        }


        private RelayCommand _copyCommand;
        public RelayCommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new RelayCommand(
                    () => ExecuteCopyCommand(), false));
            }
        }
        private void ExecuteCopyCommand()
        {
            try
            {
                // Selection is checked before the name, so with neither set only the elevations
                // message appears.
                if (SelectedElevations.Count == 0)
                {
                    messageDialog.Show("Elevations required", "You must select one or more elevations for this new job phase.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(JobName))
                {
                    messageDialog.Show("Job Name Required", "You must enter a name for this new job.");
                    return;
                }

                // Only the elevation ids go to the copy service, wrapped in an IntList, together
                // with the loaded source job, the app version and the entered name.
                var newJobId = jobCopyService.Copy(jobModel, appService.AppVersion,
                    new IntList(SelectedElevations.Select(e => e.Elevation.Id)),
                    JobName);
                RequestClose?.Invoke(newJobId);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Creating Job Phase", ex);
            }
        }


        /// <summary>
        /// Looks up the current user's defaults and drawing settings, then loads the job by jobId
        /// against the current catalog's path, passing on the horizontal glass stops setting.
        /// </summary>
        private JobModel LoadJob()
        {
            var userDefaults = userDefaultsService.FindOne(appService.User.Id);
            var drawingSettings = drawingSettingsService.FindByUserId(appService.User.Id);
            return jobLoaderService.Load(jobId, userDefaults, appService.CurrentCatalog.FullPath, drawingSettings.HorizontalGlassStopsRunFullLength);
        }
    }
}
