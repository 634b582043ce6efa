/*
 * Drives a page that lists one vendor's CAD details and lets the user delete, download, pick or
 * upload them. Navigation supplies the vendor id and the picker mode, then Refresh loads the
 * headers from the API client. Uploading runs through an overlay: AddCadDetail opens it, the
 * browse commands fill FilesToUpload with paths and with resource names derived from
 * BaseUploadPath, BeginUpload sends each file in turn and marks its entry, and Finish or CancelAdd
 * closes it. IsBusy, UploadIsRunning and UploadIsComplete are shared flags that the commands
 * observe to enable or disable themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Serialization;
using CalvaVex.Mvvm.Collections;
using Arc = devDept.Eyeshot.Entities.Arc;
using FendeVio.Data.Contracts;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Cad
{
    public class CadDetailsViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly IApiClient _apiClient;
        private readonly IMessageDialog _messageDialog;
        private readonly IErrorLogger _errorLogger;
        private readonly IFileService _fileService;
        /// <summary>
        /// Created anew by each BeginUpload and cancelled by CancelAdd and Finish; it stays null
        /// until the first upload, hence the null-conditional calls on it.
        /// </summary>
        private CancellationTokenSource _uploadCancellationTokenSource;

        public string Title { get; set; } = "CAD Details";
        
        private bool _showAddOverlay;
        private ObservableCollection<FileUploadEntry> _filesToUpload = new ObservableCollection<FileUploadEntry>();

        private string _baseUploadPath;
        private bool _overwriteExistingFiles;

        private bool _uploadIsRunning;
        private bool _uploadIsComplete;

        private bool _isBusy;
        private int _displayedResults;
        private int _totalResults;
        
        private ObservableCollection<CadDetailHeaderViewModel> _cadDetailHeaders = new ObservableCollection<CadDetailHeaderViewModel>();
        private ObservableCollection<CadDetailHeaderViewModel> _selectedItems = new ObservableCollection<CadDetailHeaderViewModel>();
        private PickerMode _mode;

        public CadDetailsViewModel(IApiClient apiClient, IMessageDialog messageDialog, IErrorLogger errorLogger, IFileService fileService)
        {
            _apiClient = apiClient;
            _messageDialog = messageDialog;
            _errorLogger = errorLogger;
            _fileService = fileService;
            // Not set here; the IWindowManagerAware property must be assigned before Select runs,
            // because Select calls GoBack on it.
            WindowManager = null!;
        }

        /// <summary>
        /// Derived from Mode, which is why the Mode setter raises a change for this property as
        /// well.
        /// </summary>
        public bool InPickerMode => Mode == PickerMode.Select;

        public IWindowManager WindowManager { get; set; }

        public ToastNotifications.Notifier Toaster { get; set; } = null!;

        public ToastNotifications.Notifier QuickToaster { get; set; } = null!;

        public ToastNotifications.Notifier ToasterQuickTip { get; set; } = null!;

        /// <summary>
        /// Required by BeginUpload, which throws if it is null, and used by Refresh to choose which
        /// headers to load.
        /// </summary>
        public string VendorId { get; set; } = null!;

        public bool ShowAddOverlay
        {
            get => _showAddOverlay;
            set => SetProperty(ref _showAddOverlay, value);
        }

        public string BaseUploadPath
        {
            get => _baseUploadPath;
            set
            {
                SetProperty(ref _baseUploadPath, value);
                // Runs even when the value is unchanged, and rebuilds the ResourceName of every
                // entry already queued against the new base path.
                OnBaseUploadPathChanged();
            }
        }

        public bool OverwriteExistingFile
        {
            get => _overwriteExistingFiles;
            set => SetProperty(ref _overwriteExistingFiles, value);
        }

        public bool UploadIsRunning
        {
            get => _uploadIsRunning;
            set => SetProperty(ref _uploadIsRunning, value);
        }

        public bool UploadIsComplete
        {
            get => _uploadIsComplete;
            set => SetProperty(ref _uploadIsComplete, value);
        }

        public ObservableCollection<FileUploadEntry> FilesToUpload
        {
            get => _filesToUpload;
            set => SetProperty(ref _filesToUpload, value);
        }

        public ObservableCollection<CadDetailHeaderViewModel> CadDetailHeaders
        {
            get => _cadDetailHeaders;
            set => SetProperty(ref _cadDetailHeaders, value);
        }

        public ObservableCollection<CadDetailHeaderViewModel> SelectedItems
        {
            get => _selectedItems;
            set => SetProperty(ref _selectedItems, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public int DisplayedResults
        {
            get => _displayedResults;
            set => SetProperty(ref _displayedResults, value);
        }

        public int TotalResults
        {
            get => _totalResults;
            set => SetProperty(ref _totalResults, value);
        }

        public PickerMode Mode
        {
            get => _mode;
            set
            {
                SetProperty(ref _mode, value);
                RaisePropertyChanged(nameof(InPickerMode));
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Because this is async void, nothing awaits it, so a failure while reading the request or
        /// loading the list is caught and logged here; IsBusy is cleared either way.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsBusy = true;
            try
            {
                // Navigation must pass a CadDetailsPickerViewRequest under the key "request";
                // OpenInSelectMode switches Mode to select mode, otherwise Mode keeps its default.
                var request = navigationContext.Parameters.GetValue<CadDetailsPickerViewRequest>("request");
                if (request.OpenInSelectMode) Mode = PickerMode.Select;

                VendorId = request.VendorId;
                // Runs only after VendorId is set, since Refresh queries by it.
                await Refresh();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _deleteCadDetailCommand;
        public DelegateCommand DeleteCadDetailCommand
        {
            get
            {
                // Enabled only with at least one selection and no running work; observing
                // SelectedItems.Count works because ObservableCollection raises a Count property
                // change on each add and remove.
                return _deleteCadDetailCommand
                       ?? (_deleteCadDetailCommand = new DelegateCommand(DeleteCadDetail, () => SelectedItems.Count > 0 && !IsBusy)
                           .ObservesProperty(() => SelectedItems.Count)
                           .ObservesProperty(() => IsBusy));
            }
        }

        private async void DeleteCadDetail()
        {
            try
            {
                bool result = _messageDialog.Prompt(
                    $"Are you sure you want to delete the {SelectedItems.Count} selected CAD detail(s)?",
                    "Delete CAD Detail(s)?");

                if (!result) return;

                IsBusy = true;

                // NOTE: We can't just use the currently selected list because it goes away when
                // the name is deleted from the collection. So we must first create a safe copy
                // of our selected list
                foreach (var item in SelectedItems.ToList())
                {
                    // Items are deleted one at a time; if a call throws, the loop stops, items
                    // already deleted stay removed from CadDetailHeaders, and the rest stay
                    // listed.
                    await _apiClient.CadDetails.DeleteAsync(item.Wrn.ToString());
                    CadDetailHeaders.Remove(item);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _addCadDetailCommand;
        public DelegateCommand AddCadDetailCommand
        {
            get
            {
                return _addCadDetailCommand
                       ?? (_addCadDetailCommand = new DelegateCommand(AddCadDetail));
            }
        }

        private void AddCadDetail()
        {
            try
            {
                // Resetting both flags re-enables the browse commands, which stay disabled after a
                // finished upload until this runs.
                ShowAddOverlay = true;
                UploadIsComplete = false;
                UploadIsRunning = false;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _selectCommand;
        public DelegateCommand SelectCommand
        {
            get
            {
                return _selectCommand
                       ?? (_selectCommand = new DelegateCommand(Select, () => Mode == PickerMode.Select && SelectedItems.Count > 0)
                           .ObservesProperty(() => Mode)
                           .ObservesProperty(() => SelectedItems.Count));
            }
        }

        private void Select()
        {
            try
            {
                var selectedCadDetailHeaderViewModel = SelectedItems[0];
                // Only the first selected header is handed to GoBack; any further selections are
                // ignored.
                WindowManager.GoBack(selectedCadDetailHeaderViewModel);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _browseCommand;
        public DelegateCommand BrowseCommand
        {
            get
            {
                return _browseCommand ?? (
                    _browseCommand = new DelegateCommand(
                        BrowseForFile,
                        () => !IsBusy && !UploadIsRunning && !UploadIsComplete
                    ).ObservesProperty(() => IsBusy).ObservesProperty(() => UploadIsRunning).ObservesProperty(() => UploadIsComplete));
            }
        }

        private void BrowseForFile()
        {
            try
            {
                FilesToUpload.Clear();
                // Clearing the base path makes each resource name the bare file name without
                // extension, so C:\Work\W1.dwg is queued as W1.
                BaseUploadPath = null;

                var files = _fileService.OpenFileDialog(new OpenFileDialogOptions
                {
                    Filter = "Cad Files|*.dwg;*.dxf|All Files|*.*",
                    Multiselect = true,
                    Title = "Select CAD Detail Files to Upload"
                });

                // A null or empty result returns early and leaves the list empty.
                if (files is null)
                {
                    return;
                }

                if (!files.Any())
                {
                    return;
                }

                foreach (var file in files)
                {
                    var resourceName = CreateResourceNameFromFilePathAndBasePath(file);
                    FilesToUpload.Add(new FileUploadEntry(file, resourceName));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _browseForFolderCommand;
        public DelegateCommand BrowseForFolderCommand
        {
            get
            {
                return _browseForFolderCommand ?? (
                    _browseForFolderCommand = new DelegateCommand(
                        BrowseForFolder,
                        () => !IsBusy && !UploadIsRunning && !UploadIsComplete
                    ).ObservesProperty(() => IsBusy).ObservesProperty(() => UploadIsRunning).ObservesProperty(() => UploadIsComplete));
            }
        }

        private void BrowseForFolder()
        {
            try
            {
                FilesToUpload.Clear();

                // Only the first returned path is used; on a null result the method returns with
                // the list empty and BaseUploadPath unchanged.
                var paths = _fileService.OpenDirectoryDialog(new OpenFolderDialogOptions());
                if (paths is null) return;

                var folderPath = paths[0];

                // Set before any entries are added, so the setter's rename pass runs over an empty
                // list and each new entry is named relative to this folder.
                BaseUploadPath = folderPath;

                // Comes back empty when the folder tree holds more than 200 CAD files, after the
                // user has been told.
                var cadFiles = GetCadFiles(folderPath);

                foreach (var file in cadFiles)
                {
                    FilesToUpload.Add(new FileUploadEntry(file, CreateResourceNameFromFilePathAndBasePath(file)));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _cancelAddCommand;
        public DelegateCommand CancelAddCommand
        {
            get
            {
                return _cancelAddCommand
                       ?? (_cancelAddCommand = new DelegateCommand(CancelAdd));
            }
        }

        private void CancelAdd()
        {
            try
            {
                // Signals the token passed to CreateAsync if an upload has started; it does
                // nothing before the first upload.
                _uploadCancellationTokenSource?.Cancel();
                FilesToUpload.Clear();
                ShowAddOverlay = false;
                BaseUploadPath = null;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _beginUploadCommand;
        public DelegateCommand BeginUploadCommand
        {
            get
            {
                // Enabled only when at least one file is queued and no upload has run since the
                // overlay was opened.
                return _beginUploadCommand ?? (
                    _beginUploadCommand = new DelegateCommand(
                        BeginUpload,
                        () => !IsBusy && !UploadIsRunning && !UploadIsComplete && FilesToUpload.Count > 0
                    ).ObservesProperty(() => IsBusy).ObservesProperty(() => UploadIsRunning).ObservesProperty(() => UploadIsComplete).ObservesProperty(() => FilesToUpload.Count));
            }
        }

        private async void BeginUpload()
        {
            try
            {
                // Checked inside the try, so a missing vendor id is logged and the finally block
                // still marks the upload as complete.
                if (VendorId is null)
                {
                    throw new InvalidOperationException($"{nameof(VendorId)} must be set before calling this function.");
                }

                IsBusy = true;
                UploadIsRunning = true;

                // A new source for each run, so a cancellation from an earlier overlay has no
                // effect on this one.
                _uploadCancellationTokenSource = new CancellationTokenSource();

                // We can't modify a collection while enumerating it
                var filesToUpload = FilesToUpload.ToList();

                foreach (var fileEntry in filesToUpload)
                {
                    // Entries are handled in list order, each going from Uploading to
                    // SuccessfullyUploaded or FailedToUpload before the next starts.
                    fileEntry.State = FileUploadEntryState.Uploading;

                    try
                    {
                        // Read failures are caught for each file below, so one unreadable file
                        // marks only its own entry and the loop moves on.
                        var fileBytes = await File.ReadAllBytesAsync(fileEntry.FilePath);

                        // A .dxf file is sent as Dxf, every other file as Dwg.
                        var uploadCadDetailRequest = new UploadCadDetailRequest(
                            Path.GetExtension(fileEntry.FilePath).Equals(".dxf", StringComparison.InvariantCultureIgnoreCase) ? CadFileType.Dxf : CadFileType.Dwg,
                            new FendeVioResourceName(
                                ResourceOwnerType.CALVOBEX,
                                "detail",
                                VendorId,
                                fileEntry.ResourceName).ToString(),
                            fileBytes);

                        // The token lets cancellation reach the request; any exception other than
                        // those caught below ends the whole loop and is logged by the outer
                        // handler, and later entries keep their earlier state.
                        await _apiClient.CadDetails.CreateAsync(uploadCadDetailRequest, _uploadCancellationTokenSource.Token);

                        fileEntry.State = FileUploadEntryState.SuccessfullyUploaded;

                        // Arbitrary delay here to show green checkmark instead of loading wheel transition each time.
                        // Only applied if the condition is met though so if any of the uploads fail we will get the
                        // full error right away.
                        await Task.Delay(500);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        fileEntry.State = FileUploadEntryState.FailedToUpload;
                        fileEntry.StatusMessage = ex.Message;
                    }
                    catch (ApiException ex)
                    {
                        fileEntry.State = FileUploadEntryState.FailedToUpload;
                        try
                        {
                            // The error body is read as ProblemDetails JSON; if it cannot be
                            // parsed, or parses to null so that reading Detail throws, the generic
                            // message is used instead.
                            var problemDetails = JsonConvert.DeserializeObject<ProblemDetails>(ex.Response);
                            fileEntry.StatusMessage = problemDetails.Detail;
                        }
                        catch
                        {
                            fileEntry.StatusMessage = "The server sent an unexpected error response.";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
                UploadIsRunning = false;
                // Set even after a failure, which keeps browsing and starting another upload
                // disabled until AddCadDetail resets it.
                UploadIsComplete = true;
            }
        }

        private DelegateCommand _finishCommand;
        public DelegateCommand FinishCommand
        {
            get
            {
                return _finishCommand
                       ?? (_finishCommand = new DelegateCommand(Finish));
            }
        }

        private async void Finish()
        {
            try
            {
                // Same teardown as CancelAdd, followed by reloading the list so that newly
                // uploaded details appear.
                _uploadCancellationTokenSource?.Cancel();
                FilesToUpload.Clear();
                ShowAddOverlay = false;
                BaseUploadPath = null;
                await Refresh();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _downloadCommand;
        public DelegateCommand DownloadCommand
        {
            get
            {
                return _downloadCommand ??
                       (_downloadCommand =
                           new DelegateCommand(Download, () =>
                                   SelectedItems.Count > 0)
                               .ObservesProperty(() => SelectedItems.Count));
            }
        }

        private async void Download()
        {
            try
            {
                // Only the first selected item is downloaded, and the suggested name comes from
                // its FileName.
                var sfd = new SaveFileDialog
                {
                    FileName = Path.GetFileName(SelectedItems[0].FileName),
                    Filter = "CAD Files (*.dwg)|*.dwg"
                };

                if (sfd.ShowDialog() != true) return;

                var response = await _apiClient.CadDetails.DownloadFileByKeyAsync(SelectedItems[0].Wrn.ToString());

                // Since our response stream isn't seekable have to read the response into a new memory stream
                var memoryStream = new MemoryStream();
                response.Stream.CopyTo(memoryStream);
                memoryStream.Position = 0;

                // The downloaded bytes are read as DWG into an Eyeshot DesignDocument, which is
                // then written out as an AutoCAD 2013 DWG at the chosen path.
                var reader = new ReadFile(memoryStream, contentType.Dwg);
                reader.DoWork();

                var doc = new DesignDocument();
                reader.OpenTo(doc);

                // File.Create replaces any existing file, and the using block closes it before the
                // toast offers to open its location.
                using (var fs = File.Create(sfd.FileName))
                {
                    var writerParams = new WriteAutodeskParams(doc);
                    writerParams.Version = autodeskVersionType.Autocad2013;
                    var writer = new devDept.Eyeshot.Translators.WriteAutodesk(writerParams, fs);
                    writer.DoWork();
                }

                QuickToaster.ShowSuccessfulExportWithOpenFileLocationAction(sfd.FileName, _fileService);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// VendorId must be set first; exceptions are not caught here but reach the callers, which
        /// log them.
        /// </summary>
        private async Task Refresh()
        {
            var cadDetailHeaders = await _apiClient.CadDetails.GetByVendorIdAsync(VendorId);

            // Clears and refills the existing collection instead of assigning a new one, so views
            // bound to CadDetailHeaders keep their binding.
            CadDetailHeaders.Clear();
            CadDetailHeaders.AddRange(cadDetailHeaders.Select(CadDetailHeaderViewModel.FromModel));
        }

        private void OnBaseUploadPathChanged()
        {
            foreach(var file in FilesToUpload)
            {
                file.ResourceName = CreateResourceNameFromFilePathAndBasePath(file.FilePath);
            }
        }

        /// <summary>
        /// With no base path the result is the file name without extension; with one, the path is
        /// made relative to the base and turned into a slash-separated name.
        /// </summary>
        private string CreateResourceNameFromFilePathAndBasePath(string file)
        {
            var resourceName = string.Empty;

            if (string.IsNullOrWhiteSpace(BaseUploadPath))
            {
                resourceName = Path.GetFileNameWithoutExtension(file);
            }
            else
            {
                // remove the base path, and the file extension, then replace the backslashes with forward slashes
                resourceName = file.Replace(BaseUploadPath.Replace("/", "\\"), string.Empty);
                // Dropping the last four characters removes a dot and a three-letter extension;
                // for base C:\Details and file C:\Details\Walls\W1.dwg the steps give
                // \Walls\W1.dwg, then \Walls\W1, then Walls\W1 after trimming, and finally
                // Walls/W1.
                resourceName = resourceName.Substring(0, resourceName.Length - 4).Trim('\\').Replace("\\", "/");
            }

            return resourceName;
        }

        /// <summary>
        /// Adds a single path and names it by the current BaseUploadPath, the same rule the browse
        /// commands follow.
        /// </summary>
        internal void AddFileToUpload(string file)
        {
            var resourceName = CreateResourceNameFromFilePathAndBasePath(file);

            FilesToUpload.Add(new FileUploadEntry(file, resourceName));
        }

        /// <summary>
        /// Collects .dwg and .dxf paths under the folder; more than 200 gives an empty list and a
        /// message, and any exception while walking the tree is logged, after which the files found
        /// so far are returned.
        /// </summary>
        private List<string> GetCadFiles(string folderPath)
        {
            var cadFiles = new List<string>();

            try
            {
                GetCadFilesRecursive(folderPath, cadFiles, 0);

                if(cadFiles.Count > 200)
                {
                    _messageDialog.ShowMessage("There are too many files to add. Please select a folder with fewer than 200 CAD files.", "Too Many Files");
                    return new List<string>();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }

            return cadFiles;
        }

        /// <summary>
        /// Depth-first walk in which level 0 is the chosen folder, so folders down to level 6 are
        /// searched; the count is checked only on entry, so one folder can push the total well past
        /// 200 before GetCadFiles rejects the whole set.
        /// </summary>
        private void GetCadFilesRecursive(string folderPath, List<string> cadFiles, int level)
        {
            // max level of 6 subfolders deep, and no more than 200 max files
            if (level > 6 || cadFiles.Count > 200) return;

            // The *.d* pattern narrows what the file system returns, and the Where clause keeps
            // only names ending in .dwg or .dxf, in any letter case.
            var cadFilesInFolder = Directory.EnumerateFiles(folderPath, "*.d*")
                 .Where(f =>
                    f.EndsWith(".dwg", StringComparison.InvariantCultureIgnoreCase) ||
                    f.EndsWith(".dxf", StringComparison.InvariantCultureIgnoreCase));

            cadFiles.AddRange(cadFilesInFolder);

            foreach (var subDirectory in Directory.EnumerateDirectories(folderPath))
            {
                GetCadFilesRecursive(subDirectory, cadFiles, level + 1);
            }
        }
    }

    /// <summary>
    /// Passed as the "request" navigation parameter that OnNavigatedTo reads to set the vendor and
    /// the picker mode.
    /// </summary>
    public class CadDetailsPickerViewRequest
    {
        public CadDetailsPickerViewRequest(string vendorId, bool openInSelectMode)
        {
            VendorId = vendorId;
            OpenInSelectMode = openInSelectMode;
        }

        public string VendorId { get; }

        public bool OpenInSelectMode { get; }
    }
}
