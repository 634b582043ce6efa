/*
 * A view model for the RhinoFab XML export dialog. Navigation may supply the job name. Export then
 * asks the local settings service for a save path and has RhinoExportService write the file.
 * Afterwards it either opens the file's folder or shows a toast that offers to open it. Cancel
 * steps back through the window manager. WindowManager and Toaster are set through their public
 * setters and must be assigned before Export or Cancel runs.
 */
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.IO;
using System.Windows;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class RhinoCutListExportViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly RhinoExportService _rhinoExportService;
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        #region Fields

        /// <summary>
        /// This is the first argument to the save dialog. It holds the text "FendeVio" until
        /// navigation supplies a job name.
        /// </summary>
        private string _jobName = nameof(FendeVio);
        private bool _openFileLocation;
        private DelegateCommand _exportCommand;
        private DelegateCommand _cancelCommand;

        #endregion

        public RhinoCutListExportViewModel(ILocalUserSettingsService localUserSettingsService,
            RhinoExportService rhinoExportService, IFileService fileService, IErrorLogger errorLogger)
        {
            this._localUserSettingsService = localUserSettingsService;
            this._rhinoExportService = rhinoExportService;
            this._fileService = fileService;
            this._errorLogger = errorLogger;
            // Defaults to true, so the folder opens after export unless the user turns this off.
            _openFileLocation = true;
        }

        public string Title => "Export RhinoFab";

        public string ExportScopeDescription =>
            "Export the optimized job cut list to Glazier Studio / RhinoFab XML (cuts only, no fabrication operations).";

        public bool OpenFileLocation
        {
            get => _openFileLocation;
            set => SetProperty(ref _openFileLocation, value);
        }

        public IWindowManager WindowManager { get; set; }
        public ToastNotifications.Notifier Toaster { get; set; }
        public ToastNotifications.Notifier QuickToaster { get; set; }
        public ToastNotifications.Notifier ToasterQuickTip { get; set; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing or null "jobName" parameter restores the default text, so a name from an
            // earlier navigation is not kept.
            _jobName = navigationContext.Parameters.GetValue<string>("jobName") ?? nameof(FendeVio);
        }

        /// <summary>
        /// Always true, so Prism reuses this instance instead of creating a new one for each
        /// navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // not used
        }

        #region Export Command

        /// <summary>
        /// Created on first access, and the same instance is returned after that.
        /// </summary>
        public DelegateCommand ExportCommand =>
            _exportCommand ?? (_exportCommand = new DelegateCommand(Export));

        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private void Export()
        {
            try
            {
                string path = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                    _jobName, $"{nameof(FendeVio)}_RhinoFab", "Xml files(*.xml) | *.xml", "xml");

                // A null path ends the export with no file written and no message.
                if (path == null)
                    return;

                // Any exception from writing skips the open-folder and toast steps and goes to the
                // handlers below.
                _rhinoExportService.WriteFabSheetToFile(path);

                // Exactly one of these runs: the folder opens, or a success toast shows whose
                // action opens the folder.
                if (OpenFileLocation)
                    _fileService.OpenFileLocation(path);
                else
                    Toaster.ShowSuccessfulExportWithOpenFileLocationAction(path, _fileService);
            }
            catch (IOException ioex) when (ioex.Message.Contains("being used by another process"))
            {
                // Only IOExceptions whose message contains that phrase get this warning. Other
                // IOExceptions fall through to the general handler.
                MessageBox.Show("The file is currently in use by another program. Please close it and try again.",
                    "File in use", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                // Every other exception is logged and nothing is rethrown, so the dialog stays
                // open.
                _errorLogger.Catch2(ex);
            }
        }

        private void Cancel()
        {
            WindowManager.GoBack();
        }

        #endregion
    }
}
