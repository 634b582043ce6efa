/*
 * Dialog for entering a single multiplier. The view model closes the dialog through RequestClose,
 * passing the multiplier when Save accepts it and null on Cancel, so the caller can tell a cancel
 * from a new value. Opening parameters are ignored, and the dialog may always close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.FinalParts {

    /// <summary>
    /// Interaction logic for ChangeMultipliersView.xaml
    /// </summary>
    public partial class ChangeMultipliersView : UserControl {

        public ChangeMultipliersView(){
            InitializeComponent();
        }
    }

    public class ChangeMultipliersViewModel : ViewModelBase, IDialogAware {

        private double _multiplier;
        private RelayCommand _saveCommand;
        private RelayCommand _cancelCommand;

        public string Title { get; set; } = "Change Multipliers";

        public double Multiplier {
            get { return _multiplier; }
            set { Set(ref _multiplier, value); }
        }

        public event Action<object> RequestClose;

        public bool CanCloseDialog() {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters) {
        }

        public RelayCommand SaveCommand {
            get {
                // The command is created on first read and cached, so bindings get the same
                // instance every time.
                return _saveCommand ?? (_saveCommand = new RelayCommand(
                                           () => {
                                               // Both bounds are exclusive: 0 and 4 are rejected
                                               // with a message and the dialog stays open, while
                                               // 0.5 or 3.99 close it with that value.
                                               if (Multiplier > 0 && Multiplier < 4) {
                                                   RequestClose?.Invoke(Multiplier);
                                               }
                                               else {
                                                   MessageBox.Show("Multiplier must be between 0 and 4");
                                               }
                                           }));
            }
        }

        public RelayCommand CancelCommand {
            get {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(
                                              () => { RequestClose?.Invoke(null); }));
            }
        }
    }
}
