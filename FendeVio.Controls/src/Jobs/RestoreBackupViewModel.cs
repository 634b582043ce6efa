/*
 * Backs a dialog that restores one job from a backup database. Opening the dialog opens the backup
 * file through the catalog opener and lists its jobs. That connection stays in a field until the
 * dialog closes or another backup is opened. Import makes the backup connection the vendor
 * connection, loads the selected job and exports it to JSON. It then switches back to the previous
 * connection before importing that JSON. The previous connection is put back on both the success
 * and the error path.
 */
using ADODB;
using GalaSoft.MvvmLight.CommandWpf;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Data;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Jobs
{
    public class RestoreBackupViewModel : ViewModelBase, IDialogAware
    {
        private readonly IKernel kernel;
        private readonly IAppService appService;
        private readonly ICatalogOpenerService catalogOpenerService;
        private readonly IMessageDialog messageDialog;
        private readonly IConnectionManager connectionManager;

        /// <summary>
        /// ADO connection to the backup database, shared by the job list and the import; closed by
        /// EnsureActiveConnectionIsClosed.
        /// </summary>
        private Connection connection;

        public string Title { get; set; } = "Restore from Backup DB";

        public RestoreBackupViewModel(IKernel kernel, IAppService appService, 
                        ICatalogOpenerService catalogOpenerService, IMessageDialog messageDialog,
                        IConnectionManager connectionManager)
        {
            this.kernel = kernel;
            this.appService = appService;
            this.catalogOpenerService = catalogOpenerService;
            this.messageDialog = messageDialog;
            this.connectionManager = connectionManager;
        }

        public event Action<object> RequestClose;

        private string _BackupDbPath;
        public string BackupDbPath
        {
            get => _BackupDbPath;
            set => Set(ref _BackupDbPath, value);
        }

        private JobModel _SelectedJob;
        public JobModel SelectedJob
        {
            get => _SelectedJob;
            set
            {
                Set(ref _SelectedJob, value);
                // Re-evaluates the import command's canExecute, which requires a selected job.
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        private List<JobModel> _Jobs;
        public List<JobModel> Jobs
        {
            get => _Jobs;
            set => Set(ref _Jobs, value);
        }


        public bool CanCloseDialog()
        {
            // Each close request also closes the backup connection, and closing is never refused.
            EnsureActiveConnectionIsClosed(); 
            return true;
        }


        public void OnDialogOpening(DialogParameters parameters)
        {
            var backupPath = parameters.GetValue<string>("backupPath");
            OpenConnection(backupPath);
        }

        private void OpenConnection(string backupDbPath)
        {
            // Any earlier backup connection is closed before the field is overwritten.
            EnsureActiveConnectionIsClosed();

            try
            {
                connection = catalogOpenerService.OpenAndUpdateCatalog(backupDbPath);
                var jobsService = new JobService(new VendorConnectionProvider(connection));
                Jobs = jobsService.Find().ToList();
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening Backup DB", ex);
                // On failure the list is cleared and the dialog asks to close with a null result.
                Jobs = null;
                RequestClose?.Invoke(null);
            }
        }

        private void EnsureActiveConnectionIsClosed()
        {
            // Only an open connection is closed, and errors from Close are swallowed so cleanup
            // cannot interrupt closing the dialog.
            if (connection != null && connection.State == (int)ObjectStateEnum.adStateOpen)
            {
                try
                {
                    connection.Close();
                }
                catch { }
            }
        }

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(
                    () => RequestClose?.Invoke(null), false));
            }
        }



        private RelayCommand importCommand;
        public RelayCommand ImportCommand
        {
            get
            {
                return importCommand ?? (importCommand = new RelayCommand(
                    () => ExecuteImportCommand(), () => SelectedJob != null, false));
            }
        }
        private void ExecuteImportCommand()
        {
            // Saved so the vendor connection can be put back after exporting and again in the
            // catch block.
            var previousConn = connectionManager.GetVendorConnection();

            try
            {
                connectionManager.SetVendorConnection(connection);

                // These services are resolved from the kernel after the backup connection has been
                // set as the vendor connection, not at construction.
                var userDefaultsService = kernel.Get<IUserDefaultsService>();
                var userDefaults = userDefaultsService.FindOne(appService.User.Id);

                var drawingSettingsService = kernel.Get<IDrawingSettingsService>();
                var drawingSettings = drawingSettingsService.FindByUserId(appService.User.Id);

                var jobLoaderService = kernel.Get<IJobLoaderService>();
                var jobModel = jobLoaderService.Load(SelectedJob.Id, userDefaults, appService.CurrentCatalog.FullPath, drawingSettings.HorizontalGlassStopsRunFullLength);

                var exportService = kernel.Get<IJobExportService>();
                var exportJson = exportService.ExportJobToJson(jobModel, appService.AppVersion, true);

                // Switching back happens after the export and before the import, so the import
                // runs with the connection that was active before this command began.
                connectionManager.SetVendorConnection(previousConn);

                var importService = kernel.Get<IJobImportService>();
                importService.ImportJobFromJson(exportJson, appService.AppVersion);

                messageDialog.Show("Successfully restored", $"The job '{SelectedJob.Name}' was successfully restored.");
            }
            catch (Exception ex)
            {
                // Puts back the saved connection whichever step failed; if it had already been
                // restored, this simply sets it again.
                connectionManager.SetVendorConnection(previousConn);
                messageDialog.ShowError("Error import from backup DB", ex);
            }

        }
    }
}
