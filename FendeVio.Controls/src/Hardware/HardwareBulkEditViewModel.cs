/*
 * Edits a set of hardware parts in one dialog pass. The caller passes the parts under the "parts"
 * dialog parameter, and the view binds value fields, each paired with a Change flag, plus a finish
 * list with a Clear0Prices checkbox on each row. OnDialogOpening must run first, because it loads
 * the part types, the finish list and the parts that the apply command later walks. Applying
 * validates only the flagged fields through the base class error store, then writes each flagged
 * value onto every part, nulls zero prices on the checked finishes and saves each part through the
 * part service. The dialog result is null when nothing was chosen, true after saving and false on
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Controls.Parts;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Hardware
{
    public class HardwareBulkEditViewModel : ValidatableViewModel, IDialogAware
    {
        public string Title { get; set; } = "Parts | Bulk Edit";
        /// <summary>
        /// Fills only Finishes, with three fixed names, and leaves the services unset; only the
        /// other constructor supplies them.
        /// </summary>
        public HardwareBulkEditViewModel()
        {
            Finishes = new List<FinishSupport>
            {
                new FinishSupport {Name = "Black Anodized"},
                new FinishSupport {Name = "Bronze Black Anodized"},
                new FinishSupport {Name = "White Kynar"}
            };
        }

        /// <summary>
        /// Takes the services used to load part types and finishes and to save parts; Finishes and
        /// PartTypes stay null until OnDialogOpening runs.
        /// </summary>
        public HardwareBulkEditViewModel(IHardwarePartService partService, IPartTypeService partTypeService, IHardwareFinishService finishService)
        {
            this.finishService = finishService;
            this.partService = partService;
            this.partTypeService = partTypeService;
        }

        public event Action<object> RequestClose;

        private readonly IHardwareFinishService finishService;
        private readonly IHardwarePartService partService;
        private readonly IPartTypeService partTypeService;

        /// <summary>
        /// Holds the parts handed in by the dialog caller; the apply command edits these objects in
        /// place before passing each one to Update.
        /// </summary>
        private IEnumerable<HardwarePart> parts;

        private List<FinishSupport> _finishes;

        /// <summary>
        /// Holds one row per catalogue finish; Index matches HardwarePartFinish.Index, and rows
        /// with Clear0Prices checked pick which part prices get cleared.
        /// </summary>
        public List<FinishSupport> Finishes
        {
            get { return _finishes; }
            set {Set(() => Finishes, ref _finishes, value);}
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            try
            {
                // All loads share one try, so a failure shows the message and leaves the later
                // assignments, including parts and PartCount, unset.
                PartTypes = new List<PartTypeListItem>(partTypeService.FindAll().Select(s => new PartTypeListItem() {PartType = s}));
                Finishes = finishService.Find().Select((f) => new FinishSupport{Name = f.Name, Index = f.Index}).ToList();
                // The caller must supply the part sequence under the key "parts"; PartCount only
                // reports its size for the view.
                parts = parameters.GetValue<IEnumerable<HardwarePart>>("parts");
                PartCount = parts.Count();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private List<PartTypeListItem> _partTypes;

        public List<PartTypeListItem> PartTypes
        {
            get { return _partTypes; }
            set { Set(() => PartTypes, ref _partTypes, value); }
        }

        private int _partCount;

        public int PartCount
        {
            get { return _partCount; }
            set { Set(() => PartCount, ref _partCount, value); }
        }

        /// <summary>
        /// Row model for the finish list: Name is shown, Index ties the row to part finish entries,
        /// and Clear0Prices marks the finish for price clearing.
        /// </summary>
        public class FinishSupport
        {
            public string Name { get; set; }
            public int Index { get; set; }
            public bool Clear0Prices { get; set; }
        }

        private float _multiplier;

        /// <summary>
        /// The attribute allows 0, but ValidateMultiplier rejects any value at or below 0 while
        /// ChangeMultiplier is set.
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
        /// Starts at 288 so the field has a value before the user types; it is written to parts
        /// only when ChangeStockLength is set.
        /// </summary>
        private float _stockLength = 288f;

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

        public RelayCommand ApplyEditsAndCloseCommand
        {
            get { return _applyEditsAndCloseCommand ?? (_applyEditsAndCloseCommand = new RelayCommand(ExecuteApplyEditsAndCloseCommand)); }
        }

        private void ExecuteApplyEditsAndCloseCommand()
        {
                try
                {
                    // With no flag set and no finish checked there is nothing to write, so the
                    // dialog closes with a null result and no part is saved.
                    if (!ChangeMultiplier && !ChangePartType && !ChangeStockLength && !ChangeCatalogCode && !Finishes.Any((f) => f.Clear0Prices))
                    {
                        RequestClose?.Invoke(null);
                        return;
                    }

                    // validate
                    ValidateMultiplier();
                    ValidateStockLength();
                    ValidatePartType();

                    // HasErrors comes from the base class and reflects the error lists just set;
                    // on any error the method returns and the dialog stays open.
                    if (HasErrors)
                    {
                        return;
                    }

                    // The query is lazy and runs again for each part finish, yielding only the
                    // checked rows.
                    IEnumerable<FinishSupport> finishes = Finishes.Where((f) => f.Clear0Prices);
                    foreach (HardwarePart p in parts)
                    {
                        foreach (HardwarePartFinish pf in p.Finishes)
                        {
                            // A part finish is cleared only if its Index matches a checked row and
                            // its price is null or 0; for example, a price of 0 becomes null while
                            // 12.5 is kept, and unchecked finishes are left alone.
                            if (finishes.Any((f) => f.Index == pf.Index) && ((pf.UnitPrice ?? 0) == 0))
                            {
                                pf.UnitPrice = null;
                            }
                        }
                        // Each value is copied only when its flag is set, so unflagged fields keep
                        // each part's own value.
                        if (ChangeMultiplier)
                        {
                            p.Multiplier = Multiplier;
                        }

                        if (ChangeStockLength)
                        {
                            p.StockLength = StockLength;
                        }

                        if (ChangePartType)
                        {
                            p.PartType = PartType;
                        }

                        if (ChangeCatalogCode)
                        {
                            p.CatalogCode = CatalogCode;
                        }

                        // Every part is passed to Update even when only finish prices could
                        // change; if Update throws, the parts saved before it stay saved and the
                        // catch shows the message with the dialog still open.
                        partService.Update(p);
                    }

                    // True tells the caller that parts were written.
                    RequestClose?.Invoke(true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

        }

        private RelayCommand _CancelCommand;

        public RelayCommand CancelCommand
        {
            get { return _CancelCommand ?? (_CancelCommand = new RelayCommand(ExecuteCancelCommand)); }
        }

        private void ExecuteCancelCommand()
        {
            try
            {
                // False marks a cancel, distinct from the null result of an apply with nothing
                // selected.
                RequestClose?.Invoke(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Sets the StockLength error list to one message when the flag is set and the length is 0
        /// or less, or to an empty list otherwise, and raises the errors-changed event only when
        /// SetPropertyErrors returns true.
        /// </summary>
        private void ValidateStockLength()
        {
            if (ChangeStockLength)
            {
                var errors = new List<string>();

                if (StockLength <= 0)
                {
                    errors.Add("Invalid value for StockLength");
                }

                if (SetPropertyErrors(nameof(StockLength), errors))
                {
                    OnErrorsChanged(nameof(StockLength));
                }
            }
            else
            {
                // With the flag off, the stored errors are replaced by an empty list, so an old
                // invalid value no longer blocks applying once the user unticks the field.
                if (SetPropertyErrors(nameof(StockLength), new List<string>()))
                {
                    OnErrorsChanged(nameof(StockLength));
                }
            }
        }
        /// <summary>
        /// Follows the stock length pattern; for example, Multiplier 0 with ChangeMultiplier set
        /// adds an error and stops the apply.
        /// </summary>
        private void ValidateMultiplier()
        {
            if (ChangeMultiplier)
            {
                var errors = new List<string>();

                if (Multiplier <= 0)
                {
                    errors.Add("Invalid value for Multiplier");
                }

                if (SetPropertyErrors(nameof(Multiplier), errors))
                {
                    OnErrorsChanged(nameof(Multiplier));
                }
            }
            else
            {
                if (SetPropertyErrors(nameof(Multiplier), new List<string>()))
                {
                    OnErrorsChanged(nameof(Multiplier));
                }
            }
        }
        /// <summary>
        /// Rejects a null, empty or whitespace-only part type while ChangePartType is set, and
        /// clears the errors otherwise.
        /// </summary>
        private void ValidatePartType()
        {
            if (ChangePartType)
            {
                var errors = new List<string>();

                if (string.IsNullOrWhiteSpace(PartType))
                {
                    errors.Add("Invalid value for PartType");
                }

                if (SetPropertyErrors(nameof(PartType), errors))
                {
                    OnErrorsChanged(nameof(PartType));
                }
            }
            else
            {
                if (SetPropertyErrors(nameof(PartType), new List<string>()))
                {
                    OnErrorsChanged(nameof(PartType));
                }
            }
        }
    }
}
