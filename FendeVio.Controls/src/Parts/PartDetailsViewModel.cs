/*
 * Drives a dialog for adding or editing one part, either a catalog part or a part tied to a job.
 * The dialog host calls OnDialogOpening with a 'mode' of 'add' or 'edit', a 'jobId', and either
 * 'initialState' or 'partNumber'. That call loads the part type and finish lists, builds the
 * PartViewModel the view binds to, and hooks that view model's error changes to the save command.
 * SaveCommand validates the part, converts it back to a Part, and routes it to the part or
 * job-part service by JobId. It then raises RequestClose with the saved Part, while CancelCommand
 * raises it with null.
 */
namespace FendeVio.Controls.Parts
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FendeVio.Data.Services.MSAccess;
    using FendeVio.Entities;
    using FendeVio.UIFramework.Dialogs;
    using FendeVio.ViewModels;
    using IDialogAware = FendeVio.UIFramework.Dialogs.IDialogAware;

    public class PartDetailsViewModel : ViewModelBase, IDialogAware
    {
        private readonly IFinishService finishService;
        private readonly IPartService partService;
        private readonly IJobPartService jobPartService;
        private readonly IPartTypeService partTypeService;
        private readonly IMessageDialog messageDialog;

        public string Title { get; set; } = "Part Details";

        /// <summary>
        /// Sets up only a sample Part: number TEST, one finish priced 100 at index 0, package
        /// quantity 1, multiplier 1 and stock length 0. The services stay null and Mode, Finishes
        /// and PartTypes stay unset.
        /// </summary>
        public PartDetailsViewModel()
        {
            var initialPrice = 100;
            var finishes = new Finishes
            {
                new Finish { Index = 0, Name = "Mill"},
                new Finish { Index = 1, Name = "Clear"},
                new Finish { Index = 1, Name = "White"},
                new Finish { Index = 1, Name = "Bronze"},
                new Finish { Index = 1, Name = "Black"},
            };

            Part = new PartViewModel(new Part
            {
                PartNumber = "TEST",
                Finishes = new List<PartFinish> { new PartFinish { Index = 0, UnitPrice = initialPrice } }
            }, finishes);

            Part.PackageQuantity = 1;
            Part.Multiplier = 1.0f;
            Part.StockLength = 0;
        }

        /// <summary>
        /// Nothing is loaded until OnDialogOpening, so Part stays null and SaveCommand's CanExecute
        /// is false before then.
        /// </summary>
        public PartDetailsViewModel(
            IFinishService finishService,
            IPartService partService,
            IJobPartService jobPartService,
            IPartTypeService partTypeService,
            IMessageDialog messageDialog)
        {
            this.finishService = finishService;
            this.partService = partService;
            this.jobPartService = jobPartService;
            this.partTypeService = partTypeService;
            this.messageDialog = messageDialog;
        }

        /// <summary>
        /// Raised when the dialog should close: with the saved Part after a successful save, or
        /// with null on cancel, so the host can tell the two apart.
        /// </summary>
        public event Action<object> RequestClose;

        /// <summary>
        /// Holds the raw 'mode' parameter; after a successful open it is 'add' or 'edit', and
        /// ExecuteSaveCommand treats anything other than 'add' as an update.
        /// </summary>
        public string Mode { get; private set; }

        /// <summary>
        /// A value above zero routes lookups and updates to the job-part service and blocks
        /// inserts; zero or less uses the catalog part service.
        /// </summary>
        public int JobId { get; private set; }

        /// <summary>
        /// OnDialogOpening sets this to true unless the caller passes an 'isStockLengthEditable'
        /// parameter.
        /// </summary>
        public bool IsStockLengthEditable
        {
            get => _IsStockLengthEditable;
            set => Set(ref _IsStockLengthEditable, value);
        }
        private bool _IsStockLengthEditable = false;

        public bool IsInAddMode
        {
            get => _isInAddMode;
            set => Set(() => IsInAddMode, ref _isInAddMode, value);
        }
        private bool _isInAddMode = true;

        /// <summary>
        /// Plain auto-property with no change notification; the initializers replace it with a new
        /// PartViewModel instance.
        /// </summary>
        public PartViewModel Part { get; set; }

        public List<PartTypeListItem> PartTypes
        {
            get => _partTypes;
            set => Set(() => PartTypes, ref _partTypes, value);
        }

        private List<PartTypeListItem> _partTypes;

        public Finishes Finishes
        {
            get => _finishes;
            set => Set(() => Finishes, ref _finishes, value);
        }
        private Finishes _finishes;

        public void OnDialogOpening(DialogParameters parameters)
        {
            // Any failure here, such as a bad mode, a missing edit part or a service error, is
            // shown through messageDialog. Everything set before the failure stays as it is, and
            // the ErrorsChanged hook is never attached.
            try
            {
                // Part types and finishes load first because both initializers pass Finishes into
                // the new PartViewModel.
                PartTypes = new List<PartTypeListItem>(partTypeService.FindAll().Select(s => new PartTypeListItem { PartType = s }));
                Finishes = finishService.Find();
                Mode = parameters.GetValue<string>("mode");
                JobId = parameters.GetValue<int>("jobId");

                // Mode strings are compared case-sensitively, so 'Add' or 'EDIT' fall through to
                // the ArgumentException.
                if (Mode == "add")
                {
                    InitializeForAddMode(parameters.GetValue<Part>("initialState"));
                }
                else if (Mode == "edit")
                {
                    var partNumber = parameters.GetValue<string>("partNumber");
                    if (partNumber == null)
                    {
                        throw new InvalidOperationException("Cannot open PartDetailsViewModel in edit mode without a partNumber parameter");
                    }
                    InitializeForEditMode(partNumber);
                }
                else
                {
                    throw new ArgumentException("Invalid mode for Part Details View. Must be either 'edit' or 'add'.");
                }


                IsStockLengthEditable = true; //defaults to true;
                if (parameters.ContainsKey("isStockLengthEditable"))
                {
                    IsStockLengthEditable = parameters.GetValue<bool>("isStockLengthEditable");
                }

                // Re-queries CanExecute now that Part points at the new view model, so the save
                // button reflects that instance's error state at once.
                SaveCommand.RaiseCanExecuteChanged();

                // Subscribed last, on the final Part instance, so each validation change on it
                // re-queries SaveCommand; a Part assigned later would not carry this subscription.
                Part.ErrorsChanged += HandlePartErrorsChanged;
            }
            catch (System.Exception ex)
            {
                this.messageDialog.ShowError("Error opening Part Details view.", ex);
            }
        }

        public void OnDialogOpened()
        {
        }

        private void HandlePartErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void InitializeForEditMode(string partNumber)
        {
            IsInAddMode = false;

            // A null lookup result becomes an exception, which the catch in OnDialogOpening
            // reports.
            var part = GetInitialPart(partNumber) ?? throw new InvalidOperationException($"The part '{partNumber}' was not found.");

            Part = new PartViewModel(part, Finishes);
        }

        private Part GetInitialPart(string partNumber)
        {
            // Job parts are looked up by part number together with the job; otherwise the lookup
            // is by part number alone.
            if (JobId > 0)
            {
                return jobPartService.FindOne(partNumber, JobId);
            }
            else
            {
                return partService.FindOne(partNumber);
            }
        }

        private void InitializeForAddMode(Part initialPart)
        {
            IsInAddMode = true;

            // With no starting part, a blank Part gets package quantity 1, multiplier 1 and stock
            // length 0. PackageQuantity is set before the loop so that each finish copies the 1.
            if (initialPart == null)
            {
                Part = new PartViewModel(new Part(), Finishes);

                Part.PackageQuantity = 1;
                Part.Multiplier = 1.0f;
                Part.StockLength = 0;
                foreach (var finish in Part.Finishes)
                {
                    // Each finish the view model exposes starts at a price of zero and is marked
                    // as supported.
                    finish.UnitPrice = default(decimal);
                    finish.IsSupported = true;
                    finish.PackageQuantity = Part.PackageQuantity;
                }
            }
            else
            {
                // A supplied part serves as a template; clearing PartID keeps the source part's ID
                // out of the record later passed to Insert.
                Part = new PartViewModel(initialPart, Finishes);
                Part.PartID = 0;
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// Created on first read. CanExecute is false while Part is null or reports errors, and
        /// OnDialogOpening and HandlePartErrorsChanged tell it when to check again.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return this._saveCommand ?? (this._saveCommand = new RelayCommand(
                             this.ExecuteSaveCommand,
                             () => this.Part != null && !this.Part.HasErrors));
            }
        }
        private RelayCommand _saveCommand;

        private void ExecuteSaveCommand()
        {
            try
            {
                // Validates every property, including untouched ones; on any error the method
                // returns and the dialog stays open.
                Part.ValidateAllProperties();

                if (Part.HasErrors)
                {
                    return;
                }

                // The same Part object is both saved and handed back through RequestClose.
                var partModel = Part.ToModel();

                if (Mode == "add")
                {
                    InsertPart(partModel);
                }
                else
                {
                    UpdatePart(partModel);
                }

                // Only reached when the insert or update did not throw.
                RequestClose?.Invoke(partModel);
            }
            catch (System.Exception ex)
            {
                // Save failures, including the refusal to insert a job part, go to a Windows Forms
                // message box showing only the exception message, and the dialog stays open.
                System.Windows.Forms.MessageBox.Show( ex.Message );
            }
        }

        private void InsertPart(Part partModel)
        {
            // Job parts can be updated here but never created; this exception ends up in the catch
            // of ExecuteSaveCommand.
            if (JobId > 0)
            {
                throw new InvalidOperationException("Users cannot manually add new job parts.");
            }
            else
            {
                partService.Insert(partModel);
            }
        }

        private void UpdatePart(Part partModel)
        {
            if (JobId > 0)
            {
                jobPartService.Update(partModel, JobId);
            }
            else
            {
                partService.Update(partModel);
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return this._cancelCommand ?? (this._cancelCommand = new RelayCommand(
                               this.ExecuteCancelCommand));
            }
        }
        private RelayCommand _cancelCommand;

        private void ExecuteCancelCommand()
        {
            RequestClose?.Invoke(null);
        }
    }
}
