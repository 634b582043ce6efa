/*
 * Backs a WPF picker that lists a vendor's door leaves, optionally together with the parent
 * catalog's predefined systems, and lets the user select, add, copy, edit, delete, pin and
 * inline-save them. Navigation fills VendorId, Vendor, the CALVOBEX visibility flag and
 * HandingConvention, then loads rows; every load path goes through GetDoorLeafModels and marks
 * rows pinned from the user's pins before adding them to Items. Commands open dialogs through
 * WindowManager and either reload Items or patch them in place, and selection is restored by
 * matching row Id. Vendor and VendorId must be set before any load or command runs, which
 * _OnNavigatedTo ensures.
 */
using FluentValidation;
using CalvaVex.Mvvm.Collections;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Entrances;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.Entrances.Uber;
using FendeVio.Modules.Main.UI.Vendors;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.UI.QuickFilter;
using Telerik.Windows.Controls;
using DelegateCommand = Prism.Commands.DelegateCommand;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{
    /// <summary>
    /// Picker over one vendor's door leaves, optionally mixed with the parent catalog's predefined
    /// (CALVOBEX) systems. Predefined rows are read-only here: edits become new vendor leaves and they
    /// cannot be deleted.
    /// </summary>
    public class DoorLeavesPickerViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IApiClient _apiClient;
        private readonly IAppService _appService;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IErrorLogger _errorLogger;
        private readonly ITelemetry _telemetry;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Cache of the parent catalog's predefined leaves, shared by GetDoorLeafModels (which
        /// overwrites it on each load while CALVOBEX systems are shown) and CalvobexSystemsToggle
        /// (which fetches only when it is still null).
        /// </summary>
        private List<DoorLeaf> predefinedSystems;

        private bool _isBetaEnabled;
        private int _displayedResults;
        private int _totalResults;
        private bool _hasParentCatalog;
        private bool _showCalvobexSystems;
        private Vendor _vendor;
        private HandingConvention _handingConvention;
        /// <summary>
        /// Starts true so the view opens in select mode until _OnNavigatedTo copies the request's
        /// value.
        /// </summary>
        private bool _isSelectMode = true;
        /// <summary>
        /// Placeholder title; _OnNavigatedTo replaces it with one that includes the vendor name
        /// once the vendor is fetched.
        /// </summary>
        private string _title = "Select Door Leaf";
        private string _vendorId;

        private DoorLeafPickerRow _selectedItem;

        private bool _isBusy;
        private string _busyMessage;
        private bool _isFiltering;
        private QuickFilterViewModel _quickFilterViewModel;
        private bool _isFilteredListEmpty;
        private InitialDoorFilter _initialDoorFilter;

        public ObservableRangeCollection<DoorLeafPickerRow> Items { get; } =
            new ObservableRangeCollection<DoorLeafPickerRow>();
        /// <summary>
        /// Dependencies are injected by the container; the constructor subscribes to filter events,
        /// builds the quick filter and fills the enum lists before any navigation happens.
        /// </summary>
        public DoorLeavesPickerViewModel(
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            IUserSettingsService userSettingsService,
            IApiClient apiClient,
            IAppService appService,
            IDataCacheClient dataCacheClient,
            IErrorLogger errorLogger,
            ITelemetry telemetry)
        {
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _userSettingsService = userSettingsService;
            _apiClient = apiClient;
            _appService = appService;
            _dataCacheClient = dataCacheClient;
            _errorLogger = errorLogger;
            _telemetry = telemetry;
            // Keeps IsFilteredListEmpty in step with the quick filter through FilterChangedHandler
            // for the life of this instance.
            _eventAggregator.GetEvent<FilterChanged>().Subscribe(FilterChangedHandler);
            // The quick filter receives FilterableFieldsList before LoadEnumsAndFilter adds the
            // seven fields to it; both refer to the same list object.
            _quickFilterViewModel =
                new QuickFilterViewModel(_messageDialog, FilterableFieldsList);
            LoadEnumsAndFilter();
            // Every change to Items pushes the current HandingConvention onto all rows. This
            // covers rows added later by Add, Edit, Copy, the CALVOBEX toggle and reloads. Each change
            // event walks the whole list.
            Items.CollectionChanged += (s, e) => ApplyHandingConventionToRows();
        }

        public IWindowManager WindowManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        /// <summary>
        /// Copied from the navigation request in _OnNavigatedTo; nothing in this class reads it
        /// back.
        /// </summary>
        public bool DoorFrameCompatible { get; set; }

        /// <summary>
        /// These five filter values come straight from the navigation request and are also packed
        /// into InitialDoorFilter.
        /// </summary>
        public Pivot? PivotFilter { get; set; }
        public Hand? HandFilter { get; set; }
        public ClosureType? ClosureTypeFilter { get; set; }
        public double? HeightFilter { get; set; }
        public double? WidthFilter { get; set; }

        public bool IsSelectMode
        {
            get => _isSelectMode;
            set => SetProperty(ref _isSelectMode, value);
        }

        public bool IsBetaEnabled
        {
            get => _isBetaEnabled;
            set => SetProperty(ref _isBetaEnabled, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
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
        public bool HasParentCatalog
        {
            get => _hasParentCatalog;
            set => SetProperty(ref _hasParentCatalog, value);
        }

        public bool ShowCalvobexSystems
        {
            get => _showCalvobexSystems;
            set => SetProperty(ref _showCalvobexSystems, value);
        }

        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        /// <summary>
        /// True only when the Machine and User env vars are not "0" and the signed-in user's
        /// email belongs to the developer domain.
        /// </summary>
        public bool DeveloperToolsEnabled
        {
            get
            {
                // Checks both the machine-level and user-level values of the same variable; an
                // unset variable does not disable the tools, only an explicit "0" in either scope
                // does.
                var machineValue = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.Machine);
                var userValue = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.User);
                if (machineValue == "0" || userValue == "0")
                {
                    return false;
                }

                // A null email, from no principal or a failed lookup, makes the comparison below
                // yield false because only an exact true passes.
                var email = TryGetCurrentUserEmail();
                return email?.Contains("devteamexample", StringComparison.OrdinalIgnoreCase) == true;
            }
        }

        public HandingConvention HandingConvention
        {
            get => _handingConvention;
            private set
            {
                // Rows are refreshed only when the value actually changes, since SetProperty
                // returns false for an equal value.
                if (SetProperty(ref _handingConvention, value))
                {
                    ApplyHandingConventionToRows();
                }
            }
        }

        /// <summary>
        /// Walks every row so that each one formats its handing with the current convention; it
        /// runs on every Items change and on every convention change.
        /// </summary>
        private void ApplyHandingConventionToRows()
        {
            foreach (var row in Items)
            {
                row.HandingConvention = HandingConvention;
            }
        }

        public string VendorId
        {
            get => _vendorId;
            set => SetProperty(ref _vendorId, value);
        }

        public DoorLeafPickerRow SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }
        public bool IsFiltering
        {
            get => _isFiltering;
            set => SetProperty(ref _isFiltering, value);
        }
        public QuickFilterViewModel QuickFilterViewModel
        {
            get => _quickFilterViewModel;
            set => SetProperty(ref _quickFilterViewModel, value);
        }
        public bool IsFilteredListEmpty
        {
            get => _isFilteredListEmpty;
            set => SetProperty(ref _isFilteredListEmpty, value);
        }

        public InitialDoorFilter InitialDoorFilter
        {
            get => _initialDoorFilter;
            set => SetProperty(ref _initialDoorFilter, value);
        }
        /// <summary>
        /// Filled once by LoadEnumsAndFilter; Add finds entries by their Type, so each enum type
        /// should appear only once.
        /// </summary>
        public List<FilterField<EnumItem>> FilterableFieldsList { get; set; } = new List<FilterField<EnumItem>>();
        public ObservableCollection<EnumItem> LeafTypes { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> DoorStileTypes { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> HandTypes { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> SwingTypes { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> HingeTypes { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> ClosureTypes { get; } = new ObservableCollection<EnumItem>();
        public ObservableCollection<EnumItem> PanicTypes { get; } = new ObservableCollection<EnumItem>();
        
        #region Commands

        private DelegateCommand _cancelCommand;
        private DelegateCommand _selectCommand;
        private DelegateCommand _loadUnfilteredListCommand;
        private DelegateCommand _addCommand;
        private DelegateCommand _openVisualEditorCommand;
        private DelegateCommand _editCommand;
        private DelegateCommand _copyCommand;
        private DelegateCommand _deleteCommand;
        private DelegateCommand<DoorLeafPickerRow> _saveCommand;
        private DelegateCommand<RadGridView> _printListCommand;
        private DelegateCommand _toggleFilterCommand;
        private DelegateCommand<DoorLeafPickerRow> _pinCommand;
        private DelegateCommand _calvobexSystemsToggleCommand;

        /// <summary>
        /// Going back with null lets the caller tell a cancel apart from a selection.
        /// </summary>
        public DelegateCommand CancelCommand =>
            _cancelCommand ??= new DelegateCommand(Cancel);
        void Cancel()
        {
            WindowManager.GoBack(null);
        }

        /// <summary>
        /// ObservesProperty re-evaluates HasSelectedItem whenever SelectedItem raises a change, so
        /// the command is disabled while nothing is selected.
        /// </summary>
        public DelegateCommand SelectCommand =>
            _selectCommand ??= new DelegateCommand(Select, HasSelectedItem)
                .ObservesProperty(() => SelectedItem);

        private bool HasSelectedItem()
        {
            return SelectedItem != null;
        }
        /// <summary>
        /// Re-fetches the full leaf instead of returning the row's model, and hands it back to the
        /// caller through GoBack; any failure is logged and the window stays open.
        /// </summary>
        private async void Select()
        {
            try
            {
                if (Vendor == null)
                {
                    throw new InvalidOperationException("Vendor must be set before calling Select()");
                }
                DoorLeaf doorLeaf;
                // Predefined leaves live in the parent catalog, so they are fetched with
                // Vendor.ParentId; vendor leaves use the row's own VendorId.
                if (SelectedItem.IsPredefined)
                {
                    doorLeaf = await _apiClient.DoorLeaves.GetPredefinedAsync(
                        SelectedItem.Model.Id, Vendor.ParentId);
                }
                else
                {
                    doorLeaf = await _apiClient.DoorLeaves.GetByIdAsync(
                        SelectedItem.Model.Id, SelectedItem.Model.VendorId);
                }
                WindowManager.GoBack(doorLeaf);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand LoadUnfilteredListCommand =>
            _loadUnfilteredListCommand ??= new DelegateCommand(LoadUnfilteredList);
        /// <summary>
        /// Runs the parameterless LoadItems, which reloads every leaf for the vendor and ignores
        /// quick-filter selections.
        /// </summary>
        private async void LoadUnfilteredList()
        {
            try
            {
                await LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }
        public DelegateCommand AddCommand =>
            _addCommand ??= new DelegateCommand(Add);

        /// <summary>
        /// Opens the create dialog prefilled from the current quick-filter choices, then reloads
        /// the list and focuses the new leaf.
        /// </summary>
        private async void Add()
        {
            try
            {
                if (VendorId == null)
                {
                    throw new InvalidOperationException(
                        "VendorId must be set before calling Add()");
                }

                // Get filter values from quick filter
                int? handValue = FilterableFieldsList.FirstOrDefault(x => x.Type == typeof(Hand))?.SelectedValue;
                int? closureTypeValue = FilterableFieldsList.FirstOrDefault(x => x.Type == typeof(ClosureType))?.SelectedValue;
                int? swingValue = FilterableFieldsList.FirstOrDefault(x => x.Type == typeof(Swing))?.SelectedValue;
                int? hingeValue = FilterableFieldsList.FirstOrDefault(x => x.Type == typeof(Pivot))?.SelectedValue;
                int? doorStileValue = FilterableFieldsList.FirstOrDefault(x => x.Type == typeof(DoorStile))?.SelectedValue;
                int? doorLeafTypeValue = FilterableFieldsList.FirstOrDefault(x => x.Type == typeof(DoorLeafType))?.SelectedValue;

                var predefinedValues = new EditDoorLeafNavigationRequest.DoorLeafPredefinedValues
                {
                    Hand = DefaultIfNegative<Hand>(handValue),
                    ClosureType = DefaultIfNegative<ClosureType>(closureTypeValue),
                    Swing = DefaultIfNegative<Swing>(swingValue),
                    Hinge = DefaultIfNegative<Pivot>(hingeValue),
                    DoorStile = DefaultIfNegative<DoorStile>(doorStileValue),
                    LeafType = DefaultIfNegative<DoorLeafType>(doorLeafTypeValue)
                };

                // A null source id with Create mode asks the dialog for a blank leaf rather than a
                // copy.
                var request = new EditDoorLeafNavigationRequest(VendorId,
                    ModificationMode.Create,
                    ObjectScope.Catalog,
                    null,
                    VendorObjectCopySource.UserCatalog,
                    predefinedValues);
                // The dialog returns the saved DoorLeaf, or null when the user cancels, in which
                // case nothing is reloaded.
                var newDoorLeaf = (DoorLeaf)WindowManager.ShowDialog("EditDoorLeafView", request);
                if (newDoorLeaf != null)
                {
                    // A full reload is used here, so pins and predefined rows are rebuilt; the new
                    // leaf is then found by Id among the fresh rows.
                    await LoadFilteredList();

                    // Set SelectedItem to newly added DoorLeaf for focus
                    SelectedItem = Items.FirstOrDefault(dl => dl.Id == newDoorLeaf.Id);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand OpenVisualEditorCommand =>
            _openVisualEditorCommand ??= new DelegateCommand(OpenVisualEditor, HasSelectedItem)
                .ObservesProperty(() => SelectedItem);
        /// <summary>
        /// Opens the visual entrance editor in Doors mode on the selected leaf, passing whether it
        /// is predefined so the editor uses the matching catalog.
        /// </summary>
        private async void OpenVisualEditor()
        {
            DoorLeafPickerRow selectedDoorLeaf = null;
            UberEntranceViewerRequest request = null;
            try
            {
                if (VendorId == null)
                {
                    throw new InvalidOperationException(
                        "VendorId must be set before calling OpenVisualEditor()");
                }

                selectedDoorLeaf = SelectedItem;
                if (selectedDoorLeaf == null) return;
                request = new UberEntranceViewerRequest(
                    VendorId,
                    ModificationMode.Edit,
                    ObjectScope.Catalog,
                    EntranceEditorMode.Doors,
                    selectedDoorLeaf.IsPredefined
                        ? VendorObjectCopySource.PredefinedCatalog
                        : VendorObjectCopySource.UserCatalog,
                    null,
                    null,
                    doorLeafId: selectedDoorLeaf.Id,
                    isPredefined: selectedDoorLeaf.IsPredefined);
                // The result is matched by Id after the reload; a non-DoorLeaf result makes the
                // match compare against null, so no row gets selected.
                var saved = WindowManager.ShowDialog("UberEntranceViewer", request);
                if (saved == null) return; // user cancelled
                await LoadItems();
                SelectedItem = Items.FirstOrDefault(d => d.Id == (saved as DoorLeaf)?.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }
        
        public DelegateCommand EditCommand =>
            _editCommand ??= new DelegateCommand(Edit, HasSelectedItem)
                .ObservesProperty(() => SelectedItem);
        /// <summary>
        /// Edits through the dialog and patches Items in place instead of reloading, carrying the
        /// pin flag over to the replacement row.
        /// </summary>
        private async void Edit()
        {
            try
            {
                if (VendorId == null)
                {
                    throw new InvalidOperationException(
                        "VendorId must be set before calling Edit()");
                }
                var doorLeafPickerRow = SelectedItem;
                if (doorLeafPickerRow == null) return;
                // The pin state is captured before the dialog because the replacement row is built
                // fresh from the returned model and starts unpinned.
                bool saveWasPinned = SelectedItem.IsPinned;
                EditDoorLeafNavigationRequest request;
                if (doorLeafPickerRow.IsPredefined)
                {
                    request = new EditDoorLeafNavigationRequest(VendorId,
                        ModificationMode.Edit,
                        ObjectScope.Catalog,
                        doorLeafPickerRow.Id,
                        VendorObjectCopySource.PredefinedCatalog,
                        null,
                        null,
                        isPredefined: doorLeafPickerRow.IsPredefined);
                }
                else
                {
                    request = new EditDoorLeafNavigationRequest(VendorId,
                        ModificationMode.Edit,
                        ObjectScope.Catalog,
                        doorLeafPickerRow.Id,
                        VendorObjectCopySource.UserCatalog);
                }
                var editedDoor =
                    (DoorLeaf)WindowManager.ShowDialog("EditDoorLeafView", request);
                if (editedDoor == null) return;
                // A vendor row is replaced, but a predefined row stays in the list because the
                // edit is saved as a new vendor leaf next to it.
                if (!doorLeafPickerRow.IsPredefined)
                {
                    Items.Remove(doorLeafPickerRow);
                }
                var row = new DoorLeafPickerRow(editedDoor);
                if (saveWasPinned)
                {
                    row.IsPinned = true;
                }

                Items.Add(row);
                // The edited leaf is found by its Id; when a predefined leaf was edited, this is
                // the new leaf's Id, so the focus moves to the new row.
                SelectedItem = Items.FirstOrDefault(d => d.Id == editedDoor.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        public DelegateCommand CopyCommand =>
            _copyCommand ??= new DelegateCommand(Copy, HasSelectedItem)
                .ObservesProperty(() => SelectedItem);

        /// <summary>
        /// Creates a new leaf seeded from the selected one, using Create mode with the source id,
        /// and appends the result without a reload, so it has no pin flag.
        /// </summary>
        private void Copy()
        {
            try
            {
                if (VendorId == null)
                {
                    throw new InvalidOperationException(
                        "VendorId must be set before calling Copy()");
                }
                var doorLeafPickerRow = SelectedItem;
                EditDoorLeafNavigationRequest request;
                // The copy source tells the dialog which catalog holds the leaf being copied.
                if (doorLeafPickerRow.IsPredefined)
                {
                    request = new EditDoorLeafNavigationRequest(VendorId,
                        ModificationMode.Create,
                        ObjectScope.Catalog,
                        doorLeafPickerRow.Id,
                        VendorObjectCopySource.PredefinedCatalog);
                }
                else
                {
                    request = new EditDoorLeafNavigationRequest(VendorId,
                        ModificationMode.Create,
                        ObjectScope.Catalog,
                        doorLeafPickerRow.Id,
                        VendorObjectCopySource.UserCatalog);
                }
                var editedDoor =
                    (DoorLeaf)WindowManager.ShowDialog("EditDoorLeafView", request);
                if (editedDoor == null) return;
                Items.Add(new DoorLeafPickerRow(editedDoor));
                SelectedItem = Items.FirstOrDefault(d => d.Id == editedDoor.Id);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand DeleteCommand =>
            _deleteCommand ??= new DelegateCommand(Delete, HasSelectedItem)
                .ObservesProperty(() => SelectedItem);
        private async void Delete()
        {
            try
            {
                if (VendorId == null)
                {
                    throw new InvalidOperationException(
                        "VendorId must be set before calling Delete()");
                }

                // The user confirms before the predefined check, so a predefined row shows the
                // confirmation and then the explanation message.
                if (!_messageDialog.Prompt(
                    $"Delete:\r\n{SelectedItem.Model.Description}", "Confirm"))
                {
                    return;
                }
                var item = SelectedItem;
                if (item.IsPredefined)
                {
                    _messageDialog.ShowMessage("Can't delete door leaf because it is a CALVOBEX system. You can hide CALVOBEX systems by clicking the 'CALVOBEX' Eye icon next to the search text box.");
                    return;
                }
                // The row is removed only after the server delete returns; if the call throws, the
                // row stays and the error is logged.
                await _apiClient.DoorLeaves.DeleteByIdAsync(item.Model.Id, VendorId);
                Items.Remove(item);
                if (item.IsPinned)
                {
                    // The pin is removed after the leaf itself, and only for rows shown as pinned.
                    await _apiClient.UserPins.DeleteByObjectIdAsync(item.Id);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand<DoorLeafPickerRow> SaveCommand =>
            _saveCommand ??= new DelegateCommand<DoorLeafPickerRow>(Save);
        /// <summary>
        /// Saves inline grid edits: it fetches the stored leaf, copies the editable columns from
        /// the row onto it and sends an update. The row's display names are parsed back into enum
        /// values.
        /// </summary>
        private async void Save(DoorLeafPickerRow row)
        {
            try
            {
                if (row == null) return;
                var doorLeaf = await _apiClient.DoorLeaves.GetByIdAsync(
                    row.Model.Id, row.Model.VendorId);
                // A missing leaf stops the save before any field is copied, and the resulting
                // exception is logged.
                if (doorLeaf == null)
                    throw new NullReferenceException(
                        $"Door Leaf was not found, Id: {row.Model.Id} VendorId: {row.Model.VendorId}");

                doorLeaf.Description = row.Description;
                doorLeaf.OpeningWidth = row.OpeningWidth;
                doorLeaf.OpeningHeight = row.OpeningHeight;
                doorLeaf.Url = row.Url;
                doorLeaf.DefaultGlassBite = row.DefaultGlassBite;
                // Enum.Parse accepts only a defined member name or a numeric string; any other
                // text throws, the catch logs it, and the update is not sent.
                doorLeaf.DoorStile = (DoorStile)Enum.Parse(typeof(DoorStile), row.DoorStileName);
                doorLeaf.LeafType = (DoorLeafType)Enum.Parse(typeof(DoorLeafType), row.LeafTypeName);
                doorLeaf.Hand = (Hand)Enum.Parse(typeof(Hand), row.HandName);
                doorLeaf.Swing = (Swing)Enum.Parse(typeof(Swing), row.SwingName);
                doorLeaf.Hinge = (Pivot)Enum.Parse(typeof(Pivot), row.HingeName);
                doorLeaf.ClosureType = (ClosureType)Enum.Parse(typeof(ClosureType), row.ClosureTypeName);

                await _apiClient.DoorLeaves.UpdateAsync(doorLeaf);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand<RadGridView> PrintListCommand =>
            _printListCommand ??= new DelegateCommand<RadGridView>(PrintList);
        /// <summary>
        /// The caller passes the grid itself as the command parameter, so the preview prints
        /// whatever rows and columns the grid shows.
        /// </summary>
        private void PrintList(RadGridView gridView)
        {
            gridView.PrintPreview("Door Leaves");
        }

        public DelegateCommand ToggleFilterCommand =>
            _toggleFilterCommand ??= new DelegateCommand(ToggleFilter);
        private void ToggleFilter()
        {
            IsFiltering = !IsFiltering;
        }

        public DelegateCommand<DoorLeafPickerRow> PinCommand =>
            _pinCommand ??= new DelegateCommand<DoorLeafPickerRow>(Pin);
        /// <summary>
        /// Toggles the pin on the given row: it creates or deletes the server-side pin and then
        /// reloads, so pin flags and order come from the server again.
        /// </summary>
        private async void Pin(DoorLeafPickerRow dl)
        {
            try
            {
                if (dl.IsPinned == false)
                {
                    // The flag is set locally first so the row shows the change while the server
                    // call and reload are in progress.
                    dl.IsPinned = true;
                    // The pin is stored under the value of the principal's "sub" claim.
                    var sub = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(c => c.Type == "sub").Value;
                    var pin = new UserPin()
                    {
                        ObjectId = dl.Id,
                        UserId = sub,
                        Category = GridCategory.DoorLeaves,
                    };
                    await _apiClient.UserPins.CreateAsync(pin);
                    await LoadItems();
                    return;
                }

                dl.IsPinned = false;
                await _apiClient.UserPins.DeleteByObjectIdAsync(dl.Id);
                await LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        public DelegateCommand CalvobexSystemsToggleCommand =>
            _calvobexSystemsToggleCommand ??= new DelegateCommand(CalvobexSystemsToggle, () => Vendor?.ParentId != null)
                .ObservesProperty(() => Vendor);
        /// <summary>
        /// Shows or hides predefined rows without a full reload and stores the choice in roaming
        /// settings, so later navigations start with the same choice.
        /// </summary>
        private async void CalvobexSystemsToggle()
        {
            try
            {
                //Show user a message and stop if trying to hide CALVOBEX systems with 0 custom door leaves
                if (ShowCalvobexSystems)
                    if (!Items.Any(x => !x.IsPredefined))
                    {
                        QuickToaster?.ShowInformation("You have not yet created any custom door leaves.");
                        return;
                    }

                //Toggle ShowCalvobexSystems
                ShowCalvobexSystems = !ShowCalvobexSystems;

                //Save the toggled value to the latest UserSettings
                var userSettings = _userSettingsService.RoamingUserSettings.DeepCopy();
                userSettings.DoorLeavesList_HideCalvobexSystems = !ShowCalvobexSystems;
                _userSettingsService.SaveRoamingUserSettings(userSettings);

                //Finally, Add or Remove predefined systems (CALVOBEX Systems)
                if (ShowCalvobexSystems)
                {
                    if (predefinedSystems == null)
                    {
                        predefinedSystems = await
                            _apiClient.DoorLeaves.GetAllPredefinedByVendorIdAsync(Vendor.ParentId);
                    }
                    // A cached list is reused here, so the rows reflect the predefined leaves from
                    // the last fetch, not the current server state.
                    Items.AddRange(
                        predefinedSystems.Select(x => new DoorLeafPickerRow(x)),
                        NotifyCollectionChangedAction.Add);
                }
                else
                {
                    // Hiding drops every predefined row by its flag; pinned state on those rows is
                    // not kept, because new rows are built the next time they are shown.
                    Items.RemoveAll(x => x.IsPredefined);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        #endregion
        
        #region Navigation

        /// <summary>
        /// Prism entry point: async void, so errors cannot reach the caller. Failures go to LogSync
        /// and skip the telemetry call, which measures time from entry to the end of the first
        /// load.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                DateTime startTime = DateTime.Now;
                await _OnNavigatedTo(navigationContext);
                _telemetry.TrackPageMetric(TrackedPages.Doors.DescriptionAttr(),
                    startTime);
            }
            catch (Exception ex)
            {
                _errorLogger.LogSync(ex);
            }
        }

        /// <summary>
        /// The order matters: VendorId comes before the Vendor fetch, and ShowCalvobexSystems and
        /// HandingConvention come before the load, because GetDoorLeafModels and the row setup read
        /// them.
        /// </summary>
        public async Task _OnNavigatedTo(NavigationContext navigationContext)
        {
            // The caller must pass a DoorLeavesPickerRequest under the key "request"; any other
            // type makes this cast throw, and the error is logged by OnNavigatedTo.
            var request = (DoorLeavesPickerRequest)navigationContext.Parameters["request"];
            VendorId = request.VendorId;
            IsSelectMode = request.IsSelectMode;
            IsBetaEnabled = BetaBadge.IsEnabled;
            // The stored setting is a hide flag, so it is negated to get the show flag.
            ShowCalvobexSystems = !_userSettingsService.RoamingUserSettings.DoorLeavesList_HideCalvobexSystems;
            var teamWbpSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
            // Falls back to Legacy when team settings are missing or have no convention.
            HandingConvention = teamWbpSettings?.HandingConvention ?? HandingConvention.Legacy;
            Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);
            // The title needs the fetched Vendor, which this line dereferences.
            Title = $"Select Door Leaf ({Vendor.Name})";
            DoorFrameCompatible = request.DoorFrameCompatible;
            HandFilter = request.Hand;
            HeightFilter = request.Height;
            WidthFilter = request.Width;
            PivotFilter = request.Pivot;
            ClosureTypeFilter = request.ClosureType;

            // The request's dimensions, hand, pivot and closure are bundled into one object that
            // can be bound as the initial door filter.
            InitialDoorFilter = new InitialDoorFilter
            {
                Hand = request.Hand,
                Width = request.Width,
                Pivot = request.Pivot,
                Closure = request.ClosureType,
                Height = request.Height,
            };

            await LoadFilteredList();

        }

        /// <summary>
        /// Returning false makes Prism create a new view model for each navigation here instead of
        /// reusing this one.
        /// </summary>
        bool INavigationAware.IsNavigationTarget(NavigationContext navigationContext) => false;

        void INavigationAware.OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion
        
        /// <summary>
        /// Fills each enum option list once and registers seven quick-filter fields, each linked to
        /// a DoorLeaf property name and to its option list.
        /// </summary>
        private void LoadEnumsAndFilter()
        {
            foreach (var item in typeof(DoorLeafType).ToList())
            {
                LeafTypes.Add(item);
            }
            foreach (var item in typeof(DoorStile).ToList())
            {
                DoorStileTypes.Add(item);
            }
            // The Hand, Swing and Pivot lists are cut off at a chosen member by comparing
            // underlying values, so members whose values are above Other, Both or ContinuousGear
            // are left out of the filter options.
            foreach (var item in typeof(Hand).ToList().Where(v => (Hand)v.Value <= Hand.Other))
            {
                HandTypes.Add(item);
            }
            foreach (var item in typeof(Swing).ToList().Where(v => (Swing)v.Value <= Swing.Both))
            {
                SwingTypes.Add(item);
            }
            foreach (var item in typeof(Pivot).ToList().Where(v => (Pivot)v.Value <= Pivot.ContinuousGear))
            {
                HingeTypes.Add(item);
            }
            foreach (var item in typeof(ClosureType).ToList())
            {
                ClosureTypes.Add(item);
            }
            foreach (var item in typeof(PanicType).ToList())
            {
                PanicTypes.Add(item);
            }
            // FilterDescriptorMemberName must match a DoorLeaf property, which nameof ensures when
            // a property is renamed; Type is the key Add uses to read the selection back.
            FilterableFieldsList.Add(new FilterField<EnumItem>()
            {
                Header = "Hand",
                FilterDescriptorMemberName = nameof(DoorLeaf.Hand),
                Items = HandTypes,
                Type = typeof(Hand)
            });
            FilterableFieldsList.Add(new FilterField<EnumItem>()
            {
                Header = "Closure Type",
                FilterDescriptorMemberName = nameof(DoorLeaf.ClosureType),
                Items = ClosureTypes,
                Type = typeof(ClosureType)
            });
            FilterableFieldsList.Add(new FilterField<EnumItem>()
            {
                Header = "Swing",
                FilterDescriptorMemberName = nameof(DoorLeaf.Swing),
                Items = SwingTypes,
                Type = typeof(Swing)
            });
            FilterableFieldsList.Add(new FilterField<EnumItem>()
            {
                Header = "Leaf Type",
                FilterDescriptorMemberName = nameof(DoorLeaf.LeafType),
                Items = LeafTypes,
                Type = typeof(DoorLeafType)
            });
            FilterableFieldsList.Add(new FilterField<EnumItem>()
            {
                Header = "Door Stile",
                FilterDescriptorMemberName = nameof(DoorLeaf.DoorStile),
                Items = DoorStileTypes,
                Type = typeof(DoorStile)
            });
            FilterableFieldsList.Add(new FilterField<EnumItem>()
            {
                Header = "Hinge",
                FilterDescriptorMemberName = nameof(DoorLeaf.Hinge),
                Items = HingeTypes,
                Type = typeof(Pivot)
            });
            FilterableFieldsList.Add(new FilterField<EnumItem>()
            {
                Header = "Panic",
                FilterDescriptorMemberName = nameof(DoorLeaf.PanicType),
                Items = PanicTypes,
                Type = typeof(PanicType)
            });
        }

        /// <summary>
        /// Reloads all rows for the vendor: it fetches models, builds rows, marks pinned ones from
        /// the user's pins, then adds them in one range. Errors are logged, and IsBusy is cleared
        /// in every case.
        /// </summary>
        public async Task LoadItems()
        {
            IsBusy = true;
            BusyMessage = "Loading...";
            try
            {
                if (Vendor == null)
                {
                    throw new InvalidOperationException("Vendor must be set before calling LoadItems()");
                }
                if (VendorId == null)
                {
                    throw new InvalidOperationException("VendorId must be set before calling LoadItems()");
                }
                // HasParentCatalog is recomputed on every load from the current Vendor.
                HasParentCatalog = Vendor.ParentId != null;
                List<DoorLeaf> doorLeaves = await GetDoorLeafModels();

                // Items is cleared before the rows are built. If any later step throws, the list
                // stays empty rather than showing stale rows.
                Items.Clear();
                // The Id lookup makes pin matching a single pass over the pins. Dictionary.Add
                // throws on a repeated Id, which would send the load to the catch with Items
                // already cleared.
                var doorLeavesById = new Dictionary<string, DoorLeafPickerRow>();
                List<DoorLeafPickerRow> DoorLeafPickerRows = doorLeaves.Select(x => new DoorLeafPickerRow(x)).ToList();

                foreach (var DoorLeafPickerRow in DoorLeafPickerRows)
                {
                    doorLeavesById.Add(DoorLeafPickerRow.Id, DoorLeafPickerRow);
                }

                var pins = await _apiClient.UserPins.GetByCategoryAsync(
                    GridCategory.DoorLeaves);
                foreach (var pin in pins)
                {
                    if (doorLeavesById.TryGetValue(pin.ObjectId, out var dlRow))
                        dlRow.IsPinned = true;
                }

                // A single range add raises one change notification, so
                // ApplyHandingConventionToRows runs once for the whole batch instead of once per
                // row.
                Items.AddRange(DoorLeafPickerRows, NotifyCollectionChangedAction.Add);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Same load as the parameterless overload but keeps only leaves whose width, height and
        /// hand exactly match. For example, (36, 84, Left) keeps a leaf with width 36, height 84
        /// and hand Left, and drops one 36.0001 wide. Errors are shown to the user, not logged.
        /// </summary>
        public async Task LoadItems(double width, double height, Hand hand)
        {
            IsBusy = true;
            BusyMessage = "Loading...";
            try
            {
                if (Vendor == null)
                {
                    throw new InvalidOperationException("Vendor must be set before calling LoadItems()");
                }
                if (VendorId == null)
                {
                    throw new InvalidOperationException("VendorId must be set before calling LoadItems()");
                }
                HasParentCatalog = Vendor.ParentId != null;
                var listToOutput = await GetDoorLeafModels();
                List<DoorLeaf> doorLeaves = listToOutput.
                FindAll(x => x.OpeningWidth == width && x.OpeningHeight == height && x.Hand == hand);
            
                Items.Clear();
                List<DoorLeafPickerRow> DoorLeafPickerRows = doorLeaves.Select(x => new DoorLeafPickerRow(x)).ToList();

                var pins = await _apiClient.UserPins.GetByCategoryAsync(
                    GridCategory.DoorLeaves);
                foreach (var pin in pins)
                {
                    // Pins are matched by a linear search over the rows for each pin, so no Id
                    // lookup table is needed here.
                    var dl = DoorLeafPickerRows.FirstOrDefault(b => b.Id == pin.ObjectId);
                    if (dl != null) dl.IsPinned = true;
                }

                Items.AddRange(DoorLeafPickerRows, NotifyCollectionChangedAction.Add);
            }
            catch (Exception ex)
            {
                _messageDialog.ShowMessage(ex.GetBaseException().Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the combined model list: predefined leaves from the parent catalog come first,
        /// only when a parent exists and they are shown, then the vendor's own leaves by Vendor.Id.
        /// </summary>
        private async Task<List<DoorLeaf>> GetDoorLeafModels()
        {
            if (Vendor == null)
            {
                throw new InvalidOperationException(
                    "Vendor must be set before calling GetDoorLeafModels()");
            }

            var doorLeaves = new List<DoorLeaf>();
            // The cached predefinedSystems list is refreshed on every load while CALVOBEX systems are
            // shown. CalvobexSystemsToggle reuses whatever this left behind instead of fetching again.
            if (Vendor.ParentId != null && ShowCalvobexSystems)
            {
                predefinedSystems = await _apiClient.DoorLeaves.GetAllPredefinedByVendorIdAsync
                (Vendor.ParentId);
                doorLeaves.AddRange(predefinedSystems);
            }
            doorLeaves.AddRange(await _apiClient.DoorLeaves.GetAllByVendorIdAsync(Vendor.Id));
            return doorLeaves;
        }
        /// <summary>
        /// Same pattern as the other filtered overload, matching hinge, closure type, hand, height
        /// and width exactly. The nested ifs return true only when all five match.
        /// </summary>
        public async Task LoadItems(Pivot pivot, Hand hand, ClosureType closureType, double height, double width)
        {
            IsBusy = true;
            BusyMessage = "Loading...";
            try
            {
                if (Vendor == null)
                {
                    throw new InvalidOperationException("Vendor must be set before calling LoadItems()");
                }
                if (VendorId == null)
                {
                    throw new InvalidOperationException("VendorId must be set before calling LoadItems()");
                }
                HasParentCatalog = Vendor.ParentId != null;
                var listToOutput = await GetDoorLeafModels();
                List<DoorLeaf> doorLeaves = listToOutput.
                FindAll(x =>
                {
                    if (x.Hinge.Equals(pivot))
                        if (x.ClosureType.Equals(closureType) &&
                            x.Hand == hand && x.OpeningHeight == height && x.OpeningWidth == width)
                            return true;
                    return false;
                });

                Items.Clear();
                List<DoorLeafPickerRow> DoorLeafPickerRows = doorLeaves.Select(x => new DoorLeafPickerRow(x)).ToList();

                var pins = await _apiClient.UserPins.GetByCategoryAsync(
                    GridCategory.DoorLeaves);
                foreach (var pin in pins)
                {
                    var dl = DoorLeafPickerRows.FirstOrDefault(e => e.Id == pin.ObjectId);
                    if (dl != null) dl.IsPinned = true;
                }

                Items.AddRange(DoorLeafPickerRows, NotifyCollectionChangedAction.Add);
            }
            catch (Exception ex)
            {
                _messageDialog.ShowMessage(ex.GetBaseException().Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies the flag carried by the FilterChanged event straight into IsFilteredListEmpty.
        /// </summary>
        private void FilterChangedHandler(bool hasFilterValues)
        {
            IsFilteredListEmpty = hasFilterValues;
        }

        /// <summary>
        /// Entry point used after navigation and Add. It currently runs the unfiltered LoadItems,
        /// so the request's filter values do not narrow the rows here.
        /// </summary>
        public async Task LoadFilteredList()
        {
            await LoadItems();
        }
        /// <summary>
        /// Maps a quick-filter value to an enum. Null and -1 give default(TEnum), the member with
        /// value 0, and any other number is cast directly. For example, 2 gives the member with
        /// value 2, and -1 gives value 0.
        /// </summary>
        private TEnum DefaultIfNegative<TEnum>(int? input)
            where TEnum : struct, IConvertible
        {
            // The generic constraint still allows non-enum structs such as int, so this runtime
            // check rejects them.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            if (input.HasValue && input.Value != -1)
                return (TEnum)(object)input.Value;
            return default(TEnum);
        }

        /// <summary>Email of the current principal's user. Null if unauthenticated or unavailable.</summary>
        private static string TryGetCurrentUserEmail()
        {
            // Any exception during the principal lookup is swallowed and treated as no email, so
            // the DeveloperToolsEnabled getter never throws from here.
            try
            {
                return Thread.CurrentPrincipal?.GetUserFromPrincipal()?.Email;
            }
            catch
            {
                return null;
            }
        }
    }
}
