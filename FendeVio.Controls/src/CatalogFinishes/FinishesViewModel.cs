/*
 * Backs the catalog finishes dialog. On opening it loads every finish from the finish service into
 * an observable collection of row view models, and Telerik grid events bound to its commands
 * validate, insert, rename and delete finishes. A new row is inserted and takes back the index the
 * service gave it; an edited row is updated by its old name. Deleting asks about each finish, then
 * removes each one and clears the part prices stored for its index. In select mode, Select closes
 * the dialog with the chosen finish as an entity, while Close returns null.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Windows.Controls;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;
using FendeVio.Data.Services.MSAccess;
using System.Windows;

namespace FendeVio.Controls.CatalogFinishes
{
    public class FinishesViewModel : GalaSoft.MvvmLight.ViewModelBase, IDialogAware
    {

        /// <summary>
        /// Both services stay null when the parameterless constructor is used; every load, save and
        /// delete in this class goes through them.
        /// </summary>
        private readonly IFinishService finishService;
        private readonly IPartService partService;

        private bool _IsInSelectMode = false;
        public bool IsInSelectMode
        {
            get
            {
                return _IsInSelectMode;
            }
            set
            {
                Set(ref _IsInSelectMode, value);
            }
        }

        public string Title { get; set; } = "Catalog Finishes";

        public event Action<object> RequestClose;
        private FinishViewModel _SelecteFinish = null;
        public FinishViewModel SelectedFinish
        {
            get { return _SelecteFinish; }
            set { Set("SelectedFinish", ref _SelecteFinish, value); }
        }

        /// <summary>
        /// Seeds three fixed rows without either service, so the loading, saving and deleting paths
        /// need the other constructor.
        /// </summary>
        public FinishesViewModel()
        {
            Finishes = new ObservableCollection<FinishViewModel>()
            {
                new FinishViewModel(){ Name = "Clear", Index = 0},
                new FinishViewModel(){ Name = "Mill", Index = 1},
                new FinishViewModel(){ Name = "Black", Index = -1}
            };
        }

        /// <summary>
        /// Finishes stays null until OnDialogOpening loads it, so CanUserAddRows is false until
        /// then.
        /// </summary>
        public FinishesViewModel(IFinishService finishService, IPartService partService)
        {
            this.finishService = finishService;
            this.partService = partService;
        }

        private ObservableCollection<FinishViewModel> _finishes;
        /// <summary>
        /// New rows are allowed only below 10 rows: 9 rows gives true, 10 gives false, and a null
        /// collection gives false.
        /// </summary>
        public bool CanUserAddRows
        {
            get
            {
                return Finishes != null && Finishes.Count < 10;
            }
        }
        public ObservableCollection<FinishViewModel> Finishes
        {
            get
            {
                return _finishes;
            }
            // Moves the CollectionChanged handler from the old collection to the new one, so only
            // the current collection drives CanUserAddRows and a replaced collection is no longer
            // listened to.
            set
            {
                if (_finishes != null)
                {
                    _finishes.CollectionChanged -= _finishes_CollectionChanged;
                }
                Set(() => Finishes, ref _finishes, value);
                if (_finishes != null)
                {
                    _finishes.CollectionChanged += _finishes_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Any add or remove in the bound collection re-checks the row limit the grid uses for its
        /// new-row option.
        /// </summary>
        private void _finishes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("CanUserAddRows");
        }

        /// <summary>
        /// Loads the rows before reading parameters; with null parameters, select mode keeps its
        /// previous value.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            RefreshFinishes();
            if (parameters != null)
                this.IsInSelectMode = parameters.GetValue<bool>("selectMode");
        }

        /// <summary>
        /// Replaces the whole collection, which throws away unsaved grid edits and, through the
        /// setter, moves the change handler to the new collection.
        /// </summary>
        private void RefreshFinishes()
        {
            this.Finishes = new ObservableCollection<FinishViewModel>(finishService.Find().Select((Finish f) => { return new FinishViewModel(f); }));
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        private RelayCommand<GridViewRowEditEndedEventArgs> _SaveFinishNameCommand = null;
        public RelayCommand<GridViewRowEditEndedEventArgs> SaveFinishNameCommand
        {
            get
            {
                // Created on first read and reused afterwards, so bindings always get the same
                // command instance.
                return _SaveFinishNameCommand ?? (_SaveFinishNameCommand = new RelayCommand<GridViewRowEditEndedEventArgs>(ExecuteSaveFinishNameCommand));
            }
        }

        /// <summary>
        /// A null old Name is taken to mean a newly added row, which is inserted. Any other value
        /// is the key for the update, so a rename finds the stored finish by its name before the
        /// edit. On any failure the error is shown and the rows are reloaded from the service so
        /// the grid matches what is stored.
        /// </summary>
        private void ExecuteSaveFinishNameCommand(GridViewRowEditEndedEventArgs e)
        {
            try
            {
                string OldFinishName = (string)e.OldValues["Name"];
                FinishViewModel vm = (FinishViewModel)e.NewData;
                if(vm == null)
                {
                    return;
                }
                if(OldFinishName == null)
                {
                    Finish finish = vm.ToModel();
                    finishService.Insert(finish);
                    // ToModel built a separate entity, so the index found on it after the insert
                    // has to be copied back onto the row.
                    vm.Index = finish.Index;
                    // Re-checks the row limit now that the insert has completed.
                    RaisePropertyChanged("CanUserAddRows");
                }
                else
                {
                    finishService.UpdateByName(OldFinishName, vm.ToModel());

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error saving finish");
                RefreshFinishes();
            }
            
        }

        private RelayCommand<GridViewRowValidatingEventArgs> _validateRowCommand = null;
        public RelayCommand<GridViewRowValidatingEventArgs> ValidateRowCommand
        {
            get
            {
                // Refuses an insert once Finishes holds more than 10 items (11 or more). Otherwise
                // it requires a name that is not blank after trimming; a null name counts as
                // blank. Setting IsValid to false keeps the grid in edit mode and shows the
                // message.
                return _validateRowCommand ?? (_validateRowCommand = new RelayCommand<GridViewRowValidatingEventArgs>((GridViewRowValidatingEventArgs e) =>
                {
                    if (Finishes.Count > 10 && e.EditOperationType == Telerik.Windows.Controls.GridView.GridViewEditOperationType.Insert)
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            ErrorMessage = "Cannot add finish. Catalogs are currently limited to 10 finishes."
                        });
                    }
                    else if (string.IsNullOrEmpty(((FinishViewModel)e.Row.Item).Name?.Trim() ?? ""))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult
                        {
                            ErrorMessage = "Finish name is required."
                        });
                    }
                    
                }
            ));
            }
        }

        private RelayCommand<GridViewDeletingEventArgs> _DeleteFinishCommand = null;
        public RelayCommand<GridViewDeletingEventArgs> DeleteFinishCommand
        {
            get
            {
                return _DeleteFinishCommand ?? (_DeleteFinishCommand = new RelayCommand<GridViewDeletingEventArgs>(ExecuteDeleteFinishComand));
            }
        }

        /// <summary>
        /// Deletes need a yes for each selected finish; any "No" cancels the grid removal before
        /// any finish is deleted.
        /// </summary>
        private void ExecuteDeleteFinishComand(GridViewDeletingEventArgs e)
        {
            if(Finishes == null)
            {
                return;
            }

            // Selecting every row, or more, is refused so at least one finish remains. For
            // example, 3 rows with all 3 selected cancels the delete before any prompt.
            if(e.Items.Cast<object>().Count() >= Finishes.Count)
            {
                e.Cancel = true;
                MessageBox.Show("At least 1 finish is required. Finish could not be deleted.");
                return;
            }

            try
            {
                foreach (FinishViewModel vm in e.Items)
                {
                    if (MessageBox.Show("This cannot be undone except with a backup. Delete '" + vm.Name + "' price data for all parts in the catalog list?", "Delete Finish '" + vm.Name + "'?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                // Reached only after every prompt was answered Yes. Each finish is removed by
                // name, and its part prices are cleared only when its index is 0 or more.
                foreach (FinishViewModel vm in e.Items)
                {
                    finishService.Delete(vm.Name);
                    if(vm.Index >= 0)
                    {
                        partService.ClearAllPricesForFinish(vm.Index);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancelling keeps the rows in the grid, but any finishes already deleted earlier
                // in the loop stay deleted in the store.
                MessageBox.Show("Error: " + ex.Message, "Error saving finish");
                e.Cancel = true;
            }            
        }

        private RelayCommand _closeCommand = null;
        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(ExecuteCloseCommand));
            }
        }

        private void ExecuteCloseCommand()
        {
            // Closing with null tells the caller that no finish was chosen.
            RequestClose?.Invoke(null);
        }

        private RelayCommand _SelectCommand = null;
        public RelayCommand SelectCommand
        {
            get
            {
                return _SelectCommand ?? (_SelectCommand = new RelayCommand(ExecuteSelectCommand));
            }
        }

        /// <summary>
        /// Does nothing without a selection, so the dialog stays open; otherwise the dialog result
        /// is a new Finish entity built from the selected row.
        /// </summary>
        private void ExecuteSelectCommand()
        {
            if(SelectedFinish == null)
            {
                return;
            }
            RequestClose?.Invoke(SelectedFinish.ToModel());
        }
    }
}
