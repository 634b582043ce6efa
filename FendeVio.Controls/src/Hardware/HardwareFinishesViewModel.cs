/*
 * Manages the catalogue of hardware finishes in an editable grid. OnDialogOpening reloads the list
 * from the finish service, and grid events arrive as commands. A finished row edit inserts a new
 * finish or renames an existing one. A delete asks for confirmation and removes finishes by name.
 * After a failed save, the list reloads from storage so the grid drops the unsaved edit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Controls.Hardware
{
    public class HardwareFinishesViewModel : ViewModelBase, IDialogAware
    {
        public string Title { get; set; } = "Finishes for Hardware - FendeVio";
        private readonly IHardwareFinishService hardwareFinishService;

        private ObservableCollection<HardwareFinishViewModel> _finishes;

        /// <summary>
        /// Fills a fixed sample list and leaves the finish service unset.
        /// </summary>
        public HardwareFinishesViewModel()
        {
            Finishes = new ObservableCollection<HardwareFinishViewModel>
            {
                new HardwareFinishViewModel {Name = "Clear", Index = 0},
                new HardwareFinishViewModel {Name = "Mill", Index = 1},
                new HardwareFinishViewModel {Name = "Black", Index = -1}
            };
        }

        public HardwareFinishesViewModel(IHardwareFinishService hardwareFinishService)
        {
            this.hardwareFinishService = hardwareFinishService;
        }

        public event Action<object> RequestClose;

        public ObservableCollection<HardwareFinishViewModel> Finishes
        {
            get { return _finishes; }
            set {Set(() => Finishes, ref _finishes, value);}
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            RefreshFinishes();
        }

        public void OnDialogOpened()
        {
        }

        private void RefreshFinishes()
        {
            // Replaces the whole collection, so the grid rebinds to fresh rows built from the
            // stored finishes.
            Finishes = new ObservableCollection<HardwareFinishViewModel>(hardwareFinishService.Find().Select(f => new HardwareFinishViewModel(f)));
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        private RelayCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs> _SaveFinishNameCommand;

        public RelayCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs> SaveFinishNameCommand
        {
            get { return _SaveFinishNameCommand ?? (_SaveFinishNameCommand = new RelayCommand<Telerik.Windows.Controls.GridViewRowEditEndedEventArgs>(ExecuteSaveFinishNameCommand)); }
        }

        private void ExecuteSaveFinishNameCommand(Telerik.Windows.Controls.GridViewRowEditEndedEventArgs e)
        {
            try
            {
                // The old Name value tells a new row from an edited one: null means the row was
                // just added.
                string oldValue = (string)e.OldValues["Name"];
                var finish = (HardwareFinishViewModel)e.NewData;

                // An edit that leaves the name unchanged saves nothing and keeps the dialog open.
                if (oldValue == finish.Name)
                {
                    return;
                }

                if (oldValue == null)
                {
                    var newFinish = new Finish()
                    {
                        Name = finish.Name
                    };
                    hardwareFinishService.Insert(newFinish);
                    // Index is read back from the entity after Insert, so the grid row carries
                    // whatever Index the entity holds then.
                    finish.Index = newFinish.Index;
                }
                else
                {
                    // Existing finishes are renamed by their old name, so the lookup must use the
                    // value from before the edit.
                    hardwareFinishService.UpdateName(oldValue, finish.Name);
                }
                // Each successful insert or rename closes the dialog.
                RequestClose?.Invoke(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error saving finish");
                // Reloading discards the failed edit from the grid.
                RefreshFinishes();
            }
        }

        private RelayCommand<Telerik.Windows.Controls.GridViewDeletingEventArgs> _DeleteFinishCommand;

        public RelayCommand<Telerik.Windows.Controls.GridViewDeletingEventArgs> DeleteFinishCommand
        {
            get { return _DeleteFinishCommand ?? (_DeleteFinishCommand = new RelayCommand<Telerik.Windows.Controls.GridViewDeletingEventArgs>(ExecuteDeleteFinishComand)); }
        }

        private void ExecuteDeleteFinishComand(Telerik.Windows.Controls.GridViewDeletingEventArgs e)
        {
            if (Finishes == null)
            {
                return;
            }

            // Counts the rows shown against the rows being removed, so at least one always stays.
            if (Finishes.Count <= e.Items.Count())
            {
                // For example, with 3 rows shown, deleting 3 is refused while deleting 2 goes
                // ahead.
                e.Cancel = true;
                MessageBox.Show("At least 1 finish is required. Finish could not be deleted.");
                return;
            }
            try
            {
                // Each selected finish is confirmed on its own. Declining one cancels the grid
                // delete before any finish is deleted in storage.
                foreach (HardwareFinishViewModel finish in e.Items)
                {
                    if (MessageBox.Show("This cannot be undone except with a backup. Delete '" + finish.Name + "' price data for all parts in the hardware list?", "Delete Finish '" + finish.Name + "'?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                // Deletions run only after every selected finish was confirmed.
                foreach (HardwareFinishViewModel finish in e.Items)
                {
                    // Finishes are deleted by name; if one delete throws, the earlier ones stay
                    // deleted in storage while the grid delete is cancelled.
                    hardwareFinishService.Delete(finish.Name);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error saving finish");
                e.Cancel = true;
            }
        }

        private RelayCommand _closeCommand;

        public RelayCommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(ExecuteCloseCommand)); }
        }

        private void ExecuteCloseCommand()
        {
            RequestClose?.Invoke(null);
        }
    }
}
