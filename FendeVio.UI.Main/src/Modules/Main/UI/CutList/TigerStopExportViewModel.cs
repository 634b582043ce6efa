/*
 * Backs the TigerStop export screen. On each navigation it resets its two options and takes an
 * optional set of cut-list filter keys; ExportCommand then writes a CSV cut list for the current
 * job. Without filter keys the job's cached stock list is exported as is, and with them the
 * matching cuts are re-optimized into a new stock list first. Export runs readiness checks, asks
 * for a file path, reads team settings for the cut order, and hands everything to
 * TigerStopCsvExportService. It then either opens the file location or shows a toast.
 */
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services.Exports;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using ToastNotifications;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class TigerStopExportViewModel : BindableBase, INavigationAware,
        IWindowManagerAware, IToasterAware
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IErrorLogger _errorLogger;
        private readonly IFileService _fileService;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IErrorListService _errorListService;
        private readonly IReportReadinessService _reportReadinessService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IOptimizerService _optimizerService;

        public IWindowManager WindowManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        private string _title = "Export to TigerStop";
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        /// <summary>
        /// Null means export everything. Entries select cuts only when they match BuildFilterKey's
        /// format exactly.
        /// </summary>
        private HashSet<string> _cutListFilterKeys;

        private bool _includeHeadCleanupAndDrop;
        public bool IncludeHeadCleanupAndDrop { get => _includeHeadCleanupAndDrop; set => SetProperty(ref _includeHeadCleanupAndDrop, value); }

        private bool _openFileLocation;
        public bool OpenFileLocation { get => _openFileLocation; set => SetProperty(ref _openFileLocation, value); }

        private DelegateCommand _exportCommand;
        public DelegateCommand ExportCommand => _exportCommand ?? (_exportCommand = new DelegateCommand(Export, CanExport));

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        public TigerStopExportViewModel(IMessageDialog messageDialog,
            IAppService appService,
            IErrorLogger errorLogger,
            IFileService fileService,
            IDataCacheClient dataCacheClient,
            IErrorListService errorListService,
            IReportReadinessService reportReadinessService,
            ILocalUserSettingsService localUserSettingsService,
            IUserSettingsService userSettingsService,
            IOptimizerService optimizerService)
        {
            this._messageDialog = messageDialog;
            this._appService = appService;
            this._errorLogger = errorLogger;
            this._fileService = fileService;
            this._optimizerService = optimizerService;
            this._localUserSettingsService = localUserSettingsService;
            this._userSettingsService = userSettingsService;
            this._dataCacheClient = dataCacheClient;
            this._errorListService = errorListService;
            this._reportReadinessService = reportReadinessService;
            // Same defaults as LoadCurrentSettings, which reapplies them on every navigation.
            this.IncludeHeadCleanupAndDrop = false;
            this.OpenFileLocation = true;
        }

        private bool CanExport()
        {
            return _appService.Job != null && _appService.JobDataCache != null;
        }

        /// <summary>
        /// Being async void, its exceptions have no awaiting caller, so the catch below is the only
        /// handler, including for the awaited settings call.
        /// </summary>
        private async void Export()
        {
            try
            {
                if (_appService.Job == null) return;
                if (_appService.JobDataCache == null) return;

                if (_appService.JobDataCache.StockList == null)
                {
                    _messageDialog.ShowMessage("The stock list does not appear to be ready for export", "Not Ready");
                    return;
                }

                // A true result from the readiness prompt stops the export here.
                if (_reportReadinessService.JobHasErrorsPrompt()) return;

                // Determine which cuts to export: filtered subset or all cuts
                var stockList = _appService.JobDataCache.StockList;

                if (stockList == null) return;

                // An empty (non-null) key set matches no cuts, so it ends in the same message as a
                // filter that matches nothing, and no file is written.
                if (_cutListFilterKeys != null)
                {
                    stockList = OptimizeFilteredCuts(_cutListFilterKeys);

                    if (stockList.Count == 0)
                    {
                        _messageDialog.ShowMessage("No cuts match the current cut list filter.", "Nothing to export");
                        return;
                    }
                }

                // A null path means the save dialog was cancelled.
                var filePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(_appService.Job.Name, "TigerStopCutList", "csv files(*.csv) | *.csv", ".csv");
                if (filePath == null)
                {
                    // user cancelled
                    return;
                }

                // One checkbox drives all three options, so head cleanup, the drop cut and tail
                // cleanup within the drop cut are exported together or not at all.
                var options = new CutListExportOptions
                {
                    IncludeDropCut = IncludeHeadCleanupAndDrop,
                    IncludeTailCleanupInDropCut = IncludeHeadCleanupAndDrop,
                    IncludeHeadCleanup = IncludeHeadCleanupAndDrop
                };

                var csvExport = new TigerStopCsvExportService();
                // Team settings are read on each export, and only their CutOrder is passed to the
                // writer.
                var settings = await _userSettingsService.GetTeamWbpSettingsAsync();
                csvExport.ExportOptimizedCutListToFile(_appService.Job, stockList, filePath, options, 
                    settings.CutOrder);

                if (OpenFileLocation)
                {
                    _fileService.OpenFileLocation(filePath);
                }
                else
                {
                    Toaster.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
                }
            }
            catch (Exception ex)
            {
                // IOExceptions whose message contains this text are shown to the user as they are;
                // every other failure is wrapped and passed to the error logger.
                if (ex is IOException && ex.Message.Contains("being used by another process"))
                {
                    _messageDialog.ShowMessage(ex.Message, "File in use");
                    return;
                }

                _errorLogger.Catch2(new Exception("Error while creating Tiger Stop export", ex), true, null);
            }
        }

        private void Cancel()
        {
            this.WindowManager.GoBack();
        }

        /// <summary>
        /// IsNavigationTarget always returns true, so Prism reuses this instance; resetting the
        /// options and filter keys here stops a previous navigation's filter from carrying over
        /// when no parameter is passed.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            LoadCurrentSettings();
            _cutListFilterKeys = null;
            if (navigationContext.Parameters.ContainsKey("cutListFilterKeys"))
                _cutListFilterKeys = navigationContext.Parameters.GetValue<HashSet<string>>("cutListFilterKeys");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #region Private Methods

        private void LoadCurrentSettings()
        {
            IncludeHeadCleanupAndDrop = false;
            OpenFileLocation = true;
        }

        /// <summary>
        /// Builds a stock list from only the cuts whose keys are in the set; excluded cuts are
        /// dropped even when their key matches. ToDictionary throws on a duplicate or null
        /// PartNumber, and that exception reaches Export's catch and is logged.
        /// </summary>
        private List<StockListItem> OptimizeFilteredCuts(HashSet<string> keys)
        {
            var dataCache = _appService.JobDataCache!;
            var job = dataCache.Model!;
            var partMap = job.Parts.ToDictionary(p => p.PartNumber);

            var filteredCuts = dataCache.Elevations.Values
                .SelectMany(e => e.CutList)
                .Where(cut => !cut.IsExcluded)
                .Where(cut => keys.Contains(BuildFilterKey(
                    cut.PartNumber, cut.ElevationId,
                    string.IsNullOrEmpty(cut.ShowLabel) ? cut.Label : cut.ShowLabel,
                    cut.Finish?.Name, cut.Length)))
                .Select(cut => cut.DeepCopy())
                .ToList();

            if (filteredCuts.Count == 0)
                return new List<StockListItem>();

            // The blade thickness is set on the shared optimizer service from this job before
            // OptimizeAll runs, and the bins come from the job's inventory.
            _optimizerService.SawBladeThickness = job.SawBladeThickness;
            var bins    = StockListItem.FromInventory(job.Inventory);
            return _optimizerService.OptimizeAll(filteredCuts, bins, partMap, dataCache);
        }

        /// <summary>
        /// Example: ("P1", "E2", "A", null, 12.34567) rounds the length to 12.3457 and gives
        /// "P1|E2|A||12.3457", while a length of 10.0 gives "10" with no trailing zeros. Invariant
        /// culture keeps '.' as the decimal separator in any locale, and Math.Round's default
        /// rounds midpoints to even.
        /// </summary>
        private static string BuildFilterKey(string? partNumber, string? elevationKey, string? label, string? finishName, double length)
        {
            var lenStr = Math.Round(length, 4).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
            return string.Join("|", partNumber ?? string.Empty, elevationKey ?? string.Empty, label ?? string.Empty, finishName ?? string.Empty, lenStr);
        }

        #endregion
    }
}
