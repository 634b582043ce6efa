/*
 * Drives the detail viewer dialog. On opening it reads the filePath parameter; if the file exists
 * it publishes the path as FullPath, which the view uses to load the drawing and which enables
 * Edit. When the file is missing it tells the user whether the Vendor Details folder or only the
 * file is absent, then closes through a posted callback. Edit hands the path to the operating
 * system, which opens it in the associated program.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Components
{
    public class CadViewerViewModel : FendeVio.UIFramework.Mvvm.ViewModelBase, IDialogAware
    {
        public string Title { get; set; } = "Detail Viewer";
        private readonly IFileService fileService;
        private readonly IMessageDialog messageDialog;

        public CadViewerViewModel(IFileService fileService, IMessageDialog messageDialog)
        {
            this.fileService = fileService;
            this.messageDialog = messageDialog;
        }

        public event Action<object> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// Holds the requested path as given; FullPath is set only after the file is confirmed to
        /// exist.
        /// </summary>
        private string _FilePath = null;
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                Set(ref _FilePath, value);
            }
        }

        private string _FullPath = null;
        public string FullPath
        {
            get
            {
                return _FullPath;
            }
            // EditCommand's CanExecute depends on FullPath, so it is re-checked after each change.
            set
            {
                Set(ref _FullPath, value);
                EditCommand.RaiseCanExecuteChanged();
            }
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            try
            {
                FilePath = parameters.GetValue<string>("filePath");
                if (FilePath == null)
                {
                    throw new Exception("The 'filePath' parameter must be set for the Detail Viewer dialog.");
                }
                if (fileService.Exists(FilePath))
                {
                    FullPath = FilePath;
                }
                else
                {
                    // Keeps everything before the first "\Vendor Details\" segment and appends
                    // that folder name again. For example, C:\Cat\Vendor Details\A\x.dwg gives
                    // C:\Cat\Vendor Details. Without that segment, "Vendor Details" is appended to
                    // the whole file path.
                    string vendorDetailsFolderPath = Path.Combine(FilePath.Split(new string[] { "\\Vendor Details\\" }, StringSplitOptions.None)[0], "Vendor Details");
                    if (!fileService.DirectoryExists(vendorDetailsFolderPath))
                    {
                        messageDialog.Show("Detail not found", "File not found. There does not appear to be a 'Vendor Details' folder that resides in the same folder as your vendor .mdb file. Vendor Details are typically stored in a folder at '" + vendorDetailsFolderPath + "'", System.Windows.MessageBoxButton.OK);
                    }
                    else
                    {
                        messageDialog.Show("Detail not found", "A CAD file at '" + FilePath + "' was not found.");
                    }
                    // Post queues the close on the current synchronization context, so it runs
                    // after OnDialogOpening returns instead of while the dialog is still opening.
                    SynchronizationContext.Current.Post(CancelOpening, null);
                }
            }
            catch (Exception ex)
            {
                // A missing parameter or a failing service call shows an error and leaves the
                // dialog open.
                messageDialog.ShowError("Error opening Detail Viewer", ex);
            }
        }

        private void CancelOpening(object ctx)
        {
            RequestClose?.Invoke(null);
        }

        /// <summary>
        /// Calls RequestClose without a null check, unlike CancelOpening, so a listener must
        /// already be attached.
        /// </summary>
        internal void Close()
        {
            this.RequestClose(null);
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
            this.RequestClose(null);
        }

        private RelayCommand _editCommand = null;
        public RelayCommand EditCommand
        {
            get
            {
                // Enabled only while FullPath is set.
                return _editCommand ?? (_editCommand = new RelayCommand(ExecuteEditCommand, () => { return FullPath != null; }));
            }
        }

        private void ExecuteEditCommand()
        {
            try
            {
                if(FullPath != null)
                {
                    
                    // Process.Start with a file path opens it in the program that Windows
                    // associates with its extension.
                    Process.Start(FullPath);
                }
            }
            catch(Exception ex)
            {
                messageDialog.ShowError("Error Opening CAD Editor", ex);
            }
        }
    }
}
