/*
 * Runs the copy-job-to-vendor dialog. On opening it lists the user's catalogs sorted by name.
 * Choosing a catalog opens an ADODB connection to that catalog and loads its finishes,
 * preselecting the first one. Copy passes the job id, the chosen finish and that open connection
 * to the copy service, then closes with a CopyToCatalogResult. The connection is shared between
 * selection and copy, is replaced on each new selection, and is closed when the dialog is asked
 * whether it may close.
 */
using ADODB;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FendeVio.Core.Services;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.CopyToCatalogService
{
    public class CopyJobToVendorViewModel : FendeVio.UIFramework.Mvvm.ViewModelBase, IDialogAware
    {
        public string Title { get; set; } = "Copy to Vendor";
        private readonly IAppService appService;
        private readonly IMessageDialog messageDialog;
        private readonly ICopyJobToVendorService copyJobToVendorService;
        private readonly ICatalogOpenerService catalogOpenerService;
        private readonly ICatalogService catalogService;
        /// <summary>
        /// Set from the jobId dialog parameter; it names the source job that Copy duplicates.
        /// </summary>
        private int jobId;
        /// <summary>
        /// Kept open after a catalog is chosen so that Copy can write through it; closed on
        /// reselection or in CanCloseDialog.
        /// </summary>
        private Connection targetConnection = null;

        public CopyJobToVendorViewModel(ICatalogOpenerService catalogOpenerService, ICatalogService catalogService, IAppService appService, IMessageDialog messageDialog, ICopyJobToVendorService copyJobToVendorService)
        {
            this.appService = appService;
            this.messageDialog = messageDialog;
            this.copyJobToVendorService = copyJobToVendorService;
            this.catalogOpenerService = catalogOpenerService;
            this.catalogService = catalogService;
        }

        private List<Catalog> _Catalogs = null;
        public List<Catalog> Catalogs
        {
            get { return _Catalogs; }
            set { Set(ref _Catalogs, value); }
        }

        private Catalog _SelectedCatalog = null;
        public Catalog SelectedCatalog
        {
            get{ return _SelectedCatalog; }
            // Setting a catalog reloads its finishes right away, then re-checks whether Copy can
            // run.
            set
            {
                Set(ref _SelectedCatalog , value);
                OnCatalogSelected();
                CopyCommand.RaiseCanExecuteChanged();
            }
        }

        private List<Finish> _CatalogFinishes = null;
        public List<Finish> CatalogFinishes
        {
            get { return _CatalogFinishes; }
            set { Set(ref _CatalogFinishes, value); }
        }

        private Finish _SelectedFinish = null;
        public Finish SelectedFinish
        {
            get { return _SelectedFinish; }
            set
            {
                Set(ref _SelectedFinish, value);
                CopyCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Clears finishes and the selection first, so a failed load leaves nothing selected and
        /// Copy disabled. The previous connection is closed before the next one is opened. An empty
        /// finish list leaves SelectedFinish null.
        /// </summary>
        public void OnCatalogSelected()
        {
            CatalogFinishes = null;
            SelectedFinish = null;
            if (SelectedCatalog == null)
            {
                return;
            }
            try
            {
                if (targetConnection != null)
                {
                    CloseTargetConnection();
                }
                targetConnection = catalogOpenerService.OpenAndUpdateCatalog(SelectedCatalog.FullPath);
                // Reads finishes through the target connection, so the list comes from the
                // selected catalog.
                FinishService fs = new FinishService(new VendorConnectionProvider(targetConnection));
                CatalogFinishes = fs.Find();
                SelectedFinish = CatalogFinishes.FirstOrDefault();
            }
            catch(Exception ex)
            {
                messageDialog.ShowError("Error Loading Target Catalog", ex);
            }
        }

        private bool _OpenJobWhenComplete = false;
        public bool OpenJobWhenComplete
        {
            get
            {
                return _OpenJobWhenComplete;
            }
            set
            {
                Set(ref _OpenJobWhenComplete, value);
                // Unchecking open-job also unchecks the framing change, which Copy only passes on
                // when the new job is opened.
                if (value == false)
                {
                    ChangeFramingSystemsWhenComplete = false;
                }
            }
        }
        private bool _ChangeFramingSystemsWhenComplete = false;
        public bool ChangeFramingSystemsWhenComplete
        {
            get
            {
                return _ChangeFramingSystemsWhenComplete;
            }
            set
            {
                Set(ref _ChangeFramingSystemsWhenComplete, value);
            }
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            // Sorts by Name with string.CompareTo, which orders by the current culture. Both
            // completion options start checked each time the dialog opens.
            jobId = parameters.GetValue<int>("jobId");
            List <Catalog> catalogs = new List<Catalog>(catalogService.FindForUserId(appService.User.Uid));
            catalogs.Sort((Catalog c1, Catalog c2) => { return c1.Name.CompareTo(c2.Name); });
            Catalogs = catalogs;
            OpenJobWhenComplete = true;
            ChangeFramingSystemsWhenComplete = true;
        }

        public event Action<object> RequestClose;

        public bool CanCloseDialog()
        {
            // Releases the target connection whenever the dialog is asked whether it may close;
            // closing is always allowed.
            CloseTargetConnection();
            return true;
        }

        private void CloseTargetConnection()
        {
            // Skips a null or already closed connection. A failed close is reported, and the field
            // is still cleared.
            if (this.targetConnection != null && targetConnection.State != (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                try
                {
                    this.targetConnection.Close();
                }
                catch (Exception ex)
                {
                    messageDialog.ShowError("Issue closing target DB connection", ex);
                }
                targetConnection = null;
            }
        }

        private RelayCommand _cancelCommand = null;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(() =>
                {
                    RequestClose?.Invoke(null);
                }));
            }
        }

        private RelayCommand _copyCommand = null;
        public RelayCommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new RelayCommand(() =>
                {
                    // Returns the new job's id. Exceptions from the copy are not caught here, so
                    // they leave the dialog open.
                    int NewJobId = copyJobToVendorService.Copy(new CopyToVendorParameters
                    {
                        SourceJobId = jobId,
                        TargetFinishName = SelectedFinish.Name,
                        TargetFinishIndex = SelectedFinish.Index,
                        TargetConnection = targetConnection,
                        User = appService.User
                    });
                    // When the job is not to be opened, the result carries only the success flag;
                    // otherwise it also carries the catalog, the new job id and the framing-change
                    // choice.
                    if(!OpenJobWhenComplete)
                    {
                        RequestClose?.Invoke(new CopyToCatalogResult(true));
                        return;
                    }
                    RequestClose?.Invoke(new CopyToCatalogResult(true, SelectedCatalog, NewJobId, ChangeFramingSystemsWhenComplete));
                }, () =>
                {
                    // Copy needs both a catalog and a finish, since it reads SelectedFinish's name
                    // and index.
                    return SelectedCatalog != null && SelectedFinish != null;
                }));

            }
        }

    }
}
