/*
 * Backs a screen that lists a vendor's framing systems and can mix in predefined systems taken
 * from the vendor's parent. From it the user can pick, add, copy, edit, delete, save inline and
 * pin systems. OnNavigatedTo reads the navigation request, loads the vendor and then calls
 * LoadItems, which rebuilds Items from the API and marks pinned rows. Add, copy and edit open the
 * "EditFramingSystemView" dialog through WindowManager and fold the returned system back into
 * Items, while delete, save and pin call the API directly. LoadItems and the toggle command share
 * the predefinedSystems cache and the ShowCalvobexSystems flag, and both need Vendor to be set
 * first.
 */
using AutoMapper;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.Mvvm.Collections;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using ObjectScope = FendeVio.UI.Common.UI.ObjectScope;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public sealed class FramingSystemsPickerViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        #region Fields

        private readonly IMessageDialog _messageDialog;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IApiClient _apiClient;
        private readonly IAppService _appService;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IErrorLogger _errorLogger;
        private readonly ITelemetry _telemetry;

        /// <summary>
        /// Set once the first LoadItems on navigation finishes; while it is true, OnNavigatedTo
        /// still refreshes the vendor and title but skips reloading the list.
        /// </summary>
        public bool IsLoaded = false;

        #endregion // Fields

        #region Properties - UI

        public IWindowManager WindowManager { get; set; }

        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        /// <summary>
        /// Holds predefined and vendor rows in one list. LoadItems replaces its whole contents,
        /// while the command handlers add or remove single rows.
        /// </summary>
        public ObservableRangeCollection<FramingSystemRowWrapper> Items { get; } = new ObservableRangeCollection<FramingSystemRowWrapper>();

        /// <summary>
        /// Declared async void, so any failure has to be handled here, including a missing or
        /// mistyped "request" parameter. Every such failure reaches the catch, and the finally
        /// clears IsBusy on every path.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                IsBusy = true;
                BusyMessage = "Loading...";
                // Taken before any API call, so the tracked page metric covers fetching the vendor
                // and loading the list.
                var startTime = DateTime.Now;

                var request = (FramingSystemsPickerRequest)navigationContext.Parameters["request"];
                VendorId = request.VendorId;
                IsPickerMode = request.IsPickerMode;

                // The setting is stored as "hide", so it is negated here. It must be read before
                // LoadItems, which uses ShowCalvobexSystems to decide whether to fetch predefined
                // systems.
                ShowCalvobexSystems = !_userSettingsService.RoamingUserSettings.FramingSystemsList_HideCalvobexSystems;

                // Vendor has to be fetched before LoadItems, which throws when it is null and
                // reads its ParentId. Setting it also re-evaluates the toggle command through
                // ObservesProperty.
                Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);
                IsMetric = Vendor.IsMetric;

                if (IsPickerMode)
                    Title = $"Select Framing System ({Vendor.Name})";
                else
                    Title = $"Vendor Framing Systems ({Vendor.Name})";

                if (!IsLoaded)
                {
                    await LoadItems();
                    IsLoaded = true;
                }

                _telemetry.TrackPageMetric(TrackedPages.Frames.DescriptionAttr<TrackedPages>(), startTime);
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

        /// <summary>
        /// Returning false tells Prism region navigation not to reuse this instance for another
        /// navigation request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Fixed option lists for the grid's drop-downs, built once per instance.
        /// </summary>
        public IEnumerable<DropdownItem> GlazingMethods { get; } = DropdownItem.GetGlazingMethods();
        public IEnumerable<GlassPosition> GlassPositions { get; } = GlassPosition.GetPositions();
        public IEnumerable<DropdownItem> Types { get; } = DropdownItem.GetFramingSystemTypes();
        public IEnumerable<DropdownItem> Categories { get; } = DropdownItem.GetFramingSystemCategories();

        private string _title = "Framing Systems";
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        #endregion // Properties - UI

        #region Command Properties

        private DelegateCommand _cancelCommand;

        /// <summary>
        /// Created lazily on first access and reused afterwards; the other command properties
        /// follow the same pattern.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private void Cancel() => WindowManager.GoBack();

        private DelegateCommand _selectCommand;

        /// <summary>
        /// ObservesProperty re-runs HasSelectedItem whenever SelectedItem raises a change, so the
        /// bound button enables and disables with the selection.
        /// </summary>
        public DelegateCommand SelectCommand => _selectCommand ?? (_selectCommand = new DelegateCommand(Select, HasSelectedItem)
                                                                                                        .ObservesProperty(() => SelectedItem));

        private FramingSystemRowWrapper _selectedItem;
        public FramingSystemRowWrapper SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private bool _isMetric;
        public bool IsMetric { get => _isMetric; set => SetProperty(ref _isMetric, value); }

        private string _busyMessage;
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        #region Select Command

        private bool HasSelectedItem() => SelectedItem != null;

        /// <summary>
        /// Predefined and vendor-owned systems are fetched through different endpoints, so the
        /// row's IsPredefined flag chooses which one loads the full model by id. The fetched system
        /// is passed to WindowManager.GoBack as the picker's result.
        /// </summary>
        private async void Select()
        {
            try
            {
                FramingSystem selectedFramingSystem = default;

                if (SelectedItem.IsPredefined)
                {
                    selectedFramingSystem = await _apiClient.FramingSystems.GetPredefinedAsync(SelectedItem.Model.Id);
                }
                else
                {
                    selectedFramingSystem = await _apiClient.FramingSystems.GetAsync(SelectedItem.Model.Id);
                }

                WindowManager.GoBack(selectedFramingSystem);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        #endregion // Select Command

        #region Add Command

        private DelegateCommand _addCommand;

        public DelegateCommand AddCommand => _addCommand ?? (_addCommand = new DelegateCommand(AddAction));

        /// <summary>
        /// Opens the editor in create mode for the current vendor with no source id. A non-null
        /// result means a system was created, so the whole list is reloaded and the new row is
        /// selected by id.
        /// </summary>
        private async void AddAction()
        {
            try
            {
                var id = VendorId;
                const ModificationMode modificationMode = ModificationMode.Create;
                const ObjectScope objectScope = ObjectScope.Catalog;
                string originalId = default;
                const VendorObjectCopySource vendorObjectCopySource = VendorObjectCopySource.SelectFromCalvobex;
                var toaster = Toaster;

                EditFramingSystemNavigationRequest framingSystemNavigationRequest = default;

                try
                {
                    // Checked before the request is built, so a missing vendor id goes to the
                    // inner catch and no dialog opens.
                    if (VendorId == null) throw new InvalidOperationException("VendorId must be set before calling AddAction()");

                    framingSystemNavigationRequest = new EditFramingSystemNavigationRequest(
                        vendorId: id,
                        mode: modificationMode,
                        targetScope: objectScope,
                        copySource: vendorObjectCopySource,
                        editorToaster: toaster,
                        frameId: originalId
                    );

                    // The editor's result is cast to FramingSystem; a null result leaves the list
                    // and selection untouched.
                    var newFramingSystem = (FendeVio.Models.FramingSystem)WindowManager.ShowDialog("EditFramingSystemView", framingSystemNavigationRequest);

                    if (newFramingSystem != null)
                    {
                        await LoadItems();

                        // Reloading instead of adding one row also brings in pin state and puts
                        // the new system in the order LoadItems produces.
                        SelectedItem = Items.FirstOrDefault(fs => fs.Id == newFramingSystem.Id);
                    }
                }
                catch (Exception ex)
                {
                    await _errorLogger.Catch(ex);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion // Add Command

        #region Copy Command

        private DelegateCommand _copyCommand;

        public DelegateCommand CopyCommand => _copyCommand ?? (_copyCommand = new DelegateCommand(CopyAction, () => SelectedItem != null)
                                                                                                            .ObservesProperty(() => SelectedItem));

        /// <summary>
        /// Opens the editor in create mode, seeded with the selected system's id; the two branches
        /// differ only in the copy source. The returned system is appended as a single row without
        /// a reload, so its pin flag starts unset.
        /// </summary>
        private async void CopyAction()
        {
            try
            {
                if (VendorId == null) throw new InvalidOperationException("VendorId must be set before calling LoadItems()");

                var item = SelectedItem;

                EditFramingSystemNavigationRequest request;

                // Predefined rows are copied with the SelectFromCalvobex source, and custom rows
                // with SelectFromOtherVendor.
                if (item.IsPredefined)
                {
                    var vendorId = VendorId;
                    const ModificationMode mode = ModificationMode.Create;
                    const ObjectScope scope = ObjectScope.Catalog;
                    var originalId = item.Model.Id;
                    const VendorObjectCopySource vendorObjectCopySource = VendorObjectCopySource.SelectFromCalvobex;
                    var toaster = Toaster;

                    request = new EditFramingSystemNavigationRequest(
                        vendorId: vendorId,
                        mode: mode,
                        targetScope: scope,
                        frameId: originalId,
                        copySource: vendorObjectCopySource,
                        editorToaster: toaster
                    );
                }
                else
                {
                    // copy a custom framing system from any vendor

                    var vendorId = VendorId;
                    const ModificationMode mode = ModificationMode.Create;
                    const ObjectScope scope = ObjectScope.Catalog;
                    var originalId = item.Model.Id;
                    const VendorObjectCopySource vendorObjectCopySource = VendorObjectCopySource.SelectFromOtherVendor;
                    var toaster = Toaster;

                    request = new EditFramingSystemNavigationRequest(
                        vendorId: vendorId,
                        mode: mode,
                        targetScope: scope,
                        frameId: originalId,
                        copySource: vendorObjectCopySource,
                        editorToaster: toaster
                    );
                }

                var editedSystem = (FramingSystem)WindowManager.ShowDialog("EditFramingSystemView", request);
                if (editedSystem is null) return;

                // Appended at the end; the row moves to its LoadItems position only on the next
                // full reload.
                Items.Add(new FramingSystemRowWrapper(editedSystem));

                SelectedItem = Items.FirstOrDefault(fs => fs.Id == editedSystem.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }

        #endregion // Copy Command

        #region Delete Command

        private DelegateCommand _deleteCommand;

        public DelegateCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(DeleteAction, () => SelectedItem != null && !SelectedItem.IsPredefined)
                                                                                                                        .ObservesProperty(() => SelectedItem));

        /// <summary>
        /// Asks for confirmation first, so cancelling the prompt leaves both the server and the
        /// list unchanged.
        /// </summary>
        private async void DeleteAction()
        {
            FramingSystemRowWrapper item;
            try
            {
                item = SelectedItem;

                if (!_messageDialog.Prompt($"Delete:\r\n{item.Model.Description}", "Confirm"))
                    return;

                // Predefined rows are refused here as well as by the command's can-execute rule.
                if (item.IsPredefined)
                {
                    _messageDialog.ShowMessage("Can't delete predefined framing system");
                    return;
                }

                await AsyncAction(async () =>
                {

                    // The row leaves Items only after the server delete succeeds. If the delete
                    // throws, the row stays and the error is logged with the outer context
                    // message.
                    await _apiClient.FramingSystems.DeleteAsync(item.Model.Id);

                    Items.Remove(item);

                    // A pin that points at the deleted system is removed afterwards by object id.
                    if (item.IsPinned)
                    {
                        await _apiClient.UserPins.DeleteByObjectIdAsync(item.Id);
                    }
                }, "Deleting...");

            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception($"Error while deleting a framing system.", ex));
            }
        }

        #endregion // Delete Command

        #region Edit Command

        private DelegateCommand _editCommand;

        public DelegateCommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(Edit, () => SelectedItem != null).ObservesProperty(() => SelectedItem));

        /// <summary>
        /// Opens the editor in edit mode on the selected row. For predefined rows the request also
        /// carries isPredefined: true, and both branches use the SelectFromCalvobex copy source.
        /// </summary>
        private async void Edit()
        {
            FramingSystemRowWrapper item;
            try
            {
                if (VendorId == null) throw new InvalidOperationException("VendorId must be set before calling Edit()");
                if (SelectedItem == null) return;
                item = SelectedItem;

                EditFramingSystemNavigationRequest request;

                if (item.IsPredefined)
                {
                    request = new EditFramingSystemNavigationRequest(
                        vendorId: VendorId,
                        mode: ModificationMode.Edit,
                        targetScope: ObjectScope.Catalog,
                        frameId: SelectedItem.Model.Id,
                        copySource: VendorObjectCopySource.SelectFromCalvobex,
                        isPredefined: item.IsPredefined,
                        editorToaster: Toaster
                    );

                }
                else
                {
                    request = new EditFramingSystemNavigationRequest(
                        vendorId: VendorId,
                        mode: ModificationMode.Edit,
                        targetScope: ObjectScope.Catalog,
                        frameId: SelectedItem.Model.Id,
                        copySource: VendorObjectCopySource.SelectFromCalvobex,
                        editorToaster: Toaster
                    );
                }

                var editedSystem = (FramingSystem)WindowManager.ShowDialog("EditFramingSystemView", request);
                if (editedSystem is null) return;

                // A vendor row is replaced by its edited version. A predefined row stays, and the
                // returned system is added as another row.
                if (!item.IsPredefined)
                {
                    Items.Remove(item);
                }

                var editedItemWrapped = new FramingSystemRowWrapper(editedSystem);

                // The returned object carries no pin state, so the pin is looked up by the
                // system's id and copied onto the new row before it is added.
                var pinResult = await _apiClient.UserPins.GetByObjectIdAsync(editedSystem.Id);

                if (pinResult != null)
                {
                    editedItemWrapped.IsPinned = true;
                }

                Items.Add(editedItemWrapped);

                SelectedItem = Items.FirstOrDefault(fs => fs.Id == editedSystem.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception($"Error during the framing system list 'Edit' action.", ex));
            }
        }

        #endregion //  Edit Command

        #region Save Command

        private DelegateCommand<FramingSystemRowWrapper> _saveCommand;

        public DelegateCommand<FramingSystemRowWrapper> SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand<FramingSystemRowWrapper>(Save));

        /// <summary>
        /// Saves inline row edits by fetching the current model by id and copying the eight
        /// editable fields onto it, so every other field keeps the server's value. The row's
        /// Joinery goes into the model's Type. A null row does nothing.
        /// </summary>
        private async void Save(FramingSystemRowWrapper row)
        {
            try
            {
                if (row == null) return;

                // AsyncAction shows "Saving..." while the fetch and update run, and clears IsBusy
                // even if either call throws.
                await AsyncAction(async () =>
                {
                    var rowModel = await _apiClient.FramingSystems.GetAsync(row.Model.Id);

                    rowModel.Type = row.Joinery;
                    rowModel.Series = row.Series;
                    rowModel.Profile = row.Profile;
                    rowModel.Category = row.Category;
                    rowModel.Description = row.Description;
                    rowModel.GlazingMethod = row.GlazingMethod;
                    rowModel.GlassPosition = row.GlassPosition;
                    rowModel.GlassThickness = row.GlassThickness;

                    await _apiClient.FramingSystems.UpdateAsync(rowModel);
                }, "Saving...");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception($"Error while saving framing system.", ex));
            }
        }

        #endregion // Save Command

        #region Pin Command

        private DelegateCommand<FramingSystemRowWrapper> _pinCommand;

        public DelegateCommand<FramingSystemRowWrapper> PinCommand => _pinCommand ?? (_pinCommand = new DelegateCommand<FramingSystemRowWrapper>(Pin));

        /// <summary>
        /// Toggles the pin on the given row, then reloads the whole list so the pin flags come from
        /// the server. Pinning needs the signed-in user's id, read from the "sub" claim of the
        /// thread's ClaimsPrincipal; without it the method throws before anything changes.
        /// </summary>
        private async void Pin(FramingSystemRowWrapper fs)
        {
            try
            {
                if (!fs.IsPinned)
                {
                    string userId = (System.Threading.Thread.CurrentPrincipal as System.Security.Claims.ClaimsPrincipal)
                        ?.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;

                    if (string.IsNullOrEmpty(userId))
                        throw new System.InvalidOperationException("Cannot pin a framing system without a signed-in user id.");

                    // The flag is set before the API call so the row shows its new state at once;
                    // the LoadItems that follows replaces it with the server's state.
                    fs.IsPinned = true;

                    var createPinRequest = new UserPin
                    {
                        ObjectId = fs.Id,
                        UserId = userId,
                        Category = GridCategory.FramingSystems
                    };

                    await _apiClient.UserPins.CreateAsync(createPinRequest);

                    await LoadItems();
                }
                else
                {
                    fs.IsPinned = false;

                    await _apiClient.UserPins.DeleteByObjectIdAsync(fs.Id);

                    await LoadItems();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        #endregion // Pin Command

        #region Toggle CALVOBEX Systems Command

        /// <summary>
        /// Holds the inverse of the roaming "hide" setting; LoadItems and the toggle read it to
        /// decide whether predefined rows belong in Items.
        /// </summary>
        private bool _showCalvobexSystems;
        public bool ShowCalvobexSystems { get => _showCalvobexSystems; set => SetProperty(ref _showCalvobexSystems, value); }
        private bool _isPickerMode;
        public bool IsPickerMode { get => _isPickerMode; set => SetProperty(ref _isPickerMode, value); }
        private string _vendorId;
        public string VendorId { get => _vendorId; set => SetProperty(ref _vendorId, value); }
        public Vendor Vendor { get => _vendor; set => SetProperty(ref _vendor, value); }
        /// <summary>
        /// True only when neither the machine-level nor the user-level WBP_DEV_TOOLS_ENABLED
        /// variable equals "0" and the user's email domain matches. Any other value, including an
        /// unset variable, falls through to the email check.
        /// </summary>
        public bool DeveloperToolsEnabled
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.Machine);

                if (value == "0") return false;

                string userValue = Environment.GetEnvironmentVariable("WBP_DEV_TOOLS_ENABLED", EnvironmentVariableTarget.User);

                if (userValue == "0") return false;

                // With a domain part of three dot-separated labels, the middle label is compared
                // case-insensitively. A null email, an email without "@", or a domain with only
                // one label gives false.
                var email = TryGetCurrentUserEmail();
                // The label before the top-level domain of the address's domain part must be the company's.
                return email?.Split('@') is { Length: > 1 } parts && parts[^1].Split('.') is { Length: >= 2 } labels
                    && string.Equals(labels[^2], "valvotec", StringComparison.OrdinalIgnoreCase);
            }
        }

        private DelegateCommand _calvobexSystemsToggleCommand;
        /// <summary>
        /// Enabled only when the vendor has a parent, because predefined systems are fetched by
        /// Vendor.ParentId. ObservesProperty re-checks this once OnNavigatedTo sets Vendor.
        /// </summary>
        public DelegateCommand CalvobexSystemsToggleCommand => _calvobexSystemsToggleCommand ?? (_calvobexSystemsToggleCommand = new DelegateCommand(CalvobexSystemsToggle, () => Vendor != null && Vendor.ParentId != null).ObservesProperty(() => Vendor));

        private async void CalvobexSystemsToggle()
        {
            try
            {
                // Hiding is refused while no custom rows exist, so the toggle never leaves the
                // list empty; a quick toast explains why.
                if (ShowCalvobexSystems)
                {
                    if (!Items.Any(x => !x.IsPredefined))
                    {
                        QuickToaster?.ShowInformation("You have not yet created any custom framing systems.");
                        return;
                    }
                }

                ShowCalvobexSystems = !ShowCalvobexSystems;

                // The settings object is deep-copied, changed and saved back, with the flag stored
                // inverted as "hide".
                var roamingSettings = _userSettingsService.RoamingUserSettings.DeepCopy();
                roamingSettings.FramingSystemsList_HideCalvobexSystems = !ShowCalvobexSystems;
                _userSettingsService.SaveRoamingUserSettings(roamingSettings);

                if (ShowCalvobexSystems)
                {
                    // Reuses the list cached by LoadItems or by an earlier toggle; it is fetched
                    // only when neither has loaded predefined systems yet.
                    if (predefinedSystems == null)
                    {
                        predefinedSystems = await _apiClient.FramingSystems.GetAllPredefinedByVendorIdAsync(Vendor.ParentId);
                    }

                    var predefinedWrapped = predefinedSystems.Select(x => new FramingSystemRowWrapper(x)).ToList();
                    // Freshly wrapped rows start unpinned, so this category's pins are fetched and
                    // matched by object id. The rows are then appended after the existing ones, so
                    // predefined rows follow custom rows until the next reload.
                    var pins = await _apiClient.UserPins.GetByCategoryAsync(GridCategory.FramingSystems);

                    foreach (var row in predefinedWrapped)
                    {
                        if (pins.Any(p => p.ObjectId == row.Id))
                            row.IsPinned = true;
                    }

                    Items.AddRange(predefinedWrapped, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                }
                else
                {
                    // Hiding drops only the predefined rows and keeps the cache for the next time
                    // they are shown.
                    Items.RemoveAll(x => x.IsPredefined);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        #endregion // Toggle CALVOBEX Systems Command

        #endregion // Command Properties

        #region Load

        /// <summary>
        /// Rebuilds Items from the server. The parent vendor's predefined systems come first, when
        /// shown and available, followed by the current vendor's own systems, and each row is
        /// flagged from the user's pins. Example: with three predefined systems, two custom ones
        /// and one pin matching a custom id, Items ends with five rows, one of them pinned.
        /// </summary>
        public async Task LoadItems()
        {
            var framingSystems = new List<FramingSystem>();

            if (Vendor == null) throw new InvalidOperationException("Vendor must be set before calling LoadItems()");

            //Predefined systems are only available in non-CALVOBEX vendors
            if (Vendor.ParentId != null && ShowCalvobexSystems)
            {
                // This also fills the cache used by CalvobexSystemsToggle.
                predefinedSystems = await _apiClient.FramingSystems.GetAllPredefinedByVendorIdAsync(Vendor.ParentId);
                // Only reached when the vendor has a parent and predefined systems are shown;
                // otherwise the list holds the vendor's own systems alone.
                framingSystems.AddRange(predefinedSystems);
            }

            // Uses the _vendorId field set in OnNavigatedTo, not Vendor.Id.
            framingSystems.AddRange(await _apiClient.FramingSystems.GetAllByVendorIdAsync(_vendorId));

            var framingSystemsWrapped = framingSystems.Select(x => new FramingSystemRowWrapper(x)).ToList();

            var pins = await _apiClient.UserPins.GetByCategoryAsync(GridCategory.FramingSystems);

            // Each pin marks only the first row with its object id; pins for systems not in the
            // list are ignored.
            foreach (var pin in pins)
            {
                var fs = framingSystemsWrapped.FirstOrDefault(fs => fs.Id == pin.ObjectId);

                if (fs != null)
                {
                    fs.IsPinned = true;
                }
            }

            // Cleared only after every API call has succeeded, so a failing request leaves the
            // previous rows in place.
            Items.Clear();
            Items.AddRange(framingSystemsWrapped, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Any exception while reading the principal yields null, which DeveloperToolsEnabled
        /// treats as no match.
        /// </summary>
        private static string TryGetCurrentUserEmail()
        {
            try
            {
                return System.Threading.Thread.CurrentPrincipal?.GetUserFromPrincipal()?.Email;
            }
            catch
            {
                return null;
            }
        }

        #endregion // Load

        #region Other Methods

        /// <summary>
        /// Wraps an async operation in the busy overlay with the given message and clears IsBusy
        /// afterwards on every path. Exceptions still propagate to the caller, whose catch logs
        /// them, and BusyMessage keeps its last value.
        /// </summary>
        private async Task AsyncAction(System.Func<Task> action, string message = "Waiting for operation to complete...")
        {
            IsBusy = true;
            BusyMessage = message;

            try
            {
                await action();
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion // Other Methods

        #region Properties - UI State

        private Vendor _vendor;

        /// <summary>
        /// Only stores the injected services; no data is loaded until OnNavigatedTo runs.
        /// </summary>
        public FramingSystemsPickerViewModel(IMessageDialog messageDialog, IEventAggregator eventAggregator, IUserSettingsService userSettingsService, IApiClient apiClient, IAppService appService, IErrorLogger errorLogger, ITelemetry telemetry, IDataCacheClient dataCacheClient, IMapper mapper)
        {
            _messageDialog = messageDialog;
            _userSettingsService = userSettingsService;
            _apiClient = apiClient;
            _appService = appService;
            _dataCacheClient = dataCacheClient;
            _errorLogger = errorLogger;
            _telemetry = telemetry;
        }

        /// <summary>
        /// Cache of the parent vendor's predefined systems. It stays null until first fetched, and
        /// each LoadItems that shows predefined systems refreshes it.
        /// </summary>
        private List<FramingSystem> predefinedSystems;

        private bool _hasParentCatalog;

        public bool HasParentCatalog
        {
            get => _hasParentCatalog;
            set => SetProperty(ref _hasParentCatalog, value);
        }

        private int _displayedResults;

        public int DisplayedResults
        {
            get => _displayedResults;
            set => SetProperty(ref _displayedResults, value);
        }

        private int _totalResults;

        public int TotalResults
        {
            get => _totalResults;
            set => SetProperty(ref _totalResults, value);
        }

        #endregion // Properties - UI State
    }
}
