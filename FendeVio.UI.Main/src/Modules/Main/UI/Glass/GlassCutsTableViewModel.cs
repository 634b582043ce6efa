/*
 * Builds and edits a job's glass list. It combines cuts generated from each elevation in the job
 * data cache with the job's glass list modifications, which mark cuts as user-added, modified or
 * excluded, and shows them as per-cut rows in Items and as a grouped final-glass list in
 * GroupedItems, with area and price totals. Grid cell edits, dialogs, revert and delete change
 * those modifications, and sometimes a glass product or an elevation's glass command. They then
 * mark affected elevations dirty, patch the job model through the API, reprocess elevations and
 * reload or refresh the lists. Most operations throw when the app service has no Job or
 * JobDataCache. Opening subscribes to active-elevation changes that drive an optional elevation
 * filter, and Closed unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Events;
using Prism.Regions;
using CsvHelper;
using CalvaVex.Mvvm.Collections;
using CalvaVex.MVVM.IO;
using Telerik.Windows.Controls;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Reports.Exports;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// Per-cut rows live in Items and grouped final-glass rows in GroupedItems, and both are
    /// rebuilt from the state of the current job held by IAppService. Navigation triggers the first
    /// load, and the document pane's Opening and Closed calls manage the active-elevation
    /// subscription.
    /// </summary>
    public class GlassCutsTableViewModel : FractionViewModel, IWindowManagerAware, INavigationAware, IToasterAware, FendeVio.Modules.Main.Docking.IJobAwareDocumentPaneModel
    {
        /// <summary>
        /// Local user setting key holding the view mode's enum name. It is read once in the
        /// constructor and written each time ViewMode actually changes.
        /// </summary>
        private const string VIEW_MODE_SETTING = "GlassCutsViewMode";

        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IGridSortService _gridSortService;
        private readonly IFinalGlassService _finalGlassService;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IFileService _fileService;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IReportReadinessService _reportReadinessService;
        private readonly IUserSettingsService _userSettingsService;

        private readonly IReportService _reportService;

        /// <summary>
        /// Backing field set directly in the constructor, so loading the stored mode raises no
        /// change notifications and does not write the setting back.
        /// </summary>
        private GlassViewMode _viewMode;
        private int _displayedResults;
        private int _totalResults;

        private bool _isFilterByActiveElevationEnabled;
        private bool _isSplitEnabled;
        private bool _isChained;
        private string _activeElevationCode;

        private GlassCutsDataRow _selectedItem;
        private bool _isBusy;
        private Vendor _vendor;
        /// <summary>
        /// Glass types fetched from the API during each load. SaveGlassProduct hands this list to
        /// the job operations service, so it stays empty until the first load has finished.
        /// </summary>
        private List<GlassType> _availableGlassTypes = new List<GlassType>();
        private FinalGlassReportListItem _selectedGroupedItem;

        // Declare commands
        private DelegateCommand<RadGridView> _printListCommand;
        private DelegateCommand _printReportCommand;
        private DelegateCommand _printGlassToOrderCommand;
        private DelegateCommand _exportFinalGlassToCsvCommand;
        private DelegateCommand _exportGlassToOrderToCsvCommand;
        private DelegateCommand _exportToCSVCommand;
        private DelegateCommand _addGlassCutCommand;
        private DelegateCommand _editCommand;
        private DelegateCommand<GlassCutsDataRow> _saveCommand;
        private DelegateCommand _revertCommand;
        private DelegateCommand<IEnumerable<GlassCutsDataRow>> _deleteGlassCutsCommand;
        private DelegateCommand<GlassCellEditedCommandParameters> _cellEditedCommand;

        public GlassCutsTableViewModel(IAppService appService, IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService, IGridSortService gridSortService, IFinalGlassService finalGlassService, IApiClient apiClient, IErrorLogger errorLogger, IFileService fileService, IJobOperationsService jobOperationsService, IUserSettingsService userSettingsService, IReportService reportService, IReportReadinessService reportReadinessService)
            : base(localUserSettingsService, eventAggregator)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            _gridSortService = gridSortService;
            _finalGlassService = finalGlassService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _fileService = fileService;
            _jobOperationsService = jobOperationsService;
            _userSettingsService = userSettingsService;
            _reportService = reportService;
            _reportReadinessService = reportReadinessService;

            _selectedItems = new ObservableCollection<GlassCutsDataRow>();
            // Revert and delete commands re-evaluate whenever rows are added to or removed from
            // this collection.
            _selectedItems.CollectionChanged += SelectedItems_CollectionChanged;

            // Falls back to PerCut when the stored value is missing or does not parse.
            _viewMode = LoadPersistedViewMode();
        }

        /// <summary>
        /// CanRevertAction depends on the states of the selected rows, so any change to the
        /// selection's contents must refresh the commands' enabled state.
        /// </summary>
        public void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RevertCommand.RaiseCanExecuteChanged();
            DeleteGlassCutsCommand.RaiseCanExecuteChanged();
        }

        public ObservableRangeCollection<GlassCutsDataRow> Items { get; } = new ObservableRangeCollection<GlassCutsDataRow>();
        public ObservableRangeCollection<FinalGlassReportListItem> GroupedItems { get; } = new ObservableRangeCollection<FinalGlassReportListItem>();

        private string _title = "Job Glass Cuts";
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Null when no job is loaded. Both CSV export dialogs use it as the default file name.
        /// </summary>
        public string JobName => _appService.Job?.Name;

        // Mode toggle
        public GlassViewMode ViewMode
        {
            get { return _viewMode; }
            set
            {
                // SetProperty returns false when the value is unchanged, so choosing the current
                // mode again neither notifies the boolean mode properties nor writes the setting.
                if (!SetProperty(ref _viewMode, value))
                    return;
                RaisePropertyChanged(nameof(IsPerCutMode));
                RaisePropertyChanged(nameof(IsGroupedMode));
                PersistViewMode(value);
            }
        }

        public bool IsPerCutMode
        {
            get { return ViewMode == GlassViewMode.PerCut; }
            set
            {
                // Only a true value switches modes, so a radio-style binding that unchecks this
                // option does nothing, and the mode changes through the other option's setter
                // instead.
                if (value)
                    ViewMode = GlassViewMode.PerCut;
            }
        }

        public bool IsGroupedMode
        {
            get { return ViewMode == GlassViewMode.Grouped; }
            set
            {
                // Setting false does nothing, for the same reason as IsPerCutMode.
                if (value)
                    ViewMode = GlassViewMode.Grouped;
            }
        }

        private List<DropdownItem> _glassTypes = new List<DropdownItem>();
        public List<DropdownItem> GlassTypes
        {
            get { return _glassTypes; }
            set { SetProperty(ref _glassTypes, value); }
        }

        private List<DropdownItem<GlassProduct>> _glassProductOptions = new List<DropdownItem<GlassProduct>>();
        public List<DropdownItem<GlassProduct>> GlassProductOptions
        {
            get { return _glassProductOptions; }
            set { SetProperty(ref _glassProductOptions, value); }
        }

        /// <summary>
        /// Holds the Panes enum values. Each load clears and refills it, so repeated loads do not
        /// add duplicates.
        /// </summary>
        public ObservableCollection<EnumItem> PanesTypes { get; } = new ObservableCollection<EnumItem>();

        public int DisplayedResults
        {
            get { return _displayedResults; }
            set { SetProperty(ref _displayedResults, value); }
        }

        public int TotalResults
        {
            get { return _totalResults; }
            set { SetProperty(ref _totalResults, value); }
        }

        public GlassCutsDataRow SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
                // The highlight event is published on every assignment, even when the value is
                // unchanged, because this call does not depend on SetProperty's result.
                PublishGlassCutHighlightEvent(value);
            }
        }

        public bool IsFilterByActiveElevationEnabled
        {
            get { return _isFilterByActiveElevationEnabled; }
            set
            {
                // Only a real toggle publishes or reloads, because the filter itself is applied
                // inside LoadItemsAsync.
                if (SetProperty(ref _isFilterByActiveElevationEnabled, value))
                {
                    if (!value)
                    {
                        // Turning the filter off publishes empty highlight arguments, which clears
                        // any elevation highlight left from the filtered view.
                        _eventAggregator.GetEvent<GlassCutItemSelectedForHighlightEvent>()
                            .Publish(new GlassCutItemSelectedForHighlightArgs());
                    }

                    // The suppression flag depends on both the filter and the split setting, so it
                    // is recomputed when either one changes.
                    PublishNavigationSuppressionState();
                    LoadItems();
                }
            }
        }

        public bool IsSplitEnabled
        {
            get { return _isSplitEnabled; }
            set
            {
                // Changing the split setting only republishes the navigation suppression state and
                // does not reload the rows.
                if (SetProperty(ref _isSplitEnabled, value))
                {
                    PublishNavigationSuppressionState();
                }
            }
        }

        public bool IsChained
        {
            get { return _isChained; }
            set
            {
                if (SetProperty(ref _isChained, value))
                {
                    // The new value is written to the roaming user settings only when it differs
                    // from the old one.
                    SaveChainedSetting(value);
                }
            }
        }

        public string ActiveElevationCode
        {
            get { return _activeElevationCode; }
            // Set only from Opening and from the active-elevation event handler. It holds the
            // elevation's Code, which is compared with each row's ElevationCode when filtering.
            private set { SetProperty(ref _activeElevationCode, value); }
        }

        private void PublishGlassCutHighlightEvent(GlassCutsDataRow row)
        {
            // Rows without an ElevationId, such as user-added cuts, publish empty arguments just
            // as a null row does. Selecting such a row therefore clears the highlight instead of
            // pointing at an elevation.
            var args = row != null && row.ElevationId != null
                ? new GlassCutItemSelectedForHighlightArgs
                {
                    Key = row.Key,
                    ElevationId = row.ElevationId,
                }
                : new GlassCutItemSelectedForHighlightArgs();

            _eventAggregator.GetEvent<GlassCutItemSelectedForHighlightEvent>()
                .Publish(args);
        }

        private ObservableCollection<GlassCutsDataRow> _selectedItems = new ObservableCollection<GlassCutsDataRow>();
        public ObservableCollection<GlassCutsDataRow> SelectedItems
        {
            get { return _selectedItems; }
            set { SetProperty(ref _selectedItems, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public Vendor Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        ObservableCollection<Elevation> _elevation = new();
        public ObservableCollection<Elevation> Elevations
        {
            get { return _elevation; }
            set { SetProperty(ref _elevation, value); }
        }

        public FinalGlassReportListItem SelectedGroupedItem
        {
            get { return _selectedGroupedItem; }
            set { SetProperty(ref _selectedGroupedItem, value); }
        }

        public decimal TotalGlassArea
        {
            get
            {
                // A null Vendor is treated as non-metric when choosing the conversion factor.
                var squareBaseUnitsInASquareLargeUnit = GlassBlockMath.SquareBaseUnitsPerSquareLargeUnit(Vendor?.IsMetric ?? false);

                // Sums BlockArea × Quantity over the grouped rows, divides by the unit factor and
                // rounds to two decimals. For example, rows of 100×3 and 50×2 give 400, and a
                // hypothetical factor of 100 gives 4.00. Because this is computed,
                // RefreshGroupedItems must raise its change notification.
                return Math.Round((decimal)(GroupedItems.Sum(lite => (lite.BlockArea * lite.Quantity)) / squareBaseUnitsInASquareLargeUnit), decimals: 2);
            }
        }

        public decimal TotalGlassPrice
        {
            get
            {
                // Decimal Math.Round rounds midpoints to even by default, so a total of 10.125
                // shows as 10.12.
                return Math.Round(GroupedItems.Sum(lite => lite.TotalPriceByBlock), decimals: 2);

            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings and
        /// RaiseCanExecuteChanged calls always use the same instance.
        /// </summary>
        public DelegateCommand<RadGridView> PrintListCommand => _printListCommand ?? (_printListCommand = new DelegateCommand<RadGridView>(PrintList));

        private void PrintList(RadGridView gridView)
        {
            // The grid comes in as the command parameter from the view, and the preview covers the
            // grid's current rows and columns.
            gridView.PrintPreview("Glass Cuts");
        }

        public DelegateCommand PrintReportCommand => _printReportCommand
            ?? (_printReportCommand = new DelegateCommand(PrintReport));

        private void PrintReport()
        {
            try
            {
                // When the readiness prompt reports errors, the report is not opened and nothing
                // else happens.
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                _reportService.ShowReport(CalvobexReport.FinalGlassReport);
            }
            catch (Exception ex)
            {
                // Failures while checking readiness or opening the report are logged and shown to
                // the user instead of propagating out of the command.
                _errorLogger.Catch2(ex, showMessage: true);
            }
        }

        public DelegateCommand PrintGlassToOrderCommand => _printGlassToOrderCommand
            ?? (_printGlassToOrderCommand = new DelegateCommand(PrintGlassToOrder));

        private void PrintGlassToOrder()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                _reportService.ShowReport(CalvobexReport.GlassToOrderReport);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, showMessage: true);
            }
        }

        public DelegateCommand ExportFinalGlassToCsvCommand => _exportFinalGlassToCsvCommand
            ?? (_exportFinalGlassToCsvCommand = new DelegateCommand(ExportFinalGlassToCsv));

        private void ExportFinalGlassToCsv()
        {
            try
            {
                // This throw is caught by the method's own catch, so a missing cache shows up as
                // an error toast and a logged message.
                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("Expected the JobDataCache to be set but it was null.");

                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                var jobCache = _appService.JobDataCache;
                var lineItems = _finalGlassService.GetFinalGlassListItems(jobCache).ToList();

                // The empty check comes before the save dialog, so the user is not asked for a
                // file path when there is nothing to write.
                if (lineItems.Count == 0)
                {
                    this.QuickToaster.ShowWarning("No Glass Items to Export");
                    return;
                }

                string chosenExportFileName = localUserSettingsService.SaveDialogUsingCachedSaveDirectory(JobName, "FinalGlass", "csv files(*.csv) | *.csv", ".csv");

                // A null file name means the dialog was cancelled, and the export stops quietly.
                if (chosenExportFileName == null)
                    return;

                GlassExports glassExports = new GlassExports();
                // The metric flag comes from the cached job model's vendor, not from the Vendor
                // property of this view model.
                glassExports.ExportFinalGlassCsv(lineItems, chosenExportFileName, this.Toaster, isMetric: jobCache.Model.Vendor.IsMetric);
            }
            catch (Exception ex)
            {
                // Errors are reported both as a toast and through the logger's message.
                this.Toaster.ShowError(ex.Message);
                _errorLogger.Catch2(ex, showMessage: true);
            }
        }

        public DelegateCommand ExportGlassToOrderToCsvCommand => _exportGlassToOrderToCsvCommand
            ?? (_exportGlassToOrderToCsvCommand = new DelegateCommand(ExportGlassToOrderToCsv));

        /// <summary>
        /// Declared async void, so every failure must be caught here. Nothing outside can observe
        /// an exception thrown after the first await.
        /// </summary>
        private async void ExportGlassToOrderToCsv()
        {
            try
            {
                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("Expected the JobDataCache to be set but it was null.");

                if (_reportReadinessService.JobHasErrorsPrompt())
                    return;

                var jobCache = _appService.JobDataCache;
                var lineItems = _finalGlassService.GetFinalGlassListItems(jobCache).ToList();

                if (lineItems.Count == 0)
                {
                    this.QuickToaster.ShowWarning("No Glass Items to Export");
                    return;
                }

                string chosenExportFileName = localUserSettingsService.SaveDialogUsingCachedSaveDirectory(JobName, "GlassToOrder", "csv files(*.csv) | *.csv", ".csv");

                if (chosenExportFileName == null)
                    return;

                // The persisted report options are loaded only after a file is chosen. Their
                // glass-location format decides how the to-order items are built.
                var reportOptions = await _reportService.GetReportPersistedOptionsOrEmpty(6);
                var format = reportOptions.GetGlassLocationFormat();

                // The job is queried a second time: the final-glass items above serve only as the
                // empty check, and the file is written from these to-order items.
                var glassToOrder = _finalGlassService.GetFinalGlassToOrderItems(jobCache, format);

                GlassExports glassExports = new GlassExports();
                glassExports.ExportGlassToOrderCsv(glassToOrder, chosenExportFileName, this.Toaster, null);
            }
            catch (Exception ex)
            {
                this.Toaster.ShowError(ex.Message);
                _errorLogger.Catch2(ex, showMessage: true);
            }
        }

        public DelegateCommand ExportToCSVCommand => _exportToCSVCommand
            ?? (_exportToCSVCommand = new DelegateCommand(ExportToCSV));

        private void ExportToCSV()
        {
            try
            {
                // The guard throws into the method's own catch, so a missing job is logged and
                // shown rather than crashing the command.
                if (_appService.Job == null)
                    throw new InvalidOperationException("Cannot call ExportToCSV() while Job is null");

                string defaultFilter = "csv files (*.csv)|*.csv";

                // Spaces are removed from the default file name, so a job called "North Wing"
                // suggests "NorthWingGlassCutList".
                var replaceJobNameSpace = _appService.Job.Name.Replace(" ", "");
                string defaultFileName = $"{replaceJobNameSpace}GlassCutList";
                string exportFileName = _fileService.SaveFileDialog(defaultFilter, defaultFileName);

                // Exports Items as currently shown, so when the active-elevation filter is on,
                // only that elevation's rows are written.
                List<GlassCutsDataRow> exportedList = Items.ToList();

                if (exportFileName == null)
                    return;

                // The writer is handed to ExportCsv, whose CsvWriter is created with leaveOpen
                // false and therefore disposes it when done.
                TextWriter writer = new StreamWriter(exportFileName);
                ExportCsv(exportedList, writer);

                Toaster.ShowSuccessfulExportWithOpenFileLocationAction(exportFileName, this._fileService);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, showMessage: true);
            }
        }

        /// <summary>
        /// Writes one header line and then one record of 15 fields per cut, in the same order as
        /// the header. The fixed en-US culture keeps number formatting independent of the machine's
        /// regional settings.
        /// </summary>
        private void ExportCsv(List<GlassCutsDataRow> items, TextWriter textWriter)
        {
            var culture = new System.Globalization.CultureInfo("en-US");
            using (var csvWriter = new CsvWriter(textWriter, culture, leaveOpen: false))
            {
                // The header goes straight to the underlying writer before any field is written,
                // so it lands on the first line as literal text, without CsvWriter quoting.
                textWriter.WriteLine("Quantity, Description, Label, Glass Type, Thickness, Width, Height, Block Size, Min Area, Blk Area, Price / sqft, Total Price (Block Area), Glass Supplier, Location, Color");

                foreach (var cut in items)
                {
                    csvWriter.WriteField(cut.Quantity);
                    csvWriter.WriteField(cut.Description);
                    csvWriter.WriteField(cut.Label);
                    csvWriter.WriteField(cut.GlassTypeId);
                    csvWriter.WriteField(cut.Thickness);
                    csvWriter.WriteField(cut.Width);
                    csvWriter.WriteField(cut.Height);
                    csvWriter.WriteField(cut.BlockSize);
                    csvWriter.WriteField(cut.MinimumBlockArea);
                    csvWriter.WriteField(cut.BlockArea);
                    csvWriter.WriteField(cut.PricePerSquareUnit);
                    csvWriter.WriteField(cut.TotalPriceByBlock);
                    csvWriter.WriteField(cut.Supplier);
                    csvWriter.WriteField(cut.Location);
                    csvWriter.WriteField(cut.Color);
                    // Ends the current record so the next cut starts on a new line.
                    csvWriter.NextRecord();
                }
            }
        }

        public DelegateCommand AddGlassCutCommand => _addGlassCutCommand
            ?? (_addGlassCutCommand = new DelegateCommand(AddGlassCut));

        private async void AddGlassCut()
        {
            try
            {
                // The dialog returns the created modification, or null when the user cancels, in
                // which case nothing reloads.
                var newGlass = (GlassCutModification)WindowManager.ShowDialog("AddEditGlassCutsView");

                if (newGlass == null)
                    return;

                await LoadItemsAsync();
                // Selecting the new row by Id after the reload also publishes its highlight event.
                // The result is null if the reloaded list does not contain it, for example because
                // the filter hides it.
                SelectedItem = Items.FirstOrDefault(g => g.Id == newGlass.Id);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
        }

        /// <summary>
        /// Enabled only while a row is selected. ObservesProperty re-checks the condition on each
        /// SelectedItem change.
        /// </summary>
        public DelegateCommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(EditAction, () => SelectedItem != null)
            .ObservesProperty(() => SelectedItem));

        private async void EditAction()
        {
            var request = new EditGlassCutNavigationRequest(SelectedItem.Model);

            // The dialog works on the selected row's model and returns the edited cut, or null on
            // cancel.
            GlassCut editedPart = (GlassCut)WindowManager.ShowDialog("EditGlassCutView", request);

            if (editedPart == null)
                return;

            try
            {
                // The new row reuses the current row's elevation and glass type names, because the
                // edited cut returned by the dialog does not carry the display names.
                await SaveRowModificationAsync(new GlassCutsDataRow(editedPart, SelectedItem.ElevationName, SelectedItem.GlassTypeName));
                await LoadItemsAsync();
                // The row is reselected by the edited cut's Id after the reload, since the reload
                // replaces every row object.
                SelectedItem = Items.FirstOrDefault(x => x.Id == editedPart.Id);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// The command wraps the async save. Its async void handler returns at the first await, and
        /// SaveRowModificationAsync catches its own errors.
        /// </summary>
        public DelegateCommand<GlassCutsDataRow> SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand<GlassCutsDataRow>(SaveRowModification));
        private async void SaveRowModification(GlassCutsDataRow row)
        {
            await SaveRowModificationAsync(row);
        }

        private async Task SaveRowModificationAsync(GlassCutsDataRow row)
        {
            // Set before the guards, and the finally block clears it on every path, including the
            // early return for a null row.
            IsBusy = true;
            try
            {
                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("Cannot call SaveRowModification() while JobDataCache is null");

                if (_appService.Job == null)
                    throw new InvalidOperationException("Cannot call SaveRowModification() while Job is null");

                if (row == null)
                    return;

                // Captured before branching, because the Unmodified branch changes row.State to
                // Modified.
                var previousState = row.State;
                // A cut added by hand has no elevation, so its modification is found by Id alone
                // and no elevation is marked dirty.
                if (row.ElevationId is null)
                {
                    var foundGlassModification = _appService.Job.GlassListModifications.FirstOrDefault(x => x.Id == row.Id);

                    if (foundGlassModification == null)
                        throw new Exception("Attempted to update manually added glass cut from the Edit Job Glass view but no matching cut was found in the job.");

                    foundGlassModification.Quantity = row.Quantity;
                    foundGlassModification.Width = row.Width;
                    foundGlassModification.Height = row.Height;
                    foundGlassModification.ProductId = row.ProductId;
                }
                else
                {
                    // Elevation-backed rows must have a cached elevation, otherwise the save
                    // throws and is reported by the catch below.
                    _appService.JobDataCache.Elevations.TryGetValue(row.ElevationId, out ElevationDataCache elevationCache);

                    if (elevationCache == null)
                        throw new Exception("Attempted to modify a glass cut, but the elevation it references was not found on the job.");

                    if (previousState == GlassCutState.Unmodified)
                    {
                        // The panel, row and door-leaf-lite indices are copied so this
                        // modification can later be matched to the same generated cut. The state
                        // becomes Modified.
                        var newModification = new GlassCutModification(null, row.ProductId, row.ElevationId, row.Quantity, row.Width, row.Height, GlassCutState.Modified)
                        {
                            PanelIndex = row.Model.PanelIndex,
                            RowIndex = row.Model.RowIndex,
                            DoorLeafLiteIndex = row.Model.DoorLeafLiteIndex
                        };

                        row.State = GlassCutState.Modified;
                        // The row takes the new modification's Id, so later edits of this row find
                        // the modification by Id instead of creating another one.
                        row.Model.Id = newModification.Id;
                        _appService.Job.GlassListModifications.Add(newModification);
                        row.Model.Id = newModification.Id;
                    }
                    else if (previousState == GlassCutState.Modified)
                    {
                        var modificationtoUpdate = _appService.Job.GlassListModifications.FirstOrDefault(x => x.Id == row.Id);

                        if (modificationtoUpdate == null)
                            throw new Exception($"Attempted to update manually modified glass cut from the Edit Job Glass view but no matching cut was found in the job.");

                        modificationtoUpdate.Quantity = row.Quantity;
                        modificationtoUpdate.Width = row.Width;
                        modificationtoUpdate.Height = row.Height;
                        modificationtoUpdate.ElevationId = row.ElevationId;
                        modificationtoUpdate.ProductId = row.ProductId;
                    }
                    else
                    {
                        // Handles the remaining states, such as Added and Excluded, by updating
                        // the existing modification found by Id, the same way as for Modified.
                        var modificationtoUpdate = _appService.Job.GlassListModifications.FirstOrDefault(x => x.Id == row.Id);

                        if (modificationtoUpdate == null)
                            throw new Exception($"Attempted to update manually added glass cut from the Edit Job Glass view but no matching cut was found in the job.");

                        modificationtoUpdate.Quantity = row.Quantity;
                        modificationtoUpdate.Width = row.Width;
                        modificationtoUpdate.Height = row.Height;
                        modificationtoUpdate.ElevationId = row.ElevationId;
                        modificationtoUpdate.ProductId = row.ProductId;
                    }

                    // Elevation-backed saves flag their elevation model as dirty; manual adds have
                    // no elevation to flag.
                    elevationCache.Model.IsDirty = true;
                }

                // The whole cached job model is patched, then elevations are reprocessed. Only the
                // grouped list is refreshed, so the grid rows already in Items stay in place.
                await _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);

                await _appService.ProcessElevations(25);
                RefreshGroupedItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Keeps the job model's modification list in step with one row, matching by Key. A
        /// modified row replaces the first entry with that key, or adds one, so at most one
        /// matching entry is swapped per call. An unmodified row removes any matching entry.
        /// Nothing is patched or reprocessed here; the change stays in memory.
        /// </summary>
        public void SaveRow(GlassCutsDataRow row)
        {
            if (_appService.JobDataCache == null)
                throw new InvalidOperationException("Cannot call SaveRow() while JobDataCache is null");

            // Only save if it's changed
            if (row.IsModified)
            {
                var existingMod = _appService.JobDataCache.Model.GlassListModifications.FirstOrDefault(x => x.Key == row.Key);

                if (existingMod != null)
                {
                    _appService.JobDataCache.Model.GlassListModifications.Remove(existingMod);
                    _appService.JobDataCache.Model.GlassListModifications.Add(row.ToModificationModel());
                }
                else // existing mod == null, user modified row for the first time
                    _appService.JobDataCache.Model.GlassListModifications.Add(row.ToModificationModel());
            }
            else
            {
                var existingMod = _appService.JobDataCache.Model.GlassListModifications.FirstOrDefault(x => x.Key == row.Key);

                // No update is needed
                if (existingMod == null)
                    return;

                _appService.JobDataCache.Model.GlassListModifications.Remove(existingMod);
            }
        }

        /// <summary>
        /// Copies the row's editable product fields onto a deep copy of the job's product with the
        /// same id, then saves it through the job operations service. The stored product is not
        /// edited directly.
        /// </summary>
        public async void UpdateGlassProduct(GlassCutsDataRow dataContext)
        {
            var copiedGlassProduct = BuildProductCopy(dataContext.ProductId, p =>
            {
                p.PricePerSquareMeterOrFoot = dataContext.PricePerSquareUnit;
                p.Supplier = dataContext.Supplier;
                p.Thickness = dataContext.Thickness;
                p.Panes = dataContext.Panes;
                p.Color = dataContext.Color;
                p.ShowLabel = dataContext.Label;
                p.Description = dataContext.Description;
                p.GlassTypeId = dataContext.GlassTypeId;
                p.MinimumBlockArea = dataContext.MinimumBlockArea;
            });

            await SaveGlassProduct(copiedGlassProduct);
        }

        /// <summary>
        /// The grouped row carries fewer product fields, so thickness and panes keep the values of
        /// the stored product.
        /// </summary>
        public async void UpdateGlassProduct(FinalGlassReportListItem dataContext)
        {
            var copiedGlassProduct = BuildProductCopy(dataContext.ProductId, p =>
            {
                p.PricePerSquareMeterOrFoot = dataContext.PricePerSquareUnit;
                p.Supplier = dataContext.Supplier;
                p.Color = dataContext.Color;
                p.ShowLabel = dataContext.Label;
                p.Description = dataContext.Description;
                p.GlassTypeId = dataContext.GlassTypeId;
                p.MinimumBlockArea = dataContext.MinimumBlockArea;
            });

            await SaveGlassProduct(copiedGlassProduct);
        }

        // Resolves the job, looks up the source product by id and applies the supplied edits to a
        // deep copy. Returns null when the product is not found in the job.
        private GlassProduct BuildProductCopy(string productId, Action<GlassProduct> applyEdits)
        {
            Job job = _appService.Job;

            if (job == null)
                throw new InvalidOperationException("Cannot update a glass product while Job is null");

            GlassProduct source = job.GlassProducts.FirstOrDefault(x => x.Id == productId);
            if (source == null)
                return null;

            GlassProduct copy = source.DeepCopy();
            applyEdits(copy);
            return copy;
        }

        private async Task SaveGlassProduct(GlassProduct product)
        {
            // A null product comes from BuildProductCopy not finding the id; the method returns
            // before IsBusy is set.
            if (product == null)
                return;

            IsBusy = true;

            try
            {
                Job job = _appService.Job;

                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("Cannot call UpdateGlassProduct() while JobDataCache is null");

                if (job == null)
                    throw new InvalidOperationException("Cannot call UpdateGlassProduct() while Job is null");

                // The glass types captured by the last load are passed along with the edited
                // product.
                _jobOperationsService.UpdateGlassProduct(job, product, _availableGlassTypes);

                await _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
                await _appService.ProcessElevations(0);

                // LoadItems is not awaited, so IsBusy is cleared in the finally block before the
                // reload completes.
                LoadItems();
            }
            catch (Exception ex)
            {
                // The original exception is wrapped so the logged message names the product update
                // as its context.
                _errorLogger.Catch2(new Exception("Error updating glass product", ex), showMessage: true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public DelegateCommand RevertCommand => _revertCommand ?? (_revertCommand = new DelegateCommand(RevertAction, CanRevertAction));
        /// <summary>
        /// Enabled when at least one selected row has a state other than Unmodified, meaning it
        /// carries a modification that can be undone.
        /// </summary>
        private bool CanRevertAction()
        {
            return SelectedItems.Any(r => r.State != GlassCutState.Unmodified);
        }
        /// <summary>
        /// Removes or downgrades the modifications behind the selected rows. Excluded rows may go
        /// back to Modified. Elevations that were touched are marked dirty, and the job is patched,
        /// reprocessed and reloaded once, after all rows are handled. Rows whose modification
        /// cannot be found are skipped silently.
        /// </summary>
        private async void RevertAction()
        {
            try
            {
                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("Cannot call RevertAction() while JobDataCache is null");

                if (_appService.Job == null)
                    throw new InvalidOperationException("Cannot call RevertAction() while Job is null");

                var modifications = _appService.JobDataCache.Model.GlassListModifications;
                var affectedElevations = new HashSet<string>();
                bool saveNeeded = false;

                // Iterates a snapshot of the selection, so selection changes during the loop
                // cannot break the enumeration.
                foreach (var row in SelectedItems.ToList())
                {
                    if (row.State == GlassCutState.Unmodified)
                        continue;

                    // Match the modification by id first, then fall back to key matching.
                    var mod = modifications.FirstOrDefault(x => x.Id == row.Id)
                           ?? modifications.FirstOrDefault(x => x.Key == row.Key);

                    if (mod != null)
                    {
                        // Restore an excluded cut as Modified when the user has changed width, height,
                        // or quantity; otherwise removing the exclusion is enough.
                        if (row.State == GlassCutState.Excluded)
                        {
                            // A missing elevation leaves elevationCache null, and
                            // ShouldRestoreExcludedAsModified then returns false, so the exclusion
                            // is simply removed.
                            _appService.JobDataCache.Elevations.TryGetValue(row.ElevationId, out var elevationCache);

                            if (ShouldRestoreExcludedAsModified(row, mod, elevationCache))
                                mod.State = GlassCutState.Modified;
                            else
                                modifications.Remove(mod);
                        }
                        else // for all other glass cut state modifications (added, modified) we can just remove the modification
                        {
                            modifications.Remove(mod);
                        }

                        saveNeeded = true;
                        // Manual adds have no elevation id, so reverting them marks nothing dirty.
                        if (mod.ElevationId is not null)
                            affectedElevations.Add(mod.ElevationId);
                    }
                }

                // If no selected row had a matching modification, nothing is saved or reloaded.
                if (saveNeeded is false)
                    return;

                foreach (var elevationId in affectedElevations)
                {
                    var elevation = _appService.Job.Elevations.FirstOrDefault(e => e.Id == elevationId);

                    if (elevation is not null)
                        elevation.IsDirty = true;
                }

                await _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
                await _appService.ProcessElevations(25);

                LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, showMessage: true);
            }
        }

        // True when the user changed the cut's width, height, or quantity since exclusion, meaning it should
        // be restored to a Modified marker rather than removed. If the underlying cut is no longer present
        // in the recomputed generated cuts, restore as Modified as well.
        private static bool ShouldRestoreExcludedAsModified(GlassCutsDataRow row, GlassCutModification excludedMod, ElevationDataCache elevationCache)
        {
            // Without an elevation id or a cached elevation, nothing can be compared, so the
            // exclusion is treated as plain and removed.
            if (row.ElevationId == null || elevationCache == null)
                return false;

            var generatedCut = elevationCache.GeneratedGlassCuts.FirstOrDefault(c => c.Key == row.Key);

            if (generatedCut == null)
                return true;

            const double tolerance = 0.001;

            if (Math.Abs(excludedMod.Width - generatedCut.GlassCutDimension.Width) > tolerance)
                return true;

            if (Math.Abs(excludedMod.Height - generatedCut.GlassCutDimension.Height) > tolerance)
                return true;

            if (excludedMod.Quantity != generatedCut.Quantity)
                return true;

            return false;
        }

        /// <summary>
        /// Starts the load and does not wait for it; callers continue before Items is rebuilt.
        /// Failures are logged without a message box.
        /// </summary>
        public async void LoadItems()
        {
            try
            {
                await LoadItemsAsync();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Rebuilds the dropdown sources and every row. Rows come from three sources, in this
        /// order: cuts generated by each cached elevation, modifications with no elevation (manual
        /// adds), and modifications in the Excluded state. The optional active-elevation filter
        /// runs next, then Items is replaced and the grouped list refreshed.
        /// </summary>
        private async Task LoadItemsAsync()
        {
            if (_appService.JobDataCache == null)
                throw new InvalidOperationException("Cannot call LoadItems() while JobDataCache is null");

            if (_appService.Job == null)
                throw new InvalidOperationException("Cannot call LoadItems() while Job is null");

            PanesTypes.Clear();

            // Enumerates the Panes enum as EnumItem entries for the panes dropdown.
            foreach (var enumItem in typeof(Panes).ToList())
            {
                PanesTypes.Add(enumItem);
            }

            // The glass types are fetched on every load, so the dropdown reflects the API's
            // current list.
            var glassTypes = await _apiClient.GlassTypes.GetAllAsync();
            _availableGlassTypes = glassTypes.ToList();

            var glassTypeDropdownItems = new List<DropdownItem>();

            // Predefined glass types come first in the dropdown, followed by the fetched types
            // with their id as value and their name as text.
            glassTypeDropdownItems.AddRange(DropdownItem.GetPredefinedGlassTypes());
            glassTypeDropdownItems.AddRange(glassTypes.Select(x => new DropdownItem(x.Id, x.GlassTypeName)));

            GlassTypes = glassTypeDropdownItems;

            // The id-to-name lookup is built from the combined list, so both predefined and
            // fetched types can resolve a row's glass type name.
            var glassTypeNamesById = GlassCommandHelpers.BuildGlassTypeLookup(GlassTypes);

            GlassProductOptions = GlassCommandHelpers.BuildGlassProductOptions(_appService.Job.GlassProducts);

            // Convert cuts (all generated from glass commands) into GlassCutsDataRow
            IEnumerable<GlassCut> glassCuts = _appService.JobDataCache.Elevations.Values.SelectMany(e => e.GlassCuts);

            var glassCutDataRows = new List<GlassCutsDataRow>();

            foreach (var cut in glassCuts)
            {
                // The resolved product is written onto the cached cut itself. Cuts whose product
                // is not among the job's products are left out of the grid.
                cut.Product = _appService.Job.GlassProducts.FirstOrDefault(jg => jg.Id == cut.ProductId);

                if (cut.Product == null)
                    continue;
                // A cut's elevation name is the elevation's Code, or an empty string when the
                // elevation is not in the job.
                string elevationName = _appService.Job.Elevations.FirstOrDefault(x => x.Id == cut.ElevationId)?.Code ?? string.Empty;

                // An unknown glass type id leaves the name null, which becomes an empty string
                // below.
                glassTypeNamesById.TryGetValue(cut.Product.GlassTypeId, out var glassTypeName);
                GlassCutsDataRow glassCutDataRow = new GlassCutsDataRow(cut, elevationName, glassTypeName ?? string.Empty);
                // Starts the row's product selection on the dropdown option whose product id
                // matches the row's.
                glassCutDataRow.InitGlassProduct(GlassProductOptions.FirstOrDefault(opt => opt.Value.Id == glassCutDataRow.ProductId));

                glassCutDataRows.Add(glassCutDataRow);
            }

            // Convert item created glass cuts into GlassCutsDataRow
            foreach (var cut in _appService.Job.GlassListModifications.Where(gc => gc.ElevationId is null))
            {
                // A manual add has no generated cut, so one is built from the modification's id,
                // product and dimensions. Its quantity is copied and its state forced to Added.
                var generatedCut = new GlassCut(cut.Id, null, null, null, cut.ProductId,new GlassCutDimension { Width = cut.Width, Height = cut.Height});
                generatedCut.Quantity = cut.Quantity;
                generatedCut.State = GlassCutState.Added;
                var glassProduct = _appService.Job.GlassProducts.FirstOrDefault(x => x.Id == cut.ProductId);

                // A manual add whose product no longer exists in the job is left out.
                if (glassProduct != null)
                {
                    generatedCut.Product = glassProduct;
                    glassTypeNamesById.TryGetValue(glassProduct.GlassTypeId, out var glassTypeNameForAdded);
                    GlassCutsDataRow glassCutDataRow = new GlassCutsDataRow(generatedCut, null, glassTypeNameForAdded ?? string.Empty);
                    glassCutDataRow.InitGlassProduct(GlassProductOptions.FirstOrDefault(opt => opt.Value.Id == glassCutDataRow.ProductId));

                    glassCutDataRows.Add(glassCutDataRow);
                }
            }

            // Convert glass cuts marked for exclusion into GlassCutsDataRow
            foreach (var mod in _appService.Job.GlassListModifications.Where(gc => gc.State == GlassCutState.Excluded))
            {
                // Skip if the product no longer exists (orphaned modification)
                var product = _appService.Job.GlassProducts.FirstOrDefault(x => x.Id == mod.ProductId);

                if (product is null)
                    continue;

                string modElevationName = _appService.Job.Elevations.FirstOrDefault(x => x.Id == mod.ElevationId)?.Code ?? string.Empty;

                // An excluded cut is rebuilt from the stored modification, so the grid shows the
                // values saved when it was excluded. Null panel and row indices become 0.
                GlassCut generatedCut = new GlassCut(mod.Id, modElevationName, mod.ElevationId, null, mod.ProductId, new GlassCutDimension { Width = mod.Width, Height = mod.Height })
                {
                    Quantity = mod.Quantity,
                    State = GlassCutState.Excluded,
                    PanelIndex = mod.PanelIndex ?? 0,
                    RowIndex = mod.RowIndex ?? 0,
                    DoorLeafLiteIndex = mod.DoorLeafLiteIndex
                };
                generatedCut.Product = product;
                glassTypeNamesById.TryGetValue(product.GlassTypeId, out var glassTypeNameForExcluded);
                var excludedRow = new GlassCutsDataRow(generatedCut, modElevationName, glassTypeNameForExcluded ?? string.Empty);
                excludedRow.InitGlassProduct(GlassProductOptions.FirstOrDefault(opt => opt.Value.Id == excludedRow.ProductId));
                glassCutDataRows.Add(excludedRow);
            }

            // Filter by active elevation if enabled
            if (IsFilterByActiveElevationEnabled && ActiveElevationCode != null)
            {
                var filteredRows = glassCutDataRows
                    .Where(r => r.ElevationCode == ActiveElevationCode)
                    .ToList();
                glassCutDataRows = filteredRows;
            }

            // The old rows are cleared and the new set added in one range call, instead of one
            // notification per row.
            this.Items.Clear();
            this.Items.AddRange(collection: glassCutDataRows);

            RefreshGroupedItems();
        }

        /// <summary>
        /// Unlike LoadItemsAsync, this returns quietly when the cache is null. The totals are
        /// computed properties, so their change notifications must be raised by hand after each
        /// refill.
        /// </summary>
        private void RefreshGroupedItems()
        {
            if (_appService.JobDataCache == null)
                return;

            GroupedItems.Clear();
            GroupedItems.AddRange(_finalGlassService.GetFinalGlassListItems(_appService.JobDataCache));

            RaisePropertyChanged(nameof(TotalGlassArea));
            RaisePropertyChanged(nameof(TotalGlassPrice));
        }

        private GlassViewMode LoadPersistedViewMode()
        {
            // The default "PerCut" is used when nothing has been stored yet.
            var parse = localUserSettingsService.LoadLocalSetting(VIEW_MODE_SETTING, "PerCut")?.ToString();

            // Enum.TryParse is case-sensitive here, so a stored value that does not match a member
            // name falls back to PerCut.
            if (Enum.TryParse<GlassViewMode>(parse, out var parsedMode))
                return parsedMode;

            return GlassViewMode.PerCut;
        }

        private void PersistViewMode(GlassViewMode mode)
        {
            try
            {
                // A failed write is logged without a message, so the mode switch still takes
                // effect in the view.
                localUserSettingsService.SaveLocalSetting(VIEW_MODE_SETTING, mode.ToString());
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, showMessage: false);
            }
        }

        public DelegateCommand<IEnumerable<GlassCutsDataRow>> DeleteGlassCutsCommand =>
            _deleteGlassCutsCommand ?? (_deleteGlassCutsCommand = new DelegateCommand<IEnumerable<GlassCutsDataRow>>(DeleteGlassCuts));

        /// <summary>
        /// Handles each row according to its kind. A manual add needs confirmation and is removed
        /// outright. An elevation cut with state Added loses its modification. A modified cut
        /// becomes an exclusion that keeps its current values. An unmodified generated cut gets a
        /// new Excluded modification. Touched elevations are then marked dirty, and the job is
        /// patched, reprocessed and reloaded.
        /// </summary>
        private async void DeleteGlassCuts(IEnumerable<GlassCutsDataRow> rowsToDelete)
        {
            try
            {
                if (_appService.JobDataCache == null)
                    throw new InvalidOperationException("Cannot call DeleteGlassCuts() while JobDataCache is null");

                if (_appService.Job == null)
                    throw new InvalidOperationException("Cannot call DeleteGlassCuts() while Job is null");

                List<GlassCutsDataRow> rows = rowsToDelete.ToList();

                if (rows.Count == 0)
                    return;

                var affectedElevations = new HashSet<string>();
                bool updateRequired = false;

                // For automatic added/excluded, go through and remove modification element from GlassListModifications
                foreach (var row in rows)
                {
                    // The elevation check comes first, so a manual add is handled here even though
                    // its state is Added.
                    if (row.ElevationId is null)
                    {
                        var confirmationResult = System.Windows.Forms.MessageBox.Show($"User-added glass '{row.Description}' will be deleted. Proceed?", "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);

                        // User cancelled
                        if (confirmationResult == System.Windows.Forms.DialogResult.No)
                            return;

                        // Every modification with this Id is removed, and the row leaves Items at
                        // once, without waiting for the reload.
                        _appService.Job.GlassListModifications.RemoveAll(m => m.Id == row.Id);
                        Items.Remove(row);

                        updateRequired = true;
                    }
                    else if (row.IsAdded)
                    {
                        // For only added: remove modification and remove from _items
                        var foundMod = _appService.Job.GlassListModifications.FirstOrDefault(m => m.Id == row.Id) ?? _appService.Job.GlassListModifications.FirstOrDefault(m => m.Key == row.Key);

                        if (foundMod == null)
                            throw new InvalidOperationException($"Tried to find a glass cut modification for '{row.Description}' to delete, but none was found.");

                        _appService.Job.GlassListModifications.Remove(foundMod);

                        if (row.ElevationId is not null)
                            affectedElevations.Add(row.ElevationId);

                        updateRequired = true;
                    }
                    // For generated glass (and modified glass), update modification to mark as excluded
                    else if (row.IsModified)
                    {
                        var modToExclude = _appService.Job.GlassListModifications.FirstOrDefault(m => m.Id == row.Id) ?? _appService.Job.GlassListModifications.FirstOrDefault(m => m.Key == row.Key);

                        if (modToExclude == null)
                            throw new InvalidOperationException($"Tried to find a glass cut modification for '{row.Description}' to delete, but none was found.");

                        // Mark as excluded; keep current values so the excluded row shows dimensions/quantity.
                        modToExclude.State = row.State = GlassCutState.Excluded;
                        modToExclude.Quantity = row.Quantity;
                        modToExclude.Width = row.Width;
                        modToExclude.Height = row.Height;
                        modToExclude.ProductId = row.ProductId;
                        affectedElevations.Add(row.ElevationId);
                        updateRequired = true;
                    }
                    else if (row.State == GlassCutState.Unmodified)
                    {
                        // Generated cuts carry no modification yet, so excluding one adds an
                        // Excluded entry with the indices that identify the cut within its
                        // elevation.
                        var newMod = new GlassCutModification(null, row.ProductId, row.ElevationId, row.Quantity, row.Width, row.Height, GlassCutState.Excluded)
                        {
                            PanelIndex = row.Model.PanelIndex,
                            RowIndex = row.Model.RowIndex,
                            DoorLeafLiteIndex = row.Model.DoorLeafLiteIndex
                        };
                        _appService.Job.GlassListModifications.Add(newMod);

                        affectedElevations.Add(row.ElevationId);
                        updateRequired = true;
                    }
                }

                // Deleted rows are removed from the selection by Id, which also triggers the
                // command refresh in SelectedItems_CollectionChanged.
                SelectedItems.RemoveAll(r => rows.Any(d => d.Id == r.Id));

                // When no row produced a change, the job is not patched.
                if (updateRequired == false)
                    return;

                foreach (var elevationId in affectedElevations)
                {
                    var elevation = _appService.Job.Elevations.FirstOrDefault(e => e.Id == elevationId);

                    if (elevation is not null)
                        elevation.IsDirty = true;
                }

                await _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);

                await _appService.ProcessElevations(25);
                LoadItems();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, showMessage: true);
            }
        }

        private async void OpenAddCutView()
        {
            if (IsFilterByActiveElevationEnabled && ActiveElevationCode != null)
            {
                var elevationId = this.Elevations.FirstOrDefault(e => e.Code == ActiveElevationCode)?.Id;
            }
        }

        async void INavigationAware.OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_appService.Job == null)
                throw new InvalidOperationException("Cannot call OnNavigatedTo() while JobDataCache is null");

            if (_appService.Job.Vendor == null)
            {
                // The vendor is fetched once and stored on the job, so later navigations reuse it
                // without another API call.
                Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                _appService.Job.Vendor = Vendor;
            }
            else
            {
                Vendor = _appService.Job.Vendor;
            }

            // Loading starts after the vendor is set, so the metric flag used by TotalGlassArea is
            // in place before the totals are computed.
            LoadItems();
        }

        bool INavigationAware.IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false tells Prism not to reuse this instance for later navigation
            // requests.
            return false;
        }

        void INavigationAware.OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the view publishes empty highlight arguments, which clears any cut
            // highlighted from this grid.
            PublishGlassCutHighlightEvent(null);
        }

        #region GlassCut editing
        public DelegateCommand<GlassCellEditedCommandParameters> CellEditedCommand => _cellEditedCommand ?? (_cellEditedCommand = new DelegateCommand<GlassCellEditedCommandParameters>(CellEdited));

        /// <summary>
        /// Quantity, height and width edits save only when the value really changed: setting a
        /// width of 30 to 30 does nothing. OldValue is unboxed as int or double, and the doubles
        /// are compared exactly. A product change always saves.
        /// </summary>
        private void CellEdited(GlassCellEditedCommandParameters e)
        {
            if (e.PropertyName == nameof(GlassCutsDataRow.Quantity))
            {
                if ((int)e.OldValue != e.ItemViewModel.Quantity)
                    OnUserChangedAGlassCut(e);
            }
            else if (e.PropertyName == nameof(GlassCutsDataRow.Height))
            {
                if ((double)e.OldValue != e.ItemViewModel.Height)
                    OnUserChangedAGlassCut(e);
            }
            else if (e.PropertyName == nameof(GlassCutsDataRow.Width))
            {
                if ((double)e.OldValue != e.ItemViewModel.Width)
                    OnUserChangedAGlassCut(e);
            }
            else if (e.PropertyName == nameof(GlassCutsDataRow.SelectedGlassProduct))
            {
                OnUserChangedGlassProduct(e.ItemViewModel);
            }
        }

        private async void OnUserChangedAGlassCut(GlassCellEditedCommandParameters e)
        {
            try
            {
                if (_appService.JobDataCache == null)
                    throw new NullReferenceException("JobDataCache was unexpectedly null.");

                if (_appService.Job == null)
                    throw new NullReferenceException("Job was unexpectedly null.");

                var row = e.ItemViewModel;

                // Rows that already have a user modification update it by Id. Other rows get a new
                // Modified modification, unless they are excluded or have no elevation.
                if (row.IsAddedByUser || row.IsModifiedByUser)
                {
                    GlassCutModification modificationtoUpdate = _appService.Job.GlassListModifications.FirstOrDefault(item => item.Id == row.Id);

                    if (modificationtoUpdate == null)
                        throw new NullReferenceException($"Attempted to update a glass cut with an invalid ID '{row.Id}'.");

                    // A user-modified row whose elevation is missing from the cache returns here,
                    // without updating or patching.
                    if (row.ElevationId != null && !_appService.JobDataCache.Elevations.ContainsKey(row.ElevationId))
                        return;

                    modificationtoUpdate.Quantity = row.Quantity;
                    modificationtoUpdate.Width = row.Width;
                    modificationtoUpdate.Height = row.Height;
                    modificationtoUpdate.ProductId = row.ProductId;

                    if (row.ElevationId != null)
                        _appService.JobDataCache.Elevations[row.ElevationId].Model.IsDirty = true;
                }
                else
                {
                    // Excluded rows must be reverted before they can be edited. The exception is
                    // shown by the catch below.
                    if (row.IsExcluded)
                        throw new InvalidOperationException("Cannot modify an excluded row. Reset it first.");

                    if (row.ElevationId != null)
                    {
                        var newModification = new GlassCutModification(null, row.ProductId, row.ElevationId, row.Quantity, row.Width, row.Height, GlassCutState.Modified)
                        {
                            PanelIndex = row.Model.PanelIndex,
                            RowIndex = row.Model.RowIndex,
                            DoorLeafLiteIndex = row.Model.DoorLeafLiteIndex
                        };

                        // The row switches to Modified and takes the new modification's Id, so its
                        // next edit goes through the first branch and updates that modification.
                        row.State = GlassCutState.Modified;
                        row.Model.Id = newModification.Id;
                        _appService.Job.GlassListModifications.Add(newModification);

                        _appService.JobDataCache.Elevations[row.ElevationId].Model.IsDirty = true;
                    }
                }

                // Only the grouped list is refreshed afterwards. Items is not reloaded, so the
                // edited grid row stays in place.
                await _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
                await _appService.ProcessElevations(25);
                RefreshGroupedItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }

        private async void OnUserChangedGlassProduct(GlassCutsDataRow row)
        {
            try
            {
                if (_appService.JobDataCache == null)
                    throw new NullReferenceException("JobDataCache was unexpectedly null.");

                if (_appService.Job == null)
                    throw new NullReferenceException("Job was unexpectedly null.");

                if (row.IsAddedByUser || row.IsModifiedByUser)
                {
                    GlassCutModification modificationtoUpdate = _appService.Job.GlassListModifications.FirstOrDefault(item => item.Id == row.Id);

                    if (modificationtoUpdate == null)
                        throw new NullReferenceException($"Attempted to update a glass cut with an invalid ID '{row.Id}'.");

                    // For user-owned rows only the product id is copied; quantity and dimensions
                    // are left as stored.
                    modificationtoUpdate.ProductId = row.ProductId;

                    // Unlike cell edits, a missing elevation cache does not stop the save here;
                    // only the dirty flag is skipped.
                    if (row.ElevationId != null && _appService.JobDataCache.Elevations.ContainsKey(row.ElevationId))
                        _appService.JobDataCache.Elevations[row.ElevationId].Model.IsDirty = true;
                }
                else
                {
                    if (row.IsExcluded)
                        throw new InvalidOperationException("Cannot modify an excluded row. Reset it first.");

                    if (row.ElevationId is not null)
                    {
                        var newModification = new GlassCutModification(null, row.ProductId, row.ElevationId, row.Quantity, row.Width, row.Height, GlassCutState.Modified)
                        {
                            PanelIndex = row.Model.PanelIndex,
                            RowIndex = row.Model.RowIndex,
                            DoorLeafLiteIndex = row.Model.DoorLeafLiteIndex
                        };

                        row.State = GlassCutState.Modified;
                        row.Model.Id = newModification.Id;
                        _appService.Job.GlassListModifications.Add(newModification);

                        _appService.JobDataCache.Elevations[row.ElevationId].Model.IsDirty = true;
                    }
                }

                // Keep the elevation's command model in sync so a subsequent reprocess regenerates this
                // product instead of reverting to the command's original one.
                if (row.ElevationId != null)
                {
                    var elevation = _appService.Job.Elevations.FirstOrDefault(e => e.Id == row.ElevationId);

                    if (elevation is not null)
                    {
                        // If no glass command matches this cut, the command model is left as it
                        // is.
                        var glassCommand = GlassCommandHelpers.FindGlassCommandForCut(elevation, row);

                        if (glassCommand is not null)
                            glassCommand.GlassId = row.ProductId;
                    }
                }

                await _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
                // A product change reloads every row, because product-derived columns such as
                // glass type and price change along with it.
                await _appService.ProcessElevations(0);
                LoadItems();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, showMessage: true);
            }
        }
        #endregion

        #region Chaining / Split screen / Active elevation filter
        private void PublishNavigationSuppressionState()
        {
            // Navigation is suppressed only while the filter is on and the split screen is off.
            // Every other combination publishes false.
            var suppressed = _isFilterByActiveElevationEnabled && !_isSplitEnabled;

            _eventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>()
                .Publish(suppressed);
        }

        private void SaveChainedSetting(bool value)
        {
            var roamingSettings = _userSettingsService.RoamingUserSettings;

            // Without roaming or editor settings nothing is stored, and the new value lives only
            // in the IsChained property.
            if (roamingSettings?.EditorSettings == null)
                return;

            roamingSettings.EditorSettings.ChainActiveElevationAndSplitScreen = value;

            _userSettingsService.UpdateRoamingUserSettings(roamingSettings);
        }
        #endregion

        #region IJobAware / IDocumentPaneModel implementation
        // IJobAwareDocumentPaneModel
        public void OnActiveJobChangedAndLoaded(Job job) { }
        public void OnActiveJobClosed() { }

        // IDocumentPaneModel
        public void Closed()
        {
            // Pairs with the subscription made in Opening, so a closed pane no longer reacts to
            // active-elevation changes.
            _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>()
                .Unsubscribe(OnActiveElevationMetadataChanged);
        }

        public void Opening()
        {
            // The handler runs on the UI thread because it sets a bound property and may rebuild
            // the bound row collections.
            _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>()
                .Subscribe(OnActiveElevationMetadataChanged, ThreadOption.UIThread);

            // Starts from the current elevation's Code, or null when no elevation is active, so
            // filtering is skipped until one is chosen.
            ActiveElevationCode = _appService.CurrentElevationMetadata?.Code;
        }

        private void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            // The code is always updated, but rows reload only while the filter is on, since
            // otherwise they do not depend on the active elevation.
            ActiveElevationCode = args.ElevationMetadata?.Code;

            if (IsFilterByActiveElevationEnabled)
            {
                LoadItems();
            }
        }

        #endregion

        /// <summary>
        /// The notifier properties are not assigned in this class. The export, add and delete paths
        /// use Toaster, QuickToaster and WindowManager directly, so they must be set before those
        /// commands run.
        /// </summary>
        public ToastNotifications.Notifier Toaster { get; set; }
        public ToastNotifications.Notifier QuickToaster { get; set; }
        public ToastNotifications.Notifier ToasterQuickTip { get; set; }
        public IWindowManager WindowManager { get; set; }
    }
}
