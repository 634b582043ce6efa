/*
 * Backs a dialog for picking elevations from the current job. On opening it copies the job's
 * elevations into Elevations and takes instructions and an optional title from the parameters.
 * SelectedElevations starts empty and is what the select command reads: with at least one item,
 * Select closes the dialog with an IntList of the chosen ids, while Cancel closes it with null.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;
using System;
using System.Windows;
using Microsoft.Xaml.Behaviors.Layout;

namespace FendeVio.Controls.Elevations
{
    public class SelectElevationsViewModel : ViewModelBase, IDialogAware
    {
        private readonly IAppService appService;

        // Properties
        public string Title { get; set; } = "Select Elevations";

        private string _Instructions;
        public string Instructions
        {
            get { return _Instructions; }
            set { Set(ref _Instructions, value, nameof(Instructions)); }
        }

        private ObservableCollection<Elevation> _SelectedElevations = new ObservableCollection<Elevation>();
        public ObservableCollection<Elevation> SelectedElevations
        {
            get { return _SelectedElevations; }
            set { Set(ref _SelectedElevations, value, nameof(SelectedElevations)); }
        }

        private List<Elevation> _Elevations;
        public List<Elevation> Elevations
        {
            get { return _Elevations; }
            set { Set(ref _Elevations, value, nameof(Elevations)); }
        }

        // Events
        public event Action<object> RequestClose;

        // Constructors
        public SelectElevationsViewModel(IAppService appService)
        {
            this.appService = appService;
        }

        // IDialogAware members
        public bool CanCloseDialog()
        {
            return true;
        }

        // Handle dialog opening
        public void OnDialogOpening(DialogParameters parameters)
        {
            // ToList takes a snapshot, so later changes to the job's collection do not appear in
            // this list.
            Elevations = appService.CurrentJob.Elevations.ToList();
            Instructions = parameters.GetValue<string>("instructions");
            var title = parameters.GetValue<string>("title");
            // A missing title keeps the default "Select Elevations".
            if (title != null) Title = title;
        }

        // Handle select command
        private RelayCommand _selectCommand;
        public RelayCommand SelectCommand
        {
            get
            {
                return _selectCommand ?? (_selectCommand = new RelayCommand(
                    () => ExecuteSelectCommand(),
                    () => true
                ));
            }
        }

        private void ExecuteSelectCommand()
        {
            // An empty selection leaves the dialog open with no message.
            if (SelectedElevations.Count == 0)
            {
                return;
            }

            // Ids are passed in the order they appear in SelectedElevations.
            RequestClose?.Invoke(new IntList(SelectedElevations.Select((Elevation e) => e.Id)));
        }

        // Handle cancel command
        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(
                    () => ExecuteCancelCommand(),
                    () => true
                ));
            }
        }

        private void ExecuteCancelCommand()
        {
            // Null is the cancel result, distinct from the IntList that Select returns.
            RequestClose(null);
        }
    }
}
