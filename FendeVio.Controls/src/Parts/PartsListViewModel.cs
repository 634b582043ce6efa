/*
 * Drives the parts list dialog in two modes chosen by the jobId passed on opening: zero lists
 * catalog parts from IPartService, and any other value lists that job's parts from
 * IJobPartService. OnDialogOpening fixes the mode, then loads part types, finishes and parts. Most
 * commands open further dialogs through IFormNavigationService and update or reload Parts from the
 * callback. Inline grid edits go through CommitRow, which rebuilds a row's finish prices before
 * storing it to the catalog or the job. In selecting mode the dialog closes with the chosen part
 * as its result.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Controls.Parts
{
    public class PartsListViewModel : GalaSoft.MvvmLight.ViewModelBase, IDialogAware
    {
        #region Dependency services

        private readonly IPartService partService;
        private readonly IFinishService finishService;
        private readonly IJobPartService jobPartService;
        private readonly IPartTypeService partTypeService;
        /// <summary>
        /// Opens the dialogs the commands name by string, with optional parameters and a result
        /// callback.
        /// </summary>
        private readonly IFormNavigationService windowNavigationService;
        private readonly IJobPartSyncService jobPartSyncService;

        #endregion

        private bool _initialized = false;
        private CultureInfo catalogCulture = new CultureInfo("en-US");
        private string title = "Parts List";

        private ObservableCollection<PartTypeListItem> _partTypes;
        private ObservableCollection<PartLineItem> _parts;
        private Finishes _finishes;
        private PartLineItem _selectedPart;
        private RelayCommand bulkEditPartCommand;

        public event Action<object> RequestClose;

        /// <summary>
        /// Set from outside; BulkEditPartsCommand sends these rows, not Parts or SelectedItems, to
        /// the bulk edit dialog.
        /// </summary>
        public List<PartLineItem> FilteredItems { get; set; } = new List<PartLineItem>();

        /// <summary>
        /// The multi-selection used by DeleteSelectedItems and DeleteSelectedParts, separate from
        /// the single SelectedPart.
        /// </summary>
        public ObservableCollection<PartLineItem> SelectedItems { get; set; } = new ObservableCollection<PartLineItem>();

        public CultureInfo CatalogCulture
        {
            get { return catalogCulture; }
            set { catalogCulture = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private bool _isInCatalogMode = true;

        public PartsListViewModel()
        {
            // Design time constructor

            InSelectingMode = true;

            // Sample rows only; this constructor assigns none of the services.
            Parts = new ObservableCollection<PartLineItem>
            {
                new PartLineItem {PartNumber = "A100", Description = "Description here", PartType = "Screw", Multiplier = 0.3125f},
                new PartLineItem {PartNumber = "E1-10010", Description = "Stock Part here", PartType = "Stock", Multiplier = 1.0f},
                new PartLineItem {PartNumber = "E1-10010", Description = "Stock Part here", PartType = "Stock", Multiplier = 1.0f, IsObsolete = true},
            };
            PartTypes = new ObservableCollection<PartTypeListItem>
            {
                new PartTypeListItem { PartType = "Stock" },
                new PartTypeListItem { PartType = "Screw" },
            };
        }

        /// <summary>
        /// The lists stay empty until OnDialogOpening loads them through these services.
        /// </summary>
        public PartsListViewModel(IPartService partService, IFinishService finishService, IJobPartService jobPartService,
            IPartTypeService partTypeService, IFormNavigationService windowNavigationService,
            IJobPartSyncService jobPartSyncService)
        {
            this.partService = partService;
            this.finishService = finishService;
            this.jobPartService = jobPartService;
            this.partTypeService = partTypeService;
            this.windowNavigationService = windowNavigationService;
            this.jobPartSyncService = jobPartSyncService;
        }

        /// <summary>
        /// Private setter: only OnDialogOpening and the design-time constructor change it.
        /// </summary>
        public bool InSelectingMode { get; private set; }

        /// <summary>
        /// Read by the commands and RefreshParts; OnDialogOpening derives IsInCatalogMode from
        /// whether it is zero.
        /// </summary>
        internal int JobId { get; set; }

        public bool IsInCatalogMode
        {
            get { return _isInCatalogMode; }
            set
            {
                // Also re-queries UpdateJobPartsFromCatalogCommand's CanExecute, which depends on
                // the mode.
                Set(() => IsInCatalogMode, ref _isInCatalogMode, value);
                UpdateJobPartsFromCatalogCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<PartTypeListItem> PartTypes
        {
            get { return _partTypes; }
            set { Set(() => PartTypes, ref _partTypes, value); }
        }

        public ObservableCollection<PartLineItem> Parts
        {
            get { return _parts; }
            set { Set(() => Parts, ref _parts, value); }
        }

        public Finishes Finishes
        {
            get { return _finishes; }
            set { Set(() => Finishes, ref _finishes, value); }
        }

        public PartLineItem SelectedPart
        {
            get { return _selectedPart; }
            set
            {
                Set(() => SelectedPart, ref _selectedPart, value);
                // Each of these four commands tests SelectedPart in its CanExecute, so all are
                // re-queried; reading a property also builds any command not yet created.
                CopyPartCommand.RaiseCanExecuteChanged();
                DeletePartCommand.RaiseCanExecuteChanged();
                EditPartCommand.RaiseCanExecuteChanged();
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand BulkEditPartsCommand
        {
            get
            {
                return bulkEditPartCommand ?? (bulkEditPartCommand = new RelayCommand(() =>
                {
                    var parameters = new DialogParameters();
                    // Select is deferred, so ToModel runs when the dialog enumerates the sequence,
                    // not here.
                    parameters.Add("parts", FilteredItems.Select(p => p.ToModel()));
                    parameters.Add("jobId", JobId);
                    windowNavigationService.ShowDialog("PartsBulkEditView", parameters, didApplyBulkEdit =>
                    {
                        // Only a boxed true reloads Parts; null or any non-bool result leaves the
                        // list as it is.
                        if (didApplyBulkEdit as bool? ?? false)
                            RefreshParts();
                    });
                }));
            }
        }

        private RelayCommand _copyPartCommand;

        public RelayCommand CopyPartCommand
        {
            get
            {
                return _copyPartCommand ?? (_copyPartCommand = new RelayCommand(
                           () =>
                           {
                               var parameters = new DialogParameters();
                               parameters.Add("mode", "add");
                               // Opens the details dialog in add mode prefilled from the selected
                               // part, so the copy becomes a new part; no jobId is passed.
                               parameters.Add("initialState", SelectedPart.ToModel());
                               windowNavigationService.ShowDialog("PartDetailsView", parameters, result =>
                               {
                                   if (result != null)
                                   {
                                       // A non-null result is cast to Part; the new row is
                                       // appended and selected.
                                       var item = new PartLineItem((Part) result);
                                       Parts.Add(item);
                                       SelectedPart = item;
                                   }
                               });
                           },
                           () => SelectedPart != null));
            }
        }

        private RelayCommand _editPartCommand;

        public RelayCommand EditPartCommand
        {
            get
            {
                return _editPartCommand ?? (_editPartCommand = new RelayCommand(
                           () =>
                           {
                               try
                               {
                                   // With no selection the command does nothing; SelectCommand
                                   // calls Execute directly.
                                   if (SelectedPart == null)
                                       return;

                                   var parameters = new DialogParameters();
                                   parameters.Add("mode", "edit");

                                   // The dialog receives jobId only in job mode; in catalog mode
                                   // only the mode and part number are sent.
                                   if (!IsInCatalogMode)
                                       parameters.Add("jobId", JobId);

                                   parameters.Add("partNumber", SelectedPart.PartNumber);
                                   windowNavigationService.ShowDialog("PartDetailsView", parameters, result =>
                                   {
                                       if (result is Part editedPart)
                                       {
                                           // The old row is removed and the edited part appended
                                           // as a new row, so it moves to the end of Parts;
                                           // SelectPart then selects the first row with the edited
                                           // part number.
                                           Parts.Remove(SelectedPart);
                                           Parts.Add(new PartLineItem(editedPart));
                                           SelectPart(editedPart.PartNumber);
                                       }
                                   });
                               }
                               catch (Exception x)
                               {
                                   MessageBox.Show(x.Message);
                               }
                           },
                           () => SelectedPart != null));
            }
        }

        /// <summary>
        /// Deletes every row of SelectedItems from the catalog, then reloads Parts. In job mode it
        /// throws on the first item, before any deletion; with no selected items it only reloads.
        /// </summary>
        internal void DeleteSelectedItems()
        {
            foreach (var item in SelectedItems)
            {
                if (IsInCatalogMode)
                    partService.DeleteOne(item.PartID);
                else
                    throw new InvalidOperationException("Job parts cannot be deleted.");
            }
            // Skipped if a delete throws, so rows already deleted stay listed until the next
            // reload.
            RefreshParts();
        }

        private RelayCommand _editFinishesCommand;

        public Action<object, EventArgs> EditFinishesClicked;

        public RelayCommand EditFinishesCommand
        {
            get
            {
                return _editFinishesCommand ?? (_editFinishesCommand = new RelayCommand(() =>
                {
                    // Finishes are reloaded once ShowDialog returns, whatever happened in the
                    // dialog.
                    windowNavigationService.ShowDialog("FinishesView");
                    RefreshFinishes();
                }));
            }
        }

        private RelayCommand _editPartTypesCommand;

        public RelayCommand EditPartTypesCommand
        {
            get
            {
                return _editPartTypesCommand ?? (_editPartTypesCommand = new RelayCommand(
                           () => windowNavigationService.ShowDialog("PartTypesView", result => RefreshPartTypes())));
            }
        }

        private RelayCommand _closeCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                           () =>
                           {
                               try
                               {
                                   // Passes null as the dialog result; a handler's exception is
                                   // shown instead of propagating.
                                   RequestClose?.Invoke(null);
                               }
                               catch (Exception x)
                               {
                                   MessageBox.Show(x.Message, "Error");
                               }
                           }));
            }
        }

        private RelayCommand _selectCommand;
        public RelayCommand SelectCommand
        {
            get
            {
                return _selectCommand ?? (_selectCommand = new RelayCommand(
                           () =>
                           {
                               try
                               {
                                   // Outside selecting mode, selecting a part opens it for
                                   // editing; in selecting mode, the dialog closes with the part's
                                   // model as its result.
                                   if (!InSelectingMode)
                                       EditPartCommand.Execute(null);
                                   else
                                       RequestClose?.Invoke(SelectedPart.ToModel());
                               }
                               catch (Exception x)
                               {
                                   MessageBox.Show(x.Message, "Error");
                               }
                           },
                           () => SelectedPart != null));
            }
        }

        private RelayCommand _addPartCommand;

        public RelayCommand AddPartCommand
        {
            get
            {
                return _addPartCommand ?? (_addPartCommand = new RelayCommand(
                           () =>
                           {
                               try
                               {
                                   var parameters = new DialogParameters();
                                   // jobId is sent as it is; the CanExecute below permits adding
                                   // only in catalog mode.
                                   parameters.Add("jobId", JobId);
                                   parameters.Add("mode", "add");
                                   windowNavigationService.ShowDialog("PartDetailsView", parameters, result =>
                                   {
                                       if (result is Part addedPart)
                                       {
                                           Parts.Add(new PartLineItem(addedPart));
                                           SelectPart(addedPart.PartNumber);
                                       }
                                   });
                               }
                               catch (Exception x)
                               {
                                   MessageBox.Show(x.Message);
                               }
                           },
                           () => IsInCatalogMode));
            }
        }

        private RelayCommand _deletePartCommand;

        public RelayCommand DeletePartCommand
        {
            get
            {
                return _deletePartCommand ?? (_deletePartCommand = new RelayCommand(
                           () =>
                           {
                               try
                               {
                                   // Anything but Yes cancels; deletion acts on SelectedItems, not
                                   // only SelectedPart.
                                   if (MessageBox.Show("Delete selected part(s)?", "Confirm Delete", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                       return;
                                        DeleteSelectedItems();
                               }
                               catch (Exception x)
                               {
                                   MessageBox.Show(x.Message);
                               }
                           },
                           () => SelectedPart != null && IsInCatalogMode));
            }
        }

        private RelayCommand _updateJobPartsFromCatalogCommand;

        /// <summary>
        /// Enabled only in job mode; copies catalog data over this job's parts.
        /// </summary>
        public RelayCommand UpdateJobPartsFromCatalogCommand
        {
            get
            {
                return _updateJobPartsFromCatalogCommand ?? (_updateJobPartsFromCatalogCommand = new RelayCommand(
                           ExecuteUpdateJobPartsFromCatalogCommand,
                           () => !IsInCatalogMode));
            }
        }

        private void ExecuteUpdateJobPartsFromCatalogCommand()
        {
            try
            {
                // Only a Yes answer runs the sync; Parts is then reloaded so the grid shows the
                // job parts as the sync rewrote them.
                if (MessageBox.Show("You are about to overwrite this job's parts. Changes to the parts in the job including " +
                    "multipliers will be lost. Do you wish to continue?", "Overwrite Job Parts?", 
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // If the sync throws, the reload and success message are skipped and the error
                    // is shown.
                    jobPartSyncService.UpdateJobPartsFromCatalog(JobId);
                    RefreshParts();
                    MessageBox.Show("The job was updated successfully.");
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        private RelayCommand _updateCatalogFromJobPartsCommand;

        /// <summary>
        /// Enabled only in job mode; it copies in the reverse direction of
        /// UpdateJobPartsFromCatalogCommand.
        /// </summary>
        public RelayCommand UpdateCatalogFromJobPartsCommand
        {
            get
            {
                return _updateCatalogFromJobPartsCommand ?? (_updateCatalogFromJobPartsCommand = new RelayCommand(
                           ExecuteUpdateCatalogFromJobPartsCommand,
                           () => !IsInCatalogMode));
            }
        }

        private void ExecuteUpdateCatalogFromJobPartsCommand()
        {
            try
            {
                if (MessageBox.Show("You are about to overwrite part data in the catalog with changes made to parts in " +
                    "this job. Do you wish to continue?", "Overwrite Catalog Parts?",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Writes this job's part changes into the catalog; Parts is not reloaded after
                    // it.
                    jobPartSyncService.UpdateCatalogFromJobParts(JobId);
                    MessageBox.Show("The catalog was updated successfully.");
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            // Both values come from the caller's parameters: jobId 0 opens the catalog and keeps
            // inSelectingMode, while jobId 42 opens that job's parts with selecting mode turned
            // off.
            JobId = parameters.GetValue<int>("jobId");
            InSelectingMode = parameters.GetValue<bool>("inSelectingMode");

            // If JobId is set (not zero) then we are in the context of a job, not the parts catalog 
            if (JobId == 0)
            {
                IsInCatalogMode = true;
                InSelectingMode = InSelectingMode;
            }
            else
            {
                // A job context turns selecting mode off, whatever the caller passed.
                IsInCatalogMode = false;
                InSelectingMode = false;
            }
            
            // Loaded after the mode is fixed, because RefreshParts picks its source from
            // IsInCatalogMode and JobId.
            RefreshPartTypes();
            RefreshFinishes();
            RefreshParts();
        }

        private void RefreshPartTypes()
        {
            try
            {
                // On error the message is shown and PartTypes keeps its previous collection.
                PartTypes = new ObservableCollection<PartTypeListItem>(
                    partTypeService.FindAll().Select(s => new PartTypeListItem {PartType = s})                    
                );
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        public void RefreshFinishes()
        {
            try
            {
                // Feeds UpdateFinishPricesOfLineItem, which walks Finishes when a grid row is
                // committed.
                Finishes = finishService.Find();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }

        }

        public void RefreshParts()
        {
            try
            {
                // Catalog mode loads every part, and job mode loads only those of JobId; either
                // way the collection is replaced, and on error the old one stays.
                Parts = IsInCatalogMode
                    ? new ObservableCollection<PartLineItem>(partService.FindAll()
                        .Select(p => new PartLineItem(p)))
                    : new ObservableCollection<PartLineItem>(jobPartService.FindByJobId(JobId)
                        .Select(p => new PartLineItem(p)));
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        public void SelectPart(string partNumber)
        {
            // First row with that part number, or null when none matches, which clears the
            // selection.
            SelectedPart = Parts.FirstOrDefault(p => p.PartNumber == partNumber);
        }

        public void DeleteSelectedParts()
        {
            // The count fills the message: one item reads "Delete the 1 selected part?", and three
            // read "Delete the 3 selected parts?".
            if (MessageBox.Show(string.Format("Delete the {0} selected part{1}?", 
                SelectedItems.Count, SelectedItems.Count > 1 ? "s" : ""), "Delete Parts?", 
                MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            if (!IsInCatalogMode) 
                /* We don't delete parts when we're editing the parts in a job, only when in catalog mode - and 
                 * even then we probably don't want to ever do this in the future. */
                return;

            // Deletes through the catalog service only; Parts is not reloaded here.
            foreach (var item in SelectedItems)
                partService.DeleteOne(item.PartID);
        }

        #region Committing changes for inline editing

        /// <summary>
        /// Stores one inline-edited row. A PartID of 0 is refused, so new parts cannot be created
        /// from the grid; the row's finish list is rebuilt from its price columns before the model
        /// is taken.
        /// </summary>
        internal void CommitRow(PartLineItem editedLineItem)
        {
            if (editedLineItem.PartID == 0)
                throw new InvalidOperationException("Cannot commit a new part from the grid.");

            UpdateFinishPricesOfLineItem(editedLineItem);
            // CommitJobOrCatalogRow picks the destination from IsInCatalogMode at commit time.
            CommitJobOrCatalogRow(editedLineItem.ToModel());
        }

        private void UpdateFinishPricesOfLineItem(PartLineItem editedLineItem)
        {
            // The list is rebuilt from scratch, so prices cleared in the grid drop out instead of
            // lingering.
            editedLineItem.Finishes.Clear();

            foreach (Finish finish in Finishes)
            {
                decimal? unitPrice = null;

                // Maps a finish's Index to the row's UnitPrice0 to UnitPrice9 column; an index
                // outside 0 to 9 leaves the price null.
                switch (finish.Index)
                {
                    case 0: unitPrice = editedLineItem.UnitPrice0; break;
                    case 1: unitPrice = editedLineItem.UnitPrice1; break;
                    case 2: unitPrice = editedLineItem.UnitPrice2; break;
                    case 3: unitPrice = editedLineItem.UnitPrice3; break;
                    case 4: unitPrice = editedLineItem.UnitPrice4; break;
                    case 5: unitPrice = editedLineItem.UnitPrice5; break;
                    case 6: unitPrice = editedLineItem.UnitPrice6; break;
                    case 7: unitPrice = editedLineItem.UnitPrice7; break;
                    case 8: unitPrice = editedLineItem.UnitPrice8; break;
                    case 9: unitPrice = editedLineItem.UnitPrice9; break;
                }

                // A finish gets an entry only when its column has a price: with finishes at Index
                // 0 and 2 and only UnitPrice2 set to 4.50, the row ends with one PartFinish, Index
                // 2 at 4.50.
                if (unitPrice != null)
                    editedLineItem.Finishes.Add(new PartFinish
                    {
                        Index = finish.Index,
                        FinishName = finish.Name,
                        UnitPrice = unitPrice
                    });
            }
        }

        private void CommitJobOrCatalogRow(Part editedPart)
        {
            // Catalog mode updates the catalog part; job mode updates the part within JobId.
            if (IsInCatalogMode)
                partService.Update(editedPart);
            else
                jobPartService.Update(editedPart, JobId);
        }

        #endregion

        public bool CanCloseDialog()
        {
            return true;
        }
    }
}
