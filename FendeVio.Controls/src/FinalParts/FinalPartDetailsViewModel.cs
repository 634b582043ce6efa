/*
 * View model for the dialog that adds or edits one job line item. Opening reads the job id, hooks
 * the child AddFinalPartViewModel's error changes to the Save command and switches to add mode.
 * Save converts the child to a model, makes sure its part belongs to the job, stores the misc job
 * part, refreshes the current job's parts dictionary and closes with the new item. A failure shows
 * an error and leaves the dialog open. Part lookups prefer a job-specific part over the base
 * parts, and the part picker fills in the part number.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.FinalParts {

    public class FinalPartDetailsViewModel : ValidatableViewModel, IDialogAware {
        private readonly IFinishService finishService;
        private readonly IPartService partService;
        private readonly IJobPartService jobPartService;
        private readonly IPartTypeService partTypeService;
        private readonly IMiscJobPartService miscJobPartService;
        private readonly IFormNavigationService formNavigationService;
        private readonly IAppService appService;
        private readonly IMessageDialog messageDialog;

        private AddFinalPartViewModel _finalPartViewModel;
        public string Title { get; set; } = "Add/Edit Line Item";

        public FinalPartDetailsViewModel(IFinishService finishService, IPartService partService, IJobPartService jobPartService, IPartTypeService partTypeService, IMiscJobPartService miscJobPartService, IFormNavigationService formNavigationService, IAppService appService, IMessageDialog messageDialog) {
            this.finishService = finishService;
            this.partService = partService;
            this.jobPartService = jobPartService;
            this.partTypeService = partTypeService;
            this.miscJobPartService = miscJobPartService;
            this.formNavigationService = formNavigationService;
            this.appService = appService;
            this.messageDialog = messageDialog;

            FinalPartViewModel = new AddFinalPartViewModel(this);
        }

        public AddFinalPartViewModel FinalPartViewModel {
            get { return _finalPartViewModel; }
            set { Set(ref _finalPartViewModel, value); }
        }

        public event Action<object> RequestClose;

        public int JobId { get; set; }
        /// <summary>
        /// Reads through appService.CurrentJob, so a current job must be set before this is read.
        /// </summary>
        public String DefaultFinish => appService.CurrentJob.DefaultFinish;

        public void OnDialogOpening(DialogParameters parameters) {
            try {
                // FindPart and Save both depend on JobId coming in as the jobId parameter. If
                // anything here throws, the steps after it are skipped and the error is shown.
                JobId = parameters.GetValue<int>("jobId");
                FinalPartViewModel.ErrorsChanged += FinalPartViewModel_ErrorsChanged;
                IsInAddMode = true;
            } catch (Exception ex) {
                messageDialog.ShowError("Error Opening Final Part Details", ex);
            }
        }

        public void OnDialogOpened() {
            // No action needed on dialog opened
        }

        private void FinalPartViewModel_ErrorsChanged(object sender, DataErrorsChangedEventArgs e) {
            // Re-evaluates CanExecuteSaveCommand so Save is enabled only while the child reports
            // no validation errors.
            SaveCommand.RaiseCanExecuteChanged();
        }

        public bool CanCloseDialog() {
            return true;
        }

        internal Part FindPart(string partNumber) {
            // See if this part is custom, if not, find it in the base parts tables
            var jobPart = jobPartService.FindOne(partNumber, JobId);
            // A job part shadows a base part with the same number. The base table is queried only
            // when the job has none, and its result, possibly null, is returned as is.
            if (jobPart == null){
                var part = partService.FindOne(partNumber);

                return part;
            }

            return jobPart;
        }

        /// <summary>
        /// The cache is kept for the lifetime of this view model, so finishes added later are not
        /// seen. ToDictionary throws if two finishes share an Index.
        /// </summary>
        Dictionary<int, Finish> finishes;
        internal List<Finish> GetListOfSupportedFinishes(Part part) {
            // Not pretty, but caches a list of all finishes as a dictionary for easy look up
            if (finishes == null) {
                finishes = finishService.Find().ToDictionary(f => f.Index);
            }

            List<Finish> supportedFinishes = new List<Finish>();
            foreach (PartFinish finish in part.Finishes) {
                // Part finishes whose Index is not in the cache are skipped, and each match also
                // copies the cached name onto the part's own finish. For example, part finishes 1
                // and 7 with only 1 cached return one finish, and only finish 1 gets a name.
                finishes.TryGetValue(finish.Index, out Finish matchingGlobalFinishObject);
                if (matchingGlobalFinishObject != null) {
                    finish.FinishName = matchingGlobalFinishObject?.Name;
                    supportedFinishes.Add(matchingGlobalFinishObject);
                }
            }

            return supportedFinishes;
        }

        private bool _isInAddMode;
        public bool IsInAddMode {
            get { return _isInAddMode; }
            set { Set(() => IsInAddMode, ref _isInAddMode, value); }
        }

        private RelayCommand _saveCommand;

        public RelayCommand SaveCommand {
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(ExecuteSaveCommand, CanExecuteSaveCommand)); }
        }

        private void ExecuteSaveCommand() {
            try {
                var newItem = FinalPartViewModel.ToModel();
                // The part is attached to the job before the line item that references its PartId
                // is stored. The parts dictionary is reloaded afterwards so later lookups see it.
                jobPartService.EnsurePartIsSavedToJob(JobId, newItem.PartId);
                miscJobPartService.InsertOrReplace(newItem);

                // Update jobpart dictionary of parts
                appService.CurrentJob.Parts = jobPartService.GetJobPartsDictionary(JobId);

                // Reached only when every save step succeeded; an exception skips the close and
                // reports the error instead.
                RequestClose?.Invoke(newItem);
            } catch (Exception ex) {
                messageDialog.ShowError("Error During Save", ex);
            }
        
        }

        private bool CanExecuteSaveCommand() {
            if (FinalPartViewModel == null) return false;
            return !FinalPartViewModel.HasErrors;
        }

        private RelayCommand _closeCommand;

        public RelayCommand CloseCommand {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(ExecuteCloseCommand)); }
        }

        private void ExecuteCloseCommand() {
            try {
                // Closing with null passes no result back to the caller.
                RequestClose?.Invoke(null);
            } catch (Exception ex) {
                messageDialog.ShowError("Error while closing Final Parts Details", ex);
            }
        }

        private RelayCommand _openPartListCommand;

        public RelayCommand OpenPartListCommand => _openPartListCommand ?? (_openPartListCommand = new RelayCommand(
            () => {
                try {
                    DialogParameters parameters = new DialogParameters();
                    // Opens the parts list in selecting mode. The callback treats null as no
                    // selection, and otherwise casts the result to Part and copies its number into
                    // the child.
                    parameters.Add("inSelectingMode", true);
                    formNavigationService.ShowDialog("PartsListView", parameters, result => {
                        try{
                            if (result == null)
                                return;
                            // A result that is not a Part makes the cast throw, which the inner
                            // handler reports.
                            Part selectedPart = (Part)result;
                            FinalPartViewModel.PartNumber = selectedPart.PartNumber;
                        } catch (Exception ex) {
                            messageDialog.ShowError("Error Handling Part Search Result", ex);
                        }
                        });
                } catch (Exception ex) {
                    messageDialog.ShowError("Error Opening Part Search", ex);
                }
            }));
    }
}
