/*
 * Backs a picker screen that lists one vendor's door frames, optionally merged with predefined
 * frames from the vendor's parent catalog, and lets the user add, copy, edit, delete, pin, print
 * and select them. Navigation supplies a DoorFramesPickerRequest, and _OnNavigatedTo copies its
 * settings into properties. ReloadItems then fetches the vendor, its frames and the user's pins
 * from the API and rebuilds Items. Dialog commands open editors through WindowManager, then either
 * reload the list or patch Items directly, and restore SelectedItem by id. Every change to Items
 * reapplies the current HandingConvention to all rows and recomputes IsEmpty, which gates
 * printing.
 */
using System.ComponentModel;
using FendeVio.Modules.Main.Services;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.Mvvm.Collections;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using Telerik.Windows.Controls;
using DelegateCommand = Prism.Commands.DelegateCommand;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Entrances;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.Entrances.Uber;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;
using FendeVio.Core.Infrastructure;
using Prism.Common;
using System.Security.Claims;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using ToastNotifications.Messages;

namespace FendeVio.Modules.Main.UI.DoorFrames;

/// <summary>
/// Items is the single source for the grid, and SelectedItem is re-resolved by id after each
/// rebuild, so row instances should not be held across a reload.
/// </summary>
public sealed class DoorFramesPickerViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
{
    // ReSharper disable once MemberCanBePrivate.Global
    public ObservableRangeCollection<DoorFramePickerRow> Items { get; } = new ObservableRangeCollection<DoorFramePickerRow>();

    private readonly IAppService _appService;
    private readonly IDataCacheClient _dataCacheClient;
    private readonly ITelemetry _telemetry;
    private readonly IErrorLogger _errorLogger;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IApiClient _apiClient;
    private readonly IMessageDialog _messageDialog;

    public DoorFramesPickerViewModel(
        IMessageDialog messageDialog,
        IUserSettingsService userSettingsService,
        IApiClient apiClient,
        IAppService appService,
        IDataCacheClient dataCacheClient,
        IErrorLogger errorLogger,
        ITelemetry telemetry)
    {
        _appService = appService;
        _dataCacheClient = dataCacheClient;
        _telemetry = telemetry;
        _errorLogger = errorLogger;
        _messageDialog = messageDialog;
        _userSettingsService = userSettingsService;
        _apiClient = apiClient;
        _appService = appService;
        _dataCacheClient = dataCacheClient;
        _errorLogger = errorLogger;

        AddCommand = new DelegateCommand(AddAction);

        // Copy, Edit and the visual editor are enabled only while a row is selected;
        // ObservesProperty makes Prism re-query CanExecute whenever SelectedItem raises
        // PropertyChanged.
        CopyCommand = new DelegateCommand(CopyAction, HasSelectedItem)
            .ObservesProperty(() => SelectedItem);

        EditCommand = new DelegateCommand(EditAction, HasSelectedItem)
            .ObservesProperty(() => SelectedItem);

        OpenVisualEditorCommand = new DelegateCommand(OpenVisualEditorAction, HasSelectedItem)
            .ObservesProperty(() => SelectedItem);

        // A null selection falls through to ?? true, so the expression becomes !true and Delete
        // stays disabled; a selected predefined row also disables it, which leaves only custom
        // rows deletable.
        DeleteCommand = new DelegateCommand(DeleteAction, () => !(SelectedItem?.IsPredefined ?? true))
            .ObservesProperty(() => SelectedItem);

        SaveCommand = new DelegateCommand<DoorFramePickerRow>(SaveAction);

        // Printing is enabled only while IsEmpty is false; OnItemsChanged maintains IsEmpty, and
        // observing it keeps the button state current.
        PrintCommand = new DelegateCommand<RadGridView>(PrintAction, CanPrint)
            .ObservesProperty(() => IsEmpty);

        ToggleFilterCommand = new DelegateCommand(ToggleFilterAction);

        // Subscribing here sends every add, remove, clear or range add on Items to OnItemsChanged,
        // including the ones ReloadItems makes.
        Items.CollectionChanged += OnItemsChanged;
    }

    /// <summary>
    /// Defaults to null!, so it must be assigned before any command that opens a dialog or
    /// navigates back runs.
    /// </summary>
    public IWindowManager WindowManager { get; set; } = null!;

    public Notifier? Toaster { get; set; }

    public Notifier? QuickToaster { get; set; }

    public Notifier? ToasterQuickTip { get; set; }

    #region Properties

    /// <summary>
    /// Copied from the navigation request; only ObjectScope.Job makes _OnNavigatedTo narrow the
    /// initial filter using the active elevation's framing system.
    /// </summary>
    public ObjectScope Scope { get; set; }

    /// <summary>
    /// The add, copy, edit, visual-editor and delete actions throw InvalidOperationException while
    /// this is null, and ReloadItems passes it to the vendor lookup.
    /// </summary>
    public string? VendorId { get; set; }

    /// <summary>
    /// Drives CanExecute of Select, Copy, Edit, the visual editor and Delete through their
    /// ObservesProperty registrations.
    /// </summary>
    public DoorFramePickerRow? SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    private string _title = "Door Frames";
    public string Title
    {
        get => _title;
        set { SetProperty(ref _title, value); }
    }

    private int _displayedResults;
    public int DisplayedResults
    {
        get => _displayedResults;
        set { SetProperty(ref _displayedResults, value); }
    }

    private int _totalResults;
    public int TotalResults
    {
        get => _totalResults;
        set { SetProperty(ref _totalResults, value); }
    }

    private bool _hasParentCatalog;
    /// <summary>
    /// Set on each reload from Vendor.ParentId; true means a parent catalog exists whose predefined
    /// frames can be merged in.
    /// </summary>
    public bool HasParentCatalog
    {
        get => _hasParentCatalog;
        set { SetProperty(ref _hasParentCatalog, value); }
    }

    private bool _showCalvobexSystems;
    /// <summary>
    /// Starts as the inverse of the roaming DoorFramesList_HideCalvobexSystems setting and is
    /// flipped by CalvobexSystemsToggle, which writes the inverse back; ReloadItems includes
    /// predefined frames only when this is true and the vendor has a parent.
    /// </summary>
    public bool ShowCalvobexSystems
    {
        get => _showCalvobexSystems;
        set { SetProperty(ref _showCalvobexSystems, value); }
    }

    private bool _isSelectMode;

    public bool IsSelectMode
    {
        get => _isSelectMode;
        set => SetProperty(ref _isSelectMode, value);
    }

    private bool _isBetaEnabled;
    public bool IsBetaEnabled
    {
        get => _isBetaEnabled;
        set => SetProperty(ref _isBetaEnabled, value);
    }

    private bool _isEmpty;
    public bool IsEmpty
    {
        get => _isEmpty;
        private set => SetProperty(ref _isEmpty, value);
    }

    private Vendor? _vendor;

    public Vendor? Vendor
    {
        get => _vendor;
        set => SetProperty(ref _vendor, value);
    }

    /// <summary>
    /// Recomputed on every read with no caching: a machine-level "0" disables it first, then a
    /// user-level "0"; any other value, including an unset variable, passes on to the email check.
    /// </summary>
    public bool DeveloperToolsEnabled
    {
        get
        {
            var machineEnv = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.Machine);
            if (machineEnv == "0")
                return false;

            var userEnv = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.User);
            if (userEnv == "0")
                return false;

            var email = TryGetCurrentUserEmail();
            // An unreadable principal gives a null email, which counts as disabled. The label before
            // the top-level domain of the address's domain part must be the company's.
            return email?.Split('@') is { Length: > 1 } parts && parts[^1].Split('.') is { Length: >= 2 } labels
                && string.Equals(labels[^2], "valvotec", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Selected <see cref="DoorFrame.HandingConvention"/> when drawing left/right swing leaves (floor plan; no hand property).
    /// </summary>
    public HandingConvention HandingConvention
    {
        get => _handingConvention;
        private set
        {
            // SetProperty returns false when the value is unchanged, so rows are rewritten only on
            // a real change; rows added later get the value through OnItemsChanged instead.
            if (SetProperty(ref _handingConvention, value))
                ApplyHandingConventionToRows();
        }
    }

    private void ApplyHandingConventionToRows()
    {
        // Assigns the same value to every row, so the cost grows with Items.Count and is paid on
        // each collection change.
        foreach (var row in Items)
            row.HandingConvention = HandingConvention;
    }

    /// <summary>
    /// Busy message which may be displayed to the user.
    /// If null or empty, no busy message should be displayed.
    /// </summary>
    public string? BusyMessage
    {
        get => _busyMessage;
        set => SetProperty(ref _busyMessage, value);
    }

    /// <summary>
    /// true if an async operation is running.
    /// Indicates whether the user has taken any explicit actions to cause the current locking operation.
    /// If true, we can display a waiting message and allow the user to cancel the operation.
    /// If false, all UI interaction should await the completion of the operation.
    /// </summary>
    public bool HasUserLock
    {
        get => _hasUserLock;
        set => SetProperty(ref _hasUserLock, value);
    }

    /// <summary>
    /// true if an async operation is running.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public bool IsFiltering
    {
        get => _isFiltering;
        set => SetProperty(ref _isFiltering, value);
    }

    /// <summary>
    /// Set only in _OnNavigatedTo, and only when the request carries an opening height other than
    /// -1.
    /// </summary>
    public InitialFilter? InitialFilter
    {
        get => _initialFilter;
        set => SetProperty(ref _initialFilter, value);
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public IEnumerable<DropdownItem> SwingTypes { get; } = DropdownItem.GetSwingDirections();
    public IEnumerable<DropdownItem> HandTypes { get; } = DropdownItem.GetHandTypes();
    public IEnumerable<DropdownItem> FrameTypes { get; } = DropdownItem.GetDoorStyles();
    public IEnumerable<DropdownItem> ClosureTypes { get; } = DropdownItem.GetClosureTypes();
    public IEnumerable<DropdownItem> PivotTypes { get; } = DropdownItem.GetPivotTypes();
    public IEnumerable<DropdownItem> PanicTypes { get; } = DropdownItem.GetPanicTypes();

    private DelegateCommand? _closeCommand;
    /// <summary>
    /// Created lazily on first access and then reused, so bindings always see the same command
    /// instance.
    /// </summary>
    public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(CloseCommandExecute));

    private void CloseCommandExecute()
    {
        // Navigates back without passing a door frame.
        WindowManager.GoBack();
    }

    private DelegateCommand? _selectCommand;
    /// <summary>
    /// Built lazily like CloseCommand; CanSelect mirrors HasSelectedItem and is re-queried whenever
    /// SelectedItem changes.
    /// </summary>
    public DelegateCommand SelectCommand => _selectCommand
        ?? (_selectCommand = new DelegateCommand(SelectAction, CanSelect)
            .ObservesProperty(() => SelectedItem));

    private bool CanSelect()
    {
        return SelectedItem != null;
    }

    private DelegateCommand? _calvobexSystemsToggleCommand;
    public DelegateCommand CalvobexSystemsToggleCommand => _calvobexSystemsToggleCommand
        ?? (_calvobexSystemsToggleCommand = new DelegateCommand(CalvobexSystemsToggle, () => Vendor != null && Vendor.ParentId != null)
            .ObservesProperty(() => Vendor));

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void CalvobexSystemsToggle()
    {
        try
        {
            if (ShowCalvobexSystems)
            {
                // Hiding predefined rows when every row is predefined would empty the list, so the
                // toggle stops here with a toast and saves nothing.
                if (!(Items.Any(x => !x.IsPredefined)))
                {
                    QuickToaster?.ShowInformation("You have not yet created any custom door frames.");
                    return;
                }
            }

            ShowCalvobexSystems = !ShowCalvobexSystems;

            // The change is made on a deep copy of the roaming settings, and that copy is saved as
            // a whole.
            var userSettings = _userSettingsService.RoamingUserSettings.DeepCopy();
            userSettings.DoorFramesList_HideCalvobexSystems = !ShowCalvobexSystems;
            _userSettingsService.SaveRoamingUserSettings(userSettings);

            if (ShowCalvobexSystems)
            {
                // Reuses the list cached by the last ReloadItems or toggle and calls the API only
                // when nothing is cached; Vendor and its ParentId are non-null here because the
                // command's CanExecute requires them.
                predefinedSystems ??= await _apiClient.DoorFrames.GetAllPredefinedByVendorIdAsync(Vendor!.ParentId!);

                // Predefined rows are appended after the existing custom rows, whereas ReloadItems
                // puts them first.
                Items.AddRange(predefinedSystems.Select(r => new DoorFramePickerRow(r)), System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
            else
            {
                // Removes rows by their IsPredefined flag and keeps predefinedSystems, so showing
                // them again needs no API call.
                Items.RemoveAll(x => x.IsPredefined);
            }
        }
        catch (Exception exception)
        {
            // As async void this has no caller to observe a failure, so every exception, from the
            // settings save or the API, goes to the error logger.
            _errorLogger.Catch2(exception, true);
        }
    }

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void SelectAction()
    {                        
        if (SelectedItem == null)
            return;

        // When the row reports errors, its in-memory model is not returned; the frame is fetched
        // again by id and that instance is passed back, while AsyncAction shows busy state and
        // logs a failed fetch, in which case nothing is returned.
        if (SelectedItem.HasErrors)
        {
            await AsyncAction(async () =>
            {
                var doorFrameFromApi = await _apiClient.DoorFrames.GetByIdAsync(SelectedItem.Model.Id, VendorId);
                WindowManager.GoBack(doorFrameFromApi);
            });
        }
        else
        {
            // Ends the picker and hands the selected row's model back through GoBack.
            WindowManager.GoBack(SelectedItem.Model);
        }
    }
    #endregion


    /// <summary>
    /// Typed as DelegateCommand rather than ICommand so _OnNavigatedTo can call the parameterless
    /// CanExecute().
    /// </summary>
    public DelegateCommand AddCommand { get; }

    public ICommand CopyCommand { get; }

    public ICommand EditCommand { get; }

    public ICommand OpenVisualEditorCommand { get; }

    public ICommand DeleteCommand { get; }

    public ICommand PrintCommand { get; }

    public ICommand SaveCommand { get; }

    public ICommand ToggleFilterCommand { get; }

    /// <summary>
    /// Command entry point; the work lives in AddActionAsync so _OnNavigatedTo can await it.
    /// </summary>
    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void AddAction()
    {
        await AddActionAsync();
    }

    public async Task AddActionAsync()
    {
        // This exception propagates to whoever awaits AddActionAsync.
        if (VendorId == null)
            throw new InvalidOperationException("Expected VendorId to be set.");
        var defaultLeafValues =
            new EditDoorFrameNavigationRequest.DoorFramePredefinedValues();

        // Create mode with no doorFrameId opens an empty editor that targets the catalog.
        var request = new EditDoorFrameNavigationRequest(
            vendorId: VendorId, mode: ModificationMode.Create,
            targetScope: ObjectScope.Catalog, doorFrameId: null,
            copySource: VendorObjectCopySource.UserCatalog);

        // ShowDialog returns only after the dialog closes; a null result leaves the list
        // untouched.
        var addedDoorFrame = (DoorFrame?)WindowManager.ShowDialog("EditDoorFrameView", request);

        if (addedDoorFrame != null)
        {
            // The whole list is reloaded rather than patched, then the new frame is selected by
            // id; if its id is absent after the reload, SelectedItem ends up null.
            await ReloadItems();
            SelectedItem = Items.FirstOrDefault(x => x.Id == addedDoorFrame.Id);
            
            
        }
    }

    private bool HasSelectedItem()
    {
        return SelectedItem != null;
    }

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void CopyAction()
    {
        try
        {
            if (VendorId == null)
                throw new InvalidOperationException("Expected VendorId to be set.");
            var selectedRow = SelectedItem!;
            EditDoorFrameNavigationRequest request;
            // A predefined row is copied from the predefined catalog and a custom one from the
            // user catalog; both requests create a new catalog frame seeded from the selected id.
            if (selectedRow.IsPredefined)
            {
                request = new EditDoorFrameNavigationRequest(
                    vendorId: VendorId,
                    mode: ModificationMode.Create,
                    targetScope: ObjectScope.Catalog,
                    doorFrameId: selectedRow.Id,
                    copySource: VendorObjectCopySource.PredefinedCatalog);
            }
            else
            {
                request = new EditDoorFrameNavigationRequest(
                    vendorId: VendorId,
                    mode: ModificationMode.Create,
                    targetScope: ObjectScope.Catalog,
                    doorFrameId: selectedRow.Id,
                    copySource: VendorObjectCopySource.UserCatalog);
            }
            var editedDoorFrame = (DoorFrame?)WindowManager.ShowDialog("EditDoorFrameView", request);
            if (editedDoorFrame == null)
                return;

            // The returned copy is appended directly without a reload, so it starts unpinned and
            // appears at the end of the list.
            Items.Add(new DoorFramePickerRow(editedDoorFrame));
            SelectedItem = Items.FirstOrDefault(d => d.Id == editedDoorFrame.Id);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void EditAction()
    {
        try
        {
            if (VendorId == null)
                throw new InvalidOperationException("Expected VendorId to be set.");
            var selectedRow = SelectedItem!;
            EditDoorFrameNavigationRequest request;
            // Captured before the dialog because the row rebuilt from the returned frame starts
            // unpinned; the flag is reapplied below.
            var isPinned = selectedRow.IsPinned;
            if (selectedRow.IsPredefined)
            {
                // Only the predefined request passes isPredefined; the custom request leaves it at
                // its default.
                request = new EditDoorFrameNavigationRequest(
                    vendorId: VendorId,
                    mode: ModificationMode.Edit,
                    targetScope: ObjectScope.Catalog,
                    doorFrameId: selectedRow.Id,
                    copySource: VendorObjectCopySource.PredefinedCatalog,
                    isPredefined: selectedRow.IsPredefined);
            }
            else
            {
                request = new EditDoorFrameNavigationRequest(
                    vendorId: VendorId,
                    mode: ModificationMode.Edit,
                    targetScope: ObjectScope.Catalog,
                    doorFrameId: selectedRow.Id,
                    copySource: VendorObjectCopySource.UserCatalog);
            }
            var editedDoorFrame = (DoorFrame?)WindowManager.ShowDialog("EditDoorFrameView", request);
            if (editedDoorFrame == null)
                return;

            // A custom row is replaced by one built from the returned frame; a predefined row is
            // kept, and the returned frame is added as an extra row at the end.
            if (!selectedRow.IsPredefined)
                Items.Remove(selectedRow);
            var row = new DoorFramePickerRow(editedDoorFrame);
            if (isPinned)
                row.IsPinned = true;
            Items.Add(row);
            SelectedItem = Items.FirstOrDefault(d => d.Id == editedDoorFrame.Id);
            
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void OpenVisualEditorAction()
    {
        try
        {
            if (VendorId == null)
                throw new InvalidOperationException("Expected VendorId to be set.");
            var selectedRow = SelectedItem!;
            // Opens the combined entrance viewer in frame mode; the copy source follows the row
            // the same way as in CopyAction.
            var request = new UberEntranceViewerRequest(
                vendorId: VendorId,
                ModificationMode.Edit,
                ObjectScope.Catalog,
                EntranceEditorMode.Frame,
                selectedRow.IsPredefined ? VendorObjectCopySource.PredefinedCatalog : VendorObjectCopySource.UserCatalog,
                doorFrameId: selectedRow.Id,
                isPredefined: selectedRow.IsPredefined);

            var saved = WindowManager.ShowDialog("UberEntranceViewer", request);
            if (saved == null)
                return;

            // The list is reloaded first so the saved frame's row exists; if the dialog result is
            // not a DoorFrame, the lookup compares against a null id.
            await ReloadItems();

            SelectedItem = Items.FirstOrDefault(d => d.Id == (saved as DoorFrame)?.Id);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void DeleteAction()
    {
        if (VendorId == null)
            throw new InvalidOperationException("Expected VendorId to be set.");

        // The user is asked to confirm before the predefined check, so a predefined row would
        // still show the prompt first; DeleteCommand's CanExecute keeps such rows from reaching
        // here through the command.
        if (!_messageDialog.Prompt("Delete:\r\n" + SelectedItem!.Model.Description, "Confirm"))
            return;

        var row = SelectedItem!;

        if (row.IsPredefined)
        {
            _messageDialog.ShowMessage("Can't delete predefined door frame");
            return;
        }

        // The frame is deleted first, then its pin if it has one, then the list is reloaded; a
        // failure at any step skips the rest and is logged by AsyncAction.
        await AsyncAction(async () =>
        {
            await _apiClient.DoorFrames.DeleteByIdAsync(row.Model.Id, VendorId);
            // Pins are stored separately by object id, so a pinned frame's pin record is removed
            // as well.
            if (row.IsPinned) await _apiClient.UserPins.DeleteByObjectIdAsync(row.Id);
            await ReloadItems();
        });
    }

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void SaveAction(DoorFramePickerRow row)
    {
        // A null command parameter is ignored; otherwise the row's whole model is sent to
        // UpdateAsync.
        if (row == null)
            return;
        await AsyncAction(async () => { await _apiClient.DoorFrames.UpdateAsync(row.Model); });
    }

    private void ToggleFilterAction()
    {
        IsFiltering = !IsFiltering;
    }

    private static void PrintAction(RadGridView gridView)
    {
        gridView.PrintPreview("Door Frames");
    }

    /// <summary>
    /// The grid parameter is unused; only IsEmpty decides.
    /// </summary>
    private bool CanPrint(RadGridView gridView)
    {
        return !IsEmpty;
    }

    private DelegateCommand<DoorFramePickerRow>? _pinCommand;
    public DelegateCommand<DoorFramePickerRow> PinCommand => _pinCommand
        ?? (_pinCommand = new DelegateCommand<DoorFramePickerRow>(Pin));

    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void Pin(DoorFramePickerRow df)
    {
        try
        {
            if (!df.IsPinned)
            {
                // The flag is set on the row before the API call so the UI updates at once;
                // ReloadItems then rebuilds the rows from the server's pins.
                df.IsPinned = true;
                // The user id is the "sub" claim of the current thread principal; a missing
                // principal or claim throws here, and the catch below handles it.
                var userId = ((ClaimsPrincipal)Thread.CurrentPrincipal!).Claims.FirstOrDefault(c => c.Type == "sub")!.Value;
                var newPin = new UserPin
                {
                    ObjectId = df.Id,
                    UserId = userId,
                    Category = GridCategory.DoorFrames
                };
                await _apiClient.UserPins.CreateAsync(newPin);
                await ReloadItems();
            }
            else
            {
                df.IsPinned = false;
                await _apiClient.UserPins.DeleteByObjectIdAsync(df.Id);
                await ReloadItems();
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, false);
        }
    }

    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
            // Timing covers the whole load; telemetry is recorded only when _OnNavigatedTo
            // completes, and an exception skips it and is logged synchronously.
            var startTime = DateTime.Now;
            
            await _OnNavigatedTo(navigationContext);
            
            _telemetry.TrackPageMetric(EnumDescriptionHelper.DescriptionAttr(TrackedPages.DoorFrames), startTime);
        }
        catch (Exception ex)
        {
            _errorLogger.LogSync(ex);
        }
    }
    /// <summary>
    /// Order matters: VendorId, ShowCalvobexSystems and InitialFilter must be set before
    /// ReloadItems, which reads them to fetch the vendor and decide whether predefined frames are
    /// merged in.
    /// </summary>
    public async Task _OnNavigatedTo(NavigationContext navigationContext)
    {
        // The navigation parameters must hold a DoorFramesPickerRequest under the "request" key;
        // any other value fails the cast.
        var request = (DoorFramesPickerRequest)navigationContext.Parameters["request"];

        _isNewDoorFrameMode = request.IsNewDoorFrameMode;
        IsSelectMode = request.ShowSelectButton;
        IsBetaEnabled = BetaBadge.IsEnabled;
        VendorId = request.VendorId;
        // Inverted because the stored setting records hiding, not showing.
        ShowCalvobexSystems = !_userSettingsService.RoamingUserSettings.DoorFramesList_HideCalvobexSystems;
        var job = await _userSettingsService.GetTeamWbpSettingsAsync();
        // Without team settings the Legacy convention is used; because it is set before
        // ReloadItems, OnItemsChanged applies it to rows as they are added.
        HandingConvention = job?.HandingConvention ?? HandingConvention.Legacy;

        #region Filtration per WindowWidth / Height 
        Scope = request.Scope;
        // -1 means no opening size was supplied. A null Height becomes 0 and still builds a filter
        // with null Height and Width; Height 2100 with Width 900 gives a filter of those values;
        // Height -1 leaves InitialFilter as it was.
        if (request.Height.GetValueOrDefault() != -1)
        {
            //initial filtration of Door Frame selection per drawn opening size
            var initialFilter = new InitialFilter { Height = request.Height, Width = request.Width };
            if (Scope == ObjectScope.Job)
            {
                var snapshot = _appService.ActiveElevation?.FramingSystem;
            
                if (snapshot != null)
                {
                    // A framing system with face covers or pressure plates restricts the filter to
                    // the NORMAL frame type; any other filters by the framing system's profile.
                    if (snapshot.HasFaceCovers || snapshot.HasPressurePlates)
                    {
                       initialFilter.DoorFrameType = DoorFrameType.NORMAL;
                    }
                    else
                    {
                        initialFilter.Profile = snapshot.Profile;
                    }
                }
            }
            
            // An explicit type in the request overrides a type chosen from the framing system, but
            // a profile set above stays.
            if (request.DoorFrameTypeFilter != null)
                initialFilter.DoorFrameType = (DoorFrameType)request.DoorFrameTypeFilter;

            InitialFilter = initialFilter;
        }
        #endregion

        await ReloadItems();
        
        // After a saved add, AddActionAsync has already selected the new row and SelectAction
        // sends it straight back; if nothing is selected, SelectAction does nothing.
        if (_isNewDoorFrameMode && AddCommand.CanExecute())
        {
            await AddActionAsync();
            SelectAction();
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning false makes Prism create a new view instead of reusing this one for later
        // navigations.
        return false;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {

    }

    public async Task ReloadItems()
    {
        // Errors are shown in a dialog and not rethrown, so callers carry on with whatever Items
        // then holds, which is empty if the pin fetch fails after the Clear below.
        IsBusy = true;

        BusyMessage = "Loading...";
        try
        {
            // Captured before Items is cleared so the same frame can be reselected by id after the
            // rebuild; a frame that is no longer returned leaves SelectedItem null.
            var selectedId = SelectedItem?.Id;

            var doorFrames = new List<DoorFrame>();

            Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);
            Title = "Select Door Frame (" + Vendor.Name + ")";
            HasParentCatalog = Vendor.ParentId != null;
            if (Vendor.ParentId != null && ShowCalvobexSystems)
            {
                // Refreshes the cache that CalvobexSystemsToggle reuses; predefined frames go
                // first, followed by the vendor's own frames.
                predefinedSystems = await _apiClient.DoorFrames.GetAllPredefinedByVendorIdAsync(Vendor.ParentId);
                doorFrames.AddRange(predefinedSystems);
            }

            doorFrames.AddRange(await _apiClient.DoorFrames.GetAllByVendorIdAsync(Vendor.Id));

            Items.Clear();
            var rows = doorFrames.Select(x => new DoorFramePickerRow(x)).ToList();
            // Pins are matched to rows by ObjectId; pins for frames not in the list are ignored,
            // and when two rows share an id only the first is marked.
            foreach (var pin in await _apiClient.UserPins.GetByCategoryAsync(GridCategory.DoorFrames))
            {
                var door = rows.FirstOrDefault(b => b.Id == pin.ObjectId);
                if (door != null)
                    door.IsPinned = true;
            }
            // Rows are fully built, pins included, before they are added, so OnItemsChanged sees
            // finished rows.
            Items.AddRange(rows, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            SelectedItem = Items.FirstOrDefault(x => x.Id.Equals(selectedId));
        }
        catch (Exception ex)
        {
            _messageDialog.ShowException(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Cache of the parent catalog's predefined frames, filled by ReloadItems or by the first show
    /// in CalvobexSystemsToggle; null until then.
    /// </summary>
    private List<DoorFrame>? predefinedSystems;

    private void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
        // Handling every change means rows added by any path pick up the current
        // HandingConvention.
        ApplyHandingConventionToRows();
        bool isEmpty = Items.Count == 0;
        // IsEmpty is written only when the count crosses zero, so PrintCommand's CanExecute is
        // re-queried only then.
        if (IsEmpty != isEmpty)
            IsEmpty = isEmpty;
    }

    /// <summary>
    /// Wraps an API operation in IsBusy and logs failures with the error logger; exceptions never
    /// reach the caller.
    /// </summary>
    private async Task AsyncAction(Func<Task> action)
    {
        IsBusy = true;
        try
        {
            await action.Invoke();
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Set from the request in _OnNavigatedTo and read only there.
    /// </summary>
    private bool _isNewDoorFrameMode;

    private DoorFramePickerRow? _selectedItem;
    private HandingConvention _handingConvention;

    private string? _busyMessage;
    private bool _hasUserLock;
    private bool _isBusy;
    private bool _isFiltering;
    private InitialFilter? _initialFilter;

    private static string? TryGetCurrentUserEmail()
    {
        try
        {
            // Catches every exception so that reading DeveloperToolsEnabled never throws from this
            // call.
            var user = Thread.CurrentPrincipal?.GetUserFromPrincipal();
            return user?.Email;
        }
        catch
        {
            return null;
        }
    }
}
