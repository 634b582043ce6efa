/*
 * Backs a grid of one vendor's parts in one of three modes: picking a catalog part, browsing the
 * catalog, or viewing the active job's parts. On navigation it reads a request, subscribes to
 * part, catalog and finish events, and loads the vendor, part types and handling types.
 * RefreshParts then picks the source list, either the job's parts or the cached catalog parts
 * filtered by obsolete status and handling. PutPartsIntoRows turns that list into grid rows with
 * per-finish prices and pin flags. Commands open add, edit, multiplier and sync dialogs, save or
 * delete parts, copy prices and finishes between job and catalog, and mostly finish by rebuilding
 * the rows. Mode decides which edit right from the permission context applies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CalvaVex.Mvvm.Collections;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Modules.Main.Docking;
using ValvoTec.Controls.Icons;
using IRegionManager = Prism.Regions.IRegionManager;
using DelegateCommand = Prism.Commands.DelegateCommand;
using System.Collections.Specialized;
using System.Windows.Threading;
using FendeVio.Modules.Main.UI.FinalParts;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartsPickerViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware, IJobAwareDocumentPaneModel
    {
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ITelemetry _telemetry;
        private readonly IErrorListService _errorListService;
        private readonly IEditorPermissionContext _editorPermissionContext;
        /// <summary>
        /// Backing field for Mode; it decides both the data source in RefreshParts and which
        /// permission CanEditHere reads.
        /// </summary>
        private PartsPickerMode _pickerMode;
        private int _displayedResults;
        private int _totalResults;
        private Vendor _vendor;
        /// <summary>
        /// Navigation request kept after OnNavigatedTo so RefreshParts can apply its handling
        /// filter on every later refresh; null until the first navigation.
        /// </summary>
        private PartsPickerRequest _request;
        private string _busyMessage;
        private bool _isBusy;
        private Job _job;
        /// <summary>
        /// Public field, not a property, so setting it raises no change notification and triggers
        /// no refresh; EnableObsoletePartsInResults and ResetObsoletePartsFiltering set it and
        /// refresh in one step.
        /// </summary>
        public bool IncludeObsoletePartsInResults;
        private ICommand _cancelCommand;
        private ICommand _selectCommand;
        private DelegateCommand _syncJobPartsToCatalogCommand;
        private DelegateCommand _reportPartNotObsoleteCommand;

        /// <summary>
        /// Stores the injected services, hooks the permission-change event and builds the editing
        /// commands; commands created later in lazy getters follow the same can-execute pattern.
        /// </summary>
        public PartsPickerViewModel(IAppService appService, IMessageDialog messageDialog, IJobOperationsService jobOperationsService,
            IEventAggregator eventAggregator, IUserSettingsService userSettingsService, IApiClient apiClient,
            IErrorLogger errorLogger, ITelemetry telemetery, IDataCacheClient dataCacheClient,
            IErrorListService errorListService, IEditorPermissionContext editorPermissionContext)
        {
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _dataCacheClient = dataCacheClient;
            _appService = appService;
            _messageDialog = messageDialog;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _userSettingsService = userSettingsService;
            _telemetry = telemetery;
            _errorListService = errorListService;
            _editorPermissionContext = editorPermissionContext;

            // The handler re-raises CanEditHere and IsReadOnly, so every command that observes
            // CanEditHere re-queries its can-execute when the active job's rights change.
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;

            // CanEditHere is computed, so ObservesProperty only fires when something raises it by
            // name: the Mode setter or OnActiveJobPermissionChanged.
            AddCommand = new DelegateCommand(AddAction, () => CanEditHere).ObservesProperty(() => CanEditHere);

            // Edit, Copy and Delete need both a selected row and edit rights, and re-check
            // whenever either SelectedItem or CanEditHere is raised.
            EditCommand = new DelegateCommand(EditAction, () => HasSelectedItem() && CanEditHere)
                .ObservesProperty(() => SelectedItem).ObservesProperty(() => CanEditHere);

            CopyCommand = new DelegateCommand(CopyAction, () => HasSelectedItem() && CanEditHere)
                .ObservesProperty(() => SelectedItem).ObservesProperty(() => CanEditHere);

            DeleteCommand = new DelegateCommand(DeleteAction, () => HasSelectedItem() && CanEditHere)
                .ObservesProperty(() => SelectedItem).ObservesProperty(() => CanEditHere);

            // Has no can-execute, so printing stays enabled in read-only modes.
            PrintListCommand = new DelegateCommand<RadGridView>(PrintListCommandExecute);

            // The toasters are assigned from outside through IToasterAware. Add, Delete, the sync
            // commands and the unlinked-catalog check call Toaster without a null check, so it
            // must be set before those commands run; the report command alone uses
            // null-conditional calls.
            Toaster = null;
            ToasterQuickTip = null;
            QuickToaster = null;
        }

        /// <summary>
        /// A range collection, so PutPartsIntoRows can replace every row with a single Reset
        /// notification instead of one per row.
        /// </summary>
        public ObservableRangeCollection<PartsPickerDataRow> Items { get; } =
            new ObservableRangeCollection<PartsPickerDataRow>();

        public ObservableCollection<DropdownItem> PartTypes { get; } = new ObservableCollection<DropdownItem>();

        public ObservableCollection<EnumItem> HandlingTypes { get; } = new ObservableCollection<EnumItem>();

        string _title = "Parts";

        /// <summary>
        /// The dependent properties are computed getters with no backing fields, so the setter must
        /// raise each of them by hand for bindings and command states to follow a mode change.
        /// </summary>
        public PartsPickerMode Mode
        {
            get => _pickerMode;
            set
            {
                SetProperty(ref _pickerMode, value);
                RaisePropertyChanged(nameof(IsPickerMode));
                RaisePropertyChanged(nameof(IsCatalogView));
                RaisePropertyChanged(nameof(IsJobPartsView));
                RaisePropertyChanged(nameof(CanEditHere));
                RaisePropertyChanged(nameof(IsReadOnly));
            }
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

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Only CatalogPicker shows the select/cancel flow; CatalogViewer is a browse-only catalog
        /// view.
        /// </summary>
        public bool IsPickerMode => Mode == PartsPickerMode.CatalogPicker;

        /// <summary>
        /// Both catalog modes share the catalog data source and the catalog edit right.
        /// </summary>
        public bool IsCatalogView => Mode == PartsPickerMode.CatalogPicker || Mode == PartsPickerMode.CatalogViewer;
        public bool IsJobPartsView => Mode == PartsPickerMode.JobPartsViewer;

        /// <summary>
        /// JobPartsViewer checks the right to edit the active job; both catalog modes check the
        /// right to edit the catalog.
        /// </summary>
        public bool CanEditHere => Mode == PartsPickerMode.JobPartsViewer ? _editorPermissionContext.CanEditActiveJob : _editorPermissionContext.CanEditCatalog;

        public bool IsReadOnly => !CanEditHere;

        public IWindowManager WindowManager { get; set; }

        string _vendorId = string.Empty;

        public string VendorId
        {
            get => _vendorId;
            set => SetProperty(ref _vendorId, value);
        }

        /// <summary>
        /// VendorIsMetric derives from Vendor, so the setter raises it as well.
        /// </summary>
        public Vendor Vendor
        {
            get { return _vendor; }
            set
            {
                SetProperty(ref _vendor, value);
                RaisePropertyChanged(nameof(VendorIsMetric));
            }
        }

        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public Job Job
        {
            get => _job;
            set => SetProperty(ref _job, value);
        }

        public List<Part> Parts { get; set; }

        /// <summary>
        /// The full vendor parts list INCLUDING obsolete parts, stashed on every
        /// catalog refresh, independent of the obsolete filter applied to the grid.
        /// </summary>
        private List<Part> AllPartsIncludingObsolete { get; set; }

        /// <summary>
        /// False when no vendor is loaded as well as when the vendor is not metric.
        /// </summary>
        public bool VendorIsMetric => Vendor?.IsMetric == true;

        private ObservableCollection<GridViewColumn> _columnCollection = new ObservableCollection<GridViewColumn>();

        /// <summary>
        /// The setter raises the change even when the same collection instance is assigned again.
        /// </summary>
        public ObservableCollection<GridViewColumn> ColumnCollection
        {
            get => _columnCollection;
            set
            {
                _columnCollection = value;
                RaisePropertyChanged(nameof(ColumnCollection));
            }
        }

        PartsPickerDataRow _selectedItem;

        /// <summary>
        /// Observed by the Select, Edit, Copy and Delete commands to enable or disable them.
        /// </summary>
        public PartsPickerDataRow SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        private ObservableCollection<PartsPickerDataRow> _selectedItems;

        /// <summary>
        /// HasObsoleteSelected is re-raised only when a different collection instance is assigned;
        /// adding or removing rows inside the same collection raises nothing here.
        /// </summary>
        public ObservableCollection<PartsPickerDataRow> SelectedItems
        {
            get => _selectedItems;
            set
            {
                if (SetProperty(ref _selectedItems, value))
                    RaisePropertyChanged(nameof(HasObsoleteSelected));
            }
        }

        /// <summary>
        /// True when at least one selected row is bound to an obsolete part.
        /// </summary>
        public bool HasObsoleteSelected => SelectedItems?.Any(p => p.IsObsolete) == true;

        private void OnActiveJobPermissionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanEditHere));
            RaisePropertyChanged(nameof(IsReadOnly));
        }

        /// <summary>
        /// One price column per finish: CreateRowFromModel walks this list, so it must be set
        /// before rows are built. RefreshParts fills it from the job or from the API depending on
        /// Mode.
        /// </summary>
        private List<Finish> _finishes = new List<Finish>();

        public List<Finish> Finishes
        {
            get => _finishes;
            set => SetProperty(ref _finishes, value);
        }

        /// <summary>
        /// Async void navigation entry: every failure is caught here because nothing can await it.
        /// VendorId and Mode are set before Opening so event handlers see the right mode, then the
        /// vendor is fetched for the title. For example, a vendor named Main in CatalogPicker mode
        /// gives the title "Select Part (Main)".
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                DateTime startTime = DateTime.Now;

                // The as-cast yields null when the parameter is missing or of another type; the
                // next line then throws, and the general catch below logs it.
                _request = navigationContext.Parameters["request"] as PartsPickerRequest;

                VendorId = _request.VendorId;
                Mode = _request.Mode;

                // Opening removes any existing subscriptions before adding new ones, so navigating
                // to the same instance again does not double the event handlers.
                Opening();


                // A null vendor would make the title lines throw, which the general catch logs.
                Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);

                if (Mode == PartsPickerMode.CatalogViewer)
                {
                    Title = "Vendor Parts (" + Vendor.Name + ")";
                }
                else if (Mode == PartsPickerMode.CatalogPicker)
                {
                    Title = "Select Part (" + Vendor.Name + ")";
                }
                else if (Mode == PartsPickerMode.JobPartsViewer)
                {
                    Title = "Job Parts (" + Vendor.Name + ")";
                }

                // LoadItems catches and shows its own errors, so the catches below mostly see
                // failures from the vendor fetch and title step.
                await LoadItems();

                // The metric is measured from startTime, so it covers the vendor fetch and the
                // full item load.
                _telemetry.TrackPageMetric(TrackedPages.Parts.DescriptionAttr(), startTime);
            }
            catch (ApiException apiEx)
            {
                // A 403 shows the permission-denied dialog with the API response; every other API
                // status is only logged.
                if (apiEx.StatusCode == 403)
                    _errorListService.ShowPermissionDeniedDialog(apiEx.Response);
                else
                    _errorLogger.LogSync(apiEx);
            }
            catch (Exception ex)
            {
                _errorLogger.LogSync(ex);
            }
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for any navigation to the view, which is
        /// why Opening must tolerate repeated subscription.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Leaving the view drops the event subscriptions so hidden views stop refreshing.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Closed();
        }

        #region Item Actions

        /// <summary>
        /// GoBack(null) returns no part, which the caller receives the same way as a cancelled
        /// pick.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelAction));

        private void CancelAction()
        {
            try
            {
                if (WindowManager == null)
                    throw new InvalidOperationException("The function cannot be called without first setting WindowManager. Does the class implement IWindowManagerAware?");
                WindowManager.GoBack(null);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        public ICommand SelectCommand => _selectCommand = new DelegateCommand(SelectAction, HasSelectedItem)
            .ObservesProperty(() => SelectedItem);

        protected bool HasSelectedItem()
        {
            return SelectedItem != null;
        }

        /// <summary>
        /// Looks the Part up in the cached vendor list by the selected row's id rather than
        /// returning the row's model. If the id is not in the cache, part is null and GoBack(null)
        /// behaves like a cancel.
        /// </summary>
        private async void SelectAction()
        {
            try
            {
                if (SelectedItem == null)
                    throw new InvalidOperationException("Cannot perform action without a selected item.");
                if (WindowManager == null)
                    throw new InvalidOperationException("The function cannot be called without first setting WindowManager. Does the class implement IWindowManagerAware?");

                List<Part> vendorParts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                Part part = vendorParts.FirstOrDefault(p => p.Id == SelectedItem.Id);

                WindowManager.GoBack(part);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        private DelegateCommand<IEnumerable<PartsPickerDataRow>> _changeMultipliersCommand;

        public DelegateCommand<IEnumerable<PartsPickerDataRow>> ChangeMulitpliersCommand =>
            _changeMultipliersCommand ?? (_changeMultipliersCommand = new DelegateCommand<IEnumerable<PartsPickerDataRow>>(ChangeMulitpliers));

        /// <summary>
        /// Opens the multiplier editor for the given rows' ids only. Job scope edits the job's
        /// multipliers and leaves the catalog untouched; both catalog modes use catalog scope.
        /// After a confirmed dialog the rows are rebuilt.
        /// </summary>
        private async void ChangeMulitpliers(IEnumerable<PartsPickerDataRow> partRows)
        {
            try
            {
                if (WindowManager == null)
                    throw new InvalidOperationException(
                        "The function cannot be called without first setting WindowManager. Does the class implement IWindowManagerAware?");

                NavigationParameters navigationParameters;

                if (Mode == PartsPickerMode.JobPartsViewer)
                    //special case where we want to edit the job's multipliers, leave the original list alone
                     navigationParameters = new NavigationParameters()
                    {
                        { "request",  new EditMultipliersViewNavigationRequest(partRows.Select(p=>p.Id), VendorId, ObjectScope.Job) }
                    };
                else
                    navigationParameters = new NavigationParameters()
                    {
                        { "request",  new EditMultipliersViewNavigationRequest(partRows.Select(p=>p.Id), VendorId, ObjectScope.Catalog) }
                    };

                // The dialog result is read as a nullable bool; null or false means cancelled, so
                // nothing is refreshed.
                bool? result = WindowManager.ShowDialog("EditMultipliersView", navigationParameters) as bool?;
                if (result == null || result == false)
                    return;

                // Busy is set only after the dialog closes; the finally clears it on every path,
                // including the early return.
                IsBusy = true;
                BusyMessage = "Refreshing...";

                await RefreshParts();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ICommand AddCommand { get; }

        /// <summary>
        /// Opens the part editor in create mode with no source part and no copy flag; the catalog
        /// flag is true in both catalog modes. A returned Part means it was saved.
        /// </summary>
        private async void AddAction()
        {
            try
            {
                if (WindowManager == null)
                    throw new InvalidOperationException("The function cannot be called without first setting WindowManager. Does the class implement IWindowManagerAware?");

                NavigationParameters navigationParameters = new NavigationParameters()
                {
                    { "request", new PartDetailsNavigationRequest(_vendorId, ModificationMode.Create, PartTypes, Mode == PartsPickerMode.CatalogViewer || Mode == PartsPickerMode.CatalogPicker, null, false) }
                };

                // The dialog returns the created Part, or null when cancelled.
                Part addedPart = WindowManager.ShowDialog("AddPartView", navigationParameters) as Part;
                if (addedPart == null)
                    return;

                // A full reload rather than a local insert, then the new row is selected by id. If
                // the new part is hidden by the obsolete or handling filter, no row matches and
                // the selection stays as it was.
                await LoadItems();
                PartsPickerDataRow newItem = Items.FirstOrDefault(p => p.Id ==  addedPart.Id);

                if (newItem != null)
                {
                    SelectedItem = newItem;
                }

                Toaster.ShowSuccess($"Added '{addedPart.DisplayPartNumber}' to '{Vendor?.Name}'");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
        }

        public ICommand CopyCommand { get; }

        /// <summary>
        /// Opens the part editor in create mode with the selected part's id as source and the copy
        /// flag set, then adds the returned part as a row locally without reloading. The Vendor
        /// checks are done first because Vendor.Id is passed to the editor.
        /// </summary>
        private async void CopyAction()
        {
            try
            {
                if (SelectedItem == null)
                    throw new InvalidOperationException("Cannot perform action without a selected item.");
                if (WindowManager == null)
                    throw new InvalidOperationException("The function cannot be called without first setting WindowManager. Does the class implement IWindowManagerAware?");
                if (Vendor == null)
                    throw new InvalidOperationException("Cannot perform action with first loading the Vendor object");
                if (Vendor.Id == null)
                    throw new InvalidOperationException($"Unable to complete operation because the Vendor does not have a valid Id");

                var request = new PartDetailsNavigationRequest(Vendor.Id,ModificationMode.Create, PartTypes,IsCatalogView, SelectedItem.Id, true);
                Part addedPart = WindowManager.ShowDialog("AddPartView", request) as Part;
                if (addedPart == null)
                    return;

                // The new row is built from the current Finishes and appended without going
                // through the obsolete or handling filters.
                var newRow = CreateRowFromModel(addedPart);
                Items.Add(newRow);
                SelectedItem = newRow;
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
        }

        public ICommand DeleteCommand { get; }

        /// <summary>
        /// Deleting is refused in the job parts view by throwing, which the general catch shows as
        /// an error. Otherwise the user confirms, then the part is deleted through the API, the
        /// cache is rebuilt, the row is removed and any pin on it is deleted.
        /// </summary>
        private async void DeleteAction()
        {
            try
            {
                if (Mode == PartsPickerMode.JobPartsViewer)
                    throw new InvalidOperationException("Cannot perform delete action without a selected item.");

                if (SelectedItem == null)
                    throw new InvalidOperationException("Cannot perform action without a selected item.");

                var item = SelectedItem;

                var modal = new PromptModalRequest("Confirm Delete", "Part will be removed from all systems that reference it:\r\n" + item.Model.DisplayPartNumber,
                    primaryLabel: "Delete",
                    cancelLabel: "Cancel",
                    width: 600, height: 340,
                    allowClose: true,
                    minWidth: 300, minHeight: 200,
                    iconKind: PathIconKind.CircleAlert,
                    tone: PromptModalTone.Destructive);

                // Any result other than Cancel, including closing the prompt another way, goes on
                // to delete.
                if (_messageDialog.PromptModal(modal) == ModalReturn.Cancel)
                    return;

                // AsyncAction sets busy, logs and shows any failure raised inside this lambda, and
                // clears busy afterwards.
                await AsyncAction(async () =>
                {
                    await _apiClient.Parts.DeleteAsync(item.Id);

                    // Invalidate drops the cached parts, and the GetParts call reloads them at
                    // once so later reads see the list without the deleted part.
                    _dataCacheClient.Invalidate();
                    await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);

                    // The row is removed locally instead of rebuilding all rows.
                    Items.Remove(item);

                    Toaster.ShowSuccess($"{item.DisplayPartNumber} Deleted");

                    // The pin is deleted only after the part itself is gone, so a pin failure
                    // leaves the delete in place.
                    if (item.IsPinned)
                        await _apiClient.UserPins.DeleteByObjectIdAsync(item.Id);
                });

            }
            catch (ApiException apiEx) when (apiEx.StatusCode == 409)
            {
                _errorLogger.Display(apiEx, "Cannot Delete Part");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        public ICommand EditCommand { get; }

        /// <summary>
        /// Opens the part editor in edit mode for the selected part, then reloads every row and
        /// reselects by id. If the edited part is now filtered out, SelectedItem becomes null.
        /// </summary>
        private async void EditAction()
        {
            try
            {
                if (WindowManager == null)
                    throw new InvalidOperationException("The function cannot be called without first setting WindowManager. Does the class implement IWindowManagerAware?");
                if (SelectedItem == null)
                    throw new InvalidOperationException("Cannot call Edit action without a selected item.");

                var request = new PartDetailsNavigationRequest(_vendorId, ModificationMode.Edit, PartTypes, Mode == PartsPickerMode.CatalogViewer || Mode == PartsPickerMode.CatalogPicker, SelectedItem.Id, false);
                NavigationParameters navigationParameters = new NavigationParameters() { { "request", request } };
                Part editedPart = WindowManager.ShowDialog("AddPartView", navigationParameters) as Part;
                if (editedPart == null)
                    return;

                await LoadItems();
                SelectedItem = Items.FirstOrDefault(x => x.Id == editedPart.Id);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        private DelegateCommand<PartsPickerDataRow> _saveCommand;

        /// <summary>
        /// The can-execute ignores the row argument and depends only on CanEditHere.
        /// </summary>
        public DelegateCommand<PartsPickerDataRow> SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new DelegateCommand<PartsPickerDataRow>(SaveAction,
                    _ => CanEditHere).ObservesProperty(() => CanEditHere));
            }
        }

        /// <summary>
        /// Saves an edited grid row. In the job view the part is written into the job's data cache,
        /// the job is patched, elevations are reprocessed, and the save is published with job
        /// scope. In catalog modes the part is updated through the API, the cache is invalidated,
        /// and the save is published with catalog scope. A null row does nothing.
        /// </summary>
        private async void SaveAction(PartsPickerDataRow row)
        {
            try
            {
                if (row == null)
                    return;

                await AsyncAction(async () =>
                {
                    if (Mode == PartsPickerMode.JobPartsViewer)
                    {
                        // The part number is read before the update calls and passed along with
                        // the saved event.
                        string previousPartNumber = row.Model.PartNumber;

                        _jobOperationsService.UpdateJobPart(_appService.JobDataCache, row.Model);

                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                        // Processing is announced before elevation processing, and the finally
                        // always announces its end, even if processing throws; the saved event is
                        // published only on success.
                        PublishJobPartProcessing(row.Model, isProcessing: true);
                        try
                        {
                            await _appService.ProcessElevations(0, false);
                            PublishPartSaved(row.Model, previousPartNumber, ObjectScope.Job);
                        }
                        finally
                        {
                            PublishJobPartProcessing(row.Model, isProcessing: false);
                        }
                    }
                    else
                    {
                        // The catalog path captures the part number the same way before updating.
                        string previousPartNumber = row.Model.PartNumber; 

                        await _apiClient.Parts.UpdateAsync(row.Model);

                        // Only invalidated, not reloaded; the next GetParts call rebuilds the
                        // cache.
                        _dataCacheClient.Invalidate();
                        PublishPartSaved(row.Model, previousPartNumber, ObjectScope.Catalog);
                    }
                });
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
        }

        public DelegateCommand SyncJobPartsToCatalogCommand
        {
            get
            {
                // Job is set only by RefreshParts in the job parts view and is cleared in both
                // catalog modes, so this command is enabled only in the job view with edit rights.
                return _syncJobPartsToCatalogCommand ?? (_syncJobPartsToCatalogCommand = new DelegateCommand(SyncJobPartsToCatalog,
                    () => Job != null && CanEditHere)
                    .ObservesProperty(() => Job)
                    .ObservesProperty(() => CanEditHere));
            }
        }

        /// <summary>
        /// Copies the job's part prices into matching catalog parts, leaving the job as is. After
        /// confirmation it offers to also create any job finishes the catalog lacks, then calls the
        /// sync API, rebuilds the catalog cache and tells other views the catalog changed.
        /// </summary>
        private async void SyncJobPartsToCatalog()
        {
            try
            {
                // Updates matching catalog parts from this job's parts and (optionally) finishes. Job untouched.
                bool answer = _messageDialog.Prompt($"Updates matching catalog parts from this job. This job is not changed.\r\n\r\nAre you sure you want to continue?", "Copy job parts to catalog");
                if (answer == false)
                    return;

                if (Job == null)
                    return;

                // Compared by finish id. For example, job finishes {A, B} against catalog finishes
                // {A} gives [B], and the user is asked about B only.
                var finishesToAdd = await FinishesOnJobMissingFromCatalog();
                bool updateFinishes = false;
                if (finishesToAdd.Count > 0)
                {
                    string finishNames = string.Join(", ", finishesToAdd.Select(finish => finish.Name));
                    updateFinishes = _messageDialog.Prompt($"This job has finishes that are not in the catalog: {finishNames}. Update the catalog finishes too?", "Update catalog finishes");
                }

                IsBusy = true;

                // Only the Prices property is sent for syncing; the matching of job parts to
                // catalog parts happens on the server.
                await _apiClient.Parts.SyncJobPartsToCatalogAsync(new SyncPartsToCatalogRequest
                {
                    VendorId = Job.VendorId,
                    PropertiesToSync = new[] { "Prices" },
                    PartsToUpdate = Job.Parts
                });

                // Finishes are copied after the part prices; this can rewrite the job's finish ids
                // and save the job.
                if (updateFinishes)
                    await CopyJobFinishesToCatalog(finishesToAdd);

                // The cache is rebuilt before the event goes out, so catalog views refreshing on
                // it read the new prices.
                _dataCacheClient.Invalidate();
                await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                // This instance is in the job view here, so its own catalog handler ignores the
                // event; only open catalog views for this vendor refresh.
                _eventAggregator.GetEvent<CatalogPartsUpdatedEvent>().Publish(new CatalogPartsUpdatedEventArgs(VendorId));

                if (updateFinishes)
                    PublishFinishesUpdated(isJob: false, reloadFinishList: true);

                Toaster.ShowSuccess("Catalog parts updated\r\nfrom this job");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _syncCatalogPartsToJobCommand;

        public DelegateCommand SyncCatalogPartsToJobCommand
        {
            get
            {
                return _syncCatalogPartsToJobCommand ?? (_syncCatalogPartsToJobCommand = new DelegateCommand(SyncCatalogPartsToJob,
                    () => Job != null && CanEditHere)
                    .ObservesProperty(() => Job)
                    .ObservesProperty(() => CanEditHere));
            }
        }

        /// <summary>
        /// Overwrites the job's matching parts with the catalog versions, leaving the catalog as
        /// is. It can also add the catalog finishes the job lacks, then rebuilds the rows, saves
        /// the job and announces the finish change.
        /// </summary>
        private async void SyncCatalogPartsToJob()
        {
            try
            {
                bool answer = _messageDialog.Prompt($"Updates this job's parts from the catalog. The catalog is not changed.\r\n\r\nAre you sure you want to continue?", "Copy catalog into this job");
                if (answer == false)
                    return;

                if (Job == null)
                    return;

                var catalogFinishes = await _apiClient.Finishes.GetAllByVendorIdAsync(VendorId);
                var jobFinishIds = Job.Finishes.Select(finish => finish.Id).ToHashSet();
                // Finishes are compared by id. For example, catalog {A, B, C} against job {A}
                // gives [B, C].
                var missingFinishes = catalogFinishes.Where(finish => !jobFinishIds.Contains(finish.Id)).ToList();

                bool updateFinishes = false;
                if (missingFinishes.Count > 0)
                {
                    string finishNames = string.Join(", ", missingFinishes.Select(finish => finish.Name));
                    updateFinishes = _messageDialog.Prompt($"The catalog has finishes this job does not: {finishNames}. Update this job's finishes too?", "Update job finishes");
                }

                IsBusy = true;

                // The lookup is keyed by PartNumber; two cached parts with the same part number
                // make ToDictionary throw, which the catch reports.
                Dictionary<string, Part> catalogPartsByPartNumber = (await _dataCacheClient.GetParts(VendorId, _appService.DatasetId))
                    .ToDictionary(part => part.PartNumber);

                if (updateFinishes)
                {
                    // Deep copies are added so the job does not share Finish instances with the
                    // API result.
                    foreach (Finish finish in missingFinishes)
                        Job.Finishes.Add(finish.DeepCopy());

                    // Finishes is replaced before the rows are rebuilt, so the new finishes appear
                    // as price columns.
                    Finishes = new List<Finish>(Job.Finishes);
                }

                // Iterates over a copy so the loop is unaffected if UpdateJobPart alters
                // Job.Parts.
                foreach (var jobPart in Job.Parts.ToList())
                {
                    // The catalog part is passed, not the job part; job parts with no catalog part
                    // of the same number are left unchanged.
                    if (catalogPartsByPartNumber.TryGetValue(jobPart.PartNumber, out var catalogPart))
                        _jobOperationsService.UpdateJobPart(_appService.JobDataCache, catalogPart);
                }

                // Rows are rebuilt from the updated job before the save call.
                if (Mode == PartsPickerMode.JobPartsViewer)
                    await PutPartsIntoRows(Job.Parts);

                // The job held by the app service is saved after all local changes, including the
                // added finishes.
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                if (updateFinishes)
                    PublishFinishesUpdated(isJob: true, reloadFinishList: true);

                Toaster.ShowInformation("Job parts updated\r\nfrom the catalog");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private DelegateCommand _syncCalvobexCatalogPartsToUserCatalogCommand;

        public DelegateCommand SyncCalvobexCatalogPartsToUserCatalogCommand
        {
            get
            {
                return _syncCalvobexCatalogPartsToUserCatalogCommand ?? (_syncCalvobexCatalogPartsToUserCatalogCommand =
                    new DelegateCommand(SyncCalvobexCatalogPartsToUserCatalog, () => CanEditHere).ObservesProperty(() => CanEditHere));
            }
        }

        /// <summary>
        /// Opens the sync dialog for a catalog that has a parent catalog, then always refreshes the
        /// rows once the dialog closes, whatever its result.
        /// </summary>
        private async void SyncCalvobexCatalogPartsToUserCatalog()
        {
            try
            {
                if (WindowManager == null)
                    throw new InvalidOperationException("WindowManager must be set before calling this function");
                if (Vendor == null)
                    throw new InvalidOperationException("Vendor must be set before calling this function");
                // Syncing from the CALVOBEX catalog needs a parent link. Without one, an error toast is
                // shown and no dialog opens.
                if (Vendor.ParentId == null)
                {
                    Toaster.ShowError("This catalog is not linked to a CALVOBEX catalog");
                    return;
                }

                // The dialog gets only the vendor id; its return value is not read.
                WindowManager.ShowDialog("PartSyncView", new NavigationParameters
                {
                    { "vendorId", Vendor.Id },
                });

                await RefreshParts();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, showMessage: true);
            }
        }

        public DelegateCommand<RadGridView> PrintListCommand { get; set; }

        private DelegateCommand<PartsPickerDataRow> _pinCommand;

        public DelegateCommand<PartsPickerDataRow> PinCommand
        {
            get
            {
                return _pinCommand ?? (_pinCommand = new DelegateCommand<PartsPickerDataRow>(Pin,
                    _ => CanEditHere).ObservesProperty(() => CanEditHere));
            }
        }

        /// <summary>
        /// Toggles the pin state of a row. The flag is flipped locally first for immediate display,
        /// then the pin is created or deleted through the API and all rows are rebuilt, which
        /// re-reads every pin. Errors are logged without a message.
        /// </summary>
        private async void Pin(PartsPickerDataRow p)
        {
            try
            {
                if (!p.IsPinned)
                {
                    p.IsPinned = true;
                    // The user id is the "sub" claim of the current thread principal; a missing
                    // claim makes .Value throw, which goes to the catch.
                    string userId = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(c => c.Type == "sub").Value;
                    UserPin userPin = new UserPin { ObjectId = p.Id, UserId = userId, Category = GridCategory.Parts };
                    await _apiClient.UserPins.CreateAsync(userPin);
                    await RefreshParts();
                }
                else
                {
                    p.IsPinned = false;
                    await _apiClient.UserPins.DeleteByObjectIdAsync(p.Id);
                    await RefreshParts();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: false);
            }
        }

        public ToastNotifications.Notifier Toaster { get; set; }
        public ToastNotifications.Notifier QuickToaster { get; set; }
        public ToastNotifications.Notifier ToasterQuickTip { get; set; }

        /// <summary>
        /// Opens the grid control's print preview for the grid passed as the command parameter.
        /// </summary>
        public void PrintListCommandExecute(RadGridView gridView)
        {
            gridView.PrintPreview("Vendor Parts");
        }

        /// <summary>
        /// Reports obsolete parts that are still in production by submitting a bug report
        /// </summary>
        public DelegateCommand ReportPartNotObsoleteCommand
        {
            get
            {
                return _reportPartNotObsoleteCommand ?? (_reportPartNotObsoleteCommand = new DelegateCommand(ReportPartNotObsolete));
            }
        }

        /// <summary>
        /// Builds and submits a report for the obsolete parts among the selected rows; rows that
        /// are not obsolete are ignored, and with none nothing is sent. Wording depends on count:
        /// one part names it in the subject, while three parts give the subject "Parts still in
        /// Production (3 parts)" with a bulleted list in the message.
        /// </summary>
        private async void ReportPartNotObsolete()
        {
            try
            {
                var obsoleteParts = SelectedItems?.Where(p => p.IsObsolete).ToList();
                if (obsoleteParts == null || obsoleteParts.Count == 0)
                    return;

                string partNumbersList = string.Join("\r\n", obsoleteParts.Select(p => $"  • {p.DisplayPartNumber} - {p.Description}"));
                string subject = obsoleteParts.Count == 1
                    ? $"Part still in Production: {obsoleteParts[0].DisplayPartNumber}"
                    : $"Parts still in Production ({obsoleteParts.Count} parts)";

                string message = obsoleteParts.Count == 1
                    ? $"A user has reported that the following part is still in production and should not be marked as obsolete:\r\n\r\nPart: {obsoleteParts[0].DisplayPartNumber} - {obsoleteParts[0].Description}\r\nPlease verify with the manufacturer and update the part status accordingly."
                    : $"A user has reported that the following parts are still in production and should not be marked as obsolete:\r\n\r\n{partNumbersList}\r\nTotal Parts: {obsoleteParts.Count}\r\n\r\nPlease verify with the manufacturer and update the part status accordingly.";

                // Sent as a configuration issue report, with "Unknown" as the vendor name when no
                // vendor is loaded.
                var bugReport = new BugReport
                {
                    Subject = subject,
                    Message = message,
                    VendorName = this.Vendor?.Name ?? "Unknown",
                    IsConfigurationIssueReport = true
                };

                await _apiClient.BugReports.SubmitAsync(bugReport);

                string toastMessage = obsoleteParts.Count == 1
                    ? $"Report submitted for part '{obsoleteParts[0].DisplayPartNumber}'. Thank you for helping keep our catalog accurate!"
                    : $"Report submitted for {obsoleteParts.Count} parts. Thank you for helping keep our catalog accurate!";

                // QuickToaster is null-checked here, so an unset toaster only skips the message.
                QuickToaster?.ShowSuccess(toastMessage);
            }
            catch (Exception ex)
            {
                // The error is both toasted, when a toaster is set, and passed to the error
                // logger.
                QuickToaster?.ShowError($"Error submitting report: {ex.Message}");
                _errorLogger.Catch(ex, showMessage: true);
            }
        }
        #endregion

        #region Data Retrieval

        /// <summary>
        /// Full load in a fixed order: part types, handling types, vendor, then rows. Errors are
        /// caught and shown here and never reach the caller, and busy is always cleared.
        /// </summary>
        public async Task LoadItems(bool reloadCatalog = false)
        {
            IsBusy = true;
            BusyMessage = "Loading...";

            try
            {
                await LoadPartTypes();
                PopulateHandlingTypes();

                Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);

                await RefreshParts();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Chooses the rows' source by Mode. The job view needs a current job, takes its finishes
        /// and parts, and sets Job. Catalog modes clear Job, fetch finishes from the API and read
        /// parts from the cache. For example, 10 cached parts with 2 obsolete and the flag off give
        /// 8 rows, while HasObsoletePartsInSource still reports true.
        /// </summary>
        private async Task RefreshParts()
        {
            IEnumerable<Part> partsToDisplay;
            if (Mode == PartsPickerMode.JobPartsViewer)
            {
                // Throws rather than showing an empty grid; callers catch and show it.
                if (_appService.Job == null)
                    throw new InvalidOperationException("Cannot load job parts and finishes without a current job");

                // Copied into a new list so later changes to the grid's finish list do not touch
                // the job's list.
                Finishes = new List<Finish>(_appService.Job.Finishes);

                partsToDisplay = _appService.Job.Parts;

                // Setting Job here enables the two sync commands that observe it.
                Job = _appService.Job;
            }
            else
            {
                // Clearing Job disables those sync commands in both catalog modes.
                Job = null;

                // Fetch finishes from API to ensure we have the latest data
                var finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(VendorId);
                Finishes = new List<Finish>(finishes);

                // Load all parts including obsolete ones to check if we have any at all
                List<Part> allParts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                // The unfiltered list is stashed before filtering so HasObsoletePartsInSource can
                // still see obsolete parts that are hidden.
                AllPartsIncludingObsolete = allParts.ToList();

                partsToDisplay = allParts;

                // Filter by obsolete status if we're not including them
                if (!IncludeObsoletePartsInResults)
                {
                    // Where is deferred, so both filters run only when PutPartsIntoRows enumerates
                    // the list.
                    partsToDisplay = partsToDisplay.Where(p => !p.IsObsolete);
                }

                if (_request?.FilterByHandling != null)
                {
                    // The handling filter is read from the navigation request at enumeration time;
                    // a request without one shows every handling.
                    partsToDisplay = partsToDisplay.Where(p => p.Handling == _request.FilterByHandling);
                }
            }

            await PutPartsIntoRows(partsToDisplay);
        }

        /// <summary>
        /// Items is cleared and refilled only after the pins load. The grid keeps its old rows
        /// for that await.
        /// </summary>
        private async Task PutPartsIntoRows(IEnumerable<Part> parts)
        {
            // Rows are built and pins applied in a separate list, and Items is touched only after
            // the pin fetch completes.
            List<PartsPickerDataRow> partRows = new List<PartsPickerDataRow>();
            foreach (Part part in parts)
            {
                partRows.Add(CreateRowFromModel(part));
            }

            List<UserPin> pins = await _apiClient.UserPins.GetByCategoryAsync(GridCategory.Parts);
            foreach (var pin in pins)
            {
                // Each pin is matched to a row by object id; pins for parts that are not shown are
                // ignored.
                var m = partRows.FirstOrDefault(p => p.Id == pin.ObjectId);
                if (m != null)
                    m.IsPinned = true;
            }

            // Clear and then a range add with Reset, so the grid redraws once for the new rows.
            Items.Clear();
            Items.AddRange(partRows, NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Builds one price row per finish in Finishes order, using the part's existing price for
        /// that finish or a blank one, then applies derived prices. For example, finishes [F1, F2]
        /// with the part priced only for F2 give a blank row for F1 and the stored F2 row. With
        /// Finishes null, the row has an empty list and no derived prices.
        /// </summary>
        private PartsPickerDataRow CreateRowFromModel(Part part)
        {
            PartsPickerDataRow partRow = new PartsPickerDataRow(part);

            partRow.PartFinishes = new List<PartFinishDataRow>();
            if (Finishes != null)
            {
                for (int i = 0; i < Finishes.Count; i++)
                {
                    var oldPartFinish = part.Prices.FirstOrDefault(p => p.FinishId == Finishes[i].Id);
                    if (oldPartFinish == null)
                    {
                        partRow.PartFinishes.Add(new PartFinishDataRow(part.Id, Finishes[i].Id));
                    }
                    else
                    {
                        partRow.PartFinishes.Add(new PartFinishDataRow(oldPartFinish, part.Id));
                    }
                }
                partRow.ApplyDerivedPrices(Finishes);
            }
            
            return partRow;
        }

        /// <summary>
        /// Runs the action with busy set and clears busy in the finally. Exceptions are logged and
        /// shown here and not rethrown, so callers never see a failure.
        /// </summary>
        protected async Task AsyncAction(Func<Task> action)
        {
            IsBusy = true;
            try
            {
                await action.Invoke();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// True if the vendor's full part list (as last fetched, including obsolete) contains
        /// any obsolete parts, independent of the obsolete filter applied to the grid.
        /// </summary>
        public bool HasObsoletePartsInSource()
            => AllPartsIncludingObsolete?.Count(p => p.IsObsolete) > 0;

        /// <summary>
        /// Turns IncludeObsoletePartsInResults on and refreshes if the flag
        /// wasn't already set.
        /// </summary>
        public async Task EnableObsoletePartsInResults()
        {
            // Returns early when the flag is already on, which avoids a redundant refresh.
            if (IncludeObsoletePartsInResults)
                return;
            IncludeObsoletePartsInResults = true;
            await RefreshParts();
        }

        /// <summary>
        /// Turns IncludeObsoletePartsInResults back off and refreshes if the flag
        /// was set.
        /// </summary>
        public async Task ResetObsoletePartsFiltering()
        {
            // Returns early when the flag is already off; otherwise clears it and reloads so
            // obsolete rows disappear.
            if (!IncludeObsoletePartsInResults)
                return;
            IncludeObsoletePartsInResults = false;
            await RefreshParts();
        }

        #endregion

        #region Event Listeners

        /// <summary>
        /// Both job lifecycle callbacks are empty; job changes reach this view through the events
        /// subscribed in Opening.
        /// </summary>
        public void OnActiveJobChangedAndLoaded(Job job) { }

        public void OnActiveJobClosed() { }

        /// <summary>
        /// Removes the three subscriptions made in Opening.
        /// </summary>
        public void Closed()
        {
            _eventAggregator.GetEvent<JobPartsChangedEvent>().Unsubscribe(OnJobPartsChanged);
            _eventAggregator.GetEvent<CatalogPartsUpdatedEvent>().Unsubscribe(OnCatalogPartsUpdated);
            _eventAggregator.GetEvent<FinishesUpdatedEvent>().Unsubscribe(OnFinishesUpdated);
        }

        /// <summary>
        /// For each event, removes the handler before adding it, so repeated calls leave exactly
        /// one subscription. Handlers run on the UI thread.
        /// </summary>
        public void Opening()
        {
            var jobPartsChangedSub = _eventAggregator.GetEvent<JobPartsChangedEvent>();
            jobPartsChangedSub.Unsubscribe(OnJobPartsChanged);
            jobPartsChangedSub.Subscribe(OnJobPartsChanged, ThreadOption.UIThread);

            var catalogUpdatedSub = _eventAggregator.GetEvent<CatalogPartsUpdatedEvent>();
            catalogUpdatedSub.Unsubscribe(OnCatalogPartsUpdated);
            catalogUpdatedSub.Subscribe(OnCatalogPartsUpdated, ThreadOption.UIThread);

            var finishesUpdatedSub = _eventAggregator.GetEvent<FinishesUpdatedEvent>();
            finishesUpdatedSub.Unsubscribe(OnFinishesUpdated);
            finishesUpdatedSub.Subscribe(OnFinishesUpdated, ThreadOption.UIThread);
        }

        /// <summary>
        /// Publishes nothing when neither the part nor the view has a vendor id.
        /// </summary>
        private void PublishPartSaved(Part part, string previousPartNumber, ObjectScope scope)
        {
            string vendorId = VendorIdFor(part);
            if (string.IsNullOrEmpty(vendorId))
                return;

            _eventAggregator.GetEvent<PartSavedEvent>().Publish(new PartSavedEventArgs(part, previousPartNumber, vendorId, scope));
        }

        /// <summary>
        /// Announces start or end of job part processing for the part's vendor; skipped when no
        /// vendor id can be found.
        /// </summary>
        private void PublishJobPartProcessing(Part part, bool isProcessing)
        {
            string vendorId = VendorIdFor(part);
            if (string.IsNullOrEmpty(vendorId))
                return;

            _eventAggregator.GetEvent<JobPartProcessingEvent>().Publish(new JobPartProcessingEventArgs(vendorId, isProcessing));
        }

        // Falls back to the active VendorId when the part does not carry one.
        private string VendorIdFor(Part part)
        {
            if (!string.IsNullOrEmpty(part.VendorId))
                return part.VendorId;
            return VendorId;
        }

        /// <summary>
        /// Only the job parts view reacts. The refresh is queued at Background priority on the
        /// current dispatcher, which is the UI dispatcher because the subscription uses the UI
        /// thread. Errors inside the queued work are caught there, since nothing awaits it.
        /// </summary>
        private void OnJobPartsChanged(JobPartsChangedEventArgs args)
        {
            if (Mode != PartsPickerMode.JobPartsViewer)
                return;

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
            {
                try
                {
                    await RefreshParts();
                }
                catch (Exception ex)
                {
                    await _errorLogger.Catch(ex, showMessage: true);
                }
            }));
        }

        private void PublishFinishesUpdated(bool isJob, bool reloadFinishList)
        {
            _eventAggregator.GetEvent<FinishesUpdatedEvent>().Publish(new FinishesUpdatedEventArgs(isJob, VendorId, reloadFinishList));
        }

        /// <summary>
        /// Returns the job's finishes whose ids are absent from the vendor's catalog finishes; with
        /// no job it returns an empty list without calling the API.
        /// </summary>
        private async Task<List<Finish>> FinishesOnJobMissingFromCatalog()
        {
            if (Job == null)
                return new List<Finish>();

            var catalogFinishes = await _apiClient.Finishes.GetAllByVendorIdAsync(VendorId);
            var catalogIds = catalogFinishes.Select(finish => finish.Id).ToHashSet();
            return Job.Finishes.Where(finish => !catalogIds.Contains(finish.Id)).ToList();
        }

        /// <summary>
        /// Creates new catalog Finishes from the given job finishes, retargeting every place the job points at the old job id to the new catalog id.
        /// </summary>
        private async Task CopyJobFinishesToCatalog(List<Finish> finishes)
        {
            // With no job there is nothing to copy or retarget.
            if (Job == null)
                return;

            var createdFinishes = new List<Finish>();
            bool retargeted = false;

            // Each finish is deep-copied, moved to the current dataset and vendor, given version 1
            // if it has none, and created. When the server returns a new id, every job reference
            // to the old id is switched to it.
            foreach (Finish jobFinish in finishes.ToList())
            {
                string oldId = jobFinish.Id;
                Finish catalogFinish = jobFinish.DeepCopy();
                catalogFinish.DatasetId = _appService.DatasetId;
                catalogFinish.VendorId = VendorId;
                if (!catalogFinish.Version.HasValue)
                    catalogFinish.Version = 1;

                Finish created = await _apiClient.Finishes.CreateAsync(catalogFinish);
                createdFinishes.Add(created);

                // For example, job finish j1 created as c1: the job's finish, its finish id,
                // elevations, adjustments and part prices that used j1 now use c1.
                if (created.Id != oldId)
                {
                    RetargetJobFinishId(Job, oldId, created.Id);
                    retargeted = true;
                }
            }

            // If no id changed, the job already matches the catalog and is not saved.
            if (!retargeted)
                return;

            // PriceSourceFinishId points at a finish by id, so it has to land once every referenced id exists in the catalog
            foreach (Finish created in createdFinishes)
            {
                // After retargeting, each created finish has a job finish with the same id. Say j2
                // is priced from j1 and j2 is created first: c2 still carries j1. Creating j1 as
                // c1 then retargets the job's link to c1, so this loop updates c2 to point at c1.
                Finish jobFinish = Job.Finishes.FirstOrDefault(finish => finish.Id == created.Id);
                if (jobFinish == null || created.PriceSourceFinishId == jobFinish.PriceSourceFinishId)
                    continue;

                created.PriceSourceFinishId = jobFinish.PriceSourceFinishId;
                await _apiClient.Finishes.UpdateAsync(created);
            }

            // Saves the job with its retargeted finish ids.
            await _apiClient.JobPatchClient.UpdateJob(Job);
        }

        /// <summary>
        /// Replaces oldId with newId in the job's finish ids and price sources, the job's own
        /// finish, every elevation, every final part adjustment, and every part price; parts with
        /// no price list are skipped.
        /// </summary>
        private static void RetargetJobFinishId(Job job, string oldId, string newId)
        {
            foreach (Finish finish in job.Finishes)
            {
                if (finish.Id == oldId)
                    finish.Id = newId;
                if (finish.PriceSourceFinishId == oldId)
                    finish.PriceSourceFinishId = newId;
            }

            if (job.FinishId == oldId)
                job.FinishId = newId;

            foreach (Elevation elevation in job.Elevations)
            {
                if (elevation.FinishId == oldId)
                    elevation.FinishId = newId;
            }

            foreach (MiscPartListItem miscPart in job.FinalPartAdjustments)
            {
                if (miscPart.FinishId == oldId)
                    miscPart.FinishId = newId;
            }

            foreach (Part part in job.Parts)
            {
                if (part.Prices == null)
                    continue;

                foreach (PartFinish partFinish in part.Prices)
                {
                    if (partFinish.FinishId == oldId)
                        partFinish.FinishId = newId;
                }
            }
        }

        /// <summary>
        /// The job view reacts to any job finish event regardless of vendor; catalog views react
        /// only to catalog events for their own vendor, compared by ordinal string match. The
        /// refresh is queued at Background priority with its own error handling.
        /// </summary>
        private void OnFinishesUpdated(FinishesUpdatedEventArgs args)
        {
            bool relevant = Mode == PartsPickerMode.JobPartsViewer
                ? args.IsJob
                : !args.IsJob && string.Equals(VendorId, args.VendorId, StringComparison.Ordinal);

            if (!relevant)
                return;

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
            {
                try
                {
                    await RefreshParts();
                }
                catch (Exception ex)
                {
                    await _errorLogger.Catch(ex, showMessage: true);
                }
            }));
        }

        /// <summary>
        /// The refresh is queued on the dispatcher the same way as for job part changes.
        /// </summary>
        private void OnCatalogPartsUpdated(CatalogPartsUpdatedEventArgs args)
        {
            // Only react if this is a catalog view and the vendor matches
            if (!IsCatalogView || !string.Equals(VendorId, args.VendorId, StringComparison.Ordinal))
                return;

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
            {
                try
                {
                    await RefreshParts();
                }
                catch (Exception ex)
                {
                    await _errorLogger.Catch(ex, showMessage: true);
                }
            }));
        }

        /// <summary>
        /// Cleared first so repeated loads do not duplicate entries; the fetched types are sorted
        /// with their default comparison before being wrapped as dropdown items.
        /// </summary>
        private async Task LoadPartTypes()
        {
            PartTypes.Clear();
            var types = await _apiClient.PartTypes.GetStandardAndDatasetPartTypesAsync();
            types.Sort();
            PartTypes.AddRange(types.Select(pt => new DropdownItem(pt)));
        }

        /// <summary>
        /// Keeps only the PartHandling values whose value is at most Optimize, in the order the
        /// enum list returns them.
        /// </summary>
        private void PopulateHandlingTypes()
        {
            HandlingTypes.Clear();
            foreach (var item in EnumExtensions.ToList(typeof(PartHandling)).Where(v => (PartHandling)v.Value <= PartHandling.Optimize))
            {
                HandlingTypes.Add(item);
            }
        }

        private bool MatchesHandlingFilter(Part p)
        {
            return p.Handling == _request.FilterByHandling;
        }
        #endregion
    }
}
