using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Controls.Parts;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Controls.Hardware
{
    /// <summary>
    /// Provides properties and commands for use by the <see cref="HardwareListView"/> UI.
    /// </summary>
    public class HardwareListViewModel : ViewModelBase, IDialogAware
    {
        readonly IHardwarePartService partService;
        readonly IHardwareSupplierService hardwareSupplierService;
        readonly IHardwareFinishService finishService;
        readonly IPartTypeService partTypeService;
        readonly IFormNavigationService formNavigationService;
        bool _initialized;
        bool _InSelectMode;
        List<PartTypeListItem> _partTypes;
        List<Contact> _Suppliers;
        ObservableCollection<HardwarePartListItem> _hardwareParts;
        HardwarePartListItem _selectedPart;
        Finishes _finishes;
        Finish _selectedFinish;

        /// <summary>
        /// Contains the set of hardware parts that the user has selected for inclusion in a proposal.
        /// </summary>
        public ObservableCollection<HardwarePartListItem> SelectedParts { get; } = new ObservableCollection<HardwarePartListItem>();

        /// <summary>
        /// Gets a filtered subset of the <see cref="HardwareParts"/> collection.
        /// </summary>
        public ObservableCollection<HardwarePartListItem> FilteredParts { get; } = new ObservableCollection<HardwarePartListItem>();

        /// <summary>
        /// Gets or sets the title for the view.
        /// </summary>
        public string Title { get; set; } = "Hardware List";

        #region Constructors

        /// <summary>
        /// Constructs a <see cref="HardwareListViewModel"/> instance.
        /// </summary>
        public HardwareListViewModel()
        {
            PartTypes = new List<PartTypeListItem>
            {
                new PartTypeListItem {PartType = "Stock"},
                new PartTypeListItem {PartType = "Screw"}
            };

            Finishes = new Finishes();
            Finishes.Finish0 = "Black";
            // Finishes[0] is taken as the initial selection, so the set must be indexable by
            // position.
            SelectedFinish = Finishes[0];
        }

        /// <summary>
        /// Constructs a <see cref="HardwareListViewModel"/> instance.
        /// </summary>
        public HardwareListViewModel(IHardwarePartService partService,
            IHardwareSupplierService hardwareSupplierService,
            IHardwareFinishService finishService,
            IPartTypeService partTypeService,
            IFormNavigationService formNavigationService)
        {
            this.partService = partService;
            this.hardwareSupplierService = hardwareSupplierService;
            this.finishService = finishService;
            this.partTypeService = partTypeService;
            this.formNavigationService = formNavigationService;
        }
        #endregion

        /// <summary>
        /// Gets a boolean value indicating whether the view is in select mode.
        /// </summary>
        public bool InSelectMode
        {
            // Set once from the dialog's "mode" parameter in OnDialogOpening; only in select mode
            // does SelectCommand close with a result.
            get { return _InSelectMode; }
            set { Set(() => InSelectMode, ref _InSelectMode, value); }
        }

        /// <summary>
        /// Gets or sets the list of hardware part types.
        /// </summary>
        public List<PartTypeListItem> PartTypes
        {
            get { return _partTypes; }
            set { Set(() => PartTypes, ref _partTypes, value); }
        }

        /// <summary>
        /// Gets or sets the list of hardware suppliers.
        /// </summary>
        public List<Contact> Suppliers
        {
            get { return _Suppliers; }
            set { Set(() => Suppliers, ref _Suppliers, value); }
        }

        /// <summary>
        /// Gets or sets the list of hardware parts.
        /// </summary>
		public ObservableCollection<HardwarePartListItem> HardwareParts
        {
            get { return _hardwareParts; }
            set { Set(() => HardwareParts, ref _hardwareParts, value); }
        }

        /// <summary>
        /// Gets or sets the selected hardware part.
        /// </summary>
        public HardwarePartListItem SelectedPart
        {
            get { return _selectedPart; }
            set
            {
                Set(() => SelectedPart, ref _selectedPart, value);

                // Re-evaluates command availability because edit, delete and copy are enabled only
                // while a part is selected.
                EditHardwarePartCommand.RaiseCanExecuteChanged();
                DeleteHardwarePartCommand.RaiseCanExecuteChanged();
                CopyHardwarePartCommand.RaiseCanExecuteChanged();
                BulkEditPartsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets the selected part as an entity model. See <see cref="SelectedPart"/>
        /// </summary>
        public HardwarePart TheSelectedPart
        {
            // Throws NullReferenceException when no part is selected.
            get { return SelectedPart.ToModel(); }
        }

        /// <summary>
        /// Gets or sets the hardware finishes.
        /// </summary>
        public Finishes Finishes
        {
            get { return _finishes; }
            set { Set(() => Finishes, ref _finishes, value); }
        }

        /// <summary>
        /// Gets or sets the selected finish in the hardware finishes set.
        /// </summary>
        public Finish SelectedFinish
        {
            get { return _selectedFinish; }
            set { Set(() => SelectedFinish, ref _selectedFinish, value); }
        }

        #region Dialog UI

        public event Action<object> RequestClose;

        RelayCommand _CloseCommand;
        /// <summary>
        /// Gets the CloseCommand.
        /// </summary>
        public RelayCommand CloseCommand => _CloseCommand ?? (_CloseCommand = new RelayCommand(() => RequestClose?.Invoke(null), false));

        #endregion

        RelayCommand _SelectCommand;
        /// <summary>
        /// Gets the SelectCommand.
        /// </summary>
        public RelayCommand SelectCommand => _SelectCommand ?? (_SelectCommand = new RelayCommand(() =>
        {
            if (!InSelectMode) return;

            var parts = SelectedParts.Select(item => item.ToModel());
            // ToDictionary throws if Suppliers is null or holds two entries with the same Id.
            var suppliers = Suppliers.ToDictionary(s => s.Id, s => s.Company);
            var result = new HardwareInsertPartResult(parts, SelectedFinish, suppliers);

            RequestClose?.Invoke(result);
        },
        false));


        RelayCommand _OpenSuppliersCommand;
        /// <summary>
        /// Gets the OpenSuppliersCommand.
        /// </summary>
        public RelayCommand OpenSuppliersCommand => _OpenSuppliersCommand ?? (_OpenSuppliersCommand = new RelayCommand(() =>
        {
            formNavigationService.ShowDialog("SuppliersView");
            // Reloaded after the dialog closes because the suppliers dialog can change the list
            // this view keeps.
            RefreshSuppliers();
        },
        false));


        RelayCommand _BulkEditPartsCommand;
        /// <summary>
        /// Gets the BulkEditPartsCommand.
        /// </summary>
        public RelayCommand BulkEditPartsCommand => _BulkEditPartsCommand ?? (_BulkEditPartsCommand = new RelayCommand(() =>
        {
            var dialogParams = new DialogParameters();

            // Passes the filtered set, not the current selection; the grid is reloaded only when
            // the dialog returns true.
            dialogParams.Add("parts", FilteredParts.Select(p => p.ToModel()));

            formNavigationService.ShowDialog("HardwareBulkEditView", dialogParams, didApplyBulkEdit =>
            {
                if (didApplyBulkEdit is bool && (bool)didApplyBulkEdit == true)
                {
                    RefreshList();
                }
            });
        },
        false));

        RelayCommand _EditFinishesCommand;
        /// <summary>
        /// Gets the EditFinishesCommand.
        /// </summary>
        public RelayCommand EditFinishesCommand => _EditFinishesCommand ?? (_EditFinishesCommand = new RelayCommand(() =>
        {
            formNavigationService.ShowDialog("HardwareFinishesView");
            // Replacing Finishes raises the property change the view listens for, which rebuilds
            // its finish price columns.
            RefreshFinishes();
        },
        false));

        RelayCommand _AddHardwarePartCommand;
        /// <summary>
        /// Gets the AddHardwarePartCommand.
        /// </summary>
        public RelayCommand AddHardwarePartCommand => _AddHardwarePartCommand ?? (_AddHardwarePartCommand = new RelayCommand(() =>
        {
            try
            {
                var dialogParams = new DialogParameters();
                dialogParams.Add("mode", "add");

                formNavigationService.ShowDialog("HardwareDetails", dialogParams, result =>
                {
                    // A null result means the dialog was cancelled, and the list stays as it was.
                    if (result == null) return;

                    var partNumber = ((HardwarePart)result).PartNumber;
                    // Fetched again by part number so the list shows the stored record rather than
                    // what the dialog returned.
                    HardwareParts.Add(new HardwarePartListItem(partService.FindOne(partNumber)));
                    SelectPart(partNumber);
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        },
        false));

        RelayCommand _EditHardwarePartCommand;
        /// <summary>
        /// Gets the EditHardwarePartCommand.
        /// </summary>
        public RelayCommand EditHardwarePartCommand => _EditHardwarePartCommand ?? (_EditHardwarePartCommand = new RelayCommand(() =>
        {
            try
            {
                var partNumber = SelectedPart.PartNumber;
                var dialogParams = new DialogParameters();
                dialogParams.Add("mode", "edit");
                dialogParams.Add("partNumber", partNumber);

                formNavigationService.ShowDialog("HardwareDetails", dialogParams, result =>
                {
                    if (result == null) return;

                    // Removes the old row and adds a freshly loaded one, so the edited part moves
                    // to the end of the collection.
                    HardwareParts.Remove(SelectedPart);
                    HardwareParts.Add(new HardwarePartListItem(partService.FindOne(partNumber)));
                    SelectPart(partNumber);
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        },
        () => SelectedPart != null,
        false));

        RelayCommand _DeleteHardwarePartCommand;
        /// <summary>
        /// Gets the DeleteHardwarePartCommand.
        /// </summary>
        public RelayCommand DeleteHardwarePartCommand => _DeleteHardwarePartCommand ?? (_DeleteHardwarePartCommand = new RelayCommand(() =>
        {
            try
            {
                // Copies the selection first because removing parts from HardwareParts can change
                // SelectedParts while it is enumerated.
                var selectedParts = SelectedParts.ToList();

                foreach (var part in selectedParts)
                {
                    // Each part is deleted from storage before it is removed from the list; if a
                    // delete throws, the rest are skipped and the earlier deletions stay.
                    partService.DeleteOne(part.PartNumber);
                    HardwareParts.Remove(part);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        },
        () => SelectedPart != null,
        false));

        RelayCommand _CopyHardwarePartCommand;
        /// <summary>
        /// Gets the CopyHardwarePartCommand.
        /// </summary>
        public RelayCommand CopyHardwarePartCommand => _CopyHardwarePartCommand ?? (_CopyHardwarePartCommand = new RelayCommand(() =>
        {
            try
            {
                var dialogParams = new DialogParameters();
                dialogParams.Add("mode", "add");
                dialogParams.Add("initialState", SelectedPart.ToModel());

                formNavigationService.ShowDialog("HardwareDetails", dialogParams, result =>
                {
                    if (result != null)
                    {
                        // Unlike add and edit, the copy uses the dialog's returned part as is,
                        // without reloading it from storage.
                        var part = new HardwarePartListItem((HardwarePart)result);
                        HardwareParts.Add(part);
                        SelectedPart = part;
                    }
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        },
        () => SelectedPart != null,
        false));

        /// <summary>
        /// Selects the part with the given part number from the <see cref="HardwareParts"/> set.
        /// </summary>
        /// <param name="partNumber">Part number of the part that will be selected.</param>
		public void SelectPart(string partNumber)
        {
            // If no part matches, or the number occurs more than once, the selection becomes null
            // or the first match respectively.
            SelectedPart = HardwareParts.FirstOrDefault(p => p.PartNumber == partNumber);
        }

        /// <summary>
        /// Refreshes the data in the HardwareParts set from the database.
        /// </summary>
        public void RefreshList()
        {
            try
            {
                // Replaces the whole collection instead of refilling it, which raises a
                // HardwareParts change for bindings.
                HardwareParts = new ObservableCollection<HardwarePartListItem>(partService.FindAll().Select(p => new HardwarePartListItem(p)));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void RefreshPartTypes()
        {
            try
            {
                PartTypes = new List<PartTypeListItem>(partTypeService.FindAll().Select(s => new PartTypeListItem() {PartType = s}));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the data in the Finishes set from the database.
        /// </summary>
        public void RefreshFinishes()
        {
            try
            {
                // Remembers the finish by Index rather than by reference, because Find returns new
                // Finish objects.
                var selectedFinish = SelectedFinish?.Index ?? -1;

                Finishes = finishService.Find();

                if (selectedFinish >= 0)
                {
                    SelectedFinish = Finishes.FirstOrDefault(f => f.Index == selectedFinish);
                }

                // Falls back to the first finish when nothing was selected or the old Index no
                // longer exists; stays null if the set is empty.
                if (SelectedFinish == null)
                {
                    SelectedFinish = Finishes.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the data in the Suppliers set from the database.
        /// </summary>
        public void RefreshSuppliers()
        {
            try
            {
                Suppliers = hardwareSupplierService.Find().ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void CheckInitialized()
        {
            if (!_initialized)
                throw new InvalidOperationException("Cannot perform this operation before initializing the view model instance.");
        }

        internal void CommitRow(HardwarePartListItem editedListItem)
        {
            // A PartID of 0 marks a part that was never stored, so it cannot be updated from the
            // grid.
            if (editedListItem.PartID == 0) throw new InvalidOperationException("Cannot commit a new part from the grid.");

            // Finish prices are rebuilt before saving so the stored model matches what was typed
            // into the grid.
            UpdateFinishPricesOfLineItem(editedListItem);
            partService.Update(editedListItem.ToModel());
        }

        void UpdateFinishPricesOfLineItem(HardwarePartListItem editedLineItem)
        {
            // Rebuilt from scratch each time, so a finish whose price was cleared is dropped
            // instead of kept with its old value.
            editedLineItem.Finishes.Clear();

            foreach (var finish in Finishes)
            {
                decimal? price = null;

                // Only Index 0 through 9 map to a UnitPrice property; any other Index gets no
                // price and no entry.
                switch (finish.Index)
                {
                    case 0:
                        price = editedLineItem.UnitPrice0;
                        break;

                    case 1:
                        price = editedLineItem.UnitPrice1;
                        break;

                    case 2:
                        price = editedLineItem.UnitPrice2;
                        break;

                    case 3:
                        price = editedLineItem.UnitPrice3;
                        break;

                    case 4:
                        price = editedLineItem.UnitPrice4;
                        break;

                    case 5:
                        price = editedLineItem.UnitPrice5;
                        break;

                    case 6:
                        price = editedLineItem.UnitPrice6;
                        break;
                    case 7:
                        price = editedLineItem.UnitPrice7;
                        break;
                    case 8:
                        price = editedLineItem.UnitPrice8;
                        break;
                    case 9:
                        price = editedLineItem.UnitPrice9;
                        break;
                }

                // Finishes without a price get no entry, so a missing entry means the part has no
                // price for that finish.
                if (price.HasValue)
                {
                    editedLineItem.Finishes.Add(new HardwarePartFinish
                    {
                        Index = finish.Index,
                        FinishName = finish.Name,
                        UnitPrice = price
                    });
                }
            }
        }

        /// <summary>
        /// Refreshes the data in the SelectedPart from the database.
        /// </summary>
        public void RefetchSelectedPart()
        {
            if (SelectedPart == null) return;

            var partNumber = SelectedPart.PartNumber;
            // Removed before the lookup, so if the part no longer exists it leaves the list and
            // the selection is left as it was.
            HardwareParts.Remove(SelectedPart);

            var part = partService.FindOne(partNumber);
            if (part == null) return;

            HardwareParts.Add(new HardwarePartListItem(part));
            SelectPart(partNumber);
        }

        #region IDialogAware

        /// <summary>
        /// Called by the dialog service when the dialog is about to open. Allows the dialog to evaluate any parameters it requires to
        /// operate prior to the dialog being shown to the user.
        /// </summary>
        /// <param name="parameters">Optional parameters sent when opening the dialog.</param>
        public void OnDialogOpening(DialogParameters parameters)
        {
            // Any mode other than "select", or none, opens the view for catalogue editing only.
            InSelectMode = parameters.GetValue<string>("mode") == "select";

            // Suppliers, part types and finishes are loaded before the parts so that lookups and
            // finish columns exist when the rows appear.
            RefreshSuppliers();
            RefreshPartTypes();
            RefreshFinishes();
            RefreshList();
        }

        /// <summary>
        /// Called by the dialog service to allow or prevent a dialog from closing.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }
        #endregion
    }
}
