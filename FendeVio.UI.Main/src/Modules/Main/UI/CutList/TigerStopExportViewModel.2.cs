/*
 * Drives a CSV cut-list export of the current job's stock list. Each navigation resets the two
 * options to their defaults and reads an optional set of filter keys. Export checks that a job and
 * stock list exist and that the job passes the readiness check, then asks for a save path. When
 * keys were given, it keeps only stock items with at least one matching piece, and writes the file
 * using the team cut order. Afterwards it either opens the file location or shows a toast, and it
 * sends failures to a dialog or the error logger.
 */
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ToastNotifications;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services.Exports;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.CutList;

public class TigerStopExportViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
{
    private readonly IMessageDialog _messageDialog;
    private readonly IAppService _appService;
    private readonly IErrorLogger _errorLogger;
    private readonly IFileService _fileService;
    private readonly IDataCacheClient _dataCacheClient;
    private readonly IErrorListService _errorListService;
    private readonly IReportReadinessService _reportReadinessService;
    private readonly ILocalUserSettingsService _localUserSettingsService;
    private readonly IUserSettingsService? _userSettingsService;


    /// <summary>
    /// Filled from the "cutListFilterKeys" navigation parameter. Null or empty means no filtering.
    /// </summary>
    private HashSet<string>? _cutListFilterKeys;

    
    private string _title = "Export to TigerStop";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

        
    /// <summary>
    /// One checkbox drives all three cleanup and drop flags of the export options.
    /// </summary>
    private bool _includeHeadCleanupAndDrop;
    public bool IncludeHeadCleanupAndDrop
    {
        get => _includeHeadCleanupAndDrop;
        set => SetProperty(ref _includeHeadCleanupAndDrop, value);
    }
    
    /// <summary>
    /// When true, the file's folder opens after export; when false, a success toast is shown
    /// instead.
    /// </summary>
    private bool _openFileLocation;
    public bool OpenFileLocation
    {
        get => _openFileLocation;
        set => SetProperty(ref _openFileLocation, value);
    }

    
    private DelegateCommand? _exportCommand;

    /// <summary>
    /// Created on first access and then reused, with CanExport as its can-execute check.
    /// </summary>
    public DelegateCommand ExportCommand =>
        _exportCommand ?? (_exportCommand = new DelegateCommand(Export, CanExport));

    private DelegateCommand? _cancelCommand;

    public DelegateCommand CancelCommand =>
        _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

    
    public TigerStopExportViewModel(
        IMessageDialog messageDialog,
        IAppService appService, 
        IErrorLogger errorLogger, 
        IFileService fileService,
        IDataCacheClient dataCacheClient, 
        IErrorListService errorListService,
        IReportReadinessService reportReadinessService,
        ILocalUserSettingsService localUserSettingsService,
        IUserSettingsService userSettingsService
        )
    {
        _messageDialog = messageDialog;
        _appService = appService;
        _errorLogger = errorLogger;
        _fileService = fileService;
        _localUserSettingsService = localUserSettingsService;
        _userSettingsService = userSettingsService;
        _dataCacheClient = dataCacheClient;
        _errorListService = errorListService;
        _reportReadinessService = reportReadinessService;
        
        //setting defaults
        _includeHeadCleanupAndDrop = false;
        _openFileLocation = true;

    }

    /// <summary>
    /// Checks only for a job and its data cache; Export checks the stock list itself and reports a
    /// missing one.
    /// </summary>
    private bool CanExport()
    {
        return _appService.Job != null && _appService.JobDataCache != null;
    }

    private async void Export()
    {
        try
        {
            var job = _appService.Job;
            if (job == null) return;

            if (_appService.JobDataCache == null) return;

            // A missing stock list is the only precondition that shows a message; a missing job or
            // cache returns silently.
            if (_appService.JobDataCache.StockList == null)
            {
                _messageDialog.ShowMessage("The stock list does not appear to be ready for export",
                    "Not Ready");
                return;
            }
                
            
            // Returns early whenever the readiness check reports true, before any save dialog is
            // shown.
            if (_reportReadinessService.JobHasErrorsPrompt()) return;

            // Prompt immediately after validation, before fetching settings
            var savePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(_appService.Job.Name, "TigerStopCutList", "csv files(*.csv) | *.csv", ".csv");        
            if (savePath == null) return; // User cancelled

            var options = new CutListExportOptions
            {
                IncludeDropCut = IncludeHeadCleanupAndDrop,
                IncludeTailCleanupInDropCut = IncludeHeadCleanupAndDrop,
                IncludeHeadCleanup = IncludeHeadCleanupAndDrop,
            };
            
            var exportService = new TigerStopCsvExportService();
            
            // The team settings are awaited only after a save path is chosen, and only their cut
            // order is used.
            var teamSettings = await _userSettingsService!.GetTeamWbpSettingsAsync();
            var stockList = _appService.JobDataCache.StockList;
            // The stock list is read again after the await, so a cache that lost its list in the
            // meantime ends the export without a message.
            if (stockList == null) return;
            
            // Apply filter tag if filter mode is active
            if (_cutListFilterKeys != null && _cutListFilterKeys.Count > 0)
            {
                // Swaps in a filtered copy; the cached stock list is not modified.
                stockList = FilterStockListByKeys(stockList, _cutListFilterKeys);
            }
            var cutOrderType = teamSettings.CutOrder;
            exportService.ExportOptimizedCutListToFile(_appService.Job, stockList, savePath, options, cutOrderType);

            // Notify user of successful export
            if (OpenFileLocation)
            {
                _fileService.OpenFileLocation(savePath);
            }
            else
            {
                // Use toast notification for successful export
                Toaster.ShowSuccessfulExportWithOpenFileLocationAction(savePath, _fileService);
            }
        }
        catch (IOException ex)
        {
            // Only IO errors whose message contains this phrase get a dialog; any other
            // IOException is logged like other exceptions.
            if (ex.Message.Contains("being used by another process"))
            {
                _messageDialog.ShowMessage(ex.Message, "File in use");
                return;
            }

            _errorLogger.Catch(new Exception("Error while creating Tiger Stop export", ex), true);
        }
        catch (Exception e)
        {
            _errorLogger.Catch(new Exception("Error while creating Tiger Stop export", e), true);
        }
    }

    private void Cancel()
    {
        // Relies on WindowManager having been assigned from outside before Cancel runs.
        WindowManager.GoBack();
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Load current settings
        LoadCurrentSettings();

        // Reset filter keys from navigation parameters
        _cutListFilterKeys = null;
        // Without this parameter the set stays null and the export uses the full stock list.
        if (navigationContext.Parameters.ContainsKey("cutListFilterKeys"))
            _cutListFilterKeys = navigationContext.Parameters.GetValue<HashSet<string>>("cutListFilterKeys");
    }

    /// <summary>
    /// Returning true lets Prism reuse this instance for each navigation to the view, which is why
    /// OnNavigatedTo resets all state.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
    
    public IWindowManager WindowManager { get; set; } = null!;

    public Notifier? Toaster { get; set; }
    public Notifier? QuickToaster { get; set; }
    public Notifier? ToasterQuickTip { get; set; }
    
    /// <summary>
    /// Restores the constructor's defaults, so choices from an earlier visit do not carry over.
    /// </summary>
    private void LoadCurrentSettings()
    {
        IncludeHeadCleanupAndDrop = false;
        OpenFileLocation = true;
    }
    
    /// <summary>
    /// Keeps a stock item when any of its pieces builds a key found in the set, using ShowLabel
    /// when set and Label otherwise. Items with no pieces are always dropped, and kept items stay
    /// in order.
    /// </summary>
    private static List<Core.Processing.StockListItem> FilterStockListByKeys(
        List<Core.Processing.StockListItem> stockList,
        HashSet<string> keys)
    {
        return stockList.Where(stock =>
            stock.Pieces.Any(piece =>
                keys.Contains(
                    BuildFilterKey(
                        piece.PartNumber,
                        piece.ElevationId,
                        piece.ShowLabel ?? piece.Label,
                        piece.Finish?.Name,
                        piece.Length)
                )
            )
        ).ToList();
    }

    /// <summary>
    /// Joins part number, elevation id, label, finish name and length with "|", turning null fields
    /// into empty text. Example: "P1", "E2", "A", null, 12.34567 gives "P1|E2|A||12.3457", and a
    /// length of 10.0 gives "10". A caller's key matches only if it was built in this same format.
    /// </summary>
    private static string BuildFilterKey(
        string? partNumber,
        string? elevationKey,
        string? label,
        string? finishName,
        double length)
    {
        // Rounding to four places and using the invariant culture make the text the same on every
        // machine; for example, 2.5 becomes "2.5", never "2,5".
        var roundedLength = Math.Round(length, 4)
            .ToString("0.####", CultureInfo.InvariantCulture);

        return string.Join("|",
            partNumber ?? string.Empty,
            elevationKey ?? string.Empty,
            label ?? string.Empty,
              finishName ?? string.Empty,
            roundedLength);
    }
}
