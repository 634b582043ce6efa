/*
 * Backs a grid of optimized stock pieces for the open job. It reads the job's cached stock list,
 * reapplies the grid sort the user saved, builds one yield summary per part number and finish, and
 * wraps each item for display. LoadItems is the only refresh path. It runs on navigation, after
 * the inventory dialog, and when a part saved for the open job's vendor is announced, and each run
 * clears and refills the shared collections. LoadItems throws unless the app service already holds
 * a job and its data cache. Every export and print command first asks the readiness service
 * whether job errors block output, then writes a CSV file or shows a print preview or report.
 */
using CsvHelper;

using CalvaVex.Mvvm.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services.Exports;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Reports;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Services;
using FendeVio.Modules.Main.Docking;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;

namespace FendeVio.Modules.Main.UI.CutList {
    /// <summary>
    /// Implements Prism navigation so that each navigation into the region reloads the items. The
    /// Opening and Closed pair adds and removes the part-saved subscription that triggers further
    /// reloads.
    /// </summary>
    public class StockListViewModel : FractionViewModel, INavigationAware, IWindowManagerAware, IToasterAware, IJobAwareDocumentPaneModel
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IGridSortService _gridSortService;
        private readonly IApiClient _apiClient;
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IReportService _reportService;
        private readonly IErrorListService _errorListService;
        private readonly IReportReadinessService _reportReadinessService;

        /// <summary>
        /// The notifiers are assigned from outside and are never set here, so they must be in place
        /// before any export runs. Toaster shows the success toast after each export, and
        /// QuickToaster is handed to ExportCsv for its own toast.
        /// </summary>
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }
        public string Title { get; set; } = "Stock Parts";
        /// <summary>
        /// Replaced by the job's finish list at the start of each LoadItems run.
        /// </summary>
        public List<Finish> Finishes = new();

        /// <summary>
        /// The scalar values behind FinishName through Multiplier are overwritten once per stock
        /// item in LoadItems. After a load they hold the last item's values, and an empty stock
        /// list leaves them as they were.
        /// </summary>
        private string _finishName;
        private bool _isInventoryItem;
        private int _displayedResults;
        private int _totalResults;
        private StockItemWrapper _selectedItem;
        private Vendor _vendor;
        private bool _isBusy;
        private ObservableCollection<Elevation> _elevations;
        private int _stockNumberOf;
        private double _weight;
        private decimal _cost;
        private float _multiplier;
        /// <summary>
        /// These backing fields hold lazily built commands: each is created on the first read of
        /// its property and reused after that.
        /// </summary>
        private DelegateCommand _exportForTigerStopCommand;
        private DelegateCommand _exportForTigerStopNotOptimizedCommand;
        private DelegateCommand _exportToCSVCommand;

        /// <summary>
        /// Assigned from outside. OpenInventory calls it without a null check, so it must be set
        /// before that command runs.
        /// </summary>
        public FendeVio.UI.Common.Prism.IWindowManager WindowManager { get; set; }

        public string FinishName {
            get => _finishName;
            set => SetProperty(ref _finishName, value);
        }

        public bool IsInventoryItem {
            get => _isInventoryItem;
            set => SetProperty(ref _isInventoryItem, value);
        }

        /// <summary>
        /// LoadItems clears this collection and then adds one wrapper per stock item in the final
        /// sort order, so bound grids see a reset followed by individual adds.
        /// </summary>
        private ObservableRangeCollection<StockItemWrapper> _stockItems = new ObservableRangeCollection<StockItemWrapper>();
        public ObservableRangeCollection<StockItemWrapper> StockItems {
            get => _stockItems;
            set => SetProperty(ref _stockItems, value);
        }

        /// <summary>
        /// Holds one summary row per part number and finish pair. It is cleared at the start of
        /// LoadItems and re-sorted at the end.
        /// </summary>
        private ObservableRangeCollection<TotalYieldItem> _stockYields = new ObservableRangeCollection<TotalYieldItem>();
        public ObservableRangeCollection<TotalYieldItem> StockYields {
            get => _stockYields;
            set => SetProperty(ref _stockYields, value);
        }

        /// <summary>
        /// Rebuilt on every load from the inventory in the cached job model.
        /// </summary>
        private ObservableRangeCollection<InventoryItemWrapper> _inventory = new ObservableRangeCollection<InventoryItemWrapper>();
        public ObservableRangeCollection<InventoryItemWrapper> Inventory {
            get => _inventory;
            set => SetProperty(ref _inventory, value);
        }

        /// <summary>
        /// Gets one entry per job part. There is no Distinct, so two parts with the same number
        /// appear twice.
        /// </summary>
        public ObservableRangeCollection<string> PartNumbers { get; set; } = new ObservableRangeCollection<string>();

        public int DisplayedResults {
            get => _displayedResults;
            set => SetProperty(ref _displayedResults, value);
        }

        public int TotalResults {
            get => _totalResults;
            set => SetProperty(ref _totalResults, value);
        }

        public StockItemWrapper SelectedItem {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public Vendor Vendor {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        public bool IsBusy {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ObservableCollection<Elevation> Elevations {
            get => _elevations;
            set => SetProperty(ref _elevations, value);
        }

        public int StockNumberOf {
            get => _stockNumberOf;
            set => SetProperty(ref _stockNumberOf, value);
        }

        public double Weight {
            get => _weight;
            set => SetProperty(ref _weight, value);
        }

        public decimal Cost {
            get => _cost;
            set => SetProperty(ref _cost, value);
        }

        public float Multiplier {
            get => _multiplier;
            set => SetProperty(ref _multiplier, value);
        }

        /// <summary>
        /// Is null whenever no job is open. Every export treats a null name as a reason to stop
        /// without writing anything.
        /// </summary>
        public string JobName => _appService.Job?.Name;

        /// <summary>
        /// Stores the injected services. The inventory and print commands are built here, while the
        /// export commands are built lazily by their properties.
        /// </summary>
        public StockListViewModel(
            IMessageDialog messageDialog,
            IAppService appService,
            IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService,
            IUserSettingsService userSettingsService,
            IGridSortService gridSortService,
            IApiClient apiClient,
            IFileService fileService,
            IErrorListService errorListService,
            IReportReadinessService reportReadinessService,
            IErrorLogger errorLogger,
            IReportService reportService) : base(localUserSettingsService, eventAggregator) {
            _messageDialog = messageDialog;
            _appService = appService;
            _eventAggregator = eventAggregator;
            _localUserSettingsService = localUserSettingsService;
            _userSettingsService = userSettingsService;
            _gridSortService = gridSortService;
            _apiClient = apiClient;
            _fileService = fileService;
            _errorLogger = errorLogger;
            _reportService = reportService;
            _errorListService = errorListService;
            _reportReadinessService = reportReadinessService;

            OpenInventoryCommand = new DelegateCommand(OpenInventory);
            PrintListCommand = new DelegateCommand<RadGridView>(PrintListCommandExecute);
            PrintStockReportCommand = new DelegateCommand(PrintStockReportCommandAction);
        }

        /// <summary>
        /// Runs as async void, so any exception from LoadItems, including the null job and null
        /// cache checks, is shown in a dialog instead of escaping the handler.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext) {
            try {
                await LoadItems();
            }
            catch (Exception e) {
                _messageDialog.ShowException(e);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) {
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation request rather than
        /// creating a new view model.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) {
            return true;
        }

        // Load the stock cuts list to populate the grid (including all the calculated properties for the grid).
        private async Task LoadItems() {
            // Both the job and its data cache must exist because the rest of the method reads from
            // them without further checks.
            if (_appService.Job == null) {
                throw new InvalidOperationException("Cannot load Stock List items when the job is null");
            }

            if (_appService.JobDataCache == null) {
                throw new InvalidOperationException("Cannot load Stock List items when the job data cache is null");
            }

            Finishes = _appService.Job.Finishes;

            // Both collections are emptied first so that repeated loads replace rows rather than
            // append duplicates.
            StockItems.Clear();
            StockYields.Clear();
            var stockItemsTemp = _appService.JobDataCache.StockList ?? new List<StockListItem>();

            if (stockItemsTemp != null) {
                // Applies the column and direction saved by SavePin. The order is left as given
                // when no direction is saved or the column name is not recognized.
                stockItemsTemp = SortItems(stockItemsTemp);
            }

            // Falls back to part number order only when no sort direction is stored. When a
            // direction is saved, the order from SortItems is kept even if its column name was not
            // matched.
            if (!HasSavedSort()) {
                stockItemsTemp = stockItemsTemp.OrderBy(p => p.PartNumber).ToList();
            }

            // Calculate averages per part number and finish
            foreach (var item in stockItemsTemp.GroupBy(i => new { i.PartNumber, i.FinishId }).OrderBy(g => g.Key.PartNumber)) {
                var yields = new List<double>();
                var firstItem = item.First();
                var totalYield = new TotalYieldItem(firstItem.PartNumber, firstItem.Length,
                    firstItem.HeadCleanup, firstItem.TailCleanup) {
                    Description = firstItem.Description, FinishName = firstItem.FinishName
                };

                double sumUsed = 0, sumDrop = 0;
                foreach (var stockItem in item) {
                    sumUsed += stockItem.Used;
                    sumDrop += stockItem.Drop;
                    yields.Add(stockItem.Yield);
                }

                // Every group has at least one item, so the count is never zero. For example,
                // yields of 80, 90 and 95 sum to 265, and 265 / 3 = 88.333…, which rounds to
                // 88.33.
                var sumAverage = yields.Sum();
                var itemCount = yields.Count();
                var avg = sumAverage / itemCount;
                totalYield.TotalYield = Math.Round(avg, 2);
                totalYield.TotalUsed = sumUsed;
                totalYield.TotalDrop = sumDrop;

                StockYields.Add(totalYield);
            }

            // Wrap each stock item with StockItemWrapper
            // The StockItemWrapper object is where all the properties/logic are for the actual grid
            foreach (var i in stockItemsTemp) {
                // Each iteration overwrites these view-level values, so they end up describing the
                // last stock item in sort order.
                FinishName = i.FinishName;
                StockNumberOf = i.StockNumberOf;
                Multiplier = i.Multiplier;
                Cost = i.Cost;
                Weight = i.Weight;

                StockItems.Add(new StockItemWrapper(i));
            }

            // When the vendor has not been loaded yet, it is fetched by id and stored on the job,
            // so later loads of the same job skip the API call.
            if (_appService.Job.Vendor == null) {
                Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                _appService.Job.Vendor = Vendor;
            }
            else {
                Vendor = _appService.Job.Vendor;
            }

            Inventory.Clear();
            foreach (var i in _appService.JobDataCache.Model.Inventory) {
                Inventory.Add(new InventoryItemWrapper(i));
            }

            PartNumbers.Clear();
            foreach (var p in _appService.Job.Parts.Select(p => p.PartNumber)) {
                PartNumbers.Add(p);
            }

            // A new collection is assigned rather than the old one being refilled, which raises a
            // single property change for the whole list.
            Elevations = new ObservableCollection<Elevation>(_appService.Job.Elevations);
            
            // The summaries are re-sorted by part number and swapped in with one range replace.
            // LINQ OrderBy is stable, so rows for the same part keep their relative order.
            var stockYields = StockYields.OrderBy(y => y.PartNumber).ToList();
            StockYields.ReplaceRange(stockYields);
        }

        /// <summary>
        /// Reads the stored direction as text and compares it with the text of SortingState.None.
        /// It returns true for a stored Ascending or Descending value, or for any other non-None
        /// string.
        /// </summary>
        private bool HasSavedSort() {
            var setting = _gridSortService.LoadSortSetting("StockSortValue", SortingState.None).ToString();

            setting ??= SortingState.None.ToString();

            return setting != SortingState.None.ToString();
        }

        /// <summary>
        /// Uses two saved settings: the column key, which defaults to "PartNumbers", and the
        /// direction. For example, the column "Yield" with direction "Descending" puts the
        /// highest-yield pieces first. The column keys must match the strings SavePin stores,
        /// including "Stock Length" with its space.
        /// </summary>
        private List<StockListItem> SortItems(List<StockListItem> parts) {
            string header = _gridSortService.LoadSortSetting("StockListSortColumn", "PartNumbers").ToString() ?? "PartNumbers";
            string sortValue =
                (_gridSortService.LoadSortSetting("StockSortValue", SortingState.None)).ToString();

            sortValue ??= SortingState.None.ToString();

            if (sortValue == SortingState.Ascending.ToString()) {
                if (header == "PartNumbers") {
                    parts = parts.OrderBy(p => p.PartNumber).ToList();
                }
                else if (header == "StockNumber") {
                    parts = parts.OrderBy(p => p.StockNumber).ToList();
                }
                else if (header == "Description") {
                    parts = parts.OrderBy(p => p.Description).ToList();
                }
                else if (header == "Stock Length") {
                    parts = parts.OrderBy(p => p.Length).ToList();
                }
                else if (header == "Used") {
                    parts = parts.OrderBy(p => p.Used).ToList();
                }
                else if (header == "Drop") {
                    parts = parts.OrderBy(p => p.Drop).ToList();
                }
                else if (header == "Yield") {
                    parts = parts.OrderBy(p => p.Yield).ToList();
                }
                else if (header == "Finish") {
                    parts = parts.OrderBy(p => p.FinishName).ToList();
                }
                else if (header == "QuantityOfCuts") {
                    // The quantity-of-cuts column sorts on the number of pieces cut from each
                    // stock length.
                    parts = parts.OrderBy(p => p.Pieces.Count).ToList();
                }
                else if (header == "CutPieces") {
                    parts = parts.OrderBy(p => p.CutPieces).ToList();
                }
                else if (header == "Inventory") {
                    parts = parts.OrderBy(p => p.IsInventoryItem).ToList();
                }
            }
            else if (sortValue == SortingState.Descending.ToString()) {
                if (header == "PartNumbers") {
                    parts = parts.OrderByDescending(p => p.PartNumber).ToList();
                }
                else if (header == "StockNumber") {
                    parts = parts.OrderByDescending(p => p.StockNumber).ToList();
                }
                else if (header == "Description") {
                    parts = parts.OrderByDescending(p => p.Description).ToList();
                }
                else if (header == "Stock Length") {
                    parts = parts.OrderByDescending(p => p.Length).ToList();
                }
                else if (header == "Used") {
                    parts = parts.OrderByDescending(p => p.Used).ToList();
                }
                else if (header == "Drop") {
                    parts = parts.OrderByDescending(p => p.Drop).ToList();
                }
                else if (header == "Yield") {
                    parts = parts.OrderByDescending(p => p.Yield).ToList();
                }
                else if (header == "Finish") {
                    parts = parts.OrderByDescending(p => p.FinishName).ToList();
                }
                else if (header == "QuantityOfCuts") {
                    parts = parts.OrderByDescending(p => p.Pieces.Count).ToList();
                }
                else if (header == "CutPieces") {
                    parts = parts.OrderByDescending(p => p.CutPieces).ToList();
                }
                else if (header == "Inventory") {
                    parts = parts.OrderByDescending(p => p.IsInventoryItem).ToList();
                }
            }

            return parts;
        }

        /// <summary>
        /// Stores the grid's column name and sort direction as strings. SortItems and HasSavedSort
        /// read these on the next load, so a sort chosen by the user survives reloads.
        /// </summary>
        public void SavePin(string uniqueName, SortingState sortingState) {
            _gridSortService.SaveSortSetting("StockListSortColumn", uniqueName);
            _gridSortService.SaveSortSetting("StockSortValue", sortingState.ToString());
        }

        // Export the CSV specifically formatted for the Stop
        public DelegateCommand ExportForTigerStopCommand =>
            _exportForTigerStopCommand ?? (_exportForTigerStopCommand = new DelegateCommand(ExportForTigerStop));

        /// <summary>
        /// Missing job or cache data stops the export silently. Only a missing stock list shows a
        /// message, because the optimized export needs the stock list computed for the job.
        /// </summary>
        private async void ExportForTigerStop() {
            try {
                if (_appService.Job == null) {
                    return;
                }

                if (_appService.JobDataCache == null) {
                    return;
                }

                if (_appService.JobDataCache.StockList == null) {
                    _messageDialog.ShowMessage("The stock list does not appear to be ready for export", "Not Ready");
                    return;
                }

                if (_reportReadinessService.JobHasErrorsPrompt()) {
                    return;
                }

                string jobName = JobName;
                if (jobName == null) {
                    return;
                }

                // A null path means the user cancelled the save dialog, so no file is written.
                var path = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(jobName,
                    "TigerStopCutList", "csv files (*.csv)|*.csv", ".csv");
                if (path == null) {
                    return;
                }

                // The drop cut is left out of this export. The cut order comes from team settings,
                // which are fetched before the file is written.
                var options = new CutListExportOptions { IncludeDropCut = false };
                var cutListExportService = new TigerStopCsvExportService();
                var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();

                cutListExportService.ExportOptimizedCutListToFile(_appService.Job,
                    _appService.JobDataCache.StockList, path, options, teamSettings.CutOrder);

                Toaster.ShowSuccessfulExportWithOpenFileLocationAction(path, _fileService);
            } catch (Exception ex) {
                // The failure is wrapped with an export-specific message before it is passed to
                // the error logger.
                await _errorLogger.Catch(new Exception("Error while creating Tiger Stop export", ex), true);
            }
        }

        // Export the calc for the tiger stop, but don't let it figure out a CSV order or optimize it at all.
        public DelegateCommand ExportForTigerStopNotOptimizedCommand =>
            _exportForTigerStopNotOptimizedCommand ?? (_exportForTigerStopNotOptimizedCommand = new DelegateCommand(ExportForTigerStopNotOptimized));

        /// <summary>
        /// Writes the cut list as entered rather than the optimized stock layout. It reads each
        /// cached elevation's unexpanded cut list, so it does not check the stock list.
        /// </summary>
        private async void ExportForTigerStopNotOptimized() {
            try {
                if (_appService.Job == null) {
                    return;
                }

                if (_appService.JobDataCache == null) {
                    return;
                }

                if (_reportReadinessService.JobHasErrorsPrompt()) {
                    return;
                }

                string jobName = JobName;
                if (jobName == null) {
                    return;
                }

                var path = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(jobName,
                    "TigerStopCutListNotOptimized", "csv files (*.csv)|*.csv", ".csv");
                if (path == null) {
                    return;
                }

                var cutListExportService = new TigerStopCsvExportService();
                var cutListItems = new List<CutListItem>();
                // The cut lists are concatenated in the enumeration order of the elevation
                // dictionary's values.
                foreach (var elev in _appService.JobDataCache.Elevations.Values) {
                    cutListItems.AddRange(elev.UnexpandedCutList);
                }

                cutListExportService.ExportNonOptimizedCutListToFile(_appService.Job, cutListItems.ToList(), path);
                
                Toaster.ShowSuccessfulExportWithOpenFileLocationAction(path, _fileService);
            } catch (Exception ex) {
                await _errorLogger.Catch(new Exception("Error while creating Tiger Stop export", ex), true);
            }
        }

        public DelegateCommand ExportToCSVCommand =>
            _exportToCSVCommand ?? (_exportToCSVCommand = new DelegateCommand(ExportToCSV));

        /// <summary>
        /// Exports the wrapped rows in the order of the StockItems collection, which is the order
        /// from LoadItems, not any later re-sort done in the grid.
        /// </summary>
        private async void ExportToCSV() {
            try {
                if (_reportReadinessService.JobHasErrorsPrompt()) {
                    return;
                }

                string jobName = JobName;
                if (jobName == null) {
                    return;
                }

                var path = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(jobName,
                    "CutList", "csv files (*.csv)|*.csv", ".csv");
                if (path == null) {
                    return;
                }

                var items = StockItems.ToList();
                // The writer is passed to ExportCsv, which disposes it through the CsvWriter when
                // writing finishes.
                TextWriter textWriter = new StreamWriter(path);
                ExportCsv(items, textWriter, _reportReadinessService, QuickToaster, path);
                Toaster.ShowSuccessfulExportWithOpenFileLocationAction(path, _fileService);
            } catch (Exception ex) {
                await _errorLogger.Catch(new Exception("Error while exporting to CSV.", ex), true);
            }
        }

        /// <summary>
        /// Public and static so it can run with any list, writer and notifier. It runs the
        /// readiness prompt again and returns before writing if that prompt reports errors. Each
        /// item becomes one row of sixteen fields.
        /// </summary>
        public static void ExportCsv(List<StockItemWrapper> items, TextWriter textWriter,
            IReportReadinessService reportReadinessService, Notifier toaster, string path) {
            if (reportReadinessService.JobHasErrorsPrompt()) {
                return;
            }

            // en-US formatting fixes number output, such as a period for the decimal point,
            // whatever the user's regional settings are.
            var invariantCulture = new CultureInfo("en-US");
            // Passing false for leaveOpen makes disposing the CsvWriter also close the underlying
            // writer, which flushes the file when the using block ends.
            using (var csv = new CsvWriter(textWriter, invariantCulture, false)) {
                // The header line is written straight to the writer before any field, so it is the
                // file's first line. Its column order must match the WriteField calls below.
                textWriter.WriteLine(
                    @"Part Number, Description, Stock Number, Quantity Of Cuts, Length, Used, Drop, Waste, Yield, Weight, Cost, Multiplier, Finish Name, Pieces Qty, Cut Pieces, Inventory Item");

                foreach (var item in items) {
                    csv.WriteField(item.PartNumber);
                    csv.WriteField(item.Description);
                    csv.WriteField(item.StockNumber);
                    csv.WriteField(item.Cuts);
                    csv.WriteField(item.Length);
                    csv.WriteField(item.Used);
                    csv.WriteField(item.Drop);
                    csv.WriteField(item.Waste);
                    csv.WriteField(item.Yield);
                    csv.WriteField(item.Weight);
                    csv.WriteField(item.Cost);
                    csv.WriteField(item.Multiplier);
                    csv.WriteField(item.FinishName);
                    csv.WriteField(item.PiecesCount);
                    csv.WriteField(item.CutPieces);
                    csv.WriteField(item.IsInventoryItem);

                    // Ends the current row so that the next item starts on a new line.
                    csv.NextRecord();
                }
            }

            // Clicking the toast opens Explorer with the new file selected.
            toaster.ShowSuccess($"Cut List CSV created: {path}", new MessageOptions {
                UnfreezeOnMouseLeave = true,
                NotificationClickAction = n => { Process.Start("explorer.exe", $"/select, \"{path}\""); }
            });
        }

        public DelegateCommand<RadGridView> PrintListCommand { get; set; }

        /// <summary>
        /// Previews the grid instance the view passes in as the command parameter, so the printout
        /// reflects that grid.
        /// </summary>
        private void PrintListCommandExecute(RadGridView gridView) {
            if (_reportReadinessService.JobHasErrorsPrompt()) {
                return;
            }

            gridView.PrintPreview("Stock Items");
        }

        public ICommand PrintStockReportCommand { get; set; }

        private void PrintStockReportCommandAction() {
            if (_reportReadinessService.JobHasErrorsPrompt()) {
                return;
            }

            // Unlike the grid print, this opens the optimized cut list report from the report
            // service rather than the on-screen grid.
            _reportService.ShowReport(CalvobexReport.OptimizedCutListReport);
        }

        public ICommand OpenInventoryCommand { get; }

        /// <summary>
        /// Reloads after the ShowDialog call returns, so changes to inventory show up in the grid
        /// and inventory list. Load errors are shown in a dialog.
        /// </summary>
        public async void OpenInventory() {
            WindowManager.ShowDialog("InventoryView");

            try {
                await LoadItems();
            }
            catch (Exception e) {
                _messageDialog.ShowException(e);
            }
        }

        /// <summary>
        /// These job lifecycle callbacks do nothing, so job changes reach this view only through
        /// navigation and the part-saved event.
        /// </summary>
        public void OnActiveJobChangedAndLoaded(Job job) { }
        public void OnActiveJobClosed() { }
        
        /// <summary>
        /// Removes the handler so that a closed pane stops reloading when parts are saved.
        /// </summary>
        public void Closed() {
            _eventAggregator.GetEvent<PartSavedEvent>().Unsubscribe(OnJobPartSaved);
        }

        public void Opening() {
            // Unsubscribing first means that calling Opening more than once still leaves exactly
            // one subscription. The handler is delivered on the UI thread because LoadItems
            // changes bound collections.
            _eventAggregator.GetEvent<PartSavedEvent>().Unsubscribe(OnJobPartSaved);
            _eventAggregator.GetEvent<PartSavedEvent>().Subscribe(OnJobPartSaved, ThreadOption.UIThread);
        }

        /// <summary>
        /// Ignores saves that do not belong to the open job's vendor. Reload errors go to the error
        /// logger instead of a dialog.
        /// </summary>
        private async void OnJobPartSaved(PartSavedEventArgs args) {
            if (!IsJobPartSaveForOpenJob(args)) {
                return;
            }

            try {
                await LoadItems();
            }
            catch (Exception ex) {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        /// <summary>
        /// Accepts only job-scoped saves for the vendor of the open job. For example, if the job's
        /// VendorId is empty and its Vendor has Id "v1", only events whose VendorId is "v1" trigger
        /// a reload.
        /// </summary>
        private bool IsJobPartSaveForOpenJob(PartSavedEventArgs args) {
            if (args.Scope != ObjectScope.Job) {
                return false;
            }

            var job = _appService.Job;
            if (job == null) {
                return false;
            }

            // The job's own vendor id is preferred, and the loaded Vendor object's id is the
            // fallback. Without either id, no event can match.
            var vendorId = string.IsNullOrEmpty(job.VendorId) ? job.Vendor?.Id : job.VendorId;
            if (string.IsNullOrEmpty(vendorId)) {
                return false;
            }

            return args.VendorId == vendorId;
        }

        /// <summary>
        /// A per part-number-and-finish summary row. It reuses the StockListItem constructor for
        /// length and cleanup, and LoadItems fills the totals and the rounded average yield.
        /// </summary>
        public class TotalYieldItem : StockListItem {
            public TotalYieldItem(string partNumber, double length, double headCleanup, double tailCleanup) : base(partNumber, length, headCleanup, tailCleanup) {
            }

            public double TotalYield { get; set; }
            public double TotalUsed { get; set; }
            public double TotalDrop { get; set; }
            public int TotalPieces { get; set; }
        }
    }
}
