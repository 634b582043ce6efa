/*
 * Drives the list screen of a vendor's door entrances. On navigation it reads an
 * EntrancesListViewRequest, loads the vendor and the team handing convention, and builds the grid
 * rows through LoadItems. LoadItems fetches the vendor's own entrances, frames, leaves and pins in
 * parallel, adds the parent catalogue's data when the vendor has a parent, and joins them into
 * EntranceDataRow objects. The commands open dialogs through WindowManager and write through the
 * API client. Afterwards each one either reloads the list or patches Items in place. OnNavigatedTo
 * sets VendorId and Vendor, and most commands and LoadItems throw if these are unset.
 */
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core;
using FendeVio.Core.Entrances;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.Modules.Main.UI.Entrances.Uber;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Prism;
using RadGridView = Telerik.Windows.Controls.RadGridView;

namespace FendeVio.Modules.Main.UI.Entrances
{
    /// <summary>
    /// Prism calls OnNavigatedTo, IsNavigationTarget and OnNavigatedFrom through INavigationAware.
    /// WindowManager and the three notifiers are settable properties that this class reads but
    /// never assigns.
    /// </summary>
    public sealed class EntrancesListViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        readonly IApiClient _apiClient;
        readonly ITelemetry _telemetry;
        readonly IErrorLogger _errorLogger;
        readonly IMessageDialog _messageDialog;
        readonly IUserSettingsService _userSettingsService;
        readonly IMapper _mapper;


        /// <summary>
        /// LoadItems writes this with the parent catalogue's entrances, but only on a load that
        /// fetched them.
        /// </summary>
        List<Entrance> predefinedEntrances;
        /// <summary>
        /// Holds every merged row from the last successful LoadItems, even when Items shows only
        /// the auto-filtered subset.
        /// </summary>
        List<EntranceDataRow> _allEntrances = new List<EntranceDataRow>();
        HandingConvention _handingConvention;
        int _displayedResults;
        int _totalResults;
        string _vendorId;
        Vendor _vendor;
        bool _isBusy;
        bool _showCalvobexSystems;
        bool _isPickerMode;
        bool _isBetaEnabled;
        bool _hasUserLock;
        string _busyMessage;
        /// <summary>
        /// This is the collection bound to the grid. LoadItems either clears it in place or
        /// replaces it with a new collection, so views see both collection and property change
        /// notifications.
        /// </summary>
        ObservableCollection<EntranceDataRow> _items = new ObservableCollection<EntranceDataRow>();
        string _title = "Entrances";
        EntranceDataRow _selectedItem;

        DelegateCommand _cancelCommand;
        DelegateCommand _selectCommand;
        DelegateCommand _clearFilterCommand;
        DelegateCommand<EntranceDataRow> _saveCommand;
        DelegateCommand _copyCommand;
        DelegateCommand _deleteCommand;
        DelegateCommand<RadGridView> _printListCommand;
        DelegateCommand _openVisualEditorCommand;
        DelegateCommand _editCommand;
        DelegateCommand _addCommand;
        DelegateCommand _selectDoorFrameCommand;
        DelegateCommand _selectDoorLeafCommand;
        DelegateCommand _editDoorFrameCommand;
        DelegateCommand _editDoorLeafCommand;
        DelegateCommand<EntranceDataRow> _pinCommand;
        DelegateCommand _calvobexSystemsToggleCommand;

        public EntrancesListViewModel(
            IMessageDialog messageDialog,
            IUserSettingsService userSettingsService,
            IMapper mapper,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            ITelemetry telemetry,
            IDataCacheClient dataCacheClient)
        {
            _messageDialog = messageDialog;
            _userSettingsService = userSettingsService;
            _mapper = mapper;

            _apiClient = apiClient;
            _telemetry = telemetry;
            _errorLogger = errorLogger;
            // Keeps only the Hand values at or below Hand.Other, so any enum members declared with
            // higher values never reach the hand choices.
            Hands = EnumExtensions.ToList(typeof(Hand)).Where(v => (Hand)v.Value <= Hand.Other).ToList();
        }

        #region Properties  
        
        public IWindowManager WindowManager { get; set; }
        public Notifier? Toaster { get; set; }
        /// <summary>
        /// The auto filter and the CALVOBEX toggle use this for short notices. Callers use ?. so a
        /// null notifier only skips the message. OnNavigatedFrom disposes it and sets it to null.
        /// </summary>
        public Notifier? QuickToaster { get; set; }
        public Notifier? ToasterQuickTip { get; set; }
        public ObservableCollection<EntranceDataRow> Items { 
            get { return _items; } 
            set { SetProperty(ref _items, value); } 
        }
        /// <summary>
        /// OnNavigatedTo sets this to IsPickerMode, and ClearFilter turns it off. While it is on,
        /// LoadItems narrows the rows by frame profile and frame type.
        /// </summary>
        public bool AutoFilterIsOn { get; private set; }
        public HandingConvention HandingConvention
        {
            get { return _handingConvention; }
            private set { SetProperty(ref _handingConvention, value); }
        }
        /// <summary>
        /// Taken from the navigation request. LoadItems overwrites it with DoorFrameType.None when
        /// the target framing system is a curtain wall.
        /// </summary>
        DoorFrameType? DoorFrameTypeFilter { get; set; }
        FramingSystem FramingSystemToApplyEntranceTo { get; set; }

        #endregion

        #region Bindable Properties

        public IEnumerable<EnumItem> Hands { get; }
        public int DisplayedResults { 
            get { return _displayedResults; } 
            set { SetProperty(ref _displayedResults, value); } 
        }
        public int TotalResults { 
            get { return _totalResults; } 
            set { SetProperty(ref _totalResults, value); } 
        }
        public string VendorId {
            get { return _vendorId; }
            set { SetProperty(ref _vendorId, value); }
        }
        public Vendor Vendor {
            get { return _vendor; }
            set 
            { 
                SetProperty(ref _vendor, value);
                // HasParentCatalog has no field and is computed from Vendor.ParentId, so it must
                // be announced whenever Vendor changes.
                RaisePropertyChanged(nameof(HasParentCatalog));
            }
        }
        public bool IsBusy { 
            get {  return _isBusy; } 
            set { SetProperty(ref _isBusy, value); } 
        }
        public string Title { 
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        /// <summary>
        /// True exactly when the vendor has a parent catalogue. The same test gates the predefined
        /// fetches in LoadItems and the CALVOBEX toggle command.
        /// </summary>
        public bool HasParentCatalog
        {
            get { return Vendor?.ParentId != null; }
        }
        public bool ShowCalvobexSystems { 
            get { return _showCalvobexSystems; } 
            set { SetProperty(ref _showCalvobexSystems, value); }
        }
        public bool IsPickerMode { 
            get { return _isPickerMode; } 
            set { SetProperty(ref _isPickerMode, value); } 
        }
        public bool IsBetaEnabled { 
            get { return _isBetaEnabled; } 
            set { SetProperty(ref _isBetaEnabled, value); } 
        }
        public bool HasUserLock { 
            get { return _hasUserLock; } 
            set { SetProperty(ref _hasUserLock, value); } 
        }
        public string BusyMessage { 
            get { return _busyMessage; } 
            set { SetProperty(ref _busyMessage, value); } 
        }
        public EntranceDataRow SelectedItem {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }
        #endregion

        /// <summary>
        /// Each command is built on first access and cached in its field, so every binding gets the
        /// same instance.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand 
            ?? (_cancelCommand = new DelegateCommand(Cancel));
        void Cancel()
        {
            // Going back with null returns to the previous view without a chosen entrance.
            WindowManager.GoBack(null);
        }

        /// <summary>
        /// ObservesProperty re-runs HasSelectedItem whenever SelectedItem raises a change, so the
        /// command is disabled with no selection.
        /// </summary>
        public DelegateCommand SelectCommand => _selectCommand 
            ?? (_selectCommand = new DelegateCommand(Select, HasSelectedItem)
            .ObservesProperty(() => SelectedItem));
        internal bool HasSelectedItem() => SelectedItem != null;
        /// <summary>
        /// Loads the selected entrance in full, attaches its frame and its first leaf, and hands
        /// the result back through GoBack. Predefined rows use the predefined endpoints and the
        /// entrance's own VendorId. User rows look up the frame with the list's VendorId and the
        /// leaf with the entrance's VendorId. Failures are logged through Catch2 and the view stays
        /// open.
        /// </summary>
        async void Select()
        {
            try
            {
                var selectedItem = SelectedItem;
                if (selectedItem == null) return;
                Entrance selectedEntrance;

                if (selectedItem.IsPredefined)
                {
                    selectedEntrance = await _apiClient.Entrances.GetPredefinedAsync(selectedItem.Model.Id);
                    selectedEntrance.DoorFrame = await _apiClient.DoorFrames.GetPredefinedAsync(selectedEntrance.DoorFrameId, selectedEntrance.VendorId);
                    if (selectedEntrance.DoorLeaf1Id != null)
                        selectedEntrance.DoorLeaf1 = await _apiClient.DoorLeaves.GetPredefinedAsync(selectedEntrance.DoorLeaf1Id, selectedEntrance.VendorId);
                }
                else
                {
                    selectedEntrance = await _apiClient.Entrances.GetAsync(selectedItem.Model.Id);
                    selectedEntrance.DoorFrame = await _apiClient.DoorFrames.GetByIdAsync(selectedEntrance.DoorFrameId, VendorId);
                    if (selectedEntrance.DoorLeaf1Id != null)
                        selectedEntrance.DoorLeaf1 = await _apiClient.DoorLeaves.GetByIdAsync(selectedEntrance.DoorLeaf1Id, selectedEntrance.VendorId);
                }

                // The navigation result is the loaded entrance with DoorFrame and DoorLeaf1
                // already set, rather than the grid row.
                WindowManager.GoBack(selectedEntrance);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand ClearFilterCommand => _clearFilterCommand
            ?? (_clearFilterCommand = new DelegateCommand(ClearFilter));
        /// <summary>
        /// Turning the filter off before the reload matters. LoadItems clears Items, skips the
        /// filter block, and then fills Items with every merged row because the collection is still
        /// empty.
        /// </summary>
        async void ClearFilter()
        {
            try
            {
                AutoFilterIsOn = false;
                await LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.LogSync(ex);
            }
        }
        public DelegateCommand<EntranceDataRow> SaveCommand => _saveCommand
            ?? (_saveCommand = new DelegateCommand<EntranceDataRow>(Save));
        /// <summary>
        /// A null row does nothing. Otherwise the row's description, frame and leaf go to
        /// SaveEntrance, which first copies any predefined frame or leaf into the vendor's data. On
        /// failure the selected entrance Id and VendorId are added to the exception's Data before
        /// it is logged.
        /// </summary>
        async void Save(EntranceDataRow row)
        {
            try
            {
                if (row == null) return;
                await SaveEntrance(row, row.DoorFrame, row.DoorLeaf1);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Entrance Id", SelectedItem?.Id);
                ex.Data.Add("Vendor Id", VendorId);
                _errorLogger.Catch(ex);
            }
        }
        public DelegateCommand CopyCommand => _copyCommand
            ?? (_copyCommand = new DelegateCommand(Copy, HasSelectedItem)
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Opens EditEntranceView in Create mode, seeded from the selected row's entrance, frame
        /// and leaf ids. The copy source is PredefinedCatalog or UserCatalog depending on the row.
        /// The returned entrance is appended to Items without a reload, after its frame and leaf
        /// are fetched under the request's vendor, and it then becomes the selection.
        /// </summary>
        async void Copy()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId must be set before calling Copy()");

                var selectedEntrance = SelectedItem;
                if (selectedEntrance == null) return;

                EditEntranceNavigationRequest request;
                if (selectedEntrance.IsPredefined)
                {
                    request = new EditEntranceNavigationRequest(
                        VendorId,
                        ModificationMode.Create,
                        ObjectScope.Catalog,
                        VendorObjectCopySource.PredefinedCatalog,
                        selectedEntrance.Id, 
                        selectedEntrance.DoorFrameId, 
                        selectedEntrance.DoorLeaf1Id);
                }
                else
                {
                    request = new EditEntranceNavigationRequest(
                        VendorId,
                        ModificationMode.Create,
                        ObjectScope.Catalog,
                        VendorObjectCopySource.UserCatalog,
                        selectedEntrance.Id,
                        selectedEntrance.DoorFrameId,
                        selectedEntrance.DoorLeaf1Id);
                }

                // A null dialog result means nothing was created, and the method returns before
                // any API call.
                Entrance copiedEntrance = (Entrance)WindowManager.ShowDialog("EditEntranceView", request);
                if (copiedEntrance == null) return;

                copiedEntrance.DoorFrame = await _apiClient.DoorFrames.GetByIdAsync(copiedEntrance.DoorFrameId, request.VendorId);
                copiedEntrance.DoorLeaf1 = await _apiClient.DoorLeaves.GetByIdAsync(copiedEntrance.DoorLeaf1Id, request.VendorId);

                // The new row takes the current HandingConvention, matching the rows that
                // MergeEntranceRowsWithReferencedFrameAndLeaf builds.
                Items.Add(new EntranceDataRow(copiedEntrance) { HandingConvention = HandingConvention});
                SelectedItem = Items.FirstOrDefault(e => e.Id == copiedEntrance.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }
        /// <summary>
        /// Only user rows can be deleted. With no selection, null ?? true gives true and the
        /// negation gives false. A predefined row gives !true, which is false. Only a
        /// non-predefined row gives true.
        /// </summary>
        public DelegateCommand DeleteCommand => _deleteCommand 
            ?? (_deleteCommand = new DelegateCommand(Delete, 
                () => !(SelectedItem?.IsPredefined ?? true))
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Asks for confirmation using the entrance description. The server delete, the removal
        /// from Items and the pin cleanup run inside AsyncAction, so IsBusy is set and errors from
        /// those calls are logged there instead of reaching this catch.
        /// </summary>
        async void Delete()
        {
            EntranceDataRow selectedItem;
            try
            {
                selectedItem = SelectedItem;
                if (selectedItem == null) return;
                if (!_messageDialog.Prompt("Delete:\r\n" + selectedItem.Model.Description, "Confirm"))
                    return;

                await AsyncAction(async () =>
                {
                    await _apiClient.Entrances.DeleteAsync(selectedItem.Model.Id);
                    Items.Remove(selectedItem);
                    // A pin record exists only for pinned rows. It is keyed by the entrance Id and
                    // is removed after the entrance itself.
                    if (selectedItem.IsPinned) await _apiClient.UserPins.DeleteByObjectIdAsync(selectedItem.Id);
                });
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }
        public DelegateCommand<RadGridView> PrintListCommand => _printListCommand
            ?? (_printListCommand = new DelegateCommand<RadGridView>(PrintList));
        /// <summary>
        /// The view supplies the grid as the command parameter. The Telerik print preview is titled
        /// "Entrances".
        /// </summary>
        void PrintList(RadGridView gridView)
        {
            gridView.PrintPreview("Entrances");
        }
        public DelegateCommand OpenVisualEditorCommand => _openVisualEditorCommand
            ?? (_openVisualEditorCommand = new DelegateCommand(OpenVisualEditor, HasSelectedItem)
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Opens UberEntranceViewer in Edit scope and Drag3D mode for the selected row. The
        /// predefined flag decides both the copy source and the flag passed with the request. Any
        /// non-null result triggers a full reload, and the original Id is then reselected.
        /// </summary>
        async void OpenVisualEditor()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId must be set before calling OpenVisualEditor.");

                EntranceDataRow selectedItem = SelectedItem;
                if (selectedItem == null) return;

                var request = new UberEntranceViewerRequest(
                    VendorId,
                    ModificationMode.Edit,
                    ObjectScope.Catalog,
                    EntranceEditorMode.Drag3D,
                    selectedItem.IsPredefined
                        ? VendorObjectCopySource.PredefinedCatalog
                        : VendorObjectCopySource.UserCatalog,
                    selectedItem.Id,
                    selectedItem.DoorFrameId,
                    selectedItem.DoorLeaf1Id,
                    selectedItem.IsPredefined,
                    null);

                // Only null counts as cancelled. Any other result, whatever its type, leads to the
                // reload.
                var result = WindowManager.ShowDialog("UberEntranceViewer", request);
                if (result == null) return;

                await LoadItems();
                SelectedItem = Items.FirstOrDefault(e => e.Id == selectedItem.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }
        public DelegateCommand EditCommand => _editCommand
            ?? (_editCommand = new DelegateCommand(Edit, HasSelectedItem)
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Opens EditEntranceView in Edit mode. A returned user entrance replaces its old row. For
        /// a predefined row, the original row stays in the list and the returned entrance is added
        /// beside it. The new row is then selected by the returned Id.
        /// </summary>
        async void Edit()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId must be set before calling Edit()");

                var selectedEntrance = SelectedItem;
                if (selectedEntrance == null) return;

                EditEntranceNavigationRequest request;
                // The pin state is captured before the dialog so it can be carried over to the new
                // row. Otherwise the row would look unpinned until the next LoadItems.
                var isPinned = selectedEntrance.IsPinned;

                if (selectedEntrance.IsPredefined)
                {
                    request = new EditEntranceNavigationRequest(
                        VendorId, 
                        ModificationMode.Edit, 
                        ObjectScope.Catalog,
                        VendorObjectCopySource.PredefinedCatalog,
                        selectedEntrance.Id,
                        selectedEntrance.DoorFrameId,
                        selectedEntrance.DoorLeaf1Id);
                }
                else
                {
                    request = new EditEntranceNavigationRequest(
                        VendorId,
                        ModificationMode.Edit,
                        ObjectScope.Catalog,
                        VendorObjectCopySource.UserCatalog,
                        selectedEntrance.Id,
                        selectedEntrance.DoorFrameId,
                        selectedEntrance.DoorLeaf1Id);
                }

                Entrance? editedEntrance = (Entrance?)WindowManager.ShowDialog("EditEntranceView", request);
                if (editedEntrance == null) return;

                // Only user rows are removed. A predefined row stays in the list next to the
                // edited result.
                if (!selectedEntrance.IsPredefined)
                {
                    Items.Remove(selectedEntrance);
                }

                var editedDataRow = new EntranceDataRow(editedEntrance) { HandingConvention = HandingConvention };
                if (isPinned)
                    editedDataRow.IsPinned = true;
                    
                Items.Add(editedDataRow);
                SelectedItem = Items.FirstOrDefault(e => e.Id == editedEntrance.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }
        public DelegateCommand AddCommand => _addCommand 
            ?? (_addCommand = new DelegateCommand(Add));
        /// <summary>
        /// Opens EditEntranceView in Create mode for the user catalogue, with no source ids. On a
        /// non-null result it reloads the whole list and selects the new entrance by Id.
        /// </summary>
        async void Add()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId must be set before calling Add()");

                var request = new EditEntranceNavigationRequest(
                    VendorId,
                    ModificationMode.Create,
                    ObjectScope.Catalog,
                    VendorObjectCopySource.UserCatalog);

                Entrance? addedEntrance = (Entrance?)WindowManager.ShowDialog("EditEntranceView", request);
                if (addedEntrance != null)
                {
                    await LoadItems();
                    SelectedItem = Items.FirstOrDefault(e => e.Id == addedEntrance.Id);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }
        /// <summary>
        /// Uses the same user-row-only rule as DeleteCommand, so frames of predefined entrances
        /// cannot be swapped here.
        /// </summary>
        public DelegateCommand SelectDoorFrameCommand => _selectDoorFrameCommand 
            ?? (_selectDoorFrameCommand = new DelegateCommand(SelectDoorFrame,
                () => !(SelectedItem?.IsPredefined ?? true))
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Opens the frame picker seeded with the entrance's width, height and hand. It then loads
        /// the picked frame in full and re-reads the current leaf. SaveEntrance stores the entrance
        /// with the new frame, copying predefined parts into the vendor's data, before the list is
        /// reloaded.
        /// </summary>
        async void SelectDoorFrame()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId must be set before calling SelectDoorFrame.");

                var selectedEntrance = SelectedItem;
                if (selectedEntrance == null) return;

                var request = new DoorFramesPickerRequest(
                    VendorId,
                    selectedEntrance.Width,
                    selectedEntrance.Height,
                    selectedEntrance.Hand,
                    true,
                    ObjectScope.Catalog);

                var picked = (DoorFrame?)WindowManager.ShowDialog("DoorFramesPickerView", request);
                if (picked == null) return;

                // The row's frame id is updated in memory before the save. SaveEntrance takes the
                // frame from pickedFrame, not from the row.
                selectedEntrance.DoorFrameId = picked.Id;

                DoorFrame pickedFrame;
                // A null DatasetId marks a predefined frame or leaf. Each is read through the
                // predefined endpoints when it is predefined itself, and SaveEntrance copies it
                // into the vendor's own data.
                if (picked.DatasetId == null)
                    pickedFrame = await _apiClient.DoorFrames.GetPredefinedAsync(picked.Id, Vendor.ParentId);
                else
                    pickedFrame = await _apiClient.DoorFrames.GetByIdAsync(picked.Id, request.VendorId);

                // The leaf is re-read so that SaveEntrance gets a full object. With no leaf id,
                // null is passed and the entrance keeps no leaf. A loaded leaf with a null
                // DatasetId is read from the parent catalogue, and any other leaf is read under
                // the entrance's own vendor.
                DoorLeaf? refreshedLeaf = null;
                if (selectedEntrance.DoorLeaf1Id != null)
                {
                    if (selectedEntrance.DoorLeaf1 != null && selectedEntrance.DoorLeaf1.DatasetId == null)
                        refreshedLeaf = await _apiClient.DoorLeaves.GetPredefinedAsync(selectedEntrance.DoorLeaf1Id, Vendor.ParentId);
                    else
                        refreshedLeaf = await _apiClient.DoorLeaves.GetByIdAsync(selectedEntrance.DoorLeaf1Id, selectedEntrance.Model.VendorId);
                }

                await SaveEntrance(selectedEntrance, pickedFrame, refreshedLeaf);

                await LoadItems();
                // The selection goes to the first reloaded row that uses the picked frame id. If
                // several entrances share that frame, it can land on a different entrance.
                SelectedItem = Items.FirstOrDefault(x => x.DoorFrameId == picked.Id);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Entrance Id", SelectedItem?.Id);
                ex.Data.Add("Vendor Id", VendorId);
                _errorLogger.Catch(ex);
            }
        }
        /// <summary>
        /// Adds the requirement that the row already has a frame. Because &amp;&amp;
        /// short-circuits, SelectedItem.DoorFrame is read only after the left side has shown that
        /// SelectedItem is non-null and user-owned.
        /// </summary>
        public DelegateCommand SelectDoorLeafCommand => _selectDoorLeafCommand
            ?? (_selectDoorLeafCommand = new DelegateCommand(SelectDoorLeaf,
                () => !(SelectedItem?.IsPredefined ?? true) && SelectedItem.DoorFrame != null)
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Checks Vendor rather than VendorId because it needs Vendor.Id for the picker and
        /// Vendor.ParentId for predefined reads. It saves the picked leaf with the row's current
        /// frame, then reloads and selects the first row that uses the new leaf id.
        /// </summary>
        async void SelectDoorLeaf()
        {
            try
            {
                if (Vendor == null)
                    throw new InvalidOperationException("Vendor must be set before calling SelectDoorLeaf.");

                var selectedEntrance = SelectedItem;
                if (selectedEntrance == null) return;

                var request = new DoorLeavesPickerRequest(
                    Vendor.Id, 
                    selectedEntrance.Width,
                    selectedEntrance.Height,
                    selectedEntrance.Hand);

                var picked = (DoorLeaf?)WindowManager.ShowDialog("DoorLeavesPickerView", request);
                if (picked == null) return;

                selectedEntrance.DoorLeaf1Id = picked.Id;

                DoorLeaf pickedLeaf;
                // A null DatasetId on the picked leaf means it is predefined, so it is read from
                // the parent catalogue. Any other leaf is read under the picker's vendor.
                if (picked.DatasetId == null)
                    pickedLeaf = await _apiClient.DoorLeaves.GetPredefinedAsync(selectedEntrance.DoorLeaf1Id, Vendor.ParentId);
                else
                    pickedLeaf = await _apiClient.DoorLeaves.GetByIdAsync(selectedEntrance.DoorLeaf1Id, request.VendorId);

                // The row's current frame is passed unchanged. SaveEntrance still copies it into
                // the vendor's data if that frame is predefined.
                await SaveEntrance(selectedEntrance, selectedEntrance.DoorFrame, pickedLeaf);
                await LoadItems();

                SelectedItem = Items.FirstOrDefault(x => x.DoorLeaf1Id == picked.Id);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Entrance Id", SelectedItem?.Id);
                ex.Data.Add("Vendor Id", VendorId);
                _errorLogger.Catch(ex);
            }
        }
        public DelegateCommand EditDoorFrameCommand => _editDoorFrameCommand
            ?? (_editDoorFrameCommand = new DelegateCommand(EditDoorFrame,
                () => !(SelectedItem?.IsPredefined ?? true))
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Re-reads the entrance's frame under VendorId. A predefined frame, with a null DatasetId,
        /// is opened in Create mode so the editor yields a new vendor frame. A user frame is edited
        /// in place. Afterwards the row is updated locally with no reload.
        /// </summary>
        async void EditDoorFrame()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId must be set before calling EditDoorFrame.");

                var selectedEntrance = SelectedItem;
                if (selectedEntrance == null) return;

                DoorFrame doorFrame = await _apiClient.DoorFrames.GetByIdAsync(selectedEntrance.DoorFrameId, VendorId);
                EditDoorFrameNavigationRequest request;

                if (doorFrame.DatasetId == null)
                {
                    request = new EditDoorFrameNavigationRequest(
                        VendorId,
                        ModificationMode.Create,
                        ObjectScope.Catalog,
                        doorFrame.Id,
                        VendorObjectCopySource.PredefinedCatalog);
                }
                else
                {
                    request = new EditDoorFrameNavigationRequest(
                        VendorId,
                        ModificationMode.Edit,
                        ObjectScope.Catalog,
                        doorFrame.Id,
                        VendorObjectCopySource.UserCatalog);
                }

                DoorFrame? editedFrame = (DoorFrame?)WindowManager.ShowDialog("EditDoorFrameView", request);
                if (editedFrame == null) return;

                // Only when a new frame was created from a predefined one does the stored entrance
                // need to point at a different frame id. The server record and the in-memory row
                // are both repointed.
                if (doorFrame.DatasetId == null)
                {
                    var entrance = await _apiClient.Entrances.GetAsync(selectedEntrance.Id);
                    entrance.DoorFrameId = editedFrame.Id;
                    await _apiClient.Entrances.UpdateAsync(entrance);
                    selectedEntrance.DoorFrameId = editedFrame.Id;
                }

                selectedEntrance.DoorFrame = editedFrame;
                // Removing and re-adding the same row object makes the collection raise
                // notifications, so the grid redraws it. This also moves the row to the end of
                // Items.
                Items.Remove(selectedEntrance);
                Items.Add(selectedEntrance);
                SelectedItem = Items.FirstOrDefault(e => e.Id == selectedEntrance.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }
        public DelegateCommand EditDoorLeafCommand => _editDoorLeafCommand
            ?? (_editDoorLeafCommand = new DelegateCommand(EditDoorLeaf,
                () => SelectedItem?.DoorLeaf1Id != null && !(SelectedItem?.IsPredefined ?? true))
            .ObservesProperty(() => SelectedItem));
        /// <summary>
        /// Applies the same flow as EditDoorFrame to the first leaf. A predefined leaf is copied
        /// through Create mode and the entrance is repointed to the copy. A user leaf is edited in
        /// place. The row is then re-added and reselected.
        /// </summary>
        async void EditDoorLeaf()
        {
            try
            {
                if (VendorId == null)
                    throw new InvalidOperationException("VendorId must be set before calling EditDoorLeaf.");

                var selectedEntrance = SelectedItem;
                if (selectedEntrance == null || selectedEntrance.DoorLeaf1Id == null) return;

                DoorLeaf doorLeaf = await _apiClient.DoorLeaves.GetByIdAsync(selectedEntrance.DoorLeaf1Id, VendorId);
                EditDoorLeafNavigationRequest request;
                
                if (doorLeaf.DatasetId == null)
                {
                    request = new EditDoorLeafNavigationRequest(
                        VendorId,
                        ModificationMode.Create,
                        ObjectScope.Catalog,
                        doorLeaf.Id,
                        VendorObjectCopySource.PredefinedCatalog);
                }
                else
                {
                    request = new EditDoorLeafNavigationRequest(
                        VendorId,
                        ModificationMode.Edit,
                        ObjectScope.Catalog,
                        doorLeaf.Id,
                        VendorObjectCopySource.UserCatalog);
                }

                DoorLeaf? editedLeaf = (DoorLeaf?)WindowManager.ShowDialog("EditDoorLeafView", request);
                if (editedLeaf == null) return;

                // A new leaf id exists only in the copy-from-predefined case, so only then are the
                // stored entrance and the row updated.
                if (doorLeaf.DatasetId == null)
                {
                    var entrance = await _apiClient.Entrances.GetAsync(selectedEntrance.Id);
                    entrance.DoorLeaf1Id = editedLeaf.Id;
                    await _apiClient.Entrances.UpdateAsync(entrance);
                    selectedEntrance.DoorLeaf1Id = editedLeaf.Id;
                }

                selectedEntrance.DoorLeaf1 = editedLeaf;
                Items.Remove(selectedEntrance);
                Items.Add(selectedEntrance);
                SelectedItem = Items.FirstOrDefault(e => e.Id == selectedEntrance.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }
        public DelegateCommand<EntranceDataRow> PinCommand => _pinCommand
            ?? (_pinCommand = new DelegateCommand<EntranceDataRow>(Pin));
        /// <summary>
        /// Toggles the row's pin. Pinning sets the flag, creates a UserPin for the current user in
        /// the Entrances category, and reloads. Unpinning clears the flag, deletes pins by the
        /// entrance Id, and reloads. After either reload, IsPinned is rebuilt from the server's pin
        /// list.
        /// </summary>
        async void Pin(EntranceDataRow entrance)
        {
            try
            {
                if (!entrance.IsPinned)
                {
                    entrance.IsPinned = true;
                    // The user id comes from the "sub" claim of Thread.CurrentPrincipal. The cast
                    // throws InvalidCastException unless that principal is a ClaimsPrincipal.
                    IEnumerable<Claim> claims = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims;
                    string userId = claims.FirstOrDefault(c => c.Type == "sub").Value;
                    UserPin userPin = new UserPin
                    {
                        ObjectId = entrance.Id,
                        UserId = userId,
                        Category = GridCategory.Entrances
                    };
                    await _apiClient.UserPins.CreateAsync(userPin);
                    await LoadItems();
                    return;
                }
                entrance.IsPinned = false;
                await _apiClient.UserPins.DeleteByObjectIdAsync(entrance.Id);
                await LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }
        public DelegateCommand CalvobexSystemsToggleCommand => _calvobexSystemsToggleCommand
            ?? (_calvobexSystemsToggleCommand = new DelegateCommand(CalvobexSystemsToggle,
                () => Vendor != null && Vendor.ParentId != null)
            .ObservesProperty(() => Vendor));
        /// <summary>
        /// Flips ShowCalvobexSystems, stores the choice in the roaming user settings, and reloads.
        /// The command is enabled only while the vendor has a parent catalogue, which is also the
        /// only case in which LoadItems fetches predefined entrances.
        /// </summary>
        async void CalvobexSystemsToggle()
        {
            try
            {
                // Hiding the CALVOBEX systems is refused when every visible row is predefined, because
                // that would leave the list empty.
                if (ShowCalvobexSystems)
                {
                    bool hasCustomEntrances = Items.Any(x => !x.IsPredefined);
                    if (!hasCustomEntrances)
                    {
                        QuickToaster?.ShowInformation("You have not yet created any custom entrances to display.");
                        return;
                    }
                }
                
                ShowCalvobexSystems = !ShowCalvobexSystems;

                var settings = _userSettingsService.RoamingUserSettings.DeepCopy();
                // The setting is stored with the opposite sense of ShowCalvobexSystems and is read back
                // the same way on navigation.
                settings.EntrancesList_HideCalvobexSystems = !ShowCalvobexSystems;
                // The change is made on a DeepCopy of the roaming settings, and that copy is
                // passed to SaveRoamingUserSettings.
                _userSettingsService.SaveRoamingUserSettings(settings);
                
                // The reload picks up the new value because LoadItems reads ShowCalvobexSystems to
                // decide whether to fetch and append the parent's entrances.
                await LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        // nav
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // The start time is taken before any API call, so the page metric covers the
                // vendor fetch, the team settings and the list load.
                var start = DateTime.Now;

                // The caller must pass an EntrancesListViewRequest under the "request" key.
                // Otherwise the cast throws and the error is only logged through LogSync.
                var request = (EntrancesListViewRequest)navigationContext.Parameters["request"];
                VendorId = request.VendorId;
                IsPickerMode = request.IsPickerMode;
                IsBetaEnabled = BetaBadge.IsEnabled;
                ShowCalvobexSystems = !_userSettingsService.RoamingUserSettings.EntrancesList_HideCalvobexSystems;
                // A picker opened for a framing system starts with the auto filter on, and a plain
                // list starts without it.
                AutoFilterIsOn = request.IsPickerMode;
                DoorFrameTypeFilter = request.DoorFrameTypeFilter;
                FramingSystemToApplyEntranceTo = request.FramingSystemToApplyEntranceTo;
                // VendorId is assigned first because the vendor is fetched by it. Vendor must be
                // set before LoadItems, which throws while it is null.
                Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);

                var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                // Falls back to HandingConvention.Legacy when there are no team settings or they
                // carry no convention. It must be set before LoadItems because each row copies it
                // when the row is built.
                HandingConvention = teamSettings?.HandingConvention ?? HandingConvention.Legacy;

                await LoadItems();
                _telemetry.TrackPageMetric(TrackedPages.Entrances.DescriptionAttr(), start);
            }
            catch (Exception ex)
            {
                _errorLogger.LogSync(ex);
            }
        }
        /// <summary>
        /// Returning false makes Prism create a new instance for each navigation instead of reusing
        /// this one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) { return false; }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // After disposal the notifier is set to null, so the ?. calls that show notices on
            // this instance do nothing.
            QuickToaster.Dispose();
            QuickToaster = null;
        }


        #region Methods

        /// <summary>
        /// Persists an entrance with the given frame and leaf. A frame or leaf with a null
        /// DatasetId is predefined. It is first stamped with this VendorId, mapped to a create
        /// request and created, and the returned copy replaces it. For example, predefined frame F
        /// becomes a new vendor frame G, and the entrance is saved pointing at G. The passed
        /// objects have their VendorId changed.
        /// </summary>
        async Task SaveEntrance(EntranceDataRow row, DoorFrame doorFrame, DoorLeaf? doorLeaf)
        {
            if (VendorId == null)
                throw new InvalidOperationException("VendorId must be set before calling SaveEntrance.");

            if (doorFrame.DatasetId == null)
            {
                doorFrame.VendorId = VendorId;
                doorFrame = await _apiClient.DoorFrames.CreateAsync(_mapper.Map<CreateDoorFrameRequest>(doorFrame));
            }

            if (doorLeaf != null && doorLeaf.DatasetId == null)
            {
                doorLeaf.VendorId = VendorId;
                doorLeaf = await _apiClient.DoorLeaves.CreateAsync(_mapper.Map<CreateDoorLeafRequest>(doorLeaf));
            }

            // The stored entrance is fetched fresh and only its description, frame id and first
            // leaf id are overwritten, so its other stored fields are kept as they are. A null
            // doorLeaf clears DoorLeaf1Id.
            var entrance = await _apiClient.Entrances.GetAsync(row.Id);
            entrance.Description = row.Description;
            entrance.DoorFrameId = doorFrame.Id;
            entrance.DoorLeaf1Id = doorLeaf?.Id;

            await _apiClient.Entrances.UpdateAsync(entrance);
        }
        /// <summary>
        /// Rebuilds the grid. It starts four to seven requests together: three for the vendor's
        /// entrances, frames and leaves, one for pins, and up to three for the parent catalogue. It
        /// then merges the results, applies the auto filter if it is on, and falls back to every
        /// row. Errors are logged, and IsBusy is cleared in finally.
        /// </summary>
        async Task LoadItems()
        {
            IsBusy = true;
            BusyMessage = "Loading...";
            try
            {
                if (Vendor == null)
                    throw new InvalidOperationException("Vendor must be set before calling LoadItems()");

                // Items is cleared first so that the Count check at the end can tell whether the
                // auto filter has already replaced the collection.
                Items.Clear();
                var tasks = new List<Task>();
                var userEntrancesTask = _apiClient.Entrances.GetAllByVendorIdAsync(VendorId);
                var userDoorFramesTask = _apiClient.DoorFrames.GetAllByVendorIdAsync(VendorId);
                var userDoorLeavesTask = _apiClient.DoorLeaves.GetAllByVendorIdAsync(VendorId);
                Task<List<Entrance>>? predefinedEntrancesTask = null;
                Task<List<DoorFrame>>? predefinedDoorFramesTask = null;
                Task<List<DoorLeaf>>? predefinedDoorLeavesTask = null;
                tasks.Add(userEntrancesTask);
                tasks.Add(userDoorFramesTask);
                tasks.Add(userDoorLeavesTask);

                if (!IsPickerMode)
                    Title = $"Vendor Entrances ({Vendor.Name})";
                else
                    Title = $"Select Entrance ({Vendor.Name})";

                // Entrances from the parent catalogue are fetched only while the CALVOBEX systems are
                // shown. Parent frames and leaves are fetched whenever a parent exists, so user
                // entrances that point at them can still resolve.
                if (Vendor.ParentId != null && ShowCalvobexSystems)
                {
                    predefinedEntrancesTask = _apiClient.Entrances.GetAllPredefinedByVendorIdAsync(Vendor.ParentId);
                    tasks.Add(predefinedEntrancesTask);
                }

                if (Vendor.ParentId != null)
                {
                    predefinedDoorFramesTask = _apiClient.DoorFrames.GetAllPredefinedByVendorIdAsync(Vendor.ParentId);
                    predefinedDoorLeavesTask = _apiClient.DoorLeaves.GetAllPredefinedByVendorIdAsync(Vendor.ParentId);
                    tasks.Add(predefinedDoorFramesTask);
                    tasks.Add(predefinedDoorLeavesTask);
                }

                var entrancePinsTask = _apiClient.UserPins.GetByCategoryAsync(GridCategory.Entrances);
                tasks.Add(entrancePinsTask);

                // Every request is awaited together first, so the individual awaits that follow
                // only read completed results. A failing request throws here and ends in the
                // catch.
                await Task.WhenAll(tasks);
                var entrancePins = await entrancePinsTask;
                var allEntrances = await userEntrancesTask;
                var allDoorFrames = await userDoorFramesTask;
                // Predefined frames and leaves are appended after the vendor's own, so lookups
                // resolve ids from either source. On a duplicate Id, FirstOrDefault picks the
                // vendor's copy.
                if (predefinedDoorFramesTask != null)
                    allDoorFrames.AddRange(await predefinedDoorFramesTask);

                var allDoorLeaves = await userDoorLeavesTask;
                if (predefinedDoorLeavesTask != null)
                    allDoorLeaves.AddRange(await predefinedDoorLeavesTask);

                if (Vendor.ParentId != null && ShowCalvobexSystems)
                {
                    // The task is non-null here because the same condition started it earlier in
                    // this call.
                    predefinedEntrances = await predefinedEntrancesTask;
                    allEntrances.AddRange(predefinedEntrances);
                }

                // The merged rows are the complete list. The filter below works on a copy and
                // never shrinks this list.
                var rows = MergeEntranceRowsWithReferencedFrameAndLeaf(allEntrances, allDoorFrames, allDoorLeaves, entrancePins);

                if (AutoFilterIsOn)
                {
                    // If we invoked the enterances module to select an entrance for a particular framing system we will
                    // attempt to autofilter by Frames that meet the search criteria. This will give the most relevant 
                    // quick view default to the user.

                    var candidateEntrances = rows.ToList();
                    var fs = FramingSystemToApplyEntranceTo;
                    var hasAutoFiltered = false;

                    if (fs != null)
                    {
                        // Trace for a curtain wall: the filter becomes None and hasAutoFiltered is
                        // true. That skips both the profile and type filters, so every row lands
                        // in Items together with the "Auto filter applied" notice.
                        if (fs.Category == FrameCategory.CurtainWall)
                        {
                            DoorFrameTypeFilter = DoorFrameType.None;
                            hasAutoFiltered = true;
                        }

                        if (!(DoorFrameTypeFilter == DoorFrameType.None)) // None means show all types
                        {
                            // Each merged row has a non-null frame, so DefaultProfile can be read
                            // without a null check. Rows whose frame profile differs from the
                            // framing system's profile are dropped.
                            if (candidateEntrances.RemoveAll(e => e.Model.DoorFrame.DefaultProfile != fs.Profile) > 0)
                                hasAutoFiltered = true;
                        }
                    }
                    // Example: a type filter with ten candidates, three of them matching.
                    // RemoveAll drops seven and sets hasAutoFiltered, and Items becomes those
                    // three rows.
                    if (DoorFrameTypeFilter != null && DoorFrameTypeFilter != DoorFrameType.None)
                    {
                        // If the filter is null it is treated as DoorFrameType.None (which means any frame)
                        var doorFilter = DoorFrameTypeFilter != null ? DoorFrameTypeFilter : DoorFrameType.None;  
                        if (candidateEntrances.RemoveAll(e => e.Model.DoorFrame.FrameType != doorFilter) > 0)
                            hasAutoFiltered = true;
                    }
                    
                    // When nothing was removed and no curtain wall was involved, no notice is
                    // shown and Items stays empty until the fallback below. When every row was
                    // removed, a warning is shown and the fallback shows the full list.
                    if (hasAutoFiltered)
                    {
                        if (candidateEntrances.Count > 0)
                        {
                            Items = new ObservableCollection<EntranceDataRow>(candidateEntrances);
                            QuickToaster?.ShowInformation("Auto filter applied. Click 'Clear Filters' to see all frames.");
                        }
                        else
                        {
                            QuickToaster?.ShowWarning("Auto filter not applied. No suitable systems found.");
                        }
                    }
                }

                // Reached with an empty Items when the filter is off, removed nothing, or removed
                // everything. All merged rows are then shown.
                if (Items.Count == 0)
                    Items = new ObservableCollection<EntranceDataRow>(rows);
                
                _allEntrances = rows;
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // After a failure Items can stay cleared, because the catch does not restore the
                // earlier rows.
                await _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Joins entrances to their frame and first leaf by id and returns one row per entrance. An
        /// entrance whose frame id matches no loaded frame is left out entirely. An unmatched leaf
        /// leaves DoorLeaf1 null, but the row is kept. The passed Entrance objects are modified by
        /// assigning their DoorFrame and DoorLeaf1.
        /// </summary>
        List<EntranceDataRow> MergeEntranceRowsWithReferencedFrameAndLeaf(
            List<Entrance> entrances, 
            List<DoorFrame> doorFrames, 
            List<DoorLeaf> doorLeaves, 
            List<UserPin> pins)
        {
            List<EntranceDataRow> entranceRows = new List<EntranceDataRow>();
            foreach (var entrance in entrances)
            {
                entrance.DoorFrame = doorFrames.FirstOrDefault(d => d.Id == entrance.DoorFrameId);
                if (entrance.DoorFrame != null)
                {
                    if (entrance.DoorLeaf1Id != null)
                        entrance.DoorLeaf1 = doorLeaves.FirstOrDefault(l => l.Id == entrance.DoorLeaf1Id);

                    entranceRows.Add(new EntranceDataRow(entrance)
                    {
                        HandingConvention = HandingConvention
                    });
                }
            }

            // Pins whose object id matches no row are ignored. Several pins for the same entrance
            // just set the flag again.
            foreach (var pin in pins)
            {
                var match = entranceRows.FirstOrDefault(e => e.Id == pin.ObjectId);
                if (match != null) match.IsPinned = true;
            }

            foreach (var entranceRow in entranceRows)
            {
                // A null description is shown as "No Description" on the row only. The server
                // record is unchanged unless the row is later saved.
                if (entranceRow.Description == null)
                    entranceRow.Description = "No Description";
            }

            return entranceRows;
        }
        /// <summary>
        /// Runs an async action with IsBusy set for its duration and logs and swallows any
        /// exception, so the caller continues normally. Unlike LoadItems, it leaves BusyMessage
        /// unchanged.
        /// </summary>
        async Task AsyncAction(Func<Task> action)
        {
            IsBusy = true;
            try
            {
                await action.Invoke();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

    }
}
