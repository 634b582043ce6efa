/*
 * Drives the dialog that adds or edits a single hardware part. OnDialogOpening loads suppliers,
 * part types and finishes first, then reads the "mode" parameter and builds Part from either an
 * optional initial part (add) or the stored part for a part number (edit). Part validates itself,
 * and its ErrorsChanged event re-queries the save command so the button follows validation. Saving
 * inserts or updates by mode and closes with the saved model, while cancel closes with null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Controls.Parts;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.ViewModels;

namespace FendeVio.Controls.Hardware
{
    public class HardwareDetailsViewModel : ViewModelBase, IDialogAware
    {
        public string Title { get; set; } = "Hardware Part";
        private readonly IHardwareSupplierService hardwareSupplierService;
        private readonly IHardwareFinishService hardwareFinishService;
        private readonly IHardwarePartService hardwarePartService;
        private readonly IPartTypeService partTypeService;

        private List<Contact> _suppliers;

        /// <summary>
        /// Builds a fixed sample part with one finish priced 100 and no services; Suppliers is
        /// still null here, so SupplierId ends up 0.
        /// </summary>
        public HardwareDetailsViewModel()
        {
            int price = 100;
            var finishes = new Finishes
            {
                new Finish() {Index = 0, Name = "Mill"},
                new Finish() {Index = 1, Name = "Clear"},
                new Finish() {Index = 1, Name = "White"},
                new Finish() {Index = 1, Name = "Bronze"},
                new Finish() {Index = 1, Name = "Black"}
            };
            Part = new HardwarePartViewModel(new HardwarePart()
            {
                PartNumber = "TEST",
                Finishes = new List<HardwarePartFinish>()
                {
                    new HardwarePartFinish()
                    {
                        Index = 0,
                        UnitPrice = price
                    }
                }
            }, finishes);
            Part.PackageQuantity = 1;
            Part.Multiplier = 1f;
            Part.StockLength = 0f;
            Part.SupplierId = Suppliers?.FirstOrDefault()?.Id ?? 0;
        }

        public HardwareDetailsViewModel(IHardwareSupplierService hardwareSupplierService, IHardwareFinishService hardwareFinishService, IHardwarePartService hardwarePartService, IPartTypeService partTypeService)
        {
            this.hardwareSupplierService = hardwareSupplierService;
            this.hardwareFinishService = hardwareFinishService;
            this.hardwarePartService = hardwarePartService;
            this.partTypeService = partTypeService;
        }

        public event Action<object> RequestClose;
        public string Mode { get; private set; }

        /// <summary>
        /// Starts true and is set to false only by the edit path.
        /// </summary>
        private bool _isInAddMode = true;

        public bool IsInAddMode
        {
            get { return _isInAddMode; }
            set { Set(() => IsInAddMode, ref _isInAddMode, value); }
        }

        /// <summary>
        /// Plain property without change notification; OnDialogOpening replaces it and hooks its
        /// ErrorsChanged.
        /// </summary>
        public HardwarePartViewModel Part { get; set; }

        public List<Contact> Suppliers
        {
            get { return _suppliers; }
            set {Set(() => Suppliers, ref _suppliers, value);}
        }

        private List<PartTypeListItem> _partTypes;

        public List<PartTypeListItem> PartTypes
        {
            get { return _partTypes; }
            set { Set(() => PartTypes, ref _partTypes, value); }
        }

        private Finishes _finishes;

        public Finishes Finishes
        {
            get { return _finishes; }
            set {Set(() => Finishes, ref _finishes, value);}
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            // These lists load before Part is built because the add path reads Suppliers and both
            // paths pass Finishes to the part view model.
            Suppliers = hardwareSupplierService.Find().ToList();
            PartTypes = new List<PartTypeListItem>(partTypeService.FindAll().Select(s => new PartTypeListItem() { PartType = s }));
            Finishes = hardwareFinishService.Find();

            Mode = parameters.GetValue<string>("mode");

            // Mode strings are compared exactly; any other value, including null, throws and is
            // not caught here, and Mode keeps that value.
            if (Mode == "add")
            {
                var initialState = parameters.GetValue<HardwarePart>("initialState");
                InitializeForAddMode(initialState);
            }
            else
            {
                if (Mode == "edit")
                {
                    var partNumber = parameters.GetValue<string>("partNumber");
                    InitializeForEditMode(partNumber);
                }
                else
                {
                    throw new ArgumentException("Invalid mode for Hardware Details View. Must be either 'edit' or 'add'.");
                }
            }

            // Part has just been replaced, so the save button re-checks its non-null, error-free
            // condition.
            SaveCommand.RaiseCanExecuteChanged();

            // Hooked after Part is set, so it follows the instance the dialog actually edits.
            Part.ErrorsChanged += HandlePartErrorsChanged;
        }

        public void OnDialogOpened()
        {
        }

        private void HandlePartErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void InitializeForEditMode(string partNumber)
        {
            // Edit mode needs the "partNumber" parameter; without it nothing is loaded.
            if (partNumber == null)
            {
                throw new ArgumentNullException(nameof(partNumber));
            }

            IsInAddMode = false;

            var model = hardwarePartService.FindOne(partNumber);
            Part = new HardwarePartViewModel(model, Finishes);
        }

        private void InitializeForAddMode(HardwarePart initialPart)
        {
            IsInAddMode = true;
            if (initialPart == null)
            {
                // Without an initial part, the new part gets type "Hardware", package quantity 1,
                // multiplier 1, stock length 0 and the first supplier's Id, or 0 when there are no
                // suppliers.
                Part = new HardwarePartViewModel(new HardwarePart()
                {
                    PartType = "Hardware"
                }, Finishes);
                Part.PackageQuantity = 1;
                Part.Multiplier = 1f;
                Part.StockLength = 0f;
                Part.SupplierId = Suppliers?.FirstOrDefault()?.Id ?? 0;
                // Every finish row the view model built starts supported at price 0, with the
                // part's package quantity of 1.
                foreach (HardwarePartFinishViewModel f in Part.Finishes)
                {
                    f.UnitPrice = 0;
                    f.IsSupported = true;
                    f.PackageQuantity = Part.PackageQuantity;
                }
            }
            else
            {
                // Copying from an initial part adds a finish row priced 0 for each catalogue
                // finish the view model did not already build. PartID is reset to 0 so the
                // copy is inserted as a new part.
                Part = new HardwarePartViewModel(initialPart, Finishes);
                foreach (Finish f in Finishes)
                {
                    if (Part.Finishes.Any(pf => pf.Index == f.Index))
                    {
                        continue;
                    }
                    Part.Finishes.Add(new HardwarePartFinishViewModel()
                    {
                        Name = f.Name,
                        UnitPrice = 0,
                        Index = f.Index
                    });
                }
                Part.PartID = 0;
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        private RelayCommand _saveCommand;

        public RelayCommand SaveCommand
        {
            // Can execute only while a part exists and reports no errors.
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(ExecuteSaveCommand, () => (Part != null) && !Part.HasErrors)); }
        }

        private void ExecuteSaveCommand()
        {
            try
            {
                // Validates all properties before saving; if any fail, the method returns and the
                // dialog stays open.
                Part.ValidateAllProperties();
                if (Part.HasErrors)
                {
                    return;
                }
                var part = Part.ToModel();

                // Add mode inserts; any other Mode value updates.
                if (Mode == "add")
                {
                    hardwarePartService.Insert(part);
                }
                else
                {
                    hardwarePartService.Update(part);
                }

                // The caller receives the saved model as the dialog result; a failure in ToModel,
                // Insert or Update shows the message and keeps the dialog open.
                RequestClose?.Invoke(part);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private RelayCommand _cancelCommand;

        public RelayCommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand)); }
        }

        private void ExecuteCancelCommand()
        {
            // A null result means nothing was saved.
            RequestClose?.Invoke(null);
        }
    }
}
