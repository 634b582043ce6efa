/*
 * Backs a dialog that applies the same edits to a batch of parts at once. OnDialogOpening loads
 * part types and finishes from their services, and takes the parts and an optional job id from the
 * dialog parameters. The Change flags pick which of Multiplier, StockLength, PartType and
 * CatalogCode get copied onto every part, and ticked finishes turn zero unit prices into null.
 * Applying validates the flagged multiplier, stock length and part type. Each part is then saved
 * through the job-part service when a positive job id was passed, or through the part service
 * otherwise. Exceptions are shown in a message box rather than propagated.
 */
using System;
using System.Windows;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.ViewModels;
using System.Collections.Generic;
using FendeVio.UIFramework.Mvvm;
using FendeVio.Data.Services.MSAccess;
using GalaSoft.MvvmLight.CommandWpf;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Controls.Parts
{
    public class PartsBulkEditViewModel : ValidatableViewModel, IDialogAware
    {
        private IFinishService finishService;
        private readonly IPartService partService;
        private readonly IJobPartService jobPartService;
        private readonly IPartTypeService partTypeService;
        /// <summary>
        /// These come from the "parts" dialog parameter, are edited in place and are saved one at a
        /// time on apply.
        /// </summary>
        private IEnumerable<Part> parts;
        /// <summary>
        /// Comes from the "jobId" parameter; a value of 0 or less sends saves to the plain part
        /// service.
        /// </summary>
        private int jobId;
        public string Title {get;set;} = "Parts | Bulk Edit";
        /// <summary>
        /// Builds the view model without services and fills Finishes with three fixed sample
        /// entries; the service calls in OnDialogOpening need the other constructor.
        /// </summary>
        public PartsBulkEditViewModel()
        {
            Finishes = new List<FinishSupport>
            {
                new FinishSupport{Name="Black Anodized"},
                new FinishSupport{Name="Bronze Black Anodized"},
                new FinishSupport{Name="White Kynar"}
            };
        }
        /// <summary>
        /// Finishes stays null here until OnDialogOpening loads it, and apply reads it.
        /// </summary>
        public PartsBulkEditViewModel(IPartService partService, IJobPartService jobPartService, IPartTypeService partTypeService, IFinishService finishService)
        {
            this.finishService = finishService;
            this.partService = partService;
            this.jobPartService = jobPartService;
            this.partTypeService = partTypeService;
        }


        /// <summary>
        /// Raised with null when apply has nothing to do, true after the edits are saved, and false
        /// on cancel.
        /// </summary>
        public event Action<object> RequestClose;
        private List<FinishSupport> _finishes;
        public List<FinishSupport> Finishes
        {
            get { return _finishes; }
            set
            {
                Set(() => Finishes, ref _finishes, value);
            }
        }

        /// <summary>
        /// Closing is never blocked, even while validation errors are pending.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// An exception at any step skips the remaining steps and is only shown in a message box;
        /// for example, if the finish lookup fails, parts and jobId stay unset.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            try
            {
                PartTypes = partTypeService.FindAll().Select(s => new PartTypeListItem { PartType = s }).ToList();

                // Index is carried over so apply can match these entries to each part's finishes
                // by index.
                Finishes = finishService.Find().Select(f=> new FinishSupport { Name = f.Name, Index = f.Index }).ToList();
                parts = parameters.GetValue<IEnumerable<Part>>("parts");
                // The passed sequence is enumerated here only to get the count; apply enumerates
                // it again.
                PartCount = parts.Count();

                jobId = parameters.GetValue<int>("jobId");
                // A job id of 0 or less keeps the dialog in plain part mode.
                if (jobId > 0)
                {
                    IsInJobMode = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public void OnDialogOpened()
        {
        }



        private List<PartTypeListItem> _partTypes;
        public List<PartTypeListItem> PartTypes
        {
            get { return _partTypes; }
            set
            {
                Set(() => PartTypes, ref _partTypes, value);
            }
        }




        private int _partCount;
        public int PartCount
        {
            get { return _partCount; }
            set
            {
                Set(() => PartCount, ref _partCount, value);
            }
        }



        private bool _isInJobMode;
        public bool IsInJobMode
        {
            get { return _isInJobMode; }
            set { Set(nameof(IsInJobMode), ref _isInJobMode, value); }
        }



        private float _multiplier;
        /// <summary>
        /// The attribute admits 0, but ValidateMultiplier rejects values of 0 or less whenever the
        /// multiplier is being changed.
        /// </summary>
        [Range(0, 10)]
        public float Multiplier
        {
            get { return _multiplier; }
            set { Set(nameof(Multiplier), ref _multiplier, value); }
        }

        private bool _changeMultiplier;
        public bool ChangeMultiplier
        {
            get { return _changeMultiplier; }
            set { Set(nameof(ChangeMultiplier), ref _changeMultiplier, value); }
        }






        private string _catalogCode;
        /// <summary>
        /// No validator is called for this value on apply; it is copied as given whenever
        /// ChangeCatalogCode is set.
        /// </summary>
        [MinLength(1)]
        public string CatalogCode
        {
            get { return _catalogCode; }
            set { Set(nameof(CatalogCode), ref _catalogCode, value); }
        }

        private bool _changeCatalogCode;
        public bool ChangeCatalogCode
        {
            get { return _changeCatalogCode; }
            set { Set(nameof(ChangeCatalogCode), ref _changeCatalogCode, value); }
        }





        /// <summary>
        /// Starts at 288, so a value is already filled in before ChangeStockLength is switched on.
        /// </summary>
        private float _stockLength = 288;
        [Range(0, 100000)]
        public float StockLength
        {
            get { return _stockLength; }
            set { Set(nameof(StockLength), ref _stockLength, value); }
        }

        private bool _changeStockLength;
        public bool ChangeStockLength
        {
            get { return _changeStockLength; }
            set { Set(nameof(ChangeStockLength), ref _changeStockLength, value); }
        }





        private string _partType;
        [MinLength(1)]
        public string PartType
        {
            get { return _partType; }
            set { Set(nameof(PartType), ref _partType, value); }
        }

        private bool _changePartType;
        public bool ChangePartType
        {
            get { return _changePartType; }
            set { Set(nameof(ChangePartType), ref _changePartType, value); }
        }







        private RelayCommand _applyEditsAndCloseCommand;
        /// <summary>
        /// The command is created on first access and cached, so bindings get the same instance
        /// each time.
        /// </summary>
        public RelayCommand ApplyEditsAndCloseCommand
        {
            get
            {
                return _applyEditsAndCloseCommand
                    ?? (_applyEditsAndCloseCommand = new RelayCommand(ExecuteApplyEditsAndCloseCommand));
            }
        }
        private void ExecuteApplyEditsAndCloseCommand()
        {
            try
            {
                // With nothing selected to change, the dialog closes with null and both validation
                // and saving are skipped.
                if(!ChangeMultiplier && !ChangePartType && !ChangeStockLength && !ChangeCatalogCode && !Finishes.Any(f=>f.Clear0Prices))
                {
                    RequestClose?.Invoke(null);
                    return;
                }
                //validate input
                ValidateMultiplier();
                // Each validator also clears its property's errors when its flag is off, so an
                // error left from an earlier attempt with that flag on does not block this one.
                ValidateStockLength();
                ValidatePartType();
                var hasErrors = this.HasErrors;
                
                // The dialog stays open so the user can correct the flagged fields.
                if (hasErrors)
                {
                    //return if any errors
                    return;
                }

                // This query is lazy, so it is re-run for every finish of every part below.
                var clearPrices = Finishes.Where(f => f.Clear0Prices);
                foreach (var part in parts)
                {
                    foreach(var pf in part.Finishes)
                    {
                        // Example: if the entry with Index 2 is ticked, a part finish with Index 2
                        // and UnitPrice 0 becomes null, while one priced 5 is left alone.
                        if(clearPrices.Any(f=>f.Index== pf.Index))
                        {
                            if(pf.UnitPrice==0)
                            {
                                pf.UnitPrice = null;
                            }
                        }
                    }
                    // Only flagged fields are copied; unflagged fields keep each part's own value.
                    if (ChangeMultiplier) {
                        part.Multiplier = Multiplier;
                    }
                    if (ChangeStockLength)
                    {
                        part.StockLength = StockLength;
                    }
                    if (ChangePartType)
                    {
                        part.PartType = PartType;
                    }
                    if(ChangeCatalogCode)
                    {
                        part.CatalogCode = CatalogCode;
                    }
                    // Parts are saved one by one, so an exception midway leaves earlier parts
                    // already updated and later ones untouched, and the dialog stays open showing
                    // the message.
                    if (IsInJobMode)
                    {
                        jobPartService.Update(part, jobId);
                    }
                    else
                    {
                        partService.Update(part);
                    }
                }
                RequestClose?.Invoke(true);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// One finish option in the dialog; Index links it to a part finish with the same Index,
        /// and Clear0Prices asks apply to turn that finish's zero prices into null.
        /// </summary>
        public class FinishSupport
        {
            public string Name { get; set; }
            public int Index { get; set; }
            public bool Clear0Prices { get; set; }
        }

        private RelayCommand _CancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand
                    ?? (_CancelCommand = new RelayCommand(ExecuteCancelCommand));
            }
        }
        /// <summary>
        /// The catch covers exceptions thrown by RequestClose handlers.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                RequestClose?.Invoke(false);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }







        /// <summary>
        /// The three validators share one pattern: with the flag on, they record an error for a bad
        /// value or an empty list for a good one; with the flag off, they clear the errors.
        /// ErrorsChanged fires only when SetPropertyErrors returns true.
        /// </summary>
        private void ValidateStockLength()
        {
            if (ChangeStockLength)
            {
                var list = new List<string>();
                // Example: 0 or -5 is rejected, while 0.5 passes.
                if (StockLength <= 0)
                {
                    list.Add("Invalid value for StockLength");
                }
                if (SetPropertyErrors("StockLength", list))
                {
                    OnErrorsChanged("StockLength");
                }
            }
            else
            {
                if (SetPropertyErrors("StockLength", new List<string>()))
                {
                    OnErrorsChanged("StockLength");
                }
            }
        }


        private void ValidateMultiplier()
        {
            if (ChangeMultiplier)
            {
                var list = new List<string>();
                // Example: 1.2 passes, while 0 fails.
                if (Multiplier <= 0)
                {
                    list.Add("Invalid value for Multiplier");
                }
                if (SetPropertyErrors("Multiplier", list))
                {
                    OnErrorsChanged("Multiplier");
                }
            }
            else
            {
                if (SetPropertyErrors("Multiplier", new List<string>()))
                {
                    OnErrorsChanged("Multiplier");
                }
            }
        }

        private void ValidatePartType()
        {
            if (ChangePartType)
            {
                var list = new List<string>();
                // A whitespace-only name such as "  " counts as missing.
                if (string.IsNullOrWhiteSpace(PartType))
                {
                    list.Add("Invalid value for PartType");
                }
                if (SetPropertyErrors("PartType", list))
                {
                    OnErrorsChanged("PartType");
                }
            }
            else
            {
                if (SetPropertyErrors("PartType", new List<string>()))
                {
                    OnErrorsChanged("PartType");
                }
            }
        }
    }
}
