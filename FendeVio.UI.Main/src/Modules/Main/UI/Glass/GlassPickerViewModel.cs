using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Events;
using Prism.Regions;
using FendeVio.UI.Main.Glass;
using Telerik.Windows.Controls;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System;
using FendeVio.UI.Common.Prism;
using FendeVio.Models;
using FendeVio.CommonModels;
using FendeVio.Data.Services;
using FendeVio.Core.Infrastructure;
using FendeVio.Models.Json;
using System.Collections.Generic;
using FendeVio.UI.Common.Extensions;
using CalvaVex.MVVM.Dialogs;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// viewmodel class for manging 
    /// glass table view
    /// </summary>
    public class GlassPickerViewModel : FractionViewModel, INavigationAware, IWindowManagerAware
    {
        #region Init/ctor

        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        private readonly IEventAggregator _eventAggregator;
        private readonly IGridSortService _gridSortService;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IEditorPermissionContext _editorPermissionContext;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageDialog"></param>
        /// <param name="appService"></param>
        /// <param name="localUserSettingsService"> Local user settings service.</param>
        /// <param name="gridSortService"></param>
        /// <param name="apiClient"></param>
        /// <param name="errorLogger"></param>
        /// <param name="editorPermissionContext"></param>
        /// <param name="eventAggregator"> Event aggregator.</param>
        public GlassPickerViewModel(IMessageDialog messageDialog, IEventAggregator eventAggregator, IAppService appService, ILocalUserSettingsService localUserSettingsService, IGridSortService gridSortService, IApiClient apiClient, IErrorLogger errorLogger, IEditorPermissionContext editorPermissionContext)
            : base(localUserSettingsService, eventAggregator)
        {
            _messageDialog = messageDialog;
            _eventAggregator = eventAggregator;
            _appService = appService;
            _gridSortService = gridSortService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _editorPermissionContext = editorPermissionContext;

            AddCommand = new DelegateCommand(AddAction);
            CancelCommand = new DelegateCommand(CancelAction);
            SelectCommand = new DelegateCommand(SelectAction, HasSelectedItem)
                .ObservesProperty(() => SelectedItem);
            SaveCommand = new DelegateCommand<GlassProductWrapper>(SaveAction);
            PrintListCommand = new DelegateCommand<RadGridView>(PrintListCommandExecute);
            GlassTypesCommand = new DelegateCommand(GlassTypesAction);

            GlassFillPatternTypes = typeof(FillPatterns).ToList();
        }

        /// <summary>
        /// window manager allows VMs
        /// to bring up other windows
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        #endregion Init/ctor



        #region Properties

        /// <summary>
        /// legacy property - not really necessary
        /// </summary>
        public string Title { get; } = "Glass Products Table";

        private int _displayedResults;
        /// <summary>
        /// display count of results
        /// </summary>
        public int DisplayedResults
        {
            get { return _displayedResults; }
            set { SetProperty(ref _displayedResults, value); }
        }

        private int _totalResults;
        /// <summary>
        /// total number of results
        /// </summary>
        public int TotalResults
        {
            get { return _totalResults; }
            set { SetProperty(ref _totalResults, value); }
        }

        private bool _isBusy;
        /// <summary>
        /// is the VM busy
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private bool _isTabInitializing = true;
        /// <summary>
        /// True while this view is the active workspace tab during startup (not a generic startup flag)
        /// </summary>
        public bool IsTabInitializing
        {
            get { return _isTabInitializing; }
            set { SetProperty(ref _isTabInitializing, value); }
        }

        private bool _isPickerMode;
        /// <summary>
        /// for displaying either in picker or library mode:
        /// </summary>
        public bool IsPickerMode
        {
            get { return _isPickerMode; }
            set { SetProperty(ref _isPickerMode, value); }
        }

        private bool _isMetric;
        /// <summary>
        /// display metric or english units:
        /// </summary>
        public bool IsMetric
        {
            get { return _isMetric; }
            set { SetProperty(ref _isMetric, value); }
        }

        /// <summary>
        /// column definitions for the grid:
        /// </summary>
        private ObservableCollection<GridViewColumn> _columnCollection = new ObservableCollection<GridViewColumn>();
        public ObservableCollection<GridViewColumn> ColumnCollection
        {
            get { return _columnCollection; }
            set
            {
                _columnCollection = value;
                RaisePropertyChanged(nameof(ColumnCollection));
            }
        }

        /// for conditional formatting, edit controls 
        public List<DropdownItem> GlassTypes { get; } = DropdownItem.GetPredefinedGlassTypes().ToList();

        /// <summary>
        /// list to display all items
        /// (note that we don't really use paging 
        /// but we've maintained the conventional naming)
        /// </summary>
        public ObservableCollection<GlassProductWrapper> Items { get; } = new ObservableCollection<GlassProductWrapper>();

        /// <summary>
        /// pane types dropdown in grid cell template:
        /// </summary>
        public ObservableCollection<EnumItem> PanesTypes { get; } = new ObservableCollection<EnumItem>();

        /// <summary>
        /// glass fill pattern types used in edit form:
        /// </summary>
        public IEnumerable<EnumItem> GlassFillPatternTypes { get; }


        private GlassProductWrapper _selectedItem;

        /// <summary>
        /// property for grabbing the selected item
        /// </summary>
        public GlassProductWrapper SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        private ObservableCollection<GlassProductWrapper> _selectedItems = new ObservableCollection<GlassProductWrapper>();
        /// <summary>
        /// observable collection for grabbing
        /// potentially selection multiple items
        /// </summary>
        public ObservableCollection<GlassProductWrapper> SelectedItems
        {
            get
            {
                if (this._selectedItems == null)
                {
                    _selectedItems = new ObservableCollection<GlassProductWrapper>();
                }
                return _selectedItems;
            }
        }
        #endregion Properties

        private bool _showDownloadDefaults;
        public bool ShowDownloadDefaults
        {
            get { return _showDownloadDefaults; }
            set
            {
                if (SetProperty(ref _showDownloadDefaults, value))
                {
                    _downloadDefaultsCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// number of glass products in the old predefined list
        /// </summary>
        private const int LEGACY_PREDEFINED_PRODUCT_COUNT = 8;

        /// <summary>
        /// extra products a catalog may hold beyond the old predefined list
        /// while the download offer is still shown
        /// </summary>
        private const int DOWNLOAD_OFFER_EXTRA_PRODUCTS = 5;

        /// <summary>
        /// largest catalog size for which the download offer is shown
        /// </summary>
        private const int DOWNLOAD_OFFER_MAX_PRODUCTS = LEGACY_PREDEFINED_PRODUCT_COUNT + DOWNLOAD_OFFER_EXTRA_PRODUCTS;

        /// <summary>
        /// True when the signed-in user may edit catalog data.
        /// </summary>
        public bool CanEditCatalog => _editorPermissionContext.CanEditCatalog;

        /// <summary>
        /// True when the signed-in user may delete catalog data.
        /// </summary>
        public bool CanDeleteCatalog => _editorPermissionContext.CanDeleteCatalog;

        /// <summary>
        /// Tooltip for the delete ribbon button when the user cannot delete.
        /// </summary>
        public string DeleteToolTip
        {
            get
            {
                if (CanDeleteCatalog)
                {
                    return "Delete selected (Ctrl+Click to select multiple)";
                }

                return "You don't have permission to delete from the catalog.";
            }
        }

        /// <summary>
        /// Tooltip for the download-defaults ribbon button when edit is denied.
        /// </summary>
        public string DownloadDefaultsToolTip
        {
            get
            {
                if (CanEditCatalog)
                {
                    return "Add an example list of over 100 glass products to your catalog";
                }

                return "You don't have permission to edit the catalog.";
            }
        }

        #region Commands

        /// <summary>
        /// Ribbon button to add a new glass type
        /// </summary>
        public ICommand AddCommand { get; }

        /// <summary>
        /// Ribbon button to save
        /// </summary>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Ribbon button to cancel
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Ribbon button to select item
        /// </summary>
        public ICommand SelectCommand { get; }

        /// <summary>
        /// Ribbon command for bringing us to the view that lets us add a a glass type to our hierarchy.
        /// </summary>
        public ICommand GlassTypesCommand { get; }

        /// <summary>
        /// Handle For Add Glass Type Button Event
        /// </summary>
        private async void GlassTypesAction()
        {
            WindowManager.ShowDialog(nameof(AddGlassTypeView));
            // The glass type list is rebuilt after the dialog closes so newly added types appear
            // in the grid's dropdowns.
            await this.AsyncAction(() => LoadItems(shouldRebuildGlassTypesList: true));
        }

        /// <summary>
        /// command to print the displayed grid
        /// </summary>
        public DelegateCommand<RadGridView> PrintListCommand { get; set; }

        /// <summary>
        /// shows the print preview
        /// for the list view
        /// </summary>
        /// <param name="gridView"></param>
        public void PrintListCommandExecute(RadGridView gridView)
        {
            gridView.PrintPreview("Glass parts");
        }

        /// <summary>
        /// return true if an item is selected.
        /// </summary>
        /// <returns></returns>
        protected bool HasSelectedItem()
        {
            return SelectedItem != null;
        }

        /// <summary>
        /// go back view
        /// </summary>
        private void CancelAction()
        {
            WindowManager.GoBack();
        }

        /// <summary>
        /// go back with selected item
        /// </summary>
        private void SelectAction()
        {
            // select the item here and then...
            WindowManager.GoBack(ResolveItemsToDelete());
        }

        /// <summary>
        /// add a new glass item
        /// </summary>
        private async void AddAction()
        {
            try
            {
                //this sets the structure to add a new glassProduct.
                var request = new AddGlassNavigationRequest(
                    ModificationMode.Create, GlassTypes, IsMetric, ObjectScope.Job);

                var parameters = new NavigationParameters
                {
                    { "request", request }
                };

                var addedPart = (GlassProduct)WindowManager
                    .ShowDialog(nameof(GlassProductBuilderView), parameters);

                // if we cancelled out we don't need to
                // update the UI, exit the method:
                if (addedPart is null) return;

                // update the table, set the new part as selected
                await LoadItems();
                // A null result means the dialog was cancelled; after reload the new part is found
                // by Id since the wrappers are rebuilt.
                SelectedItem = Items.FirstOrDefault(i => i.GlassId == addedPart.Id);
            }
            catch (Exception e)
            {
                _messageDialog.ShowMessage(e.Message);
                return;
            }
        }

        /// <summary>
        /// delegte command to copy
        /// </summary>
        private DelegateCommand _copyCommand;

        /// <summary>
        /// public property for copy command
        /// </summary>
        public DelegateCommand CopyCommand => _copyCommand ?? (_copyCommand = new DelegateCommand(CopyAction, HasSelectedItem)
            .ObservesProperty(() => SelectedItem));

        /// <summary>
        /// copy the selected element
        /// </summary>
        private async void CopyAction()
        {
            // The selection is captured before the await because LoadItems inside the action
            // changes SelectedItem.
            var currentLine = this.SelectedItem;
            
            await this.AsyncAction(async () =>
            {
                // Create json settings to avoid a weird but where Json creates a 
                // Task object instead of a type defined in an enumerator
                JsonSettings.CreateJsonSettings();

                GlassProduct copy = currentLine.Model.DeepCopy();
                // The copy is re-homed to the current dataset before creation so it belongs to the
                // open catalog.
                copy.DatasetId = _appService.DatasetId;
                copy.Description = copy.Description = copy.Description + " - copy";

                var createdGlassProduct = await _apiClient.GlassProducts.CreateAsync(copy);

                var gp = createdGlassProduct;

                await LoadItems();
                // Selection is reapplied after reload because LoadItems replaces every wrapper, so
                // the old reference is no longer in Items.
                this.SelectedItem = Items.FirstOrDefault(i => i.GlassId == gp.Id);
            });
        }

        /// <summary>
        /// delegte command to edit
        /// </summary>
        private DelegateCommand _editCommand;

        /// <summary>
        /// public property for edit command
        /// </summary>
        public DelegateCommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(EditAction, HasSelectedItem)
            .ObservesProperty(() => SelectedItem));

        /// <summary>
        /// edit the selected element
        /// </summary>
        private async void EditAction()
        {
            try
            {
                if (this.SelectedItem == null)
                    throw new InvalidOperationException("Cannot call EditAction() before setting SelectedItem");

                //this sets the structure to edit isntead of add a new glassProduct.
                var request = new AddGlassNavigationRequest(
                    ModificationMode.Edit, GlassTypes, IsMetric, ObjectScope.Job, glassProduct: this.SelectedItem.Model);

                var parameters = new NavigationParameters
                {
                    { "request", request }
                };

                var editedPart = (GlassProduct)WindowManager
                    .ShowDialog(nameof(GlassProductBuilderView), parameters);

                if (editedPart is null)
                    return;

                await LoadItems();

                // Define the SelectedItem after we've performed DataBinding, since GridView will
                // only really select whatever object we have as SelectedItem after we define
                // the Items here:
                this.SelectedItem = Items.FirstOrDefault(i => i.GlassId == editedPart.Id);
            }
            catch (Exception e)
            {
                // Failures are sent to the error logger instead of being thrown, because an
                // exception escaping async void would crash the app.
                await _errorLogger.Catch(e);
            }
        }



        /// <summary>
        /// delegte command to delete
        /// </summary>
        private DelegateCommand _deleteCommand;

        /// <summary>
        /// largest number of product descriptions listed in the delete prompt
        /// </summary>
        private const int DELETE_PROMPT_MAX_LISTED_PRODUCTS = 5;

        /// <summary>
        /// public property for delete command
        /// </summary>
        public DelegateCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(DeleteAction, HasItemsToDelete)
            .ObservesProperty(() => SelectedItem)
            .ObservesProperty(() => SelectedItems.Count));

        /// <summary>
        /// Returns the glass products to delete from the current selection, including
        /// the single selected row when multi-select has not been populated.
        /// </summary>
        /// <returns></returns>
        private List<GlassProductWrapper> ResolveItemsToDelete()
        {
            // The grid may not fill SelectedItems for a single-row selection, so the lone
            // SelectedItem is used as a fallback to keep delete working.
            var items = this.SelectedItems.ToList();
            if (items.Count == 0 && this.SelectedItem != null)
            {
                items.Add(this.SelectedItem);
            }

            return items;
        }

        /// <summary>
        /// Whether the signed-in user has a non-empty selection to delete.
        /// </summary>
        /// <returns>True when any selected rows exist.</returns>
        private bool HasItemsToDelete()
        {
            // Permission is checked first, so a user without delete rights never has the command
            // enabled whatever is selected.
            return CanDeleteCatalog && ResolveItemsToDelete().Count > 0;
        }

        /// <summary>
        /// delete the selected element
        /// </summary>
        private async void DeleteAction()
        {
            try
            {
                // The permission and empty checks repeat CanExecute because the command can still
                // be invoked after the selection or permissions change.
                if (!CanDeleteCatalog)
                {
                    return;
                }

                var itemsToDelete = ResolveItemsToDelete();
                if (itemsToDelete.Count == 0)
                {
                    return;
                }

                if (!_messageDialog.Prompt(BuildDeletePrompt(itemsToDelete), "Confirm"))
                {
                    return;
                }

                await this.AsyncAction(async () =>
                {
                    // One item goes through RemoveAsync and several through BulkDeleteAsync. Rows
                    // leave the grid only after the server call finishes, since a failure throws
                    // inside AsyncAction and skips the removal loop.
                    if (itemsToDelete.Count == 1)
                    {
                        await _apiClient.GlassProducts.RemoveAsync(itemsToDelete[0].Model.Id);
                    }
                    else
                    {
                        var ids = itemsToDelete.Select(item => item.Model.Id).ToList();
                        await _apiClient.GlassProducts.BulkDeleteAsync(ids);
                    }

                    foreach (var item in itemsToDelete)
                    {
                        this.Items.Remove(item);
                    }
                });
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e);
            }
        }

        /// <summary>
        /// Builds the confirmation message for a single- or multi-row delete.
        /// </summary>
        /// <param name="itemsToDelete">Rows pending deletion.</param>
        /// <returns>Prompt text for the delete confirmation dialog.</returns>
        private static string BuildDeletePrompt(IReadOnlyList<GlassProductWrapper> itemsToDelete)
        {
            // With more than five rows only the first five descriptions are listed, e.g. 8 rows
            // gives five names followed by "+ 3 more".
            if (itemsToDelete.Count == 1)
            {
                return "Delete:\r\n" + itemsToDelete[0].Model.Description;
            }

            var listed = string.Join(
                "\r\n",
                itemsToDelete.Take(DELETE_PROMPT_MAX_LISTED_PRODUCTS).Select(i => i.Model.Description));

            var message = $"Delete {itemsToDelete.Count} glass products?\r\n\r\n{listed}";
            if (itemsToDelete.Count > DELETE_PROMPT_MAX_LISTED_PRODUCTS)
            {
                message += $"\r\n+ {itemsToDelete.Count - DELETE_PROMPT_MAX_LISTED_PRODUCTS} more";
            }

            return message;
        }

        private DelegateCommand _downloadDefaultsCommand;

        /// <summary>
        /// Ribbon command: copy predefined glass products the user doesn’t already have.
        /// </summary>
        public DelegateCommand DownloadDefaultsCommand =>
            _downloadDefaultsCommand ?? (_downloadDefaultsCommand = new DelegateCommand(DownloadDefaultsAction, CanDownloadDefaults));

        /// <summary>
        /// True when standard lists are offered and the user may edit the catalog.
        /// </summary>
        private bool CanDownloadDefaults()
        {
            return ShowDownloadDefaults && _editorPermissionContext.CanEditCatalog;
        }

        /// <summary>
        /// Copy predefined glass products into the catalog and refresh the grid.
        /// </summary>
        private async void DownloadDefaultsAction()
        {
            // The check is repeated because async void invocation can race a reload that has just
            // cleared ShowDownloadDefaults.
            if (!CanDownloadDefaults())
            {
                return;
            }

            var confirm = _messageDialog.Prompt(
                "Add the standard list of glass products to your catalog?\r\n\r\n" +
                "Common glass products (monolithic, insulated, laminated, and spandrel) will be added.\r\n" +
                "Products you already have will be kept and will not be duplicated.",
                "Get Sample Glass List");
            if (!confirm)
            {
                return;
            }

            await this.AsyncAction(async () =>
            {
                // Products the user already holds are kept and not duplicated, which makes a
                // repeated download harmless.
                await _apiClient.GlassProducts.CopyPredefinedAsync();
                await LoadItems();
            });
        }

        private DelegateCommand<GlassProductWrapper> _pinCommand;

        /// <summary>
        /// save the row 
        /// provided in the model
        /// </summary>
        private async void SaveAction(GlassProductWrapper row)
        {
            // without a row there is nothing to save
            if(row == null)
            {
                return;
            }

            await this.AsyncAction(async () =>
            {
                await _apiClient.GlassProducts.UpdateAsync(row.Model);
            });
        }

        #endregion Commands

        #region Helpers

        /// <summary>
        /// gets all of the wrapped data
        /// and then connects the data to
        /// comboboxes that are displayed
        /// in the rad table.
        /// </summary>
        public async Task LoadItems(bool shouldRebuildGlassTypesList = false)
        {
            // IsBusy is only reset on success; if a fetch throws it stays true until the next
            // completed load or AsyncAction.
            this.IsBusy = true;

            if (shouldRebuildGlassTypesList)
            {
                // Predefined types come first, then the user's own types from the server, so a
                // rebuild never leaves duplicates.
                GlassTypes.Clear();
                GlassTypes.AddRange(DropdownItem.GetPredefinedGlassTypes().ToList());
                foreach (var element in await _apiClient.GlassTypes.GetAllAsync())
                {
                    GlassTypes.Add(new DropdownItem(element.Id, element.GlassTypeName));
                }
            }

            // load and wrap glassProducts:
            var _glassProducts = await _apiClient.GlassProducts.GetAllAsync();
            var glassItems = new List<GlassProductWrapper>();
            // Only products whose IsMetric matches the current job's unit system are shown, so
            // metric and imperial catalogs never mix in one grid.
            foreach (var part in _glassProducts.Where(p => p.IsMetric == this.IsMetric))
            {
                glassItems.Add(new GlassProductWrapper(part));
            }

            // Pins are looked up against the filtered list, so a pin on a product of the other
            // unit system is ignored here and does not fail.
            var pins = await _apiClient.UserPins.GetByCategoryAsync(GridCategory.Glass);
            foreach (var pin in pins)
            {
                var item = glassItems.FirstOrDefault(df => df.GlassId == pin.ObjectId);
                if (item != null)
                {
                    item.IsPinned = true;
                }
            }

            // Items is cleared and refilled rather than replaced because the property is get-only
            // and the grid binds to this one collection instance.
            Items.Clear();
            foreach (var item in glassItems)
            {
                Items.Add(item);
            }
            
            RaisePropertyChanged(nameof(Items));

            // The sample-list offer appears only for imperial catalogs holding at most
            // DOWNLOAD_OFFER_MAX_PRODUCTS items, 8 legacy plus 5 extra, so 13 shows the offer and
            // 14 hides it. Setting this raises CanExecuteChanged on the download command.
            ShowDownloadDefaults = !IsMetric && Items.Count <= DOWNLOAD_OFFER_MAX_PRODUCTS;

            IsBusy = false;
            // The first completed load ends the startup state; it is never set back to true in
            // this class.
            IsTabInitializing = false;
        }

        /// <summary>
        /// command to toggle the pin state.
        /// </summary>
        public DelegateCommand<GlassProductWrapper> PinCommand => 
            _pinCommand ?? (_pinCommand = new DelegateCommand<GlassProductWrapper>(Pin));

        /// <summary>
        /// add / remove binding
        /// </summary>
        /// <param name="glass"></param>
        private async void Pin(GlassProductWrapper glass)
        {
            try
            {
                if (!glass.IsPinned)
                {
                    // A pin needs the signed-in user's "sub" claim; without one the pin is
                    // silently skipped and IsPinned stays false.
                    var IDString = (Thread.CurrentPrincipal as ClaimsPrincipal)?.FindFirst("sub")?.Value;
                    if (IDString == null) return;

                    // The flag is set before the server call so the icon updates at once;
                    // LoadItems then rebuilds the flags from the server pins.
                    glass.IsPinned = true;
                    UserPin userPin = new UserPin()
                    {
                        ObjectId = glass.GlassId,
                        UserId = IDString,
                        Category = GridCategory.Glass
                    };
                    await _apiClient.UserPins.CreateAsync(userPin);
                    await LoadItems(); // refresh the toolbar to account for new pin.
                }
                else if (glass.IsPinned)
                {
                    glass.IsPinned = false;
                    await _apiClient.UserPins.DeleteByObjectIdAsync(glass.GlassId);
                    await LoadItems(); // refresh the toolbar to account for removed pin.
                }
            }
            catch (Exception e)
            {
                // Pin failures are logged without reporting and are not shown to the user.
                _errorLogger.Catch(e, showMessage: false);
            }
        }

        /// <summary>
        /// task wrapper for repetitive
        /// async command invocations
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        protected async Task AsyncAction(Func<Task> action)
        {
            // The finally block always clears IsBusy, and errors are logged here so callers' async
            // void handlers do not rethrow them.
            this.IsBusy = true;

            try
            {
                await action();
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        #endregion



        #region INavigationAware
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The navigation parameters must carry a GlassPickerRequest under "request"; it
            // decides whether the select command is shown.
            var request = (GlassPickerRequest)navigationContext.Parameters["request"];

            IsPickerMode = request.PickerMode == GlassPickerMode.Picker;
            // With no open job, or a job without vendor units, the view falls back to imperial.
            IsMetric = _appService.Job?.Vendor.IsMetric ?? false;

            // setup for panes types dropdown:
            PanesTypes.Clear();
            foreach (var item in typeof(Panes).ToList())
            {
                PanesTypes.Add(item);
            }
            
            await this.AsyncAction(() => LoadItems(shouldRebuildGlassTypesList: true));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            
            // This instance is reused on every navigation and each visit reloads the data.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            var selectedItems = this.SelectedItems;
        }
        #endregion
    }




}
