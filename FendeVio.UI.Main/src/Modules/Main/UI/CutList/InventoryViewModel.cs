/*
 * Backs the job inventory screen, where the commands change the job cache's Inventory list. Add
 * and edit go through the AddInventoryItemView dialog, in-grid edits arrive through SaveCommand,
 * and delete removes the selected item. After each change the whole job is sent through UpdateJob,
 * elevations are reprocessed, and LoadItems rebuilds the bound Inventory, PartNumbers and
 * Elevations collections from the cache. Vendor must already have been loaded by LoadItems before
 * add or edit run, since both pass Vendor.Id to the dialog.
 */
using CalvaVex.Mvvm.Collections;
using Prism.Events;
using System;
using Prism.Commands;
using System.Linq;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Extensions;
using FendeVio.Data.Services;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Modules.Main.Services;
using System.Collections.ObjectModel;
using FendeVio.Modules.Main.BaseViewModel;
using Prism.Regions;
using System.Windows.Input;
using System.Threading.Tasks;
using MongoDB.Bson;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class InventoryViewModel : FractionViewModel, INavigationAware, IWindowManagerAware
    {
        public string Title { get; set; } = "Inventory";
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly ApiClient apiClient;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataCacheClient _dataCacheClient;

        /// <summary>
        /// Holds wrappers around the cache's own InventoryItem objects, rebuilt on each load rather
        /// than updated in place.
        /// </summary>
        private ObservableRangeCollection<InventoryItemWrapper> _inventory = new ObservableRangeCollection<InventoryItemWrapper>();
        public ObservableRangeCollection<string> PartNumbers { get; set; } = new ObservableRangeCollection<string>();
        private bool _isBusy;
        private InventoryItemWrapper _selectedItem;
        private bool _hasJobLock;
        private ObservableCollection<Elevation> _elevation;
        private Vendor _vendor;

        public InventoryViewModel(IMessageDialog messageDialog, IAppService appService,
            ApiClient apiClient, IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IDataCacheClient dataCacheClient) : base(localUserSettingsService, eventAggregator)
        {
            _messageDialog = messageDialog;
            _appService = appService;
            this.apiClient = apiClient;
            _eventAggregator = eventAggregator;
            _dataCacheClient = dataCacheClient;

            // Delete and Edit are enabled only while a row is selected, and ObservesProperty
            // re-evaluates that whenever SelectedItem changes.
            AddCommand = new DelegateCommand(AddAction);

            SaveCommand = new DelegateCommand<InventoryItemWrapper>(SaveAction);
            DeleteCommand = new DelegateCommand(DeleteAction, HasSelectedItem).ObservesProperty(() => SelectedItem);
            PrintListCommand = new DelegateCommand<Telerik.Windows.Controls.RadGridView>(PrintListCommandExecute);
            EditCommand = new DelegateCommand(EditAction, HasSelectedItem).ObservesProperty(() => SelectedItem); 
        }

        public ObservableRangeCollection<InventoryItemWrapper> Inventory
        {
            get { return _inventory; }
            set { SetProperty(ref _inventory, value); }
        }



        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }
        public InventoryItemWrapper SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        public IWindowManager WindowManager { get; set; }
        public bool HasJobLock
        {
            get
            {
                return _hasJobLock;
            }
            set
            {
                SetProperty(ref _hasJobLock, value);
            }
        }
        public ObservableCollection<Elevation> Elevations
        {
            get
            {
                return _elevation;
            }
            set
            {
                SetProperty(ref _elevation, value);
            }
        }
        public Vendor Vendor
        {
            get
            {
                return _vendor;
            }
            set
            {
                SetProperty(ref _vendor, value);
            }
        }

        /// <summary>
        /// Loads on every navigation; as an async void handler nothing awaits it, so it catches and
        /// shows its own errors.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                await LoadItems();
            }
            catch (Exception e)
            {
                _messageDialog.ShowException(e);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning true lets navigation reuse this instance instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public ICommand AddCommand { get; }
        private async void AddAction()
        {
            var request = new AddInventoryItemNavigationRequest(Vendor.Id, Elevations);
            object result = WindowManager.ShowDialog("AddInventoryItemView", request);

            // A null result means the dialog closed without an item, and nothing changes.
            if (result == null)
            {
                return;
            }

            var inventoryItem = (InventoryItemWrapper)result;

            // Adds the item's part to the job's Parts when the job does not have it yet, looking
            // it up among the vendor's dataset parts.
            if (!_appService.JobDataCache.Model.Parts.Select(p => p.PartNumber).Contains(inventoryItem.PartNumber))
            {
                // FirstOrDefault yields null if the dataset has no such part number, and then
                // nothing is added to Parts.
                var part = (await _dataCacheClient.GetParts(Vendor.Id, _appService.DatasetId)).FirstOrDefault(p => p.PartNumber == inventoryItem.PartNumber);
                if (part != null)
                {
                    _appService.JobDataCache.Model.Parts.Add(part);
                }
            }
            // Stores a deep copy with a fresh ObjectId, keeping the cache entry separate from the
            // dialog's wrapper. A Quantity above 1 becomes Units only while Units is still 1, so
            // Quantity 4 with Units 1 gives Units 4, but Units 3 stays 3.
            var invItem = inventoryItem.Model.DeepCopy();
            invItem.Id = ObjectId.GenerateNewId().ToString();
            if(inventoryItem.Quantity > 1 && invItem.Units == 1)
            {
                invItem.Units = inventoryItem.Quantity;
            }
            _appService.JobDataCache.Model.Inventory.Add(invItem);

            await SaveProcessAndReload();
        }

        /// <summary>
        /// Order matters: persist first, then recalculate layouts, then refresh the list from the
        /// cache. A failure is shown to the user.
        /// </summary>
        private async Task SaveProcessAndReload()
        {
            try
            {
                await apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);

                await _appService.ProcessElevations(_appService.JobDataCache.Model.Elevations);

                await LoadItems();
            }
            catch (Exception e)
            {
                _messageDialog.ShowException(e);
            }
        }


        public ICommand EditCommand { get; }
        private async void EditAction()
        {
            var request = new AddInventoryItemNavigationRequest(Vendor.Id, Elevations, SelectedItem);
            object result = WindowManager.ShowDialog("AddInventoryItemView", request);

            if (result == null)
            {
                return;
            }

            var inventoryItem = (InventoryItemWrapper)result;


            // The dialog result is matched to the cached item by Id and its four editable fields
            // are copied over; if no cached item has that Id, the edit is dropped without saving.
            var invItem = _appService.JobDataCache.Model.Inventory.FirstOrDefault(i => i.Id == inventoryItem.Id);

            if (invItem == null)
            {
                return;
            }

            invItem.PartNumber = inventoryItem.PartNumber;
            invItem.Length = inventoryItem.Length;
            invItem.Units = inventoryItem.Units;
            invItem.Note = inventoryItem.Note;

            // As in add and save, the list is reloaded afterwards so rows show the cached values.
            await SaveProcessAndReload();
        }

        public ICommand SaveCommand { get; }
        /// <summary>
        /// Grid rows wrap the cached items themselves, so a cell edit has already reached invItem
        /// before the copies below; the save, reprocess and reload still run. IsBusy is reset in
        /// finally, including on the early return.
        /// </summary>
        private async void SaveAction(InventoryItemWrapper row)
        {
            try
            {
                IsBusy = true;

                var invItem = _appService.JobDataCache.Model.Inventory.FirstOrDefault(i => i.Id == row.Id);

                if (invItem == null)
                {
                    return;
                }

                invItem.PartNumber = row.PartNumber;
                invItem.Length = row.Length;
                invItem.Units = row.Units;
                invItem.Note = row.Note;

                await apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);

                await _appService.ProcessElevations(_appService.JobDataCache.Model.Elevations);

                await LoadItems();
            }
            catch (Exception e)
            {
                _messageDialog.ShowException(e);
            }
            finally
            {
                IsBusy = false;
            }
                
                
        }

        public ICommand DeleteCommand { get; }

        public async void DeleteAction()
        {
            // After the item is removed, its part leaves the job's Parts only when no cut-list
            // modification, stock-list entry, final part adjustment or remaining inventory item
            // uses the same part number.
            _appService.JobDataCache.Model.Inventory.Remove(SelectedItem.Model);

            if (!_appService.JobDataCache.Model.CutListModifications.Select(cl => cl.PartNumber).Contains(SelectedItem.Model.PartNumber))
            {
                if (!_appService.JobDataCache.StockList.Select(sl => sl.PartNumber).Contains(SelectedItem.Model.PartNumber))
                {
                    if (!_appService.JobDataCache.Model.FinalPartAdjustments.Select(fp => fp.PartNumber).Contains(SelectedItem.Model.PartNumber))
                    {
                        if (!_appService.JobDataCache.Model.Inventory.Select(i => i.PartNumber).Contains(SelectedItem.Model.PartNumber))
                        {
                            _appService.JobDataCache.Model.Parts.RemoveAll(p => p.PartNumber == SelectedItem.Model.PartNumber);
                        }
                        
                    }
                }
            }

            await SaveProcessAndReload();
        }

        public DelegateCommand<Telerik.Windows.Controls.RadGridView> PrintListCommand { get; set; }

        /// <summary>
        /// The grid arrives as the command parameter, and the preview is titled "Cut Pieces".
        /// </summary>
        private void PrintListCommandExecute(Telerik.Windows.Controls.RadGridView gridView)
        {
            
            gridView.PrintPreview("Cut Pieces");
        }

        private bool HasSelectedItem()
        {
            return SelectedItem != null;
        }

        /// <summary>
        /// Fetches the vendor only when the job has none yet and stores it on the job, so later
        /// loads reuse it.
        /// </summary>
        private async Task LoadItems()
        {
            if (_appService.Job.Vendor == null)
            {
                Vendor = await apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                _appService.Job.Vendor = Vendor;
            }
            else
            {
                Vendor = _appService.Job.Vendor;
            }


            // Inventory is cleared and refilled rather than replaced, so bindings to the
            // collection stay attached.
            Inventory.Clear();
            

            foreach (var item in _appService.JobDataCache.Model.Inventory)
            {
                Inventory.Add(new InventoryItemWrapper(item));
            }

            PartNumbers.Clear();

            // PartNumbers lists every part in the vendor's dataset and is fetched again on each
            // load.
            foreach (var part in await _dataCacheClient.GetParts(Vendor.Id, _appService.DatasetId))
            {
                PartNumbers.Add(part.PartNumber);
            }

            // Elevations becomes a new collection over the job's elevations on each load, which
            // raises a property change for it.
            Elevations = new ObservableCollection<Elevation>(_appService.Job.Elevations);
        }
    }
}
