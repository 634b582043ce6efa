/*
 * View model for a dialog that copies all parts from one catalog database file into another. The
 * target path is preset from the "targetCatalog" dialog parameter, and either path can be picked
 * through an .mdb file dialog. Each path setter re-evaluates UpdateCommand, which is enabled only
 * while both paths are non-blank. Running the update checks that both files exist, hands them to
 * the part copy service, reports success and asks the host to close the dialog. Failures are shown
 * and the dialog stays open.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Vendors
{
    public class UpdateCatalogPartsViewModel : ViewModelBase, IDialogAware
    {
        private readonly IPartCopyService partCopyService;
        private readonly IFileService fileService;
        private readonly IMessageDialog messageDialog;

        private string _FromCatalogPath;
        private string _ToCatalogPath;

        private RelayCommand _cancelCommand;
        private RelayCommand _UpdateCommand;
        private RelayCommand _browseForFromFile;
        private RelayCommand _browseForToFile;

        public string Title { get; set; } = "Update Catalog";

        public UpdateCatalogPartsViewModel(IPartCopyService partCopyService, IFileService fileService, IMessageDialog messageDialog)
        {
            this.partCopyService = partCopyService;
            this.fileService = fileService;
            this.messageDialog = messageDialog;
        }

        public event Action<object> RequestClose;

        public string FromCatalogPath
        {
            get { return _FromCatalogPath; }
            set
            {
                // Raising CanExecuteChanged after every change keeps the Update button in step
                // with the two paths; reading UpdateCommand here creates the command if it does
                // not exist yet.
                Set(ref _FromCatalogPath, value);
                UpdateCommand.RaiseCanExecuteChanged();
            }
        }

        public string ToCatalogPath
        {
            get { return _ToCatalogPath; }
            set
            {
                Set(ref _ToCatalogPath, value);
                UpdateCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            // Only the target is preset, so the user must choose the source before UpdateCommand
            // can run.
            ToCatalogPath = parameters.GetValue<string>("targetCatalog");
        }

        /// <summary>
        /// Commands are created on first access and cached in their backing fields.
        /// </summary>
        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, false));
        private void ExecuteCancelCommand()
        {
            // Closes with a null result, the same value a successful update sends.
            RequestClose?.Invoke(null);
        }

        /// <summary>
        /// Enabled only when both paths contain non-whitespace text; for example, FROM set and TO
        /// blank keeps the command disabled.
        /// </summary>
        public RelayCommand UpdateCommand => _UpdateCommand ?? (_UpdateCommand = new RelayCommand(ExecuteUpdateCommand, () => !(String.IsNullOrWhiteSpace(FromCatalogPath) || String.IsNullOrWhiteSpace(ToCatalogPath)), false));

        public RelayCommand BrowseForFromFile => _browseForFromFile ?? (_browseForFromFile = new RelayCommand(ExecuteBrowseForFromFile, false));

        private void ExecuteBrowseForFromFile()
        {
            var filename = fileService.OpenFileDialog("Access Database (.mdb)|*.mdb");
            // A null result from the file dialog leaves the current path unchanged.
            if (filename == null)
            {
                return;
            }
            FromCatalogPath = filename;
        }

        public RelayCommand BrowseForToFile => _browseForToFile ?? (_browseForToFile = new RelayCommand(ExecuteBrowseForToFile, false));

        private void ExecuteBrowseForToFile()
        {
            var filename = fileService.OpenFileDialog("Access Database (.mdb)|*.mdb");
            if (filename == null)
            {
                return;
            }
            ToCatalogPath = filename;
        }

        private void ExecuteUpdateCommand()
        {
            try
            {
                // Existence is checked here because the can-execute rule tests only for non-blank
                // text. The FROM file is checked first, and each missing file stops the run with
                // its own message.
                if (!fileService.Exists(FromCatalogPath))
                {
                    messageDialog.Show("The FROM file was not found.", "File not found");
                    return;
                }
                if (!fileService.Exists(ToCatalogPath))
                {
                    messageDialog.Show("The TO file was not found.", "File not found");
                    return;
                }

                // The success message and closing follow only if the copy returns without
                // throwing.
                partCopyService.CopyAllPartsToVendor(FromCatalogPath, ToCatalogPath);
                messageDialog.Show("Parts and finishes copied successfully", "Copy Operation Complete");
                RequestClose?.Invoke(null);
            }
            catch (Exception ex)
            {
                // Any exception goes to the error dialog with context. RequestClose is not raised,
                // so the user can change the paths and try again.
                messageDialog.ShowError("Error updating catalog", ex);
            }
        }


    }
}
