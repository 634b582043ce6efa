/*
 * Backs the job's cut list pane. LoadItems reads the current job and its data cache and turns
 * every elevation's unexpanded cuts into grid rows, and event handlers replace those rows when
 * processing or elevation edits change them. User edits (adding, deleting, changing or reverting
 * cuts) are written as cut list modifications on the job and mirrored into the per-elevation
 * caches. The affected parts are then re-optimized, the elevations reprocessed and the job saved.
 * Exports and reports read the same cache, and when the grid has column filters they are narrowed
 * to the visible rows by composite text keys. Opening must run before events reach the handlers,
 * and Closed removes those subscriptions.
 */
using CsvHelper;
using CsvHelper.Configuration;
using FluentValidation;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using MongoDB.Bson;
using Prism.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services.Exports;
using FendeVio.Core.Util;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.Reports.Data;
using Telerik.Reporting;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Modules.Main.Docking;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.UI.Main.Reports;

namespace FendeVio.Modules.Main.UI.CutList;

public class JobCutListViewModel : FractionViewModel, INavigationAware, IJobAwareDocumentPaneModel, IWindowManagerAware, IToasterAware
{
    /// <summary>
    /// Seconds allowed for each ProcessElevations call. Every add, edit, delete and revert path
    /// passes this same value, whether it reprocesses one elevation or all of them.
    /// </summary>
    private const int ProcessElevationsTimeoutSeconds = 30;

    private readonly IEventAggregator _eventAggregator;
    private readonly IMessageDialog _messageDialog;
    private readonly IAppService _appService;
    private readonly IJobProcessingEngine _jobProcessingEngine;
    private readonly IApiClient _apiClient;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IErrorLogger _errorLogger;
    private readonly IFileService _fileService;
    private readonly IDataCacheClient _dataCacheClient;
    private readonly IErrorListService _errorListService;
    private readonly IReportReadinessService _reportReadinessService;
    private readonly IReportService _reportService;
    private readonly IFendeVioReportDataSource _fendeVioReportDataSource;

    /// <summary>
    /// Maps each assembly type to its dropdown display text. It is built once in the constructor
    /// and handed to every CutListGridItemViewModel, so rows share one lookup. ToDictionary throws
    /// if two dropdown items share a value.
    /// </summary>
    public readonly IReadOnlyDictionary<AssemblyType, string> _assemblyTypeToDescriptionMap;
    public IEnumerable<DropdownItem<AssemblyType>> AssemblyTypes { get; } = DropdownItem.GetAssemblyTypes();

    #region Active elevation filter & chaining

    /// <summary>
    /// Drives three behaviours. Selection highlights are published only while it is on, and
    /// OpenAddCutView preselects the active elevation only while it is on. Together with
    /// _isSplitEnabled it also decides the navigation suppression state.
    /// </summary>
    private bool _isFilterByActiveElevationEnabled = false;
    private bool _isSplitEnabled = false;

    /// <summary>
    /// Mirrors a roaming user setting. OnNavigatedTo writes the loaded value straight into this
    /// field so loading does not call SaveChainedSetting. Only the IsChained setter writes a change
    /// back.
    /// </summary>
    private bool _isChained = false;

    /// <summary>
    /// Code of the active elevation. Opening seeds it and OnActiveElevationMetadataChanged keeps it
    /// current. It is null when no elevation metadata is active.
    /// </summary>
    private string? _activeElevationCode;

    private DelegateCommand? _toggleElevationFilterCommand;

    /// <summary>
    /// Rebuilt on each LoadItems from the job cache model's parts, keyed by part number. A
    /// duplicate part number makes ToDictionary throw, and LoadItems logs that failure.
    /// </summary>
    private Dictionary<string, Part>? _jobPartsByPartNumber;

    /// <summary>
    /// Runs on the UI thread once Opening subscribes it. Null metadata clears the code, which turns
    /// off elevation preselection in OpenAddCutView.
    /// </summary>
    private void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
    {
        ActiveElevationCode = args.ElevationMetadata?.Code;
    }

    public bool IsFilterByActiveElevationEnabled
    {
        get => _isFilterByActiveElevationEnabled;
        set
        {
            if (SetProperty(ref _isFilterByActiveElevationEnabled, value))
            {
                // Turning the filter off publishes empty highlight args, so a highlight left by
                // the last selection is cleared. Turning it on publishes no highlight until a row
                // is selected.
                if (!value)
                    _eventAggregator.GetEvent<CutListItemSelectedForHighlightEvent>()
                        .Publish(new CutListItemSelectedForHighlightArgs());
                PublishNavigationSuppressionState();
            }
        }
    }

    /// <summary>
    /// RevertCommand is enabled only while the selection has items, so it must re-query CanExecute
    /// on every add, remove or reset of SelectedItems. DeleteCutsCommand is refreshed the same way.
    /// </summary>
    private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        RevertCommand.RaiseCanExecuteChanged();
        DeleteCutsCommand.RaiseCanExecuteChanged();
    }

    public bool IsSplitEnabled
    {
        get => _isSplitEnabled;
        set
        {
            // Split mode lifts navigation suppression even while the filter is on, so a change is
            // republished at once.
            if (SetProperty(ref _isSplitEnabled, value))
            {
                PublishNavigationSuppressionState();
            }
        }
    }

    public bool IsChained
    {
        get => _isChained;
        set
        {
            if (SetProperty(ref _isChained, value))
            {
                // Only a real change is persisted, because SetProperty returns false for an equal
                // value.
                SaveChainedSetting(value);
            }
        }
    }

    public string? ActiveElevationCode
    {
        get => _activeElevationCode;
        private set => SetProperty(ref _activeElevationCode, value);
    }

    /// <summary>
    /// Created on first access and then reused, so bindings keep one command instance. The other
    /// commands in this class follow the same pattern.
    /// </summary>
    public DelegateCommand ToggleElevationFilterCommand => _toggleElevationFilterCommand ??= new DelegateCommand(() =>
    {
        IsFilterByActiveElevationEnabled = !IsFilterByActiveElevationEnabled;
    });
    #endregion

    #region IToasterAware and IWindowManagerAware

    /// <summary>
    /// Assigned from outside after construction. The null! initializers only silence nullable
    /// warnings, and the export commands use Toaster without a null check, so it must be set before
    /// they run.
    /// </summary>
    public Notifier Toaster { get; set; } = null!;
    public Notifier QuickToaster { get; set; } = null!;
    public Notifier ToasterQuickTip { get; set; } = null!;

    /// <summary>
    /// Opens the add-cut, export and label dialogs. Only OpenAddCutView reads what ShowDialog
    /// returns.
    /// </summary>
    public IWindowManager WindowManager { get; set; } = null!;

    #endregion

    /// <summary>
    /// Only stores dependencies and prepares the selection collection and the assembly type map. No
    /// job data is read here; LoadItems and Opening do that when the pane is shown.
    /// </summary>
    public JobCutListViewModel(
        IEventAggregator eventAggregator,
        IMessageDialog messageDialog,
        IAppService appService,
        IJobProcessingEngine jobProcessingEngine,
        IApiClient apiClient,
        ILocalUserSettingsService localUserSettingsService,
        IUserSettingsService userSettingsService,
        IErrorLogger errorLogger,
        IFileService fileService,
        IDataCacheClient dataCacheClient,
        IErrorListService errorListService,
        IReportReadinessService reportReadinessService,
        IReportService reportService,
        IFendeVioReportDataSource fendeVioReportDataSource)
        : base(localUserSettingsService, eventAggregator)
    {
        _eventAggregator = eventAggregator;
        _messageDialog = messageDialog;
        _appService = appService;
        _jobProcessingEngine = jobProcessingEngine;
        _apiClient = apiClient;
        _userSettingsService = userSettingsService;
        _errorLogger = errorLogger;
        _fileService = fileService;
        _dataCacheClient = dataCacheClient;

        // Created here rather than left null so the CollectionChanged hook is attached once.
        // Assigning another collection through SelectedItems later does not move this handler to
        // it.
        _selectedItems = new ObservableCollection<CutListGridItemViewModel>();
        _selectedItems.CollectionChanged += SelectedItems_CollectionChanged;
        _errorListService = errorListService;
        _reportReadinessService = reportReadinessService;
        _reportService = reportService;
        _fendeVioReportDataSource = fendeVioReportDataSource;

        _assemblyTypeToDescriptionMap = AssemblyTypes.ToDictionary(at => at.Value, at => at.DisplayText);
    }

    /// <summary>
    /// Holds the grid's currently filtered rows; null is read as "no column filter". The cut list
    /// exports and stock filters test this value. The report callbacks and the optimized export
    /// test HasActiveGridFilters instead.
    /// </summary>
    public Telerik.Windows.Controls.GridView.DataItemCollection? ExportRows { get; set; }
    public bool HasActiveGridFilters { get; set; }

    #region Document pane awareness

    private bool _isActive;

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }

    #endregion

    /// <summary>
    /// Built by RefreshJobCutList from Elevations and reused by CutListUpdatedHandler for new rows.
    /// It stays null until the first successful refresh, and the handler throws in that case.
    /// </summary>
    public Dictionary<string, Elevation>? ElevationsById { get; private set; }

    private string _title = "Cut List";

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    private ObservableCollection<CutListGridItemViewModel> _cutListItems = new();

    public ObservableCollection<CutListGridItemViewModel> CutListItems
    {
        get => _cutListItems;
        set => SetProperty(ref _cutListItems, value);
    }

    private CutListGridItemViewModel? _selectedItem;

    public CutListGridItemViewModel? SelectedItem
    {
        get => _selectedItem;
        set
        {
            // SetProperty's result is ignored, so setting the same row again still republishes the
            // highlight. PublishHighlightEvent then checks the filter flag.
            SetProperty(ref _selectedItem, value);
            PublishHighlightEvent();
        }
    }

    /// <summary>
    /// With the filter on, selecting a row sends its key and elevation ID so subscribers can
    /// highlight it. Clearing the selection sends empty args.
    /// </summary>
    private void PublishHighlightEvent()
    {
        // Only publish when enabled.
        if (!_isFilterByActiveElevationEnabled) return;

        var args = _selectedItem == null
            ? new CutListItemSelectedForHighlightArgs()
            : new CutListItemSelectedForHighlightArgs
            {
                Key = _selectedItem.Key,
                ElevationId = _selectedItem.ElevationId,
            };
        _eventAggregator.GetEvent<CutListItemSelectedForHighlightEvent>().Publish(args);
    }

    private ObservableCollection<CutListGridItemViewModel>? _selectedItems;

    public ObservableCollection<CutListGridItemViewModel>? SelectedItems
    {
        get => _selectedItems;
        set => SetProperty(ref _selectedItems, value);
    }

    private ObservableCollection<string>? _partNumbers;

    public ObservableCollection<string>? PartNumbers
    {
        get => _partNumbers;
        set => SetProperty(ref _partNumbers, value);
    }

    /// <summary>
    /// LoadItems fills this with only the vendor parts whose handling is AlwaysInclude.
    /// AddCutListItemToJob appends any catalog part it pulls into the job.
    /// </summary>
    private ObservableCollection<Part> _allParts = new();

    public ObservableCollection<Part> AllParts
    {
        get => _allParts;
        set => SetProperty(ref _allParts, value);
    }

    private ObservableCollection<Elevation> _elevation = new();

    public ObservableCollection<Elevation> Elevations
    {
        get => _elevation;
        set => SetProperty(ref _elevation, value);
    }

    private Vendor? _vendor;

    public Vendor? Vendor
    {
        get => _vendor;
        set => SetProperty(ref _vendor, value);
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

    /// <summary>
    /// Reloads everything the grid shows from the current job: elevations, the vendor, the
    /// AlwaysInclude parts and, last, the rows through RefreshJobCutList. It is re-run whole on
    /// navigation, on job change and on elevation add or delete, so each collection is cleared
    /// before it is refilled.
    /// </summary>
    public async Task LoadItems()
    {
        try
        {
            // Both null checks throw into the catch below, which logs without a message. A load
            // with no job open therefore leaves the grid as it was.
            if (_appService.JobDataCache is null)
            {
                throw new NullReferenceException("JobDataCache was unexpectedly null.");
            }

            if (_appService.Job is null)
            {
                throw new NullReferenceException("Job was unexpectedly null");
            }

            IsBusy = true;

            // A duplicate part number makes ToDictionary throw. The whole load is then logged and
            // abandoned, with IsBusy cleared.
            _jobPartsByPartNumber = _appService.JobDataCache.Model.Parts.ToDictionary(p => p.PartNumber);
            Elevations.Clear();
            Elevations.AddRange(_appService.Job.Elevations);

            // The vendor is fetched from the API once and stored back on the job, so later loads
            // for the same job skip the request.
            if (_appService.Job.Vendor is null)
            {
                Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                _appService.Job.Vendor = Vendor;
            }
            else
            {
                Vendor = _appService.Job.Vendor;
            }

            AllParts.Clear();
            var allParts = await _dataCacheClient.GetParts(Vendor.Id, _appService.DatasetId);
            // Only parts flagged AlwaysInclude are kept, so AllParts starts as a subset of the
            // vendor's parts.
            AllParts.AddRange(allParts.Where(x => x.Handling == PartHandling.AlwaysInclude));

            RefreshJobCutList(_appService.JobDataCache);

            IsBusy = false;
        }
        catch (Exception ex)
        {
            // A failed load also clears IsBusy, so the view is not left stuck in its busy state.
            IsBusy = false;
            _errorLogger.Catch(ex, showMessage: false);
        }
    }

    // Returns the cut list items the user currently sees, respecting any active column filters.
    private IReadOnlyList<CutListGridItemViewModel> GetFilteredCutListItems()
    {
        if (ExportRows == null)
            return CutListItems.ToList(); // no filters active
        var filtered = ExportRows.OfType<CutListGridItemViewModel>().ToList();
        // The result is a new list, so callers can enumerate it while the grid's collections
        // change.
        return filtered.Count > 0 ? filtered : CutListItems.ToList(); // fall back to CutListItems if collection is empty
    }

    // Builds a normalized composite key string from the operator-relevant fields of a cut list item.
    private static string BuildFilterKey(string partNumber, string elevationKey, string? label, string? finishName, double length)
    {
        // The length is rounded to four decimals and trailing zeros are dropped using the
        // invariant culture, so the same cut gives the same key in every caller. Example: part P1,
        // elevation E1, no label, finish White and length 12.34567 give P1|E1||White|12.3457. A
        // length of 10.0 ends the key in |10. Null fields become empty segments.
        var roundedLength = Math.Round(length, 4).ToString("0.####", CultureInfo.InvariantCulture);

        return string.Join("|",
            partNumber ?? string.Empty,
            elevationKey ?? string.Empty,
            label ?? string.Empty,
            finishName ?? string.Empty,
            roundedLength);
    }

    // Used by Tiger Stop (filters by elevation ID).
    private HashSet<string> BuildFilterKeysByElevationId()
    {
        // Uses an ordinal set because keys must match exactly. The elevation segment is the
        // elevation ID, so these keys only match keys built from ElevationId, as in
        // GetFilteredCutListModels and GetFilteredStockListItems.
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var vm in GetFilteredCutListItems())
            keys.Add(BuildFilterKey(vm.PartNumber, vm.ElevationId, vm.Label, vm.FinishName, vm.Length));
        return keys;
    }

    // Used by reports (filters by elevation mark). Returns a distinct, ordered key list.
    private List<string> BuildOrderedFilterKeysByElevationMark()
    {
        // Report rows carry an elevation mark rather than an ID, so this variant keys on
        // ElevationMark. The seen set drops duplicate keys while ordered keeps first-seen order.
        // Example: two grid rows with equal part, mark, label, finish and length give one key.
        var ordered = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var vm in GetFilteredCutListItems())
        {
            var key = BuildFilterKey(vm.PartNumber, vm.ElevationMark, vm.Label, vm.FinishName, vm.Length);
            if (seen.Add(key))
                ordered.Add(key);
        }
        return ordered;
    }

    // Returns all CutListItem model objects from the job cache (source of truth for export/report generation).
    // When column filters are active, results are constrained to the cuts the user sees in the grid.
    private List<CutListItem> GetFilteredCutListModels()
    {
        if (_appService.JobDataCache is null)
            throw new NullReferenceException("JobDataCache was unexpectedly null.");

        // Reads the cache's unexpanded cut lists, which hold one item per cut with its quantity,
        // rather than the grid rows. Exports therefore work from the cache models.
        var allCuts = _appService.JobDataCache.Elevations.Values
            .SelectMany(e => e.UnexpandedCutList)
            .ToList();

        if (ExportRows == null)
            return allCuts; // no filters — export everything model-side

        var keys = BuildFilterKeysByElevationId();

        if (keys.Count == 0)
            return []; // filter returned no rows — export nothing

        // ShowLabel takes precedence over Label when the key is built. A cut whose key is not in
        // the visible set is dropped.
        return allCuts
            .Where(cut => keys.Contains(BuildFilterKey(cut.PartNumber, cut.ElevationId, cut.ShowLabel ?? cut.Label, cut.Finish?.Name, cut.Length)))
            .ToList();
    }

    // Returns stock list items where at least one piece matches the active filter.
    // Uses BuildFilterKeysByElevationId so keys match the StockListItem.Pieces CutListItem format.
    private List<StockListItem> GetFilteredStockListItems(List<StockListItem> stockList)
    {
        if (ExportRows == null)
            return stockList;

        // StockListItem.Pieces are CutListItems — use the same elevation-ID key as Tiger Stop.
        var keys = BuildFilterKeysByElevationId();

        if (keys.Count == 0)
            return [];

        // A stock is kept whole when any one of its pieces is visible, and its other pieces are
        // not removed. Example: a stock with pieces A and B, where only A is visible, is returned
        // with both.
        return stockList
            .Where(stock => stock.Pieces.Any(piece =>
                keys.Contains(BuildFilterKey(piece.PartNumber, piece.ElevationId, piece.ShowLabel ?? piece.Label, piece.Finish?.Name, piece.Length))))
            .ToList();
    }

    // Creates a filter callback for the optimized cut list report that keeps only the rows visible in the grid.
    private Func<IEnumerable<OptimizedCutReportListItem>, IEnumerable<OptimizedCutReportListItem>>
        CreateOptimizedCutFilterOverride()
    {
        // The keys and the filter flag are captured when the callback is created. The report
        // therefore filters against the grid as it was when the command ran, even if filters
        // change before the report asks for data. The key set is rebuilt from the list on each
        // call.
        var orderedKeys = BuildOrderedFilterKeysByElevationMark();
        var hasFilters = HasActiveGridFilters;

        return items =>
        {
            if (!hasFilters)
                return items; // no filters — normal report behaviour

            if (orderedKeys.Count == 0)
                return [];

            var keySet = new HashSet<string>(orderedKeys, StringComparer.Ordinal);

            return items.Where(item =>
                keySet.Contains(BuildFilterKey(item.PartNumber, item.ElevationMark, item.CutLabel, item.FinishName, item.CutLength)));
        };
    }

    // Creates a filter callback for the label report that keeps only the rows visible in the grid.
    private Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>>
        CreateLabelFilterOverride()
    {
        // Captures the keys and filter flag the same way as the optimized cut callback. It matches
        // label rows by part, elevation mark, cut label, finish and cut length.
        var orderedKeys = BuildOrderedFilterKeysByElevationMark();
        var hasFilters = HasActiveGridFilters;

        return items =>
        {
            if (!hasFilters)
                return items; // no filters — normal report behaviour

            if (orderedKeys.Count == 0)
                return [];

            var keySet = new HashSet<string>(orderedKeys, StringComparer.Ordinal);

            return items.Where(item =>
                keySet.Contains(BuildFilterKey(item.PartNumber, item.ElevationMark, item.CutLabel, item.FinishName, item.CutLength)));
        };
    }

    // Returns filtered optimized cut items respecting the export options.
    // Uses OptimizedCutSortAndFilterOverride to scope to visible rows.
    // Mirrors the report's own model prefilter: excludes cleanup cuts, respects
    // IncludeDropCut, and keeps stocks whose drop is in scope when component
    // filtering would orphan the drop.
    private List<OptimizedCutReportListItem> GetFilteredOptimizedCuts(CutListExportOptions options)
    {
        // The override lives on the shared report data source. It is set only around this one
        // GetOptimizedCuts call and cleared in finally, even on failure, so later reports from the
        // same source are not filtered.
        var hasFilters = HasActiveGridFilters;

        if (hasFilters)
            _fendeVioReportDataSource.OptimizedCutSortAndFilterOverride = CreateOptimizedCutFilterOverride();
        try
        {
            var items = _fendeVioReportDataSource.GetOptimizedCuts();
            return ApplyOptimizedCutExportOptions(items, options, hasFilters);
        }
        finally
        {
            _fendeVioReportDataSource.OptimizedCutSortAndFilterOverride = null;
        }
    }

    /// <summary>
    /// Identifies one stock by part, finish, stock number and stock length, formatted with the
    /// invariant culture, for example P1|White|3|240. A cut row and the drop row of the same stock
    /// produce the same key.
    /// </summary>
    private static string BuildOptimizedStockKey(OptimizedCutReportListItem item)
        => string.Join("|",
            item.PartNumber,
            item.FinishName,
            item.StockNumber.ToString(CultureInfo.InvariantCulture),
            item.StockLength.ToString(CultureInfo.InvariantCulture));

    // Matches the report's GetOptimizedCuts model prefilter (excludes cleanup, applies IncludeDropCut).
    // When filters are active and drops are excluded, keeps stocks whose drop row is in scope.
    private static List<OptimizedCutReportListItem> ApplyOptimizedCutExportOptions(
        List<OptimizedCutReportListItem> items,
        CutListExportOptions options,
        bool hasFilters)
    {
        // Cleanup rows are removed in every case. Without IncludeDropCut all drops go too. Without
        // filters every remaining drop stays.
        var visible = items.Where(item => !item.CutIsForCleanup).ToList();

        if (!options.IncludeDropCut)
            return visible.Where(item => !item.IsDrop).ToList();

        if (!hasFilters)
            return visible;

        // With filters active, a drop survives only if at least one non-drop cut of the same stock
        // is still present. Example: if every cut of stock P1|White|3|240 was filtered out, its
        // drop row is removed as well.
        var includedStockKeys = visible
            .Where(item => !item.IsDrop)
            .Select(BuildOptimizedStockKey)
            .ToHashSet(StringComparer.Ordinal);

        return visible
            .Where(item => !item.IsDrop || includedStockKeys.Contains(BuildOptimizedStockKey(item)))
            .ToList();
    }

    private void ExportOptimizedCutsToCsv(string filePath, IReadOnlyList<OptimizedCutReportListItem> items)
    {
        // The header goes straight to the StreamWriter, so CsvHelper does not quote it and it
        // precedes every record. The using declarations dispose the CsvWriter before the
        // StreamWriter, which flushes its buffered fields into the file.
        using var writer = new StreamWriter(filePath);
        using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture);
        writer.WriteLine("Quantity,CutLength,Component,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label,StockLength");

        foreach (var item in items)
        {
            // Each optimized item is a single cut, so the quantity column is always 1. The eleven
            // fields must stay in the header's order.
            csv.WriteField(1);
            csv.WriteField(item.CutLength);
            csv.WriteField(item.ParentComponent ?? string.Empty);
            csv.WriteField(item.PartNumber);
            csv.WriteField(item.StockNumber);
            csv.WriteField(item.ElevationName ?? string.Empty);
            csv.WriteField(_appService.Job?.Name ?? string.Empty);
            csv.WriteField(item.FinishName ?? string.Empty);
            csv.WriteField(item.ElevationMark ?? string.Empty);
            csv.WriteField(item.CutLabel ?? string.Empty);
            csv.WriteField(item.StockLength);
            csv.NextRecord();
        }
    }

    #region ExportToCSVOptimized

    private DelegateCommand? _exportToCSVOptimizedCommand;

    public DelegateCommand ExportToCSVOptimizedCommand =>
        _exportToCSVOptimizedCommand ?? (_exportToCSVOptimizedCommand = new DelegateCommand(ExportToCsvOptimized));

    private async void ExportToCsvOptimized()
    {
        try
        {
            // A missing job or cache returns silently. A missing stock list, by contrast, is
            // reported to the user.
            if (_appService.Job is null) return;
            if (_appService.JobDataCache is null) return;
            if (_appService.JobDataCache.StockList is null)
            {
                _messageDialog.ShowMessage("The stock list does not appear to be ready for export", "Not Ready");
                return;
            }
            // The error prompt comes after the cheap checks, so the user is asked only when an
            // export is otherwise possible; a true result stops the export.
            if (_reportReadinessService.JobHasErrorsPrompt()) return;

            var filePath = localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                _appService.Job.Name,
                "CutList",
                "csv files(*.csv) | *.csv",
                ".csv");
            // A null path ends the export with no file written.
            if (filePath == null) return;

            // IncludeDropCut is always true here, so ApplyOptimizedCutExportOptions takes its
            // drop-matching branch whenever filters are active.
            var options = new CutListExportOptions { IncludeDropCut = true };
            var teamSetting = await _userSettingsService.GetTeamWbpSettingsAsync();
            // The team cut order is set on the shared data source before branching. The filtered
            // path reads it there through GetOptimizedCuts, while the unfiltered service receives
            // it as an argument.
            _fendeVioReportDataSource.CutOrder = teamSetting.CutOrder;

            // Filtered exports go through the report data source and this class's own CSV writer.
            // Unfiltered ones hand the whole stock list to the generic export service.
            if (HasActiveGridFilters)
            {
                var filteredItems = GetFilteredOptimizedCuts(options);
                ExportOptimizedCutsToCsv(filePath, filteredItems);
            }
            else
            {
                var optimizedExportService = new GenericCutListCsvExportSerivce();
                optimizedExportService.ExportOptimizedCutListToFile(
                    _appService.Job,
                    _appService.JobDataCache.StockList,
                    filePath,
                    options,
                    teamSetting.CutOrder);
            }

            Toaster.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
        }
        catch (Exception ex)
        {
            // A file-in-use error is recognised by its message text and shown as a short hint.
            // Every other failure is wrapped with context and passed to the error logger.
            if (ex is IOException ioEx && ioEx.Message.Contains("being used by another process"))
            {
                _messageDialog.ShowMessage(
                    "The file is currently in use by another program. Please close it and try again.",
                    "File in use");
            }
            else
            {
                _errorLogger.Catch2(
                    new Exception("Error while creating optimized CSV export", ex),
                    true);
            }
        }
    }

    #endregion

    #region ExportToCSVCommand

    private DelegateCommand? _exportToCSVCommand;

    public DelegateCommand ExportToCSVCommand =>
    _exportToCSVCommand ?? (_exportToCSVCommand = new DelegateCommand(ExportToCSV));

    /// <summary>
    /// Exports the grid rows the user sees, not the cache models, through ExportCsv. A missing job
    /// throws into the catch and is logged.
    /// </summary>
    private void ExportToCSV()
    {
        try
        {
            if (_appService.Job is null)
            {
                throw new NullReferenceException("Job was unexpectedly null");
            }

            if (_reportReadinessService.JobHasErrorsPrompt())
                return;

            var filePath = localUserSettingsService.SaveDialogUsingCachedSaveDirectory(_appService.Job.Name, "CutList", "csv files(*.csv) | *.csv", ".csv");
            if (filePath == null) return;

            // ToList turns the read-only result into the List that ExportCsv takes.
            var itemsToExport = GetFilteredCutListItems().ToList();

            TextWriter writer = new StreamWriter(filePath);

            ExportCsv(itemsToExport, writer);

            Toaster.ShowSuccess("Data exported successfully.\r\nCLICK TO OPEN LOCATION", new MessageOptions
            {
                UnfreezeOnMouseLeave = true,
                NotificationClickAction = _ => _fileService.OpenFileLocation(filePath),
            });
        }
        catch (Exception ex)
        {
            if (ex is IOException ioEx && ioEx.Message.Contains("being used by another process"))
            {
                _messageDialog.ShowMessage("The file is currently in use by another program. Please close it and try again.", "File in use");
            }
            else
            {
                _errorLogger.Catch2(new Exception("Error while creating CSV export", ex), true);
            }
        }
    }

    public void ExportCsv(List<CutListGridItemViewModel> items, TextWriter textWriter)
    {
        // Formats numbers with en-US conventions. OrderBy is stable, so rows with the same part
        // number keep their grid order.
        var cultureInfo=new CultureInfo("en-US");

        var orderedItems = items.OrderBy(x => x.PartNumber);

        using var csv = new CsvWriter(textWriter, cultureInfo);

        // The header is written raw ahead of the records, and its nine names line up with the nine
        // fields written per item.
        textWriter.WriteLine("Part Number, Finish, Description, Quantity, Length, Assembly Type Name, State, Label, Elevation");

        foreach (var item in orderedItems)
        {
            csv.WriteField(item.PartNumber);
            csv.WriteField(item.FinishName);
            csv.WriteField(item.Description);
            csv.WriteField(item.Quantity);
            csv.WriteField(item.Length);
            csv.WriteField(item.AssemblyType);
            csv.WriteField(item.State);
            csv.WriteField(item.Label);
            csv.WriteField(item.ElevationMark);
            csv.NextRecord();
        }
    }

    #endregion

    #region ExportForTigerStopCommand
    private DelegateCommand? _exportForTigerStopCommand;

    public DelegateCommand ExportForTigerStopCommand =>
        _exportForTigerStopCommand ?? (_exportForTigerStopCommand = new DelegateCommand(ExportForTigerStop));

    /// <summary>
    /// Opens an export dialog instead of writing a file itself. With filters active it passes the
    /// visible-row keys, built on elevation IDs, under cutListFilterKeys. Without filters no key
    /// set is passed.
    /// </summary>
    private void ExportForTigerStop()
    {
        try
        {
            if (_appService.Job is null)
                return;
            if (_appService.JobDataCache is null)
                return;
            if (_appService.JobDataCache.StockList is null)
            {
                _messageDialog.ShowMessage("The stock list does not appear to be ready for export", "Not Ready");
                return;
            }
            if (_reportReadinessService.JobHasErrorsPrompt()) return;

            var navParams = new NavigationParameters();

            if (HasActiveGridFilters)
                navParams.Add("cutListFilterKeys", BuildFilterKeysByElevationId());

            // The value ShowDialog returns is not used here.
            WindowManager.ShowDialog("TigerStopExportView", navParams);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(new Exception("Error while opening Tiger Stop export dialog", ex), true);
        }
    }
    #endregion

    #region ExportForTigerStopNotOptimizedCommand
    private DelegateCommand? _exportForTigerStopNotOptimizedCommand;

    public DelegateCommand ExportForTigerStopNotOptimizedCommand =>
        _exportForTigerStopNotOptimizedCommand ?? (_exportForTigerStopNotOptimizedCommand = new DelegateCommand(ExportForTigerStopNotOptimized));

    /// <summary>
    /// Writes the non-optimized list straight to a file from the cache models, narrowed to the
    /// visible rows when the grid is filtered. Unlike the optimized exports, it does not need a
    /// stock list.
    /// </summary>
    private void ExportForTigerStopNotOptimized()
    {
        try
        {
            if (_appService.Job is null)
                return;
            if (_appService.JobDataCache is null)
                return;
            if (_reportReadinessService.JobHasErrorsPrompt()) return;

            var filePath = localUserSettingsService.SaveDialogUsingCachedSaveDirectory(_appService.Job.Name, "TigerStopCutListNotOptimized", "csv files(*.csv) | *.csv", ".csv");
            if (filePath == null) return;

            var exportService = new TigerStopCsvExportService();
            var items = GetFilteredCutListModels();
            exportService.ExportNonOptimizedCutListToFile(_appService.Job, items, filePath);
            Toaster.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
        }
        catch (Exception ex)
        {
            if (ex is IOException ioEx && ioEx.Message.Contains("being used by another process"))
            {
                _messageDialog.ShowMessage("The file is currently in use by another program. Please close it and try again.", "File in use");
            }
            else
            {
                _errorLogger.Catch2(new Exception("Error while creating Tiger Stop export", ex), true);
            }
        }
    }
    #endregion

    #region ExportForRhinoCommand

    private DelegateCommand? _exportForRhinoCommand;

    public DelegateCommand ExportForRhinoCommand =>
            _exportForRhinoCommand ?? (_exportForRhinoCommand = new DelegateCommand(ExportForRhino));

    /// <summary>
    /// Passes only the job and vendor names to the export dialog; no filter keys are sent. A null
    /// vendor name is sent as an empty string.
    /// </summary>
    private void ExportForRhino()
    {
        try
        {
            if (_appService.Job is null) return;

            if (_reportReadinessService.JobHasErrorsPrompt())
                return;

            var navParams = new NavigationParameters
            {
                { "jobName", _appService.Job.Name },
                { "vendorName", _appService.Job.VendorName ?? string.Empty },
            };

            WindowManager.ShowDialog("RhinoCutListExportView", navParams);
        }
        catch (Exception ex)
        {
            if (ex is IOException ioEx && ioEx.Message.Contains("being used by another process"))
            {
                _messageDialog.ShowMessage(
                    "The file is currently in use by another program. Please close it and try again.",
                    "File in use");
            }
            else
            {
                _errorLogger.Catch2(ex, true);
            }
        }
    }

    #endregion

    #region OpenAddCutViewCommand

    private DelegateCommand? _openAddCutViewCommand;

    public DelegateCommand OpenAddCutViewCommand => _openAddCutViewCommand ?? (_openAddCutViewCommand = new(OpenAddCutView));

    /// <summary>
    /// Shows the add-cut dialog seeded with the selected rows' part numbers and, while the filter
    /// is on, the active elevation. Each cut the dialog returns is then added to the job and the
    /// grid. IsBusy is cleared in finally, so the early return for a job with no elevations clears
    /// it too.
    /// </summary>
    private async void OpenAddCutView()
    {
        if (_appService.Job is null) return;

        IsBusy = true;
        try
        {
            if (Elevations.Count == 0) return;

            // Determine preselected part numbers from selected grid items (if any)
            var preselectedPartNumbers = SelectedItems.Count > 0
                ? SelectedItems.Select(i => i.Part?.PartNumber).Where(n => n != null).Distinct().ToList()
                : new List<string?> { SelectedItem?.Part?.PartNumber }.Where(n => n != null).ToList();

            // The active elevation is preselected only when the filter is on and its code matches
            // a loaded elevation; otherwise the dialog gets a null ID.
            var activeElevation = _isFilterByActiveElevationEnabled && ActiveElevationCode != null
                ? Elevations.FirstOrDefault(e => e.Code == ActiveElevationCode)
                : null;

            var navigationRequest = new AddCutNavigationRequest
            {
                PreselectedPartNumbers = preselectedPartNumbers!,
                PreselectedElevationId = activeElevation?.Id
            };
            var viewModel = WindowManager.ShowDialog("AddCutView", navigationRequest);
            if (viewModel is null) return;

            // The dialog returns either a list of cut view models or a single one. Anything else
            // fails the cast and is logged by the catch.
            var createdViewModels = viewModel as IList<CutListItemViewModel> ?? new List<CutListItemViewModel> { (CutListItemViewModel)viewModel };

            // Built once for the whole batch, so every new row resolves its elevation from the
            // same lookup.
            var elevationsById = Elevations.ToDictionary(e => e.Id);

            foreach (var viewModelInner in createdViewModels)
            {
                var newItem = new CutListGridItemViewModel(
                    new CutListItem(viewModelInner.ToModel()),
                    viewModelInner.Part,
                    elevationsById,
                    _assemblyTypeToDescriptionMap);

                // Each cut is written to the job and processed before it appears in the grid, one
                // cut at a time. A cut that did not reach the job is not listed.
                if (await AddCutListItemToJob(newItem))
                    CutListItems.Add(newItem);
            }

            // Selecting the last row also republishes a highlight when the filter is on. When
            // nothing was added this is the grid's last existing row, or null for an empty grid.
            SelectedItem = CutListItems.LastOrDefault();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion // OpenAddCutViewCommand

    #region AddCutCommand

    private DelegateCommand<CutListGridItemViewModel>? _addCutCommand;

    /// <summary>
    /// Enabled only once LoadItems has set Vendor, because AddCutListItemToJob needs the vendor to
    /// look up catalog parts. ObservesProperty re-queries CanExecute whenever Vendor changes.
    /// </summary>
    public DelegateCommand<CutListGridItemViewModel> AddCutCommand => _addCutCommand
        ?? (_addCutCommand = new DelegateCommand<CutListGridItemViewModel>(AddCut, item => Vendor != null)
            .ObservesProperty(() => Vendor));

    private async void AddCut(CutListGridItemViewModel itemViewModel)
    {
        // The grid lists a new row before it reports it, so a cut that did not reach the job is
        // taken off again.
        if (!await AddCutListItemToJob(itemViewModel))
            CutListItems.Remove(itemViewModel);
    }

    /// <summary>
    /// Returns whether the cut was added to the job's cut list modifications.
    /// </summary>
    private async Task<bool> AddCutListItemToJob(CutListGridItemViewModel itemViewModel)
    {
        // Becomes true right after the modification joins the job, so a failure in caching,
        // processing or saving after that point still reports success and the row stays, matching
        // the job. A failure before that point returns false.
        var added = false;
        try
        {
            if (_appService.JobDataCache is null)
            {
                throw new NullReferenceException("JobDataCache was unexpectedly null.");
            }

            if (_appService.Job is null)
            {
                throw new NullReferenceException("Job was unexpectedly null");
            }

            if (Vendor is null)
            {
                throw new InvalidOperationException("Vendor must be set before calling this function.");
            }

            // A part the job does not hold yet is taken from the vendor's catalog and added to the
            // job, to AllParts when missing there, and to the row. Later finish and cleanup
            // lookups then find it.
            if (!_appService.Job.GetPartsByPartNumberSnapshot().ContainsKey(itemViewModel.PartNumber))
            {
                var vendorParts = await _dataCacheClient.GetParts(Vendor.Id, _appService.DatasetId);

                var catalogPart = vendorParts
                    .FirstOrDefault(p => p.VendorId == Vendor.Id
                        && p.PartNumber == itemViewModel.PartNumber);

                if (catalogPart is null)
                    throw new Exception($"Part '{itemViewModel.PartNumber}' was not found in the parts list.");

                _appService.JobDataCache.EnsurePartIsInJob(catalogPart);

                if (!AllParts.Any(p => p.PartNumber == catalogPart.PartNumber))
                    AllParts.Add(catalogPart);

                itemViewModel.Part = catalogPart;
            }

            // Create the model version of the cut list modification.
            var cutListMod = itemViewModel.ToModel();
            // The indexer throws when the cut's elevation is not cached. That failure is caught
            // and returns false before the job changes.
            var elevationCache = _appService.JobDataCache.Elevations[cutListMod.ElevationId];

            // Determine which finish to use and update the view model accordingly.
            Finish? finish = null;
            // Finish priority is the row's own finish, then the elevation's, then the job's, and
            // DetermineFinishToUse settles the choice against the part. The row then shows the
            // result. With no part, finish stays null.
            if (itemViewModel.Part is not null)
            {
                var finishesById = _appService.Job.Finishes.ToDictionary(f => f.Id);
                string? finishId = null;
                if (!string.IsNullOrEmpty(itemViewModel.FinishId))
                {
                    finishId = itemViewModel.FinishId;
                }
                else
                {
                    finishId = elevationCache.Model.FinishId ?? _appService.Job.FinishId;
                }
                (_, finish) = PartSelectionHelpers.DetermineFinishToUse(itemViewModel.Part, finishesById, finishId);
                itemViewModel.FinishId = finish.Id;
                itemViewModel.FinishName = finish.Name;

                if (!itemViewModel.Part.DoNotCleanupEnds)
                {
                    var (cleanupStart, cleanupEnd) = PartSelectionHelpers.GetCleanUpCuts(itemViewModel.Part!, _appService.Job!, finish);
                    // Usable stock is the part length minus both cleanup cuts. Example: a 240 part
                    // with 0.5 cleanup at each end leaves 239, so a 239.5 cut is flagged as
                    // exceeding stock length.
                    var length = itemViewModel.Part.Length - (cleanupStart + cleanupEnd);
                    itemViewModel.ExceedsStockLength = itemViewModel.Length > length;
                }
            }

            // Update the job.
            var cutListModifications = _appService.Job.CutListModifications;
            // A fresh ObjectId links the modification, the grid row and the cached item, so
            // DeleteCuts and Revert can later find all three by Id.
            cutListMod.Id = ObjectId.GenerateNewId().ToString();
            itemViewModel.Id = cutListMod.Id;
            cutListMod.State = CutListItemState.Added;
            cutListModifications.Add(cutListMod);
            added = true;

            // The unexpanded list takes the cut as one item with its quantity.
            // UpdateElevationCutList then adds the per-piece copies to the expanded list.
            var cutListItem = CutListItemMapping.FromModification(cutListMod, finish, elevationCache.Model);
            elevationCache.UnexpandedCutList.Add(cutListItem);

            UpdateElevationCutList(elevationCache, cutListItem);

            elevationCache.Model.IsDirty = true;

            // Update the estimate sheets.
            _jobProcessingEngine.OptimizePart(cutListMod.PartNumber, _appService.JobDataCache!);
            // Only this cut's elevation is reprocessed, after its part has been re-optimized. The
            // job is saved once processing completes.
            await _appService.ProcessElevations([elevationCache.Model], ProcessElevationsTimeoutSeconds, true);

            SaveJob();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
        return added;
    }

    /// <summary>
    /// Rebuilds one cut's entries in the expanded cut list. Old entries are matched by Key only
    /// when the new item has a label, and by Id when it has one. An excluded item is removed and
    /// not re-added. Example: quantity 3 adds three deep copies with quantity 1 each, and quantity
    /// 0 adds none.
    /// </summary>
    private static void UpdateElevationCutList(ElevationDataCache elevation, CutListItem cutListItem)
    {
        // Remove existing items matching this cut.
        elevation.CutList.RemoveAll(c =>
            (cutListItem.Label != null && c.Key == cutListItem.Key) ||
            (cutListItem.Id != null && c.Id == cutListItem.Id));

        if (cutListItem.IsExcluded)
            return;

        // CutList expects items to have a quantity of 1.
        for (int i = 0; i < cutListItem.Quantity; i++)
        {
            var dup = cutListItem.DeepCopy();
            dup.Quantity = 1;
            // Finish and Elevation are set from the source after DeepCopy, so every copy holds the
            // source's own Finish and Elevation objects.
            dup.Finish = cutListItem.Finish;
            dup.Elevation = cutListItem.Elevation;

            elevation.CutList.Add(dup);
        }
    }

    #endregion // AddCutCommand

    #region DeleteCutsCommand

    private DelegateCommand<IEnumerable<CutListGridItemViewModel>>? _deleteCutsCommand;

    public DelegateCommand<IEnumerable<CutListGridItemViewModel>> DeleteCutsCommand => _deleteCutsCommand 
        ?? (_deleteCutsCommand = new DelegateCommand<IEnumerable<CutListGridItemViewModel>>(DeleteCuts));

    /// <summary>
    /// Works in two passes. The first asks about each cut the user added and removes it entirely.
    /// The second marks the remaining selected rows as deleted, either by updating their existing
    /// modification or by writing a new Deleted modification for a generated cut. Each touched part
    /// is optimized once, then every elevation is reprocessed and the job saved.
    /// </summary>
    private async void DeleteCuts(IEnumerable<CutListGridItemViewModel> cutsToDelete)
    {
        try
        {
            if (_appService.JobDataCache is null)
            {
                throw new NullReferenceException("JobDataCache was unexpectedly null.");
            }

            if (_appService.Job is null)
            {
                throw new NullReferenceException("Job was unexpectedly null");
            }

            // A set, so a part touched by several deleted cuts is optimized only once.
            var partNumbersToOptimize = new HashSet<string>();
            var stopped = false;

            foreach (var cut in cutsToDelete)
            {
                if (cut.IsAddedByUser)
                {
                    // Each cut added by the user asks its own Yes/No question. Answering No stops
                    // the rest of the delete, and cuts already removed in this loop are still
                    // optimized and saved below.
                    var result = System.Windows.Forms.MessageBox.Show($"User added cut {cut.PartNumber} will be deleted. Proceed?", "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                    if (result is System.Windows.Forms.DialogResult.No)
                    {
                        stopped = true;
                        break;
                    }

                    CutListItems.Remove(cut);

                    if (!_appService.JobDataCache.Elevations.ContainsKey(cut.ElevationId))
                        return;

                    // An added cut exists only as a modification, so it is removed from the job
                    // and from both cache lists by Id, leaving no tombstone.
                    _appService.JobDataCache.Model.CutListModifications.RemoveAll(cli => cli.Id == cut.Id);
                    var elevation = _appService.JobDataCache.Elevations[cut.ElevationId];
                    elevation.UnexpandedCutList.RemoveAll(item => item.Id == cut.Id);
                    elevation.CutList.RemoveAll(item => item.Id == cut.Id);
                    elevation.Model.IsDirty = true;
                    partNumbersToOptimize.Add(cut.PartNumber!);
                }
            }

            // Added cuts are handled above, so the second pass works on the remaining
            // SelectedItems, not on cutsToDelete. After a No it deletes nothing.
            if (!stopped)
                SelectedItems?.RemoveAll(x => x.IsAddedByUser);

            // The constructor creates SelectedItems, so it is null here only if it was replaced
            // with null through the setter.
            foreach (var cut in SelectedItems!)
            {
                if (!stopped && _appService.JobDataCache.Elevations.ContainsKey(cut.ElevationId))
                {
                    List<CutListModification> cutModifications = _appService.Job!.CutListModifications;
                    // A cut the user already modified keeps its modification, switched to Deleted,
                    // and the cached item takes the same state. The job therefore still records it
                    // as a deleted cut.
                    if (cut.IsModifiedByUser)
                    {
                        // A missing modification or cached item throws into the catch, which logs
                        // it. Changes already made to earlier cuts in this pass then stay in
                        // memory without being optimized or saved.
                        CutListModification? itemToUpdate = cutModifications.FirstOrDefault(item => item.Id == cut.Id) ?? throw new NullReferenceException($"Tried to find a cut modification with ID '{cut.Id}' to update, but none was found.");
                        itemToUpdate!.State = cut.State = CutListItemState.Deleted;
                        var updatedElevation = _appService.JobDataCache.Elevations[itemToUpdate.ElevationId];
                        CutListItem? cachedCutListItemToUpdate = updatedElevation.UnexpandedCutList.FirstOrDefault(item => item.Id == cut.Id) ?? throw new NullReferenceException($"Tried to find a cached cut list item with ID '{cut.Id}' to update, but none was found.");
                        cachedCutListItemToUpdate.State = itemToUpdate.State;
                        UpdateElevationCutList(updatedElevation, cachedCutListItemToUpdate);
                        updatedElevation.Model.IsDirty = true;

                        partNumbersToOptimize.Add(cut.PartNumber!);
                    }
                    else if (cut.State == CutListItemState.Generated)
                    {
                        // A generated cut has no modification yet, so a new Deleted one is created
                        // with a fresh Id. The cached item with the same Key is replaced by one
                        // built from it.
                        cut.State = CutListItemState.Deleted;
                        cut.Id = ObjectId.GenerateNewId().ToString();
                        var cutModel = cut.ToModel();
                        cutModifications.Add(cutModel);

                        // Update the cut list authoritative cut list cache.
                        var cutListItem = new CutListItem(cutModel);
                        var elevation = _appService.JobDataCache.Elevations[cut.ElevationId];
                        var index = elevation.UnexpandedCutList.FindIndex(cli => cli.Key == cutListItem.Key);
                        elevation.UnexpandedCutList[index] = cutListItem;
                        UpdateElevationCutList(elevation, cutListItem);
                        elevation.Model.IsDirty = true;

                        partNumbersToOptimize.Add(cut.PartNumber!);
                    }
                }
            }

            // No cut was changed, for example when the first prompt was answered No, so nothing is
            // reprocessed or saved.
            if (partNumbersToOptimize.Count == 0)
            {
                return;
            }

            foreach (var partNumber in partNumbersToOptimize)
            {
                _jobProcessingEngine.OptimizePart(partNumber, _appService.JobDataCache);
            }

            // Add and edit reprocess a single elevation, but this call takes no elevation list,
            // since a delete can span several elevations.
            await _appService.ProcessElevations(ProcessElevationsTimeoutSeconds, true);

            SaveJob();
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    #endregion // DeleteCutsCommand

    #region CellEdittedCommand

    private DelegateCommand<CellEditedCommandParameters>? _cellEditedCommand;

    public DelegateCommand<CellEditedCommandParameters> CellEditedCommand => _cellEditedCommand 
        ?? (_cellEditedCommand = new DelegateCommand<CellEditedCommandParameters>(CellEdited));

    /// <summary>
    /// Existing rows react only to edits of Quantity, Length, AssemblyTypeName or Label, and only
    /// when the value really changed. For the grid's new-row placeholder, choosing a Part copies
    /// its number and description onto the row, and Description edits reach OnUserChangedAJobPart,
    /// which does nothing.
    /// </summary>
    private void CellEdited(CellEditedCommandParameters e)
    {
        if (!e.ItemViewModel.IsNewRowItem)
        {
            if (e.PropertyName == "Quantity")
            {
                // OldValue is cast to the property's type and compared with the row's current
                // value. Example: a quantity edited from 2 to 2 calls nothing.
                if (((int)e.OldValue) != e.ItemViewModel.Quantity)
                {
                    OnUserChangedACut(e);
                }
            }
            else if (e.PropertyName == "Length")
            {
                if (((double)e.OldValue) != e.ItemViewModel.Length)
                {
                    OnUserChangedACut(e);
                }
            }
            else if (e.PropertyName == "AssemblyTypeName")
            {
                if (((string)e.OldValue) != e.ItemViewModel.AssemblyTypeName)
                {
                    OnUserChangedACut(e);
                }
            }
            else if (e.PropertyName == "Label")
            {
                if (((string?)e.OldValue) != e.ItemViewModel.Label)
                {
                    OnUserChangedACut(e);
                }
            }
        }
        else
        {
            if (e.PropertyName == "Description")
            {
                OnUserChangedAJobPart(e);
            }
            else if (e.PropertyName == "Part")
            {
                var part = (Part?)e.NewValue;
                e.ItemViewModel.Part = part;
                e.ItemViewModel.PartNumber = part?.PartNumber;
                e.ItemViewModel.Description = part?.Description;
            }
        }
    }

    private void OnUserChangedAJobPart(CellEditedCommandParameters e)
    {
    }

    /// <summary>
    /// Copies an edited row into the job. A row that already has a modification (added or modified)
    /// is updated in place, and its cached item is found by Key. A generated row gets a new
    /// Modified modification, whose cached item replaces the one with the same Key. Either way the
    /// expanded list, stock-length flag, part optimization and elevation processing follow, then
    /// the job is saved.
    /// </summary>
    private void OnUserChangedACut(CellEditedCommandParameters e)
    {
        try
        {
            var job = _appService.Job;
            if (_appService.JobDataCache is null)
            {
                throw new NullReferenceException("JobDataCache was unexpectedly null.");
            }

            if (_appService.Job is null)
            {
                throw new NullReferenceException("Job was unexpectedly null");
            }

            if (e.ItemViewModel.IsAddedByUser || e.ItemViewModel.IsModifiedByUser)
            {
                // Placeholder rows have no modification to update, so they are skipped.
                if (e.ItemViewModel.IsNewRowItem)
                {
                    return;
                }

                var elevations = _appService.JobDataCache.Elevations;
                var cutModifications = _appService.Job.CutListModifications;

                // The modification is found by the row's Id and the cached item by the
                // modification's Key, so both identifiers must agree between row, job and cache.
                var cutModToUpdate = cutModifications.FirstOrDefault(item => item.Id == e.ItemViewModel.Id) ?? throw new NullReferenceException("Attempted to update a cut list part with an invalid part ID.");
                if (!elevations.ContainsKey(cutModToUpdate.ElevationId))
                {
                    return;
                }

                cutModToUpdate.Quantity = e.ItemViewModel.Quantity;
                cutModToUpdate.Length = e.ItemViewModel.Length;
                cutModToUpdate.AssemblyType = e.ItemViewModel.AssemblyType;
                cutModToUpdate.ShowLabel = e.ItemViewModel.Label;

                // Update the cut list authoritative cut list cache.
                var elevationCache = _appService.JobDataCache.Elevations[cutModToUpdate.ElevationId];

                var cutListItem = elevationCache.UnexpandedCutList
                    .FirstOrDefault(item => item.Key == cutModToUpdate.Key)
                    ?? throw new NullReferenceException("Attempted to update an elevation's cut list data, but a matching ID cannot be found.");

                cutListItem.Quantity = cutModToUpdate.Quantity;
                cutListItem.Length = cutModToUpdate.Length;
                cutListItem.AssemblyType = cutModToUpdate.AssemblyType;
                cutListItem.ShowLabel = cutModToUpdate.ShowLabel;

                // The stock-length flag is recomputed only when there is a part, its ends are
                // cleaned up and the cached item has a finish; otherwise the previous flag is
                // kept.
                if (e.ItemViewModel.Part is not null
                    && !e.ItemViewModel.Part.DoNotCleanupEnds
                    && cutListItem.Finish is not null)
                {
                    var (cleanupStart, cleanupEnd) = PartSelectionHelpers.GetCleanUpCuts(e.ItemViewModel.Part!, _appService.Job!, cutListItem.Finish);
                    var length = e.ItemViewModel.Part.Length - (cleanupStart + cleanupEnd);
                    e.ItemViewModel.ExceedsStockLength = e.ItemViewModel.Length > length;
                }

                UpdateElevationCutList(elevationCache, cutListItem);
                elevationCache.Model.IsDirty = true;

                _jobProcessingEngine.OptimizePart(cutModToUpdate.PartNumber, _appService.JobDataCache);
                _appService.ProcessElevations([elevationCache.Model], ProcessElevationsTimeoutSeconds, true);
            }
            else
            {
                if (e.ItemViewModel.IsExcluded)
                {
                    // Thrown before anything changes. It is caught below and reported to the user.
                    throw new InvalidOperationException("Cannot modified an excluded row. Reset it first.");
                }
                var elevations = _appService.JobDataCache.Elevations;
                var cutModifications = _appService.Job.CutListModifications;

                // This is necessary for persistance of modified values.
                e.ItemViewModel.Id = ObjectId.GenerateNewId().ToString();
                // The Modified state and the new Id turn the generated row into a modification
                // when ToModel runs next.
                e.ItemViewModel.State = CutListItemState.Modified;

                // Update the job.
                var cutListMod = e.ItemViewModel.ToModel();
                cutModifications.Add(cutListMod);

                // Update the cut list authoritative cut list cache.
                var elevationCache = _appService.JobDataCache.Elevations[cutListMod.ElevationId];
                // Re-lookup finish, as we store references to those.
                string finishId = elevationCache.Model.FinishId ?? job.FinishId;
                // Unlike the added-cut path, this path ignores the row's own finish. The finish
                // comes from the elevation or else the job, resolved against the part, and First
                // throws when the part is not in the job.
                var finishesById = job.Finishes.ToDictionary(f => f.Id);
                var part = job.Parts.First(p => p.PartNumber == cutListMod.PartNumber);
                (_, var newFinish) = PartSelectionHelpers.DetermineFinishToUse(part, finishesById, finishId);
                var listItem = CutListItemMapping.FromModification(cutListMod, newFinish, elevationCache.Model);

                if (part is not null && !part.DoNotCleanupEnds && newFinish is not null)
                {
                    var (cleanupStart, cleanupEnd) = PartSelectionHelpers.GetCleanUpCuts(part, _appService.Job!, newFinish);

                    var length = part.Length - (cleanupStart + cleanupEnd);
                    e.ItemViewModel.ExceedsStockLength = e.ItemViewModel.Length > length;
                }

                var item = elevationCache.UnexpandedCutList.FirstOrDefault(i => i.Key == cutListMod.Key);
                // When no cached item shares the Key, the modification is still added to the job,
                // but the cache and the expanded list are not updated here.
                if (item is not null)
                {
                    var index = elevationCache.UnexpandedCutList.IndexOf(item);
                    if (index != -1)
                    {
                        elevationCache.UnexpandedCutList[index] = listItem;
                    }

                    UpdateElevationCutList(elevationCache, listItem);
                }
                elevationCache.Model.IsDirty = true;

                _jobProcessingEngine.OptimizePart(cutListMod.PartNumber, _appService.JobDataCache);
                _appService.ProcessElevations([elevationCache.Model], ProcessElevationsTimeoutSeconds, true);
            }

            SaveJob();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true);
        }
    }

    #endregion // CellEdittedCommand

    #region RevertCommand

    private DelegateCommand? _revertCommand;

    public DelegateCommand RevertCommand => _revertCommand 
        ?? (_revertCommand = new DelegateCommand(Revert, () => SelectedItems?.Count > 0));

    /// <summary>
    /// Undoes the modifications of the selected rows. Generated rows are skipped, and for the
    /// others the modification is found by Id, else by Key. A deleted cut whose tombstone differs
    /// from its generated cut, or whose generated cut is gone, is restored as Modified. Otherwise
    /// the modification is removed and the row returns to its generated values or is dropped; added
    /// cuts go only after one confirmation.
    /// </summary>
    private void Revert()
    {
        // This check throws outside any try, and nothing here catches it. The command is enabled
        // only while a selection exists.
        if (_appService.JobDataCache is null)
        {
            throw new NullReferenceException("JobDataCache was unexpectedly null.");
        }

        // The prompt is asked at most once per revert: ??= shows it for the first added cut only
        // and stores true when the user answered No. Example: with three added cuts selected, No
        // keeps all three and Yes removes all three.
        bool? addedCutsChoice = null;
        var partNumbersToOptimize = new HashSet<string>();

        // Iterates over a copy, so removing grid rows inside the loop does not alter the sequence
        // being enumerated.
        foreach (var cutVm in SelectedItems!.ToList())
        {
            if (cutVm.State == CutListItemState.Generated)
            {
                continue;
            }

            var elevationCache = _appService.JobDataCache.Elevations[cutVm.ElevationId];
            var jobModel = _appService.JobDataCache.Model;
            var idOfModification = cutVm.Id;
            var cutModification = jobModel.CutListModifications.FirstOrDefault(x => x.Id == cutVm.Id)
                ?? jobModel.CutListModifications.FirstOrDefault(x => x.Key == cutVm.Key);
            // The generated item with the same Key is what the row falls back to. It is null for
            // added cuts and for generated cuts that no longer exist.
            var cachedCutListItem = elevationCache.GeneratedCutListItems.FirstOrDefault(cli => cli.Key == cutVm.Key);

            // Remove the cut modification from the job.
            if (cutModification is not null)
            {
                if (cutVm.State == CutListItemState.Deleted
                    && ShouldRestoreExcludedAsModified(cutVm, cutModification, elevationCache))
                {
                    // Restoring as Modified keeps the tombstone's values as a live modification
                    // instead of resetting to the generated numbers.
                    cutModification.State = CutListItemState.Modified;

                    cutVm.FromModel(cutModification);

                    cutVm.State = CutListItemState.Modified;
                    cutVm.AssemblyType = cutModification.AssemblyType;

                    // The cached slot is found by the modification's Id first and by Key as a
                    // fallback. It is then refilled with an item rebuilt from the modification,
                    // with its finish and elevation set.
                    var unexpandedIndex = elevationCache.UnexpandedCutList.FindIndex(cli => cli.Id == idOfModification);
                    if (unexpandedIndex == -1)
                    {
                        unexpandedIndex = elevationCache.UnexpandedCutList.FindIndex(cli => cli.Key == cutVm.Key);
                    }

                    if (unexpandedIndex != -1)
                    {
                        var modifiedItem = new CutListItem(cutModification);
                        modifiedItem = CreateCutListItemWithFinish(modifiedItem, elevationCache, jobModel);
                        modifiedItem.Elevation = elevationCache.Model;
                        elevationCache.UnexpandedCutList[unexpandedIndex] = modifiedItem;
                        UpdateElevationCutList(elevationCache, modifiedItem);
                        elevationCache.Model.IsDirty = true;
                    }
                }
                else
                {
                    if (cutVm.State == CutListItemState.Modified || cutVm.State == CutListItemState.Deleted)
                    {
                        // With no generated cut to fall back to, the row leaves the grid;
                        // otherwise it takes the generated values again.
                        if (cachedCutListItem is null)
                        {
                            CutListItems.Remove(cutVm);
                        }
                        else
                        {
                            cutVm.FromModel(cachedCutListItem);
                        }
                    }
                    else if (cutVm.State == CutListItemState.Added)
                    {
                        addedCutsChoice ??= System.Windows.Forms.MessageBox.Show(
                            "Delete selected cuts that were manually added?",
                            "Delete added cuts?",
                            System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No;

                        if (addedCutsChoice.Value)
                        {
                            continue;
                        }

                        CutListItems.Remove(cutVm);
                    }

                    // An added cut's modification and cached items are removed by Id. For any
                    // other cut, every modification with the row's Key is removed, and the cached
                    // slot is refilled with the generated item or, without one, with an item
                    // rebuilt from the row.
                    if (cutVm.IsAddedByUser)
                    {
                        jobModel.CutListModifications.RemoveAll(cli => cli.Id == idOfModification);
                        var unexpandedIndex = elevationCache.UnexpandedCutList.FindIndex(cli => cli.Id == idOfModification);
                        if (unexpandedIndex != -1)
                        {
                            elevationCache.UnexpandedCutList.RemoveAt(unexpandedIndex);
                        }

                        elevationCache.CutList.RemoveAll(cli => cli.Id == idOfModification);
                        elevationCache.Model.IsDirty = true;
                    }
                    else
                    {
                        jobModel.CutListModifications.RemoveAll(cli => cli.Key == cutVm.Key);

                        // Update the cut list authoritative cut list cache.
                        var unexpandedIndex = elevationCache.UnexpandedCutList.FindIndex(cli => cli.Id == idOfModification);
                        if (unexpandedIndex == -1)
                        {
                            unexpandedIndex = elevationCache.UnexpandedCutList.FindIndex(cli => cli.Key == cutVm.Key);
                        }
                        if (unexpandedIndex != -1)
                        {
                            var listItem = cachedCutListItem ?? CreateCutListItemWithFinish(new CutListItem(cutVm.ToModel()), elevationCache, jobModel);
                            elevationCache.UnexpandedCutList[unexpandedIndex] = listItem;
                            UpdateElevationCutList(elevationCache, listItem);
                            elevationCache.Model.IsDirty = true;
                        }
                    }
                }

                // Only rows that had a modification reach this point, so a selected row without
                // one leaves its part unoptimized.
                if (cutVm.PartNumber is not null)
                {
                    partNumbersToOptimize.Add(cutVm.PartNumber);
                }
            }
        }

        if (partNumbersToOptimize.Count == 0)
        {
            return;
        }

        // Re-run the optimizer for affected parts and update the estimates.
        foreach (var partNumber in partNumbersToOptimize)
        {
            _jobProcessingEngine.OptimizePart(partNumber, _appService.JobDataCache);
        }

        // Processing is started without awaiting it, and SaveJob is called straight after.
        _ = _appService.ProcessElevations(ProcessElevationsTimeoutSeconds, true);
        SaveJob();
    }

    /// <summary>
    /// Sets the finish on the given item and returns that same instance. The finish is resolved
    /// against the part from the elevation's finish, else the job's, and First throws when the part
    /// is not in the job.
    /// </summary>
    private static CutListItem CreateCutListItemWithFinish(CutListItem cutListItem, ElevationDataCache elevationCache, Job jobModel)
    {
        // Re-lookup finish, as we store references to those.
        string finishId = elevationCache.Model.FinishId ?? jobModel.FinishId;
        var finishesById = jobModel.Finishes.ToDictionary(f => f.Id);
        var part = jobModel.Parts.First(p => p.PartNumber == cutListItem.PartNumber);
        (_, var finish) = PartSelectionHelpers.DetermineFinishToUse(part, finishesById, finishId);
        cutListItem.Finish = finish;
        return cutListItem;
    }

    /// <summary>
    /// True when a deleted cut should come back as Modified. That is the case when its generated
    /// cut is gone, when the tombstone's length differs by more than 0.001, or when its quantity,
    /// assembly type or shown label differs. Example: lengths 120.0005 and 120 count as equal. A
    /// row with no elevation ID returns false.
    /// </summary>
    private static bool ShouldRestoreExcludedAsModified(
        CutListGridItemViewModel row,
        CutListModification excludedMod,
        ElevationDataCache elevationCache)
    {
        if (row.ElevationId is null)
        {
            return false;
        }

        var processedItem = elevationCache.GeneratedCutListItems
            .FirstOrDefault(c => c.Key == row.Key);
        if (processedItem is null)
        {
            // We have a delete tombstone and the item is no longer generated.
            // Preserve original numeric values so revert restores them instead of resetting to defaults.
            return true;
        }

        return Math.Abs(excludedMod.Length - processedItem.Length) > 0.001
            || excludedMod.Quantity != processedItem.Quantity
            || excludedMod.AssemblyType != processedItem.AssemblyType
            || excludedMod.ShowLabel != processedItem.ShowLabel;
    }

    /// <summary>
    /// Sends the whole job model from the cache to the patch client. The add, edit, delete and
    /// revert paths all call it after their changes.
    /// </summary>
    private void SaveJob()
    {
        if (_appService.JobDataCache is null)
        {
            throw new NullReferenceException("JobDataCache was unexpectedly null.");
        }

        _apiClient.JobPatchClient.UpdateJob(_appService.JobDataCache.Model);
    }
    #endregion // RevertCommand

    private DelegateCommand? _printLinealReportCommand;

    public DelegateCommand PrintLinealReportCommand => _printLinealReportCommand 
        ?? (_printLinealReportCommand = new DelegateCommand(PrintLinealReport));

    /// <summary>
    /// Shows the lineal cuts report directly, with no readiness prompt and no grid filter applied.
    /// </summary>
    private void PrintLinealReport()
    {
        try
        {
            _reportService.ShowReport(CalvobexReport.CutsLinealReport);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
    }

    private DelegateCommand? _printStockReportCommand;

    public DelegateCommand PrintStockReportCommand => _printStockReportCommand 
        ?? (_printStockReportCommand = new DelegateCommand(PrintStockReport));

    /// <summary>
    /// Asks for the team's cut order before the first optimized report. A null answer leaves the
    /// setting unset, so the question returns next time, and the report uses the order already on
    /// the data source.
    /// </summary>
    private async void PrintStockReport()
    {
        try
        {
            if (_reportReadinessService.JobHasErrorsPrompt())
                return;

            var teamSetting = await _userSettingsService.GetTeamWbpSettingsAsync();

            if (!teamSetting.CutOrderHasBeenSet)
            {
                // Prompt the user to choose the order this team wants cuts and stocks to be shown.
                var userChoseLongToShort = _messageDialog.CutsFromLongestOrShortestPrompt();
                if (userChoseLongToShort.HasValue)
                {
                    teamSetting.CutOrder = userChoseLongToShort.Value
                        ? CutsInOrder.LongestToShortest
                        : CutsInOrder.ShortestToLongest;
                    teamSetting.CutOrderHasBeenSet = true;
                    await _userSettingsService.UpdateTeamWbpSettingsAsync(teamSetting);
                    _fendeVioReportDataSource.CutOrder = teamSetting.CutOrder;
                }
            }

            // The persisted report options are loaded first. The visible-row callback is attached
            // only when grid filters are active, so unfiltered reports run as saved.
            var ops = await _reportService.GetReportPersistedOptionsOrEmpty((int)CalvobexReport.OptimizedCutListReport);
            if (HasActiveGridFilters)
                ops.OptimizedCutSortAndFilterOverride = CreateOptimizedCutFilterOverride();

            _reportService?.ShowReport(CalvobexReport.OptimizedCutListReport, ops);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
    }

    private DelegateCommand? _printStockReportLandscapeCommand;

    public DelegateCommand PrintStockReportLandscapeCommand => _printStockReportLandscapeCommand
        ?? (_printStockReportLandscapeCommand = new DelegateCommand(PrintStockReportLandscape));

    /// <summary>
    /// Same flow as PrintStockReport, but the report is shown in landscape.
    /// </summary>
    private async void PrintStockReportLandscape()
    {
        try
        {
            if (_reportReadinessService.JobHasErrorsPrompt())
                return;

            var teamSetting = await _userSettingsService.GetTeamWbpSettingsAsync();

            if (!teamSetting.CutOrderHasBeenSet)
            {
                // Prompt the user to choose the order this team wants cuts and stocks to be shown.
                var userChoseLongToShort = _messageDialog.CutsFromLongestOrShortestPrompt();
                if (userChoseLongToShort.HasValue)
                {
                    teamSetting.CutOrder = userChoseLongToShort.Value
                        ? CutsInOrder.LongestToShortest
                        : CutsInOrder.ShortestToLongest;
                    teamSetting.CutOrderHasBeenSet = true;
                    await _userSettingsService.UpdateTeamWbpSettingsAsync(teamSetting);
                    _fendeVioReportDataSource.CutOrder = teamSetting.CutOrder;
                }
            }

            var ops = await _reportService.GetReportPersistedOptionsOrEmpty((int)CalvobexReport.OptimizedCutListReport);
            if (HasActiveGridFilters)
                ops.OptimizedCutSortAndFilterOverride = CreateOptimizedCutFilterOverride();

            _reportService?.ShowReport(CalvobexReport.OptimizedCutListReport, landscape: true, ops);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
    }


    private DelegateCommand? _printLabelReportCommand;

    public DelegateCommand PrintLabelReportCommand => _printLabelReportCommand
        ?? (_printLabelReportCommand = new DelegateCommand(PrintLabelReport));

    /// <summary>
    /// The label dialog receives the visible-row callback under LabelFilterOverride only when grid
    /// filters are active. Like the optimized report callback, it is keyed on elevation marks.
    /// </summary>
    private void PrintLabelReport()
    {
        try
        {
            if (_reportReadinessService.JobHasErrorsPrompt())
                return;

            var navParams = new NavigationParameters();
            if (HasActiveGridFilters)
                navParams.Add("LabelFilterOverride", CreateLabelFilterOverride());

            WindowManager.ShowDialog("LabelMenu", navParams);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true);
        }
    }


    /// <summary>
    /// Writes the saved chained value into the field and raises the change by hand, so loading it
    /// does not save it back. It then reloads all items; this is async void, but LoadItems logs its
    /// own failures.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        _isChained = _userSettingsService.RoamingUserSettings?.EditorSettings?.ChainActiveElevationAndSplitScreen ?? false;
        RaisePropertyChanged(nameof(IsChained));
        // Leaving the view released suppression, so it is published again while the filter is on.
        if (_isFilterByActiveElevationEnabled)
            PublishNavigationSuppressionState();
        await LoadItems();
    }

    /// <summary>
    /// Writes back only when roaming editor settings exist; otherwise the change lasts only in
    /// memory.
    /// </summary>
    private void SaveChainedSetting(bool value)
    {
        var roaming = _userSettingsService.RoamingUserSettings;
        if (roaming?.EditorSettings is null) return;

        roaming.EditorSettings.ChainActiveElevationAndSplitScreen = value;
        _userSettingsService.UpdateRoamingUserSettings(roaming);
    }

    /// <summary>
    /// Suppression is on only while the filter is on and split mode is off. Example: filter on with
    /// split off publishes true, filter on with split on publishes false, and filter off always
    /// publishes false.
    /// </summary>
    private void PublishNavigationSuppressionState()
    {
        var suppress = _isFilterByActiveElevationEnabled && !_isSplitEnabled;
        _eventAggregator
            .GetEvent<ActiveElevationFilterNavigationSuppressedEvent>()
            .Publish(suppress);
    }

    /// <summary>
    /// Always releases suppression when the view is left. OnNavigatedTo restores it if the filter
    /// is still on.
    /// </summary>
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _eventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>().Publish(false);
    }

    /// <summary>
    /// Returning true lets Prism reuse this instance for every navigation to the view instead of
    /// creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    /// <summary>
    /// Rebuilds all rows from the cache's unexpanded cut lists, resolving each cut's part,
    /// elevation and finish from the job. The finish and elevation are written back onto the cached
    /// item. A cut whose part or elevation is missing throws, which ends the refresh, and LoadItems
    /// logs it. It also sets ElevationsById for later handlers.
    /// </summary>
    private void RefreshJobCutList(JobDataCache jobCache)
    {
        if (_appService.JobDataCache is null)
        {
            throw new NullReferenceException("JobDataCache was unexpectedly null.");
        }

        if (_appService.Job is null)
        {
            throw new NullReferenceException("Job was unexpectedly null");
        }

        var jobParts = _appService.Job.Parts.ToDictionary(p => p.PartNumber);
        ElevationsById = this.Elevations.ToDictionary(e => e.Id);
        var jobFinishesById = _appService.Job.Finishes.ToDictionary(f => f.Id);

        var cutListItems = jobCache.Elevations.Values.SelectMany(e => e.UnexpandedCutList);
        // Rows are cleared first, so a reload never duplicates cuts.
        CutListItems.Clear();
        CutListItems.AddRange(cutListItems.Select(cli =>
        {
            Part? part = null;
            jobParts.TryGetValue(cli.PartNumber, out part);
            if (part is null)
            {
                throw new Exception($"A cut list item references part '{cli.PartNumber}' but the information for this part was not found in the job.");
            }

            // Update the Model for UI, as this is what the UI uses.
            Elevation? elevation = null;
            ElevationsById.TryGetValue(cli.ElevationId, out elevation);
            if (elevation is null)
            {
                throw new Exception($"A cut list item references elevation ID '{cli.ElevationId}' but the information for this elevation was not found in the job.");
            }

            // Update the finish.
            Finish? finish = null;
            if (part is not null)
            {
                (_, finish) = PartSelectionHelpers.DetermineFinishToUse(part, jobFinishesById, elevation.FinishId ?? _appService.Job.FinishId);
                // The finish is written onto the cached item itself, not only the row, so exports
                // that read the cache's Finish see the same value.
                cli.Finish = finish;
            }

            cli.Elevation = elevation;
            var viewModel = new CutListGridItemViewModel(cli, part, ElevationsById, _assemblyTypeToDescriptionMap);
            if (part is not null && !part.DoNotCleanupEnds)
            {
                var (cleanupStart, cleanupEnd) = PartSelectionHelpers.GetCleanUpCuts(part!, _appService.Job!, finish);

                var length = part.Length - (cleanupStart + cleanupEnd);
                viewModel.ExceedsStockLength = cli.Length > length;
            }

            return viewModel;
        }));

    }

    /// <summary>
    /// Applies a processing update. Rows of removed and updated elevations are dropped, then the
    /// event's updated cuts are added as new rows. Unlike RefreshJobCutList, finishes and
    /// stock-length flags are not recomputed here. A part number missing from the job throws at the
    /// indexer and is shown to the user.
    /// </summary>
    private void CutListUpdatedHandler(CutListUpdatedEventArgs evt)
    {
        try
        {
            if (_appService.JobDataCache is null)
            {
                throw new NullReferenceException("JobDataCache was unexpectedly null.");
            }

            if (_appService.Job is null)
            {
                throw new NullReferenceException("Job was unexpectedly null");
            }

            var jobParts = _appService.Job.Parts.ToDictionary(x => x.PartNumber);

            // Update from the processing engine.
            var updatedElevations = evt.ElevationsRemoved;
            if (updatedElevations is not null)
            {
                foreach (var elevationId in updatedElevations)
                {
                    CutListItems.RemoveAll(x => x.ElevationId == elevationId);
                }

                foreach (var elevationId in updatedElevations)
                {
                    CutListItems.RemoveAll(x => x.ElevationId == elevationId);
                }
            }

            foreach (var elevationId in evt.ElevationsUpdated)
            {
                CutListItems.RemoveAll(x => x.ElevationId == elevationId);
            }

            if (ElevationsById is null)
            {
                throw new NullReferenceException($"{nameof(ElevationsById)} is null");
            }

            CutListItems.AddRange(evt.UpdatedCutListItems.Select(x =>
            {
                return new CutListGridItemViewModel(x, jobParts[x.PartNumber], ElevationsById, _assemblyTypeToDescriptionMap);
            }));
        }
        catch (Exception ex)
        {
            _messageDialog.ShowException(ex);
        }
    }

    /// <summary>
    /// Adds the new elevation and then runs a full LoadItems. First throws if the job has no
    /// elevation with that ID.
    /// </summary>
    private async void ElevationAddedHandler(string elevationId)
    {
        if (_appService.Job is null)
        {
            throw new NullReferenceException("Job was unexpectedly null");
        }

        Elevations.Add(_appService.Job.Elevations.First(x => x.Id == elevationId));
        await LoadItems();
    }

    private async void ElevationDeletedHandler(string elevationId)
    {
        // The deleted elevation's rows leave the grid at once. The reload runs only when the
        // elevation was in Elevations, and only the first match is removed.
        CutListItems.RemoveAll(x => x.ElevationId == elevationId);
        for (var i = 0; i < Elevations.Count; i++)
        {
            if (Elevations[i].Id == elevationId)
            {
                Elevations.RemoveAt(i);
                await LoadItems();
                break;
            }
        }
    }

    /// <summary>
    /// Removes the four subscriptions made in Opening. A pane opened again must go through Opening
    /// to receive events.
    /// </summary>
    public void Closed()
    {
        _eventAggregator.GetEvent<CutListUpdatedEvent>().Unsubscribe(CutListUpdatedHandler);
        _eventAggregator.GetEvent<ElevationAddedEvent>().Unsubscribe(ElevationAddedHandler);
        _eventAggregator.GetEvent<ElevationDeletedEvent>().Unsubscribe(ElevationDeletedHandler);
        _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Unsubscribe(OnActiveElevationMetadataChanged);
    }

    public void OnActiveJobChangedAndLoaded(Job job)
    {
        // Reloads without awaiting; LoadItems catches and logs its own failures.
        _ = LoadItems();
    }

    public void OnActiveJobClosed()
    {
        // Only the rows and elevations are cleared. Vendor, AllParts and ElevationsById keep their
        // values until the next LoadItems.
        CutListItems.Clear();
        Elevations.Clear();
    }

    /// <summary>
    /// Subscribes the four handlers on the UI thread, so grid collections change only there.
    /// ActiveElevationCode is seeded here because metadata changes made before the subscription
    /// were not received.
    /// </summary>
    public void Opening()
    {
        try
        {
            _eventAggregator.GetEvent<CutListUpdatedEvent>().Subscribe(CutListUpdatedHandler, ThreadOption.UIThread);

            _eventAggregator.GetEvent<ElevationAddedEvent>().Subscribe(ElevationAddedHandler, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ElevationDeletedEvent>().Subscribe(ElevationDeletedHandler, ThreadOption.UIThread);

            _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Subscribe(OnActiveElevationMetadataChanged, ThreadOption.UIThread);
            ActiveElevationCode = _appService.CurrentElevationMetadata?.Code;
        }
        catch (Exception ex)
        {
            _messageDialog.ShowException(ex);
        }
    }
}
