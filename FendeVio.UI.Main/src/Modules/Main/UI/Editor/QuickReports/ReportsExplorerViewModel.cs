/*
 * Backs a docked explorer pane that lists reports, exports and views as quick-access items, lets
 * the user pin them as favourites, and runs the chosen item against the open job. Each time the
 * pane is navigated to, LoadAllItemsAsync rebuilds three master lists from report definitions,
 * fixed export and view definitions, and roaming user settings. ApplyFilter then splits them into
 * one mixed favourites list and three name-sorted lists of the rest, narrowed by the search text.
 * Toggling or reordering favourites reruns the filter and writes ids and positions back to
 * settings. A half-second timer keeps HasOpenJob current.
 */
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls.Docking;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Markup;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Services;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Json;
using FendeVio.Modules.Main.UI.Labor.Hub;

namespace FendeVio.Modules.Main.UI.Editor.QuickReports
{
    /// <summary>
    /// Holds every quick-access item in the three All* collections and republishes the same item
    /// instances in FavoriteItems and the Filtered* collections, so a flag change on an item is
    /// seen by whichever list currently holds it.
    /// </summary>
    public class ReportsExplorerViewModel : BindableBase, IPaneModel, INavigationAware, IRegionManagerAware, IToasterAware, IWindowManagerAware
    {
        /// <summary>
        /// Injected services; _appService supplies the open job that every export, view and report
        /// handler reads.
        /// </summary>
        private readonly IReportService _reportService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IExportService _exportService;
        private readonly IReportReadinessService _reportReadinessService;

        public string Header { get; set; } = "Reports Explorer";
        /// <summary>
        /// Master lists, filled only by LoadAllItemsAsync; ApplyFilter rebuilds the favourite and
        /// filtered lists from these.
        /// </summary>
        public ObservableCollection<QuickAccessItemViewModel> AllReports { get; set; } = new ObservableCollection<QuickAccessItemViewModel>();
        public ObservableCollection<QuickAccessItemViewModel> AllExports { get; set; } = new ObservableCollection<QuickAccessItemViewModel>();
        public ObservableCollection<QuickAccessItemViewModel> AllViews { get; set; } = new ObservableCollection<QuickAccessItemViewModel>();
        /// <summary>
        /// Favourites of all three kinds in saved order. SaveFavorites reads the current sequence
        /// of this collection, so any reordering made to it is what gets stored.
        /// </summary>
        public ObservableCollection<QuickAccessItemViewModel> FavoriteItems { get; set; } = new ObservableCollection<QuickAccessItemViewModel>();
        /// <summary>
        /// These hold only items that are not favourites, so after ApplyFilter an item sits either
        /// here or in FavoriteItems, never both.
        /// </summary>
        public ObservableCollection<QuickAccessItemViewModel> FilteredReports { get; set; } = new ObservableCollection<QuickAccessItemViewModel>();
        public ObservableCollection<QuickAccessItemViewModel> FilteredExports { get; set; } = new ObservableCollection<QuickAccessItemViewModel>();
        public ObservableCollection<QuickAccessItemViewModel> FilteredViews { get; set; } = new ObservableCollection<QuickAccessItemViewModel>();

        
        /// <summary>
        /// Group expansion flags start open. ApplyFilter overwrites the reports, exports and views
        /// flags on every run, but never touches the favourites flag.
        /// </summary>
        private bool _isFavoritesExpanded = true;
        private bool _isReportsExpanded = true;
        private bool _isExportsExpanded = true;
        private bool _isViewsExpanded = true;
        private DelegateCommand<QuickAccessItemViewModel> _toggleFavoriteCommand;
        private DelegateCommand<QuickAccessItemViewModel> _executeItemCommand;
        private DelegateCommand _reorderFavoritesCommand;
        /// <summary>
        /// Starts empty rather than null because ApplyFilter calls Trim on it.
        /// </summary>
        private string _searchText = string.Empty;


        public ReportsExplorerViewModel(IReportService reportService, ILocalUserSettingsService localUserSettingsService, IUserSettingsService userSettingsService, IRegionManager regionManager, IAppService appService, IEventAggregator eventAggregator, IFileService fileService, IErrorLogger errorLogger, IExportService exportService, IReportReadinessService reportReadinessService)
        {
            _reportService = reportService;
            _localUserSettingsService = localUserSettingsService;
            _userSettingsService = userSettingsService;
            RegionManager = regionManager;
            _appService = appService;
            _eventAggregator = eventAggregator;
            _fileService = fileService;
            _errorLogger = errorLogger;
            _exportService = exportService;
            _reportReadinessService = reportReadinessService;

            // HasOpenJob is computed once here so it is correct before the first tick. After that
            // it is rechecked every 500 ms on the dispatcher, since nothing in this class is
            // notified when a job opens or closes.
            UpdateHasOpenJob();
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            timer.Tick += (s, e) => UpdateHasOpenJob();
            timer.Start();
        }

        private void UpdateHasOpenJob()
        {
            // A job counts as open only when both the job and its data cache are set; a job
            // without a cache still reads as closed.
            var value = _appService.Job != null && _appService.JobDataCache != null;
            if (value != HasOpenJob)
            {
                HasOpenJob = value;
            }
        }

        #region Properties

        public DockState Position { get; set; }
        /// <summary>
        /// Toasters are assigned from outside after construction. Every use goes through ?., so a
        /// missing toaster only silences messages.
        /// </summary>
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }
        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }

        private bool _hasOpenJob;
        /// <summary>
        /// Only UpdateHasOpenJob changes this. OpenReportsViewCommand observes it, so each change
        /// makes that command re-query its can-execute state.
        /// </summary>
        public bool HasOpenJob
        {
            get => _hasOpenJob;
            private set => SetProperty(ref _hasOpenJob, value);
        }

        public bool IsFavoritesExpanded
        {
            get => _isFavoritesExpanded;
            set => SetProperty(ref _isFavoritesExpanded, value);
        }

        public bool IsReportsExpanded
        {
            get => _isReportsExpanded;
            set => SetProperty(ref _isReportsExpanded, value);
        }

        public bool IsExportsExpanded
        {
            get => _isExportsExpanded;
            set => SetProperty(ref _isExportsExpanded, value);
        }

        public bool IsViewsExpanded
        {
            get => _isViewsExpanded;
            set => SetProperty(ref _isViewsExpanded, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // SetProperty returns false for an unchanged value, which skips the rebuild. Any
                // real change reruns ApplyFilter, rebuilding all four shown lists and resetting
                // group expansion.
                if (SetProperty(ref _searchText, value))
                {
                    ApplyFilter();
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Commands are created on first read and then cached, so every binding gets the same
        /// instance.
        /// </summary>
        public DelegateCommand<QuickAccessItemViewModel> ToggleFavoriteCommand =>
            _toggleFavoriteCommand ?? (_toggleFavoriteCommand = new DelegateCommand<QuickAccessItemViewModel>(ToggleFavorite));

        public DelegateCommand<QuickAccessItemViewModel> ExecuteItemCommand =>
            _executeItemCommand ?? (_executeItemCommand = new DelegateCommand<QuickAccessItemViewModel>(ExecuteItem));

        public DelegateCommand ReorderFavoritesCommand =>
            _reorderFavoritesCommand ?? (_reorderFavoritesCommand = new DelegateCommand(ReorderFavorites));

        private void ToggleFavorite(QuickAccessItemViewModel item)
        {
            try
            {
                // Flips the flag and gives the item a provisional order; SaveFavorites later
                // renumbers all favourites 0 to n-1. Example: with three shown favourites numbered
                // 0, 1 and 2, a new one gets 3 and lands last. When a search hides favourites,
                // Count can be below the highest number in use, so the new item can tie with an
                // existing one and its name decides the order.
                item.IsFavorite = !item.IsFavorite;
                if (item.IsFavorite)
                {
                    // Max order = append to end
                    item.FavoriteOrder = FavoriteItems.Count;
                }
                else
                {
                    // The order is unused while the flag is off; int.MaxValue matches what
                    // LoadAllItemsAsync assigns when no saved order is found.
                    item.FavoriteOrder = int.MaxValue;
                }
                // ApplyFilter must move the item between lists first, because SaveFavorites pairs
                // the sorted favourites with the current contents of FavoriteItems.
                ApplyFilter();
                SaveFavorites();
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error toggling favorite: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs the item picked in the pane. Being async void, nothing awaits it. Errors raised
        /// before its first await, or by ShowReport, land in the catch below; the export helpers
        /// are async void too and handle their own failures. Ids are matched case-sensitively here,
        /// unlike the case-insensitive favourite lookup during loading.
        /// </summary>
        private async void ExecuteItem(QuickAccessItemViewModel item)
        {
            try
            {
                // This guard covers every branch, so the handlers below read _appService.Job
                // without a null check of their own.
                if (_appService.Job == null)
                {
                    QuickToaster?.ShowWarning("Please open a job first");
                    return;
                }

                //ALL report and job error check.
                if (item.UniqueId.StartsWith("Report:") || item.UniqueId.StartsWith("Export:"))
                {
                    // Only reports and exports go through the readiness prompt; views open even
                    // when the job has errors. A true result ends the run without doing anything.
                    if (_reportReadinessService.JobHasErrorsPrompt()) return;
                }



                // Known exports and views are matched by their full id. Anything else falls to the
                // default branch, which treats any Report: id as a report definition.
                switch (item.UniqueId)
                {
                    // Exports 
                    case "Export:FinalSummary":
                        ExportFinalSummary();
                        break;
                    case "Export:Markup":
                        ExportMarkup();
                        break;
                    case "Export:FinalParts":
                        ExportFinalParts();
                        break;
                    case "Export:FinalGlass":
                        ExportFinalGlass();
                        break;
                    case "Export:CutList":
                        ExportCutList();
                        break;
                    case "Export:StockList":
                        ExportStockList();
                        break;
                    case "Export:TigerStop":
                        ExportTigerStop();
                        break;
                    case "Export:GlassCuts":
                        ExportGlassCuts();
                        break;
                    case "Export:OperableWindows":
                        ExportOperableWindows();
                        break;
                    case "Export:ThirdPartyApp":
                        ExportToThirdPartyApp();
                        break;

                    // Views
                    case "View:FinalParts":
                        // Some views open as separate dialogs through WindowManager; others are
                        // navigated into DocumentsRegion as documents.
                        WindowManager.ShowDialog("FinalPartsView");
                        break;
                    case "View:FinalGlass":
                        RegionManager.RequestNavigate("DocumentsRegion", "GlassCutsTableView");
                        break;
                    case "View:CutList":
                        RegionManager.RequestNavigate("DocumentsRegion", "JobCutListView");
                        break;
                    case "View:StockList":
                        WindowManager.ShowDialog("StockListView");
                        break;
                    case "View:Markup":
                        // The markup dialog receives the current job id and an Activate flag as
                        // navigation parameters.
                        var markupParams = new NavigationParameters();
                        markupParams.Add("Activate", true);
                        markupParams.Add("request", new MarkupViewModel.MarkupNavigationRequest(_appService.Job.Id));
                        WindowManager.ShowDialog("MarkupView", markupParams);
                        break;
                    case "View:OperableWindows":
                        WindowManager.ShowDialog("JobOperableWindowListView");
                        break;
                    case "View:Doors":
                        RegionManager.RequestNavigate("DocumentsRegion", "JobEntrancesView");
                        break;
                    case "View:ElevationsOverview":
                        RegionManager.RequestNavigate("DocumentsRegion", "ElevationsView");
                        break;
                    case "View:ElevationsLabor":
                        // Both labor entries open the same hub view and differ only in the tab
                        // passed to LaborHubNavigation.Create.
                        RegionManager.RequestNavigate("DocumentsRegion", "LaborHubView",
                            LaborHubNavigation.Create(LaborHubTab.LaborBreakdown, null, false));
                        break;
                    case "View:JobLaborOverview":
                        RegionManager.RequestNavigate("DocumentsRegion", "LaborHubView",
                            LaborHubNavigation.Create(LaborHubTab.LaborRules, null, false));
                        break;
                    case "View:ShopDrawings":
                        OpenShopDrawings();
                        break;
                    case "View:CoverPage":
                        WindowManager.ShowDialog("CoverPageView");
                        break;
                    case "View:IrregularGlass":
                        // Irregular glass reuses the shop-drawing path with another view name, so
                        // it receives the same elevation wrappers.
                        OpenShopDrawings("GlassDrawingsView");
                        break;

                    default:
                        if (item.UniqueId.StartsWith("Report:"))
                        {
                            // A Report: item without a ReportId does nothing and shows no message.
                            if (item.ReportId.HasValue)
                            {
                                await _reportService.ShowReport(item.ReportId.Value);
                            }
                        }
                        else
                        {
                            // Reached by an Export: or View: id that has no case above.
                            QuickToaster?.ShowWarning($"Unknown item: {item.Name}");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error executing {item.Name}: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        /// <summary>
        /// The export helpers share one pattern. Each asks for a path through the cached-directory
        /// save dialog, seeded with the job name and a fixed suffix, stops quietly on a null path,
        /// and then awaits the export service. Each catches its own errors because nothing awaits
        /// it.
        /// </summary>
        private async void ExportFinalSummary()
        {
            try
            {
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                   _appService.Job.Name, "FinalSummary", "csv files (*.csv)|*.csv", ".csv");

                // A null path means no file was chosen, so the export ends without any message.
                if (filePath == null)
                {
                    return;
                }

                // This export receives the toaster, so any result message comes from the export
                // service.
                await _exportService.ExportFinalSummaryAsync(filePath, QuickToaster);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting Final Summary: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private async void ExportMarkup()
        {
            try
            {
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                   _appService.Job.Name, "Markup", "csv files (*.csv)|*.csv", ".csv");

                if (filePath == null)
                {
                    return;
                }

                await _exportService.ExportMarkupAsync(filePath, QuickToaster);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting Markup Summary: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private async void ExportFinalParts()
        {
            try
            {
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                   _appService.Job.Name, "FinalParts", "csv files (*.csv)|*.csv", ".csv");

                if (filePath == null)
                {
                    return;
                }

                await _exportService.ExportFinalPartsAsync(filePath, QuickToaster);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting Final Parts: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private async void ExportFinalGlass()
        {
            try
            {
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                 _appService.Job.Name, "FinalGlass", "csv files (*.csv)|*.csv", ".csv");

                if (filePath == null)
                {
                    return;
                }

                await _exportService.ExportFinalGlassAsync(filePath, QuickToaster);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting Final Glass: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private async void ExportCutList()
        {
            try
            {
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                  _appService.Job.Name, "CutList", "csv files (*.csv)|*.csv", ".csv");

                if (filePath == null)
                {
                    return;
                }

                // Here the service gets null instead of the toaster. This method shows the success
                // toast, with its open-location action, once the await returns.
                await _exportService.ExportCutListAsync(filePath, null);
                QuickToaster?.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting Cut List: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private async void ExportStockList()
        {
            try
            {
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                   _appService.Job.Name, "StockList", "csv files (*.csv)|*.csv", ".csv");

                if (filePath == null)
                {
                    return;
                }

                // Same pattern as the cut list: no toaster is passed, and the success toast is
                // raised here.
                await _exportService.ExportStockListAsync(filePath, null);
                QuickToaster?.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting Stock List: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private async void ExportTigerStop()
        {
            try
            {
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                   _appService.Job.Name, "TigerStopCutList", "csv files (*.csv)|*.csv", ".csv");

                if (filePath == null)
                {
                    return;
                }

                await _exportService.ExportTigerStopAsync(filePath, null);
                QuickToaster?.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting TigerStop: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private void ExportGlassCuts()
        {
        }

        private void ExportOperableWindows()
        {
        }

        /// <summary>
        /// Opens the shop drawings, or the irregular glass drawings, over the job's elevations.
        /// </summary>
        private void OpenShopDrawings(string viewName = "ShopDrawingsView")
        {
            try
            {
                if (_appService.Job == null)
                {
                    QuickToaster?.ShowWarning("Please open a job first");
                    return;
                }

                // Each elevation is paired with the framing system whose Id equals its FrameId.
                // With no match FramingSystem stays null; with several matches the first one is
                // used.
                var elevationWrappers = new List<ElevationWrapper>();
                foreach (var elevation in _appService.Job.Elevations)
                {
                    elevationWrappers.Add(new ElevationWrapper(elevation)
                    {
                        FramingSystem = _appService.Job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId)
                    });
                }

                var navParams = new NavigationParameters();
                // The dialog receives the whole list under the key elevationWrappers; both view
                // names get the same key.
                navParams.Add("elevationWrappers", elevationWrappers);
                WindowManager.ShowDialog(viewName, navParams);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error opening Shop Drawings: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }

        private async void ExportToThirdPartyApp()
        {
            try
            {
                // Unlike the CSV exports, this offers JSON with an All files fallback and passes
                // no toaster, so success is reported here after the await.
                string filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                   _appService.Job.Name, "ReportsExport", "json files (*.json)|*.json|All files (*.*)|*.*", "json");

                if (filePath == null)
                {
                    return;
                }

                await _exportService.ExportToThirdPartyAppAsync(filePath);

                QuickToaster?.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error exporting to third party app: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }
        #endregion

        #region Data Loading

        /// <summary>
        /// Rebuilds the three master lists from scratch on each navigation, clearing them first so
        /// repeated visits add no duplicates, then applies the current search. Items are new
        /// instances each run, so favourite state carries over only through what SaveFavorites
        /// wrote to the settings.
        /// </summary>
        private async Task LoadAllItemsAsync()
        {
            try
            {
                // Load favorites from user settings
                var userSettings = await _userSettingsService.GetRoamingUserSettings();
                // With no settings or no quick-reports section the list is empty, so no item
                // starts pinned.
                var favoriteItemIds = userSettings?.QuickReportsSettings?.FavoriteItemIds ?? new List<string>();

                // Clear existing collections
                AllReports.Clear();
                AllExports.Clear();
                AllViews.Clear();

                // Get all reports that should be visible in BatchReportsView
                var visibleReports = _reportService.GetAllReportDefintions()
                    .Where(r => r.IsVisibleInBatchReportsView)
                    .ToList();

                // Add reports from ReportDefinitions
                foreach (var report in visibleReports)
                {
                    // Report ids use the numeric value of ReportId, so a report whose ReportId is
                    // 12 gets the id Report:12. Saved favourites refer to that number, so changing
                    // the number breaks the link to stored favourites.
                    var uniqueId = $"Report:{(int)report.ReportId}";
                    // The id is checked against the saved list ignoring case, and the saved order
                    // is looked up the same way. A missing settings object or order map yields
                    // int.MaxValue, which places the item after numbered favourites.
                    var itemViewModel = new QuickAccessItemViewModel
                    {
                        ItemType = QuickAccessItemType.Report,
                        UniqueId = uniqueId,
                        Name = report.Name,
                        ReportId = report.ReportId,
                        IsFavorite = favoriteItemIds.Contains(uniqueId, StringComparer.OrdinalIgnoreCase),
                        FavoriteOrder = userSettings?.QuickReportsSettings?.FavoriteItemOrder?.FirstOrDefault(kvp => string.Equals(kvp.Key, uniqueId, StringComparison.OrdinalIgnoreCase)).Value ?? int.MaxValue,
                        CanExport = report.CanExport,
                        CanPrint = report.CanPrint,
                        IsElevationReport = report.IsElevationReport
                    };
                    AllReports.Add(itemViewModel);
                }

                // Add exports from hardcoded definitions
                foreach (var export in QuickAccessItemDefinitions.Exports)
                {
                    // Exports and views come from QuickAccessItemDefinitions and are keyed by
                    // their Id with an Export: or View: prefix. That key must match a case in
                    // ExecuteItem for the item to run.
                    var uniqueId = $"Export:{export.Id}";
                    var itemViewModel = new QuickAccessItemViewModel
                    {
                        ItemType = QuickAccessItemType.Export,
                        UniqueId = uniqueId,
                        Name = export.Name,
                        Description = export.Description,
                        IsFavorite = favoriteItemIds.Contains(uniqueId, StringComparer.OrdinalIgnoreCase),
                        FavoriteOrder = userSettings?.QuickReportsSettings?.FavoriteItemOrder?.FirstOrDefault(kvp => string.Equals(kvp.Key, uniqueId, StringComparison.OrdinalIgnoreCase)).Value ?? int.MaxValue
                    };
                    AllExports.Add(itemViewModel);
                }

                // Add views from hardcoded definitions
                foreach (var view in QuickAccessItemDefinitions.Views)
                {
                    var uniqueId = $"View:{view.Id}";
                    // Views also carry a Shortcut; reports instead copy export, print and
                    // elevation flags from their definition.
                    var itemViewModel = new QuickAccessItemViewModel
                    {
                        ItemType = QuickAccessItemType.View,
                        UniqueId = uniqueId,
                        Name = view.Name,
                        Description = view.Description,
                        Shortcut = view.Shortcut,
                        IsFavorite = favoriteItemIds.Contains(uniqueId, StringComparer.OrdinalIgnoreCase),
                        FavoriteOrder = userSettings?.QuickReportsSettings?.FavoriteItemOrder?.FirstOrDefault(kvp => string.Equals(kvp.Key, uniqueId, StringComparison.OrdinalIgnoreCase)).Value ?? int.MaxValue
                    };
                    AllViews.Add(itemViewModel);
                }

                
                // Apply filter
                ApplyFilter();
            }
            catch (Exception ex)
            {
                // Load errors are only shown as a toast, not logged. The lists keep whatever they
                // held at the point of failure.
                QuickToaster?.ShowError($"Error loading items: {ex.Message}");
            }
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Splits the master lists into what the pane shows. Matching is a case-insensitive
        /// substring test on Name after trimming the search, so a search of " Cut " matches names
        /// such as Cut List or Glass Cuts.
        /// </summary>
        private void ApplyFilter()
        {
            var searchLower = SearchText.Trim().ToLowerInvariant();
            // Trim has already removed white space, so this is true only for a non-empty search.
            bool hasSearch = !string.IsNullOrWhiteSpace(searchLower);

            // Apply to FavoriteItems (mixed types)
            var allFavorites = AllReports
                .Concat(AllExports)
                .Concat(AllViews)
                .Where(item => item.IsFavorite)
                .OrderBy(item => item.FavoriteOrder)
                .ThenBy(item => item.Name)
                .ToList();

            // Favourites are sorted before being narrowed, so a search keeps their relative order.
            if (hasSearch)
            {
                allFavorites = allFavorites
                    .Where(item => item.Name.ToLowerInvariant().Contains(searchLower))
                    .ToList();
            }

            FavoriteItems.Clear();
            foreach (var item in allFavorites)
            {
                FavoriteItems.Add(item);
            }

            // Apply filter to Reports (non-favorites)
            var filteredReports = AllReports.Where(r => !r.IsFavorite);
            if (hasSearch)
            {
                filteredReports = filteredReports.Where(r => r.Name.ToLowerInvariant().Contains(searchLower));
            }
            FilteredReports.Clear();
            // Non-favourites ignore FavoriteOrder and are listed by name only.
            foreach (var report in filteredReports.OrderBy(r => r.Name))
            {
                FilteredReports.Add(report);
            }

            // Apply filter to Exports (non-favorites)
            var filteredExports = AllExports.Where(e => !e.IsFavorite);
            if (hasSearch)
            {
                filteredExports = filteredExports.Where(e => e.Name.ToLowerInvariant().Contains(searchLower));
            }
            FilteredExports.Clear();
            foreach (var export in filteredExports.OrderBy(e => e.Name))
            {
                FilteredExports.Add(export);
            }

            // Apply filter to Views (non-favorites)
            var filteredViews = AllViews.Where(v => !v.IsFavorite);
            if (hasSearch)
            {
                filteredViews = filteredViews.Where(v => v.Name.ToLowerInvariant().Contains(searchLower));
            }
            FilteredViews.Clear();
            foreach (var view in filteredViews.OrderBy(v => v.Name))
            {
                FilteredViews.Add(view);
            }

            // Auto-expand groups when searching, auto-collapse when not searching
            if (hasSearch)
            {
                // When searching, expand all groups to show filtered results
                IsReportsExpanded = true;
                IsExportsExpanded = true;
                IsViewsExpanded = true;
            }
            else
            {
                // When not searching, collapse groups if favorites exist, expand if no favorites
                IsReportsExpanded = FavoriteItems.Count == 0;
                // Example: with no search and two favourites, all three groups collapse; with no
                // favourites, they open so the pane does not look empty.
                IsExportsExpanded = FavoriteItems.Count == 0;
                IsViewsExpanded = FavoriteItems.Count == 0;
            }

            RaisePropertyChanged(nameof(FavoriteItems));
            RaisePropertyChanged(nameof(FilteredReports));
            RaisePropertyChanged(nameof(FilteredExports));
            RaisePropertyChanged(nameof(FilteredViews));
        }


        #endregion

        #region Favorites Management

        /// <summary>
        /// Writes favourite ids and positions into the in-memory roaming settings and hands them to
        /// UpdateRoamingUserSettings; with no settings object loaded it does nothing. It also
        /// writes the new positions onto the view models, so the next ApplyFilter sorts the same
        /// way.
        /// </summary>
        private void SaveFavorites()
        {
            try
            {
                var userSettings = _userSettingsService.RoamingUserSettings;
                if (userSettings == null) return;

                // Initialize QuickReportsSettings if null
                if (userSettings.QuickReportsSettings == null)
                {
                    userSettings.QuickReportsSettings = new QuickReportsSettings();
                }

                // Save favorite items (unified list) and their order
                var visibleFavorites = new Queue<QuickAccessItemViewModel>(FavoriteItems);
                // Builds the full favourite order. Hidden favourites keep their sorted slots, and
                // each slot held by a shown favourite is filled from the queue in FavoriteItems
                // order. Example: favourites A, B and C numbered 0 to 2, with a search hiding B
                // and FavoriteItems reordered to C, A, give C, B, A, stored as 0, 1, 2.
                var favoriteList = AllReports.Concat(AllExports).Concat(AllViews)
                    .Where(item => item.IsFavorite)
                    .OrderBy(item => item.FavoriteOrder)
                    .ThenBy(item => item.Name)
                    .Select(item => FavoriteItems.Contains(item) ? visibleFavorites.Dequeue() : item)
                    .ToList();
                // Every favourite is saved, including those hidden by the search. The positions of
                // the shown favourites follow the order FavoriteItems currently holds.
                userSettings.QuickReportsSettings.FavoriteItemIds = favoriteList.Select(f => f.UniqueId).ToList();
                // A fresh dictionary replaces the old one, so entries for items that are no longer
                // favourites are dropped.
                userSettings.QuickReportsSettings.FavoriteItemOrder = new Dictionary<string, int>();
                for (int i = 0; i < favoriteList.Count; i++)
                {
                    userSettings.QuickReportsSettings.FavoriteItemOrder[favoriteList[i].UniqueId] = i;
                    favoriteList[i].FavoriteOrder = i; // Update the ViewModel too
                }

                _userSettingsService.UpdateRoamingUserSettings(userSettings);
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error saving favorites: {ex.Message}");
            }
        }

        /// <summary>
        /// Adds no ordering of its own; it stores whatever order FavoriteItems currently holds and
        /// confirms with a toast.
        /// </summary>
        private void ReorderFavorites()
        {
            try
            {
                // Save the current order
                SaveFavorites();
                QuickToaster?.ShowSuccess("Favorites reordered and saved");
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error reordering favorites: {ex.Message}");
                _errorLogger.Catch(ex);
            }
        }
        #endregion

        #region Reports View
        private DelegateCommand _openReportsViewCommand;
        public DelegateCommand OpenReportsViewCommand
        {
            // Enabled only with an open job. ObservesProperty re-queries the predicate whenever
            // HasOpenJob changes.
            get { return _openReportsViewCommand ?? (_openReportsViewCommand = new DelegateCommand(OpenReportsView, () => HasOpenJob && _appService.JobDataCache != null).ObservesProperty(() => HasOpenJob)); }
        }

        private void OpenReportsView()
        {
            try
            {
                // HasOpenJob is refreshed only every 500 ms, so the cache may already be gone when
                // the command runs.
                if (_appService.JobDataCache == null)
                {
                    return;
                }

                RegionManager.RequestNavigate("DocumentsRegion", "ReportsView");
            }
            catch (Exception ex)
            {
                // Errors go to Catch2; this method shows no toast of its own.
                _errorLogger.Catch2(ex, true, null);
            }
        }
        #endregion
        #region Navigation and Lifecycle

        /// <summary>
        /// Returning true lets the region reuse this instance on every navigation, so state such as
        /// the search text carries over between visits.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;
        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        /// <summary>
        /// Reloads the items on each arrival; being async void, the navigation does not wait for
        /// the settings and definitions to load.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            await LoadAllItemsAsync();
        }

        #endregion
    }
}
