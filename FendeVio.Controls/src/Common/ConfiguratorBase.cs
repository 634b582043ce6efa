/*
 * Shared view-model logic for configurators that work with parts and CAD detail files. Detail
 * paths are stored relative to DetailsDirectory, so each path-based method strips a leading
 * backslash before combining. Viewing a detail goes through the navigation service's CadViewer
 * form, editing opens the file with its associated program, and browsing uses the file service's
 * dialog. Parts are looked up first in the partsByPartNumber cache and then through the part
 * service. New parts and picks from the parts list come back from dialogs and go into Parts, the
 * cache or CurrentComponentPart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using FendeVio.Controls.FramingSystems;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Controls.Common
{
    public class ConfiguratorBase : ViewModelBase
    {
        public ConfiguratorBase() { }

        public ConfiguratorBase(IFormNavigationService formNavigationService, IPartService partService, IMessageDialog messageDialog, IFileService fileService)
        {
            this.formNavigationService = formNavigationService;
            this.partService = partService;
            this.messageDialog = messageDialog;
            this.fileService = fileService;
        }

        #region Protected Members

        protected readonly IFormNavigationService formNavigationService;
        protected readonly IPartService partService;
        protected readonly IMessageDialog messageDialog;
        protected readonly IFileService fileService;

        #endregion

        #region Public Properties
        public string DetailsDirectory { get; set; }

        public ObservableCollection<Part> Parts { get; set; }

        public ComponentPartViewModel CurrentComponentPart { get; internal set; }

        #endregion

        #region Command Handlers

        public void OpenCadViewer(ComponentQuickViewModel componentQuickViewModel)
        {
            try
            {
                // This check runs before anything else; the exception is caught below and shown as
                // an error, not propagated.
                if (string.IsNullOrWhiteSpace(DetailsDirectory))
                {
                    throw new InvalidOperationException("DetailsDirectory must be set on the configurator before calling this function.");
               }

                var detailFilePath = componentQuickViewModel.DetailFilePath;
                // Matches one backslash followed by a letter or digit, so \Details\a.dwg becomes
                // Details\a.dwg, while a UNC path such as \\server\x does not match and is kept
                // whole.
                Regex regex = new Regex(@"^\\[a-zA-Z0-9]");
                var isStartWithBackwardslash = regex.IsMatch(detailFilePath);
                if (isStartWithBackwardslash)
                {
                    detailFilePath = detailFilePath.Substring(1);
                }

                // Path.Combine returns its second argument unchanged when that argument is rooted,
                // and a leading backslash counts as rooted, so the strip above is what lets the
                // file resolve under DetailsDirectory.
                var fullPath = System.IO.Path.Combine(DetailsDirectory, detailFilePath);
                var viewmodelparams = new DialogParameters();
                viewmodelparams.Add("filePath", fullPath);
                formNavigationService.Show("CadViewer", viewmodelparams); // DataContext must be a class that implements IDialog
            }
            catch (Exception e)
            {
                messageDialog.ShowError("Error opening Cad Viewer", e);
            }
        }

        internal void HandleUserEnteredNewPart(string partNumber)
        {
            var dialogParameters = new DialogParameters();
            // The dialog starts from a part prefilled with the typed number and a multiplier of 1.
            dialogParameters.Add("initialState", new Part() { PartNumber = partNumber, Multiplier = 1 });
            dialogParameters.Add("mode", "add");
            Part part = null;

            // The callback sets part, and the check below sees a result only if the callback has
            // run by the time ShowDialog returns; a non-Part result leaves part null.
            formNavigationService.ShowDialog("PartDetailsView", dialogParameters, result =>
            {
                part = result as Part;
            }); // DataContext must be a class that implements IDialog

            if (part != null)
            {
                Parts.Add(part);
                // Dictionary.Add throws if this part number is already cached, and by then the
                // part has already been added to Parts.
                partsByPartNumber.Add(part.PartNumber, part);
            }
        }

        #endregion

        #region Helper Functions


        internal void EditCadDetail(string detailFilePath)
        {
            // Unlike the regex in OpenCadViewer, this strips a single leading backslash before any
            // character, but keeps paths that begin with two.
            if (detailFilePath.StartsWith(@"\") && !detailFilePath.StartsWith(@"\\"))
            {
                detailFilePath = detailFilePath.Substring(1);
            }

            var fullPath = System.IO.Path.Combine(DetailsDirectory, detailFilePath);

            // A missing file is reported in a message box that shows its full path instead of
            // throwing; an existing file is opened with its associated program.
            if (System.IO.File.Exists(fullPath))
            {
                System.Diagnostics.Process.Start(fullPath);
                return;
            }

            MessageBox.Show("File not found at \"" + fullPath + "\" ");
        }

        internal Part FindPart(string partNumber)
        {
            // The cache wins. Otherwise the first match from the part service is returned, or null
            // when there is none, and that result is not added to the cache.
            if (partsByPartNumber.ContainsKey(partNumber)) {
                return partsByPartNumber[partNumber];
            }

            var part = partService.FindByPartNumber(partNumber).FirstOrDefault();

            return part;
        }

        #region Part Text Box Popup Handling

        protected Dictionary<string, Part> partsByPartNumber;

        public int SystemId { get; internal set; }

        public void InsertPart(string partNumber)
        {
            // Needs CurrentComponentPart to be set; OpenPartsListCommand can only execute when it
            // is.
            CurrentComponentPart.InputText = partNumber;
        }


        #endregion

        #endregion

        #region Browse 

        private RelayCommand<ComponentQuickViewModel> _BrowseForCadDetailCommand;
        public RelayCommand<ComponentQuickViewModel> BrowseForCadDetailCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _BrowseForCadDetailCommand ?? (_BrowseForCadDetailCommand = new RelayCommand<ComponentQuickViewModel>(
                    ExecuteBrowseForCadDetailCommand, false));
            }
        }
        private void ExecuteBrowseForCadDetailCommand(ComponentQuickViewModel cqvm)
        {
            try
            {
                string startingDirectory = null;
                // An empty or whitespace DetailFilePath skips straight to the DetailsDirectory
                // fallback.
                if (!string.IsNullOrWhiteSpace(cqvm.DetailFilePath))
                {
                    string partialPath = cqvm.DetailFilePath ?? string.Empty;
                    // Any leading backslash is removed here, including the first one of a UNC
                    // pair.
                    if (partialPath.StartsWith(@"\"))
                    {
                        partialPath = partialPath.Substring(1);
                    }

                    // Use the path in the CQVM as the starting directory for the file 
                    // dialog IF the file or its containing directory exist in the file system
                    var fullydefinedPath = fileService.GetParentDirectoryPath( System.IO.Path.Combine(DetailsDirectory, partialPath) );
                    // The starting folder is the parent of the referenced file and is used only if
                    // that folder exists; the file itself does not need to exist.
                    if (fileService.DirectoryExists(fullydefinedPath))
                    {
                        startingDirectory = fullydefinedPath;
                    }
                }

                if (startingDirectory == null)
                {
                    // The provided path didn't resolve to anything in the local file system,
                    // so use the directory where details are stored for the current framing system
                    startingDirectory = DetailsDirectory;

                    // Ensure that the current framing system details directory exists. For example,
                    // if you copied an estimate from another computer that had details stored, but
                    // your computer doesn't have any deatils stored and their directory doesn't yet exist,
                    // make the directory on the user's computer so that a folder browser opens correctly.
                    fileService.EnsureDirectoryExists(startingDirectory);
                }

                // Let the user browse for the file they want to reference
                var filePath = fileService.OpenFileDialog(
                    filter: "CAD Files|*.dwg;*.dxf|All Files (*.*)|*.*", 
                    initialDirectory: startingDirectory);

                // An empty result leaves DetailFilePath unchanged. Otherwise it is replaced by the
                // full path the dialog returned, not by a path relative to DetailsDirectory.
                if (string.IsNullOrWhiteSpace(filePath))
                    return;

                // Update the cqvm with the file path chosen by the user
                cqvm.DetailFilePath = filePath;
            }
            catch (Exception e)
            {
                messageDialog.ShowError("Error browsing for detail", e);
            }
        }

        #endregion

        #region PartsList Dialog

        private RelayCommand _openPartsListCommand;
        public RelayCommand OpenPartsListCommand
        {
            get
            {
                return _openPartsListCommand ?? (_openPartsListCommand = new RelayCommand(
                    ExecuteOpenPartListCommand, CanExecuteOpenPartListCommand, false));
            }
        }

        private bool CanExecuteOpenPartListCommand()
        {
            // This also guards InsertPart, which writes to CurrentComponentPart.
            return CurrentComponentPart != null;
        }

        private void ExecuteOpenPartListCommand()
        {
            try
            {
                var p = new DialogParameters();
                // Opens the parts list in selecting mode; only a Part result is inserted, and
                // anything else ends the command without a message.
                p.Add("inSelectingMode", true);
                Part selectedPart = null;
                formNavigationService.ShowDialog("PartsListView",  p,  result =>
                {
                    selectedPart = result as Part;
                }); // DataContext must be a class that implements IDialog

                if (selectedPart == null)
                {
                    return;
                }

                InsertPart(selectedPart.PartNumber);
            }
            catch (Exception e)
            {
                messageDialog.ShowError("Find Part Error", e);
            }
        }

        #endregion
    }
}
