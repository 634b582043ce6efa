/*
 * Drives a dialog that builds or shows a stock item for a vendor and hands it back to the window
 * that opened it. OnNavigatedTo reads an AddStockItemNavigationRequest from the navigation
 * parameters, resolves the vendor from the current job or else from the API, fills PartNumbers
 * from the data cache and sets StockItem according to the mode. SelectCommand lets the user pick a
 * catalog part number, and SaveCommand, in Create mode, copies that part's catalog description
 * before returning the wrapper. WindowManager is a settable property this class never assigns; the
 * load error path and all three commands call it, so it must be set before navigation or any
 * command runs.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CalvaVex.MVVM.Dialogs;
using Telerik.Windows.Controls;
using DelegateCommand = Prism.Commands.DelegateCommand;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.CutList
{
    /// <summary>
    /// Dialog view model that creates a stock item for the current vendor and returns it through
    /// WindowManager.GoBack.
    /// </summary>
    public class AddStockItemViewModel : FractionViewModel, IWindowManagerAware, INavigationAware
    {
        #region Member Variables

        private readonly IWindowNavigationService _navigationService;
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataCacheClient _dataCacheClient;
        private Vendor _vendor;
        private ModificationMode _mode;
        private bool _isPartEditable;
        private StockItemWrapper _stockItem;
        /// <summary>
        /// Starts non-null, so PartNumbers.Clear in OnNavigatedTo always has a collection to work
        /// on.
        /// </summary>
        private ObservableCollection<string> _partNumbers = new ObservableCollection<string>();
        private bool _hasJobLock;
        private ObservableCollection<Elevation> _elevations;
        private string _finish;
        private bool _isBusy;
        private string _busyMessage;

        #endregion

        #region Constructor

        public AddStockItemViewModel(IWindowNavigationService navigationService, IMessageDialog messageDialog,
            IAppService appService, IApiClient apiClient, IJobOperationsService jobOperationsService,
            IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService, IDataCacheClient dataCacheClient) :
                base(localUserSettingsService, eventAggregator)
        {
            _navigationService = navigationService;
            _messageDialog = messageDialog;
            _appService = appService;
            _apiClient = apiClient;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _dataCacheClient = dataCacheClient;

            Title = "Add Stock Item";
            PartNumbers = new ObservableCollection<string>();

            CancelCommand = new DelegateCommand(CancelCommandExecute);
            SelectCommand = new DelegateCommand(SelectCommandExecute);
            // ObservesProperty re-checks CanSaveCommandExecute only when the StockItem property
            // itself is replaced; this class does not subscribe to the wrapper's own
            // PropertyChanged.
            SaveCommand = new DelegateCommand(SaveCommandExecute, CanSaveCommandExecute).ObservesProperty(() => StockItem);
        }

        #endregion

        #region Properties and Events

        /// <summary>
        /// Used by the load error path, Cancel, Select and Save to close the dialog or open the
        /// picker.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        #endregion

        #region Data Context Properties

        /// <summary>
        /// A plain auto-property that raises no PropertyChanged, so the "Create Stock Item" text
        /// set during navigation shows only where the binding reads it afterwards.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Copied from the request and used for the API vendor lookup, the part cache and the
        /// picker, even when Vendor was taken from the job.
        /// </summary>
        public string VendorId { get; set; }

        public Vendor Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        public ModificationMode Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }

        /// <summary>
        /// Set to true only in Create mode; Edit mode leaves whatever value it already had, which
        /// is false on a new instance.
        /// </summary>
        public bool IsPartEditable
        {
            get { return _isPartEditable; }
            set { SetProperty(ref _isPartEditable, value); }
        }

        public StockItemWrapper StockItem
        {
            get { return _stockItem; }
            set { SetProperty(ref _stockItem, value); }
        }

        public bool HasJobLock
        {
            get { return _hasJobLock; }
            set { SetProperty(ref _hasJobLock, value); }
        }

        public ObservableCollection<Elevation> Elevations
        {
            get { return _elevations; }
            set { SetProperty(ref _elevations, value); }
        }

        public ObservableCollection<string> PartNumbers
        {
            get { return _partNumbers; }
            set { SetProperty(ref _partNumbers, value); }
        }

        public string Finish
        {
            get { return _finish; }
            set { SetProperty(ref _finish, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }

        #endregion

        #region INavigationAware

        /// <summary>
        /// Nothing is reset on leaving; the next OnNavigatedTo overwrites the state instead.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext context)
        {

        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the view, which is
        /// why OnNavigatedTo clears PartNumbers before refilling it.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext context)
        {
            return true;
        }

        /// <summary>
        /// Async void so Prism can call it; every failure is caught here, shown to the user, and
        /// the dialog is closed.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            // Set before the try so the finally block clears the busy state even when reading the
            // request throws.
            BusyMessage = $"Loading...";
            IsBusy = true;

            try
            {
                // Throws if the caller did not pass an AddStockItemNavigationRequest under the
                // "request" key; the catch then closes the dialog.
                var request = (AddStockItemNavigationRequest)context.Parameters["request"];

                Mode = request.Mode;
                VendorId = request.VendorId;

                // The null-conditional means a missing Job takes the else branch, just like a job
                // that has no vendor.
                if (_appService.Job?.Vendor != null)
                {
                    Vendor = _appService.Job.Vendor;
                    // Throws if the job has no finish whose Id matches FinishId, which ends the
                    // load through the catch block.
                    var finish = _appService.Job.Finishes.FirstOrDefault(f => f.Id == _appService.Job.FinishId);
                    Finish = finish.Name;
                }
                else
                {
                    Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);
                }

                // Cleared first so navigating to this dialog again does not append a second copy
                // of the part numbers.
                PartNumbers.Clear();
                // The same VendorId and DatasetId pair is queried again in SaveCommandExecute to
                // find the chosen part's description.
                var parts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                // Numbers are added in the order the cache returns them, with no duplicate check.
                parts.ForEach(p =>
                {
                    PartNumbers.Add(p.PartNumber);
                });

                // Stores the caller's collection object itself, not a copy.
                this.Elevations = request.Elevations;
                // Create starts a new StockItem; Edit shows the StockItem from the request.
                if (Mode == ModificationMode.Create)
                {
                    Title = "Create Stock Item";
                    IsPartEditable = true;
                    // A new item starts at length 0.0.
                    StockItem = new StockItemWrapper(new StockListItem(null, 0.0, 0, 0));
                }
                else if (Mode == ModificationMode.Edit)
                {
                    // The caller's wrapper is bound directly, so edits change it in place; nothing
                    // here restores it when the user cancels.
                    StockItem = request.StockItem;
                }
            }
            catch (Exception ex)
            {
                _messageDialog.ShowMessage(ex.Message);
                // GoBack with no argument closes the dialog without a result.
                WindowManager.GoBack();
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Commands

        public DelegateCommand CancelCommand { get; set; }

        public void CancelCommandExecute()
        {
            // Returns no result; in Edit mode any edits already made stay on the caller's wrapper.
            WindowManager.GoBack();
        }

        public DelegateCommand SelectCommand { get; set; }

        public void SelectCommandExecute()
        {
            // Catalog picker mode scoped to the request's vendor, not to the vendor resolved from
            // the job.
            var request = new PartsPickerRequest(VendorId, PartsPickerMode.CatalogPicker);
            var result = WindowManager.ShowDialog(nameof(PartsPickerView), request);
            // A null result means the picker was dismissed, so the current part number is kept.
            if (result == null) return;
            var part = (Part)result;
            // In Create mode, Save later looks up the description by this number, so it must match
            // a catalog entry.
            StockItem.PartNumber = part.PartNumber;
        }

        public DelegateCommand SaveCommand { get; set; }

        /// <summary>
        /// Unlike the inventory dialog, this does not require a part number before saving.
        /// </summary>
        public bool CanSaveCommandExecute()
        {
            // For example, a new item with no part number and no errors can be saved in Edit mode,
            // but in Create mode Save then fails the catalog lookup and shows the message.
            return (StockItem != null && !StockItem.HasErrors);
        }

        public async void SaveCommandExecute()
        {
            BusyMessage = $"Saving...";
            IsBusy = true;

            try
            {
                // In Edit mode the description is left unchanged and the wrapper is returned
                // without touching the cache.
                if (Mode == ModificationMode.Create)
                {
                    // Get the description of the part
                    var allParts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                    // First throws when the part number is not in the vendor's catalog; the catch
                    // shows the message and keeps the dialog open.
                    var selectedPart = allParts.First(p => p.PartNumber == StockItem.PartNumber);
                    // Overwrites any description the item already had.
                    StockItem.Description = selectedPart.Description;
                }
                // The wrapper, now with the catalog description, is handed back to the caller as
                // the dialog result.
                WindowManager.GoBack(StockItem);
            }
            catch (AggregateException ex)
            {
                // AggregateException must be caught before the general handler; the message shown
                // is the one from GetRootException rather than the aggregate's own summary.
                _messageDialog.ShowMessage(ex.GetRootException().Message);
            }
            catch (Exception ex)
            {
                _messageDialog.ShowMessage(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the dialog's inputs under the "request" key; the constructor chosen fixes Mode.
    /// </summary>
    public class AddStockItemNavigationRequest
    {
        public string VendorId { get; set; }
        public ModificationMode Mode { get; set; }
        public ObservableCollection<Elevation> Elevations { get; set; }
        public StockItemWrapper StockItem { get; set; }

        /// <summary>
        /// Leaves every property at its default, so a caller using it must set Mode, VendorId and,
        /// for Edit, StockItem itself.
        /// </summary>
        public AddStockItemNavigationRequest() { }

        /// <summary>
        /// Create mode: StockItem stays null, since the dialog builds a new item with length 0.0.
        /// </summary>
        public AddStockItemNavigationRequest(string vendorId, ObservableCollection<Elevation> elevations)
        {
            VendorId = vendorId;
            Mode = ModificationMode.Create;
            Elevations = elevations;
        }

        /// <summary>
        /// Edit mode: the given wrapper is shown and edited in place rather than copied.
        /// </summary>
        public AddStockItemNavigationRequest(string vendorId, ObservableCollection<Elevation> elevations,
            StockItemWrapper stockItem)
        {
            VendorId = vendorId;
            Mode = ModificationMode.Edit;
            Elevations = elevations;
            StockItem = stockItem;
        }
    }
}
