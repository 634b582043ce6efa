/*
 * Collects an inventory item for a vendor's part in a dialog window and hands it back to the
 * window that opened it. Navigation passes an AddInventoryItemNavigationRequest, and OnNavigatedTo
 * reads its mode, vendor id and elevations. It then resolves the vendor, either from the current
 * job or from the API, fills PartNumbers from the data cache, and creates or adopts the
 * InventoryItemWrapper. The Select command copies a part number chosen in the catalog picker into
 * the item. Save stays disabled until the item has a part number and no errors, and then returns
 * the item through WindowManager.GoBack. Cancel, Save and the load-error path all close through
 * WindowManager, so it must be assigned before any of them run.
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
using FendeVio.Data.Services;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.CutList
{
    /// <summary>
    /// Prism calls the INavigationAware members on navigation, and the window host assigns
    /// WindowManager through IWindowManagerAware.
    /// </summary>
    public class AddInventoryItemViewModel : FractionViewModel, IWindowManagerAware, INavigationAware
    {
        #region Member Variables

        private readonly IWindowNavigationService _navigationService;
        private readonly ApiClient apiClient;
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataCacheClient _dataCacheClient;
        private Vendor _vendor;
        private ModificationMode _mode;
        private bool _hasJobLock;
        private bool _isPartEditable;
        private InventoryItemWrapper _inventoryItem;
        private ObservableCollection<Elevation> _elevations;
        private ObservableCollection<string> _partNumbers;
        private string _finish;
        private bool _isBusy;
        private string _busyMessage;

        #endregion

        #region Constructor

        public AddInventoryItemViewModel(IWindowNavigationService navigationService, ApiClient apiClient, IMessageDialog messageDialog,
            IAppService appService, IJobOperationsService jobOperationsService, IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService, IDataCacheClient dataCacheClient) : base(localUserSettingsService, eventAggregator)
        {
            _navigationService = navigationService;
            this.apiClient = apiClient;
            _messageDialog = messageDialog;
            _appService = appService;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _dataCacheClient = dataCacheClient;

            Title = "Add Inventory Item";
            PartNumbers = new ObservableCollection<string>();

            CancelCommand = new DelegateCommand(CancelCommandExecute);
            SelectCommand = new DelegateCommand(SelectCommandExecute);
            // ObservesProperty only requeries CanExecute when the InventoryItem reference is
            // replaced; changes inside the item reach SaveCommand through the handler below.
            SaveCommand = new DelegateCommand(SaveCommandExecute, CanSaveCommandExecute).ObservesProperty(() => InventoryItem);
        }

        #endregion

        #region Properties and Events

        /// <summary>
        /// Subscribed to the current item in OnNavigatedTo, so every property change of that item
        /// makes SaveCommand re-run CanSaveCommandExecute.
        /// </summary>
        private void InventoryItem_PropertyChagedHandler(object sender, PropertyChangedEventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        public IWindowManager WindowManager { get; set; }

        #endregion

        #region Data Context Properties

        public string Title { get; set; }

        /// <summary>
        /// The single key used for the vendor lookup, the part cache query, the picker request and
        /// the part search in Save.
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

        public bool HasJobLock
        {
            get { return _hasJobLock; }
            set { SetProperty(ref _hasJobLock, value); }
        }

        public bool IsPartEditable
        {
            get { return _isPartEditable; }
            set { SetProperty(ref _isPartEditable, value); }
        }

        public InventoryItemWrapper InventoryItem
        {
            get { return _inventoryItem; }
            set { SetProperty(ref _inventoryItem, value); }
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

        public void OnNavigatedFrom(NavigationContext context)
        {

        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for any navigation to the view instead of
        /// creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext context)
        {
            return true;
        }

        /// <summary>
        /// Every await and cast sits inside the try, so failures are caught here rather than
        /// escaping the async void method.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            // The busy flag is set before any work and cleared in finally, so the indicator turns
            // off on both success and failure.
            BusyMessage = $"Loading...";
            IsBusy = true;

            try
            {
                // The caller must store an AddInventoryItemNavigationRequest under "request"; any
                // other value makes the cast throw, and the catch shows the message and goes back.
                var request = (AddInventoryItemNavigationRequest)context.Parameters["request"];

                Mode = request.Mode;
                VendorId = request.VendorId;

                // A loaded job with a vendor supplies both the vendor and the name of its selected
                // finish; otherwise the vendor is fetched by VendorId and Finish keeps whatever
                // value it already had.
                if (_appService.Job?.Vendor != null)
                {
                    this.Vendor = _appService.Job.Vendor;
                    var finish = _appService.Job.Finishes.FirstOrDefault(f => f.Id == _appService.Job.FinishId);
                    Finish = finish.Name;
                }
                else
                {
                    this.Vendor = await apiClient.Vendors.GetByIdAsync(VendorId);
                }

                // Cleared before refilling, so navigating again onto this reused instance does not
                // duplicate part numbers.
                PartNumbers.Clear();
                var parts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                parts.ForEach(p =>
                {
                    PartNumbers.Add(p.PartNumber);
                });

                this.Elevations = request.Elevations;
                // Create starts from a new wrapper. Edit adopts the caller's wrapper, so changes
                // land directly on the caller's object. Both modes leave the part editable.
                if (Mode == ModificationMode.Create)
                {
                    Title = "Create Inventory Item";
                    IsPartEditable = true;
                    InventoryItem = new InventoryItemWrapper();
                }
                else if (Mode == ModificationMode.Edit)
                {
                    InventoryItem = request.InventoryItem;
                    IsPartEditable = true;
                }

                InventoryItem.PropertyChanged += InventoryItem_PropertyChagedHandler;
            }
            catch (Exception ex)
            {
                // On any load failure the message is shown and the window closes without returning
                // an item.
                _messageDialog.ShowMessage(ex.Message);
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
            WindowManager.GoBack();
        }

        public DelegateCommand SelectCommand { get; set; }

        public void SelectCommandExecute()
        {
            var request = new PartsPickerRequest(VendorId, PartsPickerMode.CatalogPicker);
            var result = WindowManager.ShowDialog(nameof(PartsPickerView), request);
            // A null result means the picker closed without a choice, and the item stays
            // unchanged.
            if (result == null) return;
            var part = (Part)result;
            InventoryItem.PartNumber = part.PartNumber;
        }

        public DelegateCommand SaveCommand { get; set; }

        public bool CanSaveCommandExecute()
        {
            // For example, an item whose PartNumber is empty returns false even when it has no
            // validation errors.
            return (InventoryItem != null && !InventoryItem.HasErrors && !string.IsNullOrEmpty(InventoryItem.PartNumber));
        }

        public async void SaveCommandExecute()
        {
            BusyMessage = $"Saving...";
            IsBusy = true;

            try
            {
                if (Mode == ModificationMode.Create)
                {
                    var allParts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                    var selectedPart = allParts.FirstOrDefault(p => p.VendorId == VendorId && p.PartNumber == InventoryItem.PartNumber);
                }
                // The wrapper is handed back as the dialog result; in Edit mode this is the same
                // instance the request carried in.
                WindowManager.GoBack(InventoryItem);
            }
            catch (AggregateException ex)
            {
                // An AggregateException is reduced to its root exception, so the user sees the
                // underlying error message.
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
    /// Carries data across navigation. The two-argument constructor means Create and the
    /// three-argument one means Edit with an existing item. The parameterless one leaves Mode at
    /// its default value.
    /// </summary>
    public class AddInventoryItemNavigationRequest
    {
        public string VendorId { get; set; }
        public ModificationMode Mode { get; set; }
        public ObservableCollection<Elevation> Elevations { get; set; }
        public InventoryItemWrapper InventoryItem { get; set; }

        public AddInventoryItemNavigationRequest()
        {
        }

        public AddInventoryItemNavigationRequest(string vendorId, ObservableCollection<Elevation> elevations)
        {
            VendorId = vendorId;
            Mode = ModificationMode.Create;
            this.Elevations = elevations;
        }

        public AddInventoryItemNavigationRequest(string vendorId, ObservableCollection<Elevation> elevations,
            InventoryItemWrapper inventoryItem)
        {
            VendorId = vendorId;
            Mode = ModificationMode.Edit;
            this.Elevations = elevations;
            InventoryItem = inventoryItem;
        }
    }
}
