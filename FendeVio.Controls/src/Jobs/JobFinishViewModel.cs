/*
 * Backs a dialog shown for a job finish mismatch. It lists the finishes from the finish service
 * and shows the current finish passed in as "currentFinish". When apply runs, it closes with the
 * chosen Finish.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Jobs
{
    public class JobFinishViewModel : ViewModelBase, IDialogAware
    {
        private readonly IFinishService finishService;

        public string Title { get; set; } = "Job Finish Mismatch";

        public JobFinishViewModel(IFinishService finishService)
        {
            this.finishService = finishService;
        }

        public event Action<object> RequestClose;

        private List<Finish> _Finishes;
        public List<Finish> Finishes
        {
            get => _Finishes;
            set => Set(ref _Finishes, value);
        }

        private Finish _SelectedFinish;
        public Finish SelectedFinish
        {
            get => _SelectedFinish;
            set => Set(ref _SelectedFinish, value);
        }

        private string _CurrentFinish;
        public string CurrentFinish
        {
            get => _CurrentFinish;
            set => Set(ref _CurrentFinish, value);
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            Finishes = finishService.Find();
            // Preselects the first finish returned; if Find returns an empty list, First throws.
            SelectedFinish = Finishes.First();
            // Read as a plain string for display; it is not matched against the Finishes list.
            CurrentFinish = parameters.GetValue<string>("currentFinish");
        }

        private RelayCommand _applyCommand;
        public RelayCommand ApplyCommand
        {
            get
            {
                // The dialog's result is whichever Finish is selected at that moment; this class
                // defines no separate cancel command.
                return _applyCommand ?? (_applyCommand = new RelayCommand(
                    () => RequestClose?.Invoke(SelectedFinish),false));
            }
        }
    }
}
