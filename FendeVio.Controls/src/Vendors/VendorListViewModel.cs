/*
 * View model for the Vendor List dialog, which lists the .mdb vendor catalogs registered for the
 * current user and acts on them through commands. OnDialogOpening must run first: it sets UserId,
 * which RefreshCatalogs uses to query catalogService, and then either seeds a sample catalog or
 * preselects the last-used vendor. Every command is created lazily on first read and cached, and
 * the SelectedCatalog setter asks each one to re-query whether it can run. A caller picking a
 * catalog raises RequestClose with that catalog, and a plain close raises it with null. Add, edit,
 * share and open-dialog actions all finish with RefreshCatalogs, which reloads the list and keeps
 * the selection by Id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Collections.ObjectModel;

using GalaSoft.MvvmLight.CommandWpf;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using ADODB;

using FendeVio.Services;
using FendeVio.Entities;
using FendeVio.Services.Migration;
using FendeVio.Services.Settings;
using FendeVio.Data.Services.MSAccess;

using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Vendors
{
    /// <summary>
    /// With ClassInterfaceType.None, COM generates no class interface, so COM clients reach this
    /// object only through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("D4F0C49D-9C8B-4546-85F7-F1524666265E")]
    [ClassInterface(ClassInterfaceType.None)]
	public class VendorListViewModel : ViewModelBase, IDialogAware
    {
        /// <summary>
        /// Dialog caption, settable by the host.
        /// </summary>
        public string Title { get; set; } = "Vendor List";

        /// <summary>
        /// All services come from the constructor and are held for the object's lifetime.
        /// </summary>
        readonly ICatalogService catalogService;
        readonly IStartupService startupService;
        readonly IAppService appService;
        readonly IRecentJobsStore recentJobsStore;
        readonly IMessageDialog messageDialog;
        readonly IFileService fileService;
        readonly IFormNavigationService navigationService;
        readonly ICompactingService compactingService;
        readonly ICatalogUpdateService catalogUpdateService;


        #region UpdatePartsCommand

        private RelayCommand _UpdatePartsCommand;
		public RelayCommand UpdatePartsCommand
		{
			get
			{
				// Has no can-execute predicate, and it passes the selected catalog's file path to
				// the parts-update dialog.
				return _UpdatePartsCommand ?? (_UpdatePartsCommand =
					new RelayCommand(
					() =>
						{
                            try
                            {
                                var parameters = new DialogParameters();
                                // The parts-update dialog reads the file path from the
                                // "targetCatalog" key.
                                parameters.Add("targetCatalog", SelectedCatalog.FullPath);
                                navigationService.ShowDialog("UpdateCatalogPartsView", parameters);
                            }
                            catch (Exception ex)
                            {
                                messageDialog.ShowError("Unexpected error", ex);
                            }
						}));
			}
		}
		#endregion // UpdatePartsCommand

		#region SelectCatalogCommand

		private RelayCommand _SelectCatalogCommand;
        public RelayCommand SelectCatalogCommand
        {
            get
            {
                // The second lambda keeps this command disabled while nothing is selected, and the
                // SelectedCatalog setter re-evaluates it on each change.
                return _SelectCatalogCommand ?? (_SelectCatalogCommand = new RelayCommand(

                    () =>
                        {
                            try
                            {
                                // The selected catalog becomes the close result, which lets a
                                // listener tell a pick apart from the null that CloseCommand
                                // sends.
                                RequestClose?.Invoke(SelectedCatalog);
                            }
                            catch (System.Exception) { }
                        },

                    () => SelectedCatalog != null));
            }
        }

        #endregion // SelectCatalogCommand

        #region CloseCommand

        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand ?? (_CloseCommand = new RelayCommand(

                    () =>
                        {
                            try
                            {
                                // A null result means the dialog closed without choosing a
                                // catalog.
                                RequestClose?.Invoke(null);
                            }
                            catch (System.Exception) { }
                        }));
            }
        }

        #endregion

        /// <summary>
        /// Raised by the Select, Close and Repair &amp; Open commands with either the chosen
        /// catalog or null.
        /// </summary>
        public event Action<object> RequestClose;

        #region Data Bindings

        /// <summary>
        /// Set from appService.User.Uid when the dialog opens, and used as the filter for every
        /// catalog reload.
        /// </summary>
        string UserId { get; set; }

        ObservableCollection<Catalog> _Catalogs;
        public ObservableCollection<Catalog> Catalogs
        {
            get { return _Catalogs; }
            // RefreshCatalogs replaces the whole collection rather than editing it, so Set raises
            // a change notification for the new instance.
            set { Set(ref _Catalogs, value, "Catalogs"); }
        }

        Catalog _SelectedCatalog;
        public Catalog SelectedCatalog
        {
            get { return _SelectedCatalog; }
            set
            {
                // Reading each command property below also creates that command if it does not
                // exist yet. Only Select, Share and Edit have predicates that depend on the
                // selection.
                Set(ref _SelectedCatalog, value, "SelectedCatalog");
                SelectCatalogCommand.RaiseCanExecuteChanged();
                RemoveCatalogCommand.RaiseCanExecuteChanged();
                EditCatalogCommand.RaiseCanExecuteChanged();
                ShareCatalogCommand.RaiseCanExecuteChanged();
                UpdatePartsCommand.RaiseCanExecuteChanged();
                CompactVendorCommand.RaiseCanExecuteChanged();
                RepairAndOpenCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Starts as an empty collection so the multi-row remove can iterate it before the grid has
        /// bound anything.
        /// </summary>
        private ObservableCollection<Catalog> _SelectedItems = new ObservableCollection<Catalog>();
        public ObservableCollection<Catalog> SelectedItems
        {
            get { return _SelectedItems; }
            set { Set(ref _SelectedItems, value, "SelectedItems"); }
        }

        bool _inSelectingMode;
        /// <summary>
        /// Comes from the "selectMode" dialog parameter and defaults to false.
        /// </summary>
        public bool InSelectingMode
        {
            get { return _inSelectingMode; }
            set { Set(ref _inSelectingMode, value, "InSelectingMode"); }
        }

        bool _GetCatalogsHintIsOpen;
        /// <summary>
        /// Set to true only after the sample catalog is seeded for a user who had no catalogs.
        /// </summary>
        public bool GetCatalogsHintIsOpen
        {
            get { return _GetCatalogsHintIsOpen; }
            set { Set(ref _GetCatalogsHintIsOpen, value, "GetCatalogsHintIsOpen"); }
        }

        #endregion



        /// <summary>
        /// Only stores dependencies, and no data is loaded until OnDialogOpening.
        /// </summary>
        public VendorListViewModel(ICatalogService catalogService, IStartupService startupService, IAppService appService, IRecentJobsStore recentJobsStore, IMessageDialog messageDialog, IFileService fileService, IFormNavigationService navigationService, ICompactingService compactingService, ICatalogUpdateService catalogUpdateService)
        {
            this.catalogService = catalogService;
            this.startupService = startupService;
            this.appService = appService;
            this.recentJobsStore = recentJobsStore;
            this.messageDialog = messageDialog;
            this.fileService = fileService;
            this.navigationService = navigationService;
            this.compactingService = compactingService;
            this.catalogUpdateService = catalogUpdateService;
        }

        #region IDialogAware

        public void OnDialogOpening(DialogParameters parameters)
        {
            try
            {
                // Must be set before RefreshCatalogs, because the reload filters by this id.
                UserId = appService.User.Uid;
                // With null parameters the ?. yields null and ?? turns it into false.
                InSelectingMode = parameters?.GetValue<bool>("selectMode") ?? false;

                RefreshCatalogs();
                // For example, a first-time user with no catalogs gets the sample file created,
                // registered under their Uid, reloaded and shown with the download hint. A user
                // with catalogs gets the last-used vendor selected instead.
                if (Catalogs.Count == 0)
                {
                    //  If the user does not seem to have any catalog available, create the sample catalog
                    string SampleCatalogFilePath = startupService.CreateDefaultSampleVendorIfItDoesNotExist();
                    // Stored with the current UserId so that the following reload returns it.
                    catalogService.Insert(new Catalog {
                        Name = "Sample Metal Vendor",
                        FullPath = SampleCatalogFilePath,
                        Uid = UserId
                    });

                    //  ...and refresh the catalogs
                    RefreshCatalogs();

                    //  Open the popup hint on how to download more catalogs
                    GetCatalogsHintIsOpen = true;
                }
                else
                {
                    // Runs only when catalogs exist, so a newly seeded sample is left unselected.
                    SelectTheLastUsedVendor();
                }
            }
            catch (Exception ex)
            {
                // Any failure during opening, including in seeding or preselection, is reported
                // and the dialog stays open with whatever state was reached.
                messageDialog.ShowError("Error opening Vendor List view", ex);
            }
        }

        public bool CanCloseDialog()
        {
            // Closing is never blocked.
            return true;
        }

        #endregion


        #region RepairAndOpenCommand

        RelayCommand _RepairAndOpenCommand;
        public RelayCommand RepairAndOpenCommand
        {
            get
            {
                return _RepairAndOpenCommand ?? (_RepairAndOpenCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            // Opens an ADO connection to the selected .mdb and repairs the catalog
                            // through it. The dialog then closes with that catalog as the result,
                            // in the same way a normal pick does.
                            Connection connection = OpenConnectionToDb(SelectedCatalog.FullPath);
                            catalogUpdateService.RepairAndReset(connection);

                            // Runs only if the repair did not throw; on failure the dialog stays
                            // open and shows the error.
                            RequestClose?.Invoke(SelectedCatalog);
                        }
                        catch(Exception ex)
                        {
                            messageDialog.ShowError("Error during Repair & Open.", ex);
                        }
                    }));
            }
        }

        #endregion


        #region GetMoreCatalogsCommand

        RelayCommand _GetMoreCatalogsCommand;
        public RelayCommand GetMoreCatalogsCommand
        {
            get
            {
                // The reload after the downloader keeps the current selection, because
                // RefreshCatalogs restores it by Id.
                return _GetMoreCatalogsCommand ?? (_GetMoreCatalogsCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            //  Open the Vendor Downloader
                            navigationService.ShowDialog("VendorDownloaderView");

                            //  ... and once it's closed, refresh the catalogs in the Vendor List
                            RefreshCatalogs();
                        }
                        catch (Exception ex)
                        {
                            messageDialog.ShowError("Error opening the Catalog Downloader", ex);
                        }
                    }));
            }
        }

        #endregion

        #region AddExistingCatalogCommand

        RelayCommand _AddExistingCatalogCommand;
        public RelayCommand AddExistingCatalogCommand
        {
            get
            {
                return _AddExistingCatalogCommand ?? (_AddExistingCatalogCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            // The filter limits the picker to .mdb files, and a null return means
                            // the picker was cancelled.
                            string selectedFilePath = fileService.OpenFileDialog("Access Database (.mdb)|*.mdb");
                            if (selectedFilePath == null) { return; }

                            // The chosen file is opened only to read the vendor name stored inside
                            // it.
                            IVendorConnectionProvider vendorConnectionProvider = new VendorConnectionProvider(OpenConnectionToDb(selectedFilePath));
                            
                            IVendorService vendorService = new VendorService(vendorConnectionProvider);
                            // If GetName returns null, the catalog is listed as "Unknown Vendor".
                            string vendorName = vendorService.GetName();

                            // Owned by the current user so that FindForUserId returns it on the
                            // reload.
                            var catalog = new Catalog {
                                Name = vendorName ?? "Unknown Vendor",
                                FullPath = selectedFilePath,
                                Uid = appService.User.Uid
                            };

                            //  insert in db
                            catalogService.Insert(catalog);

                            //  refresh the catalogs collection and the UI
                            RefreshCatalogs();
                            // Selects by the Id the catalog object holds after Insert. If the
                            // reloaded list has no catalog with that Id, the previous selection
                            // stays.
                            SelectCatalog(catalog.Id);  //  select the newly inserted vendor
                        }
                        catch(Exception ex)
                        {
                            messageDialog.ShowError("Error adding catalog", ex);
                        }
                    }
                ));
            }
        }

        #endregion

        #region CompactVendorCommand

        RelayCommand _CompactVendorCommand;
        public RelayCommand CompactVendorCommand
        {
            get
            {
                return _CompactVendorCommand ?? (_CompactVendorCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            // Compacting is refused only when all of these hold: a catalog is
                            // current, its connection exists and is not closed (ADO State 0), and
                            // its file path equals the selected catalog's path exactly as a
                            // string.
                            if(appService.CurrentCatalog != null && appService.CatalogConnection != null && appService.CatalogConnection.State != 0 && appService.CatalogConnection.GetDatabaseFilePath() == SelectedCatalog.FullPath)
                            {
                                messageDialog.Show("Cannot Compact", "You currently have this catalog open. Open a different catalog before compacting this one.");
                                return;
                            }

                            // Runs only for catalogs that are not the open one.
                            compactingService.Compact(SelectedCatalog.FullPath);
                        }
                        catch (Exception ex)
                        {
                            messageDialog.ShowError("Error compacting vendor.", ex);
                        }
                    }));
            }
        }

        #endregion



        #region ShareCatalogCommand

        RelayCommand _ShareCatalogCommand;
        public RelayCommand ShareCatalogCommand
        {
            get
            {
                return _ShareCatalogCommand ?? (_ShareCatalogCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            // Sharing means clearing the owner Uid and saving. The reload that
                            // follows re-reads the list for UserId.
                            SelectedCatalog.Uid = null;
                            catalogService.Update(SelectedCatalog);
                            RefreshCatalogs();
                        }
                        catch(Exception) { }
                    },
                    () => SelectedCatalog != null));
            }
        }

        #endregion

        #region EditCatalogCommand

        RelayCommand _EditCatalogCommand;
        public RelayCommand EditCatalogCommand
        {
            get
            {
                return _EditCatalogCommand ?? (_EditCatalogCommand = new RelayCommand(
                    () =>
                        {
                            try
                            {
                                string selectedFilePath = fileService.OpenFileDialog("Access Database (.mdb)|*.mdb");
                                if (selectedFilePath == null) { return; }   //  maybe canceled in the dialog

                                // Edits the selected object in place and changes only its file
                                // path, so Name and Id stay the same.
                                var catalog = this.SelectedCatalog;
                                catalog.FullPath = selectedFilePath;
                                catalogService.Update(catalog);

                                RefreshCatalogs();
                                // Catalog.Id is unchanged by the edit, so the same row is selected
                                // again after the reload.
                                SelectCatalog(catalog.Id);  //  select the newly updated vendor
                            }
                            catch(Exception) { }
                        },
                    () => SelectedCatalog != null));
            }
        }

        #endregion



        #region SaveCatalogListItemCommand

        RelayCommand<GridViewRowEditEndedEventArgs> _saveCatalogListItemCommand;
        public RelayCommand<GridViewRowEditEndedEventArgs> SaveCatalogListItemCommand
        {
            // Receives the grid's row-edit-ended event arguments.
            get { return _saveCatalogListItemCommand ?? (_saveCatalogListItemCommand = new RelayCommand<GridViewRowEditEndedEventArgs>(SaveCatalogListItemCommandExecute)); }
        }

        void SaveCatalogListItemCommandExecute(GridViewRowEditEndedEventArgs e)
        {
            try
            {
                // A cancelled edit writes nothing to the store.
                if (e.EditAction == GridViewEditAction.Cancel) { return; }

                // The edited row item is saved as a whole through catalogService.Update.
                Catalog catalog = (Catalog)e.NewData;

                //  Update it in the database
                catalogService.Update(catalog);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error saving catalog item", ex);
            }
        }

        #endregion

        #region ValidateCatalogCommand

        RelayCommand<GridViewRowValidatingEventArgs> _validateCatalogCommand;
        public RelayCommand<GridViewRowValidatingEventArgs> ValidateCatalogCommand
        {
            get { return _validateCatalogCommand ?? (_validateCatalogCommand = new RelayCommand<GridViewRowValidatingEventArgs>(ExecuteValidateCatalogCommand)); }
        }

        void ExecuteValidateCatalogCommand(GridViewRowValidatingEventArgs e)
        {
            try
            {
                // Only try to validate if it's an edit
                if (e.EditOperationType == GridViewEditOperationType.Edit)
                {
                    // Both checks run separately, so a row with a blank name and a blank path gets
                    // two validation results.
                    Catalog catalog = (Catalog)e.Row.Item;

                    //  Validation for the file path
                    if (string.IsNullOrWhiteSpace(catalog.FullPath))
                    {
                        // Marking the row invalid with a per-cell message ties the error to the
                        // FullPath column.
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult { PropertyName = "FullPath", ErrorMessage = "File path is required." });
                    }

                    //  Validation for Name
                    if (string.IsNullOrWhiteSpace(catalog.Name))
                    {
                        e.IsValid = false;
                        e.ValidationResults.Add(new GridViewCellValidationResult { PropertyName = "Name", ErrorMessage = "Name is required." });
                    }
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error validating catalog row", ex);
                // An exception during validation counts as a failure, not a pass.
                e.IsValid = false;
            }
        }
        #endregion

        #region RemoveCatalogCommand

        RelayCommand _removeCatalogCommand;
        public RelayCommand RemoveCatalogCommand
        {
            // Has no can-execute predicate, so the command is enabled even with no selection.
            get { return _removeCatalogCommand ?? (_removeCatalogCommand = new RelayCommand(RemoveCatalogComandExecute)); }
        }

        void RemoveCatalogComandExecute()
        {
            try
            {
                // Stops before any prompt if the selection collection has been set to null.
                if(SelectedItems == null) { return; }

                // Set up the validation message
                MessageBoxResult result = messageDialog.Show("The selected catalog(s) will be removed from the list, but will still exist on your computer. Continue?", "Remove the catalog(s)?", MessageBoxButton.YesNo);

                // Exit if the user chooses not to remove the catalogs
                if (result != MessageBoxResult.Yes) { return; }

                // Iterates a copy so that changes to SelectedItems during the loop, such as rows
                // leaving the grid, cannot break the enumeration.
                foreach (var catalog in SelectedItems.ToList())
                {
                    // Each catalog is deleted from the store before it leaves the list. If a later
                    // delete throws, the earlier ones stay removed and the rest remain.
                    catalogService.Delete(catalog.Id);

                    Catalogs.Remove(catalog);
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error removing catalogs", ex);
            }
        }

        #endregion

        #region RemoveCatalogListItemCommand

        RelayCommand<GridViewDeletingEventArgs> _removeCatalogListItemCommand;
        public RelayCommand<GridViewDeletingEventArgs> RemoveCatalogListItemCommand
        {
            get { return _removeCatalogListItemCommand ?? (_removeCatalogListItemCommand = new RelayCommand<GridViewDeletingEventArgs>(ExecuteRemoveCatalogListItemCommand)); }
        }

        void ExecuteRemoveCatalogListItemCommand(GridViewDeletingEventArgs e)
        {
            try
            {
                // Set up the validation message
                MessageBoxResult result = messageDialog.Show("The selected catalog(s) will be removed from the list, but will still exist on your computer. Continue?", "Remove the catalog(s)?", MessageBoxButton.YesNo);

                // Exit if the user chooses not to remove the catalogs
                if (result != MessageBoxResult.Yes) { e.Cancel = true; return; }

                // Only the store is updated here, and the grid removes the rows itself unless
                // e.Cancel is set.
                foreach (var catalog in e.Items.Cast<Catalog>())
                {
                    catalogService.Delete(catalog.Id);
                }
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error removing catalogs", ex);
                // Cancelling keeps the rows in the grid when the delete fails. Declining the
                // prompt also cancels.
                e.Cancel = true;
            }
        }

        #endregion


        #region CatalogDoubleClickedCommand

        RelayCommand<Catalog> _catalogDoubleClickedCommand;
        public RelayCommand<Catalog> CatalogDoubleClickedCommand
        {
            get { return _catalogDoubleClickedCommand ?? (_catalogDoubleClickedCommand = new RelayCommand<Catalog>(ExecuteCatalogDoubleClickedCommand)); }
        }

        void ExecuteCatalogDoubleClickedCommand(Catalog catalog)
        {
            if (catalog != null)
            {
                // Runs SelectCatalogCommand, which closes with SelectedCatalog, not with the
                // catalog passed in. The argument is only checked for null.
                SelectCatalogCommand.Execute(null);
            }
        }

        #endregion


        #region Exposed logic

        /// <summary>
        /// Deletes from the store only, and Catalogs does not change until the next reload.
        /// </summary>
        public void RemoveCatalogs(IEnumerable<Catalog> catalogsToRemove)
        {
            foreach(Catalog catalog in catalogsToRemove)
            {
                catalogService.Delete(catalog.Id);
            }
        }

        /// <summary>
        /// Attempts to select the vendor from the catalogs collection that was last used
        /// </summary>
        void SelectTheLastUsedVendor()
        {
            string lastUsedVendorPath;
            // If a catalog is currently open, then we know for sure which vendor was last used
            if (appService.ACatalogIsOpen)
            {
                // An open catalog's connection file path counts as the last-used vendor ahead of
                // recent jobs.
                lastUsedVendorPath = appService.CatalogConnection.GetDatabaseFilePath();
            }
            else // if there's no catalog open, but the recent jobs contains a job, we can just read the last one from the recentJobs file...
            {
                // Gives null when there is no last job, and in that case no selection is made.
                lastUsedVendorPath = recentJobsStore.GetLastJob()?.VendorPath;
            }

            if (lastUsedVendorPath != null)
            {
                // Matching is exact string equality on FullPath. With no match, FirstOrDefault
                // sets SelectedCatalog to null.
                SelectedCatalog = Catalogs
                    .FirstOrDefault(c => c.FullPath == lastUsedVendorPath);
            }
        }

        /// <summary>
        /// An unknown id leaves the current selection untouched.
        /// </summary>
        public void SelectCatalog(int id)
        {
            Catalog catalogToSelect = Catalogs.FirstOrDefault(c => c.Id == id);
            if(catalogToSelect != null)
            {
                SelectedCatalog = catalogToSelect;
            }
        }

        /// <summary>
        /// Refreshes the "Catalogs", and selects the one that was selected at the time of this method call.
        /// </summary>
        void RefreshCatalogs()
        {
            // The Id is captured before the reload because the reload builds new Catalog
            // instances. For example, if Id 7 was selected, the new object with Id 7 is selected.
            // If Id 7 is gone, SelectedCatalog keeps the old object.
            int? prevSelectedCatalogId = SelectedCatalog?.Id;

            // Only catalogs that FindForUserId returns for UserId are listed.
            Catalogs = new ObservableCollection<Catalog>(catalogService.FindForUserId(UserId));

            if(prevSelectedCatalogId != null)
            {
                SelectCatalog((int)prevSelectedCatalogId);
            }
        }
        #endregion

        #region Utils
        
        static Connection OpenConnectionToDb(string dbPath)
		{
			ConnectionClass connection = new ConnectionClass();
			// Opens through the Jet 4.0 OLE DB provider with an empty user name and password.
			connection.Open("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbPath, "", "", -1);
			// Returns the open connection.
			return connection;
		}
        #endregion
    }
}
