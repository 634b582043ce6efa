/*
 * Backs the dialog that edits the optimizer's vendor cut settings. OnDialogOpening loads the
 * settings record, Save and Close writes it back and asks to close with true, and Cancel asks to
 * close with false without saving. If loading fails, the error is shown and the dialog asks to
 * close with false, so it does not stay open without settings.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.CutList
{
    public class VendorSettingsViewModel : ViewModelBase, IDialogAware
    {
        private readonly IVendorSettingsService vendorSettingsService;
        private readonly IMessageDialog messageDialog;

        public string Title { get; set; } = "Optimizer Cut Settings";

        public VendorSettingsViewModel(IVendorSettingsService vendorSettingsService, IMessageDialog messageDialog)
        {
            this.vendorSettingsService = vendorSettingsService;
            this.messageDialog = messageDialog;
        }

        /// <summary>
        /// Replaced each time the dialog opens. It is written back to storage only by Save and
        /// Close.
        /// </summary>
        public VendorSettings VendorSettings { get; private set; }

        #region DialogAware
        public event Action<object> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            try
            {
                VendorSettings = vendorSettingsService.Find();
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error opening Vendor Settings", ex);
                // Closes with the same false result that Cancel uses.
                RequestClose?.Invoke(false);
            }
        }
        #endregion

        #region CommandBindings
        private RelayCommand _saveAndCloseCommand;
        public RelayCommand SaveAndCloseCommand
        {
            get
            {
                return _saveAndCloseCommand
                    ?? (_saveAndCloseCommand = new RelayCommand(ExecuteSaveAndCloseCommand));
            }
        }
        private void ExecuteSaveAndCloseCommand()
        {
            try
            {
                vendorSettingsService.Save(VendorSettings);
                // Close is requested only after Save returns. If Save throws, the error is shown
                // and the dialog stays open, so the user can try again or cancel.
                RequestClose?.Invoke(true);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error saving and closing.", ex);
            }
        }

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand));
            }
        }
        /// <summary>
        /// Nothing is saved here; any changes to VendorSettings stay only in memory and are not
        /// written to storage.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                RequestClose?.Invoke(false);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error closing vendor settings on cancel command.", ex);
            }
        }
        #endregion
    }
}
