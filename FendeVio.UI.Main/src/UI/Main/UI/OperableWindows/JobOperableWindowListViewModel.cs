/*
 * Shows the current job's generated operable windows as a list of item view models, optionally
 * narrowed to the active elevation, and offers a report and a CSV export of that list. Items are
 * rebuilt from the app service's job data cache on navigation, when the elevation filter is
 * toggled, and when an active-elevation event arrives while the filter is on. Opening subscribes
 * to that event and Closed unsubscribes, so the two are meant to be called as a pair. The filter
 * and split flags together decide a navigation-suppression flag, which is published on the event
 * aggregator and reset to false when navigating away.
 */
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Linq;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using FendeVio.Data.Services;

namespace FendeVio.UI.Main.UI.OperableWindows;

public class JobOperableWindowListViewModel : FractionViewModel, INavigationAware, IWindowManagerAware,
    IToasterAware, IJobAwareDocumentPaneModel
{
    public JobOperableWindowListViewModel(IEventAggregator eventAggregator, IMessageDialog messageDialog,
        IAppService appService, IJobProcessingEngine jobProcessingEngine, IApiClient apiClient,
        ILocalUserSettingsService localUserSettingsService, IErrorLogger errorLogger, IReportService reportService,
        IFileService fileService, IDataCacheClient dataCacheClient, IUserSettingsService userSettingsService)
        : base(localUserSettingsService, eventAggregator)
    {
        _eventAggregator = eventAggregator;
        _messageDialog = messageDialog;
        _appService = appService;
        _jobProcessingEngine = jobProcessingEngine;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _reportService = reportService;
        _fileService = fileService;
        _userSettingsService = userSettingsService;

        Title = "Operable Windows";
    }
    
    public string Title { get; set; }

    public IWindowManager WindowManager { get; set; }

    private readonly IEventAggregator _eventAggregator;
    private readonly IMessageDialog _messageDialog;
    private readonly IAppService _appService;
    private readonly IJobProcessingEngine _jobProcessingEngine;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly IReportService _reportService;
    private readonly IFileService _fileService;
    private readonly IUserSettingsService _userSettingsService;

    /// <summary>
    /// LoadItems replaces this collection as a whole rather than editing it in place, and the
    /// setter raises change notification so bindings pick up the new instance.
    /// </summary>
    private ObservableCollection<OperableWindowItemViewModel> _operableWindowItems;
    public ObservableCollection<OperableWindowItemViewModel> OperableWindowItems
    {
        get => _operableWindowItems;
        set => SetProperty(ref _operableWindowItems, value);
    }

    public Notifier Toaster { get; set; }
    public Notifier QuickToaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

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

    private bool _isFilterByActiveElevationEnabled;
    public bool IsFilterByActiveElevationEnabled
    {
        get => _isFilterByActiveElevationEnabled;
        set
        {
            // SetProperty returns true only on a real change, so assigning the same value neither
            // republishes nor reloads. Suppression is published before the reload.
            if (SetProperty(ref _isFilterByActiveElevationEnabled, value))
            {
                PublishNavigationSuppressionState();
                LoadItems();
            }
        }
    }

    private bool _isSplitEnabled;
    public bool IsSplitEnabled
    {
        get => _isSplitEnabled;
        set
        {
            // Split state affects only the published suppression flag; the list is not reloaded.
            if (SetProperty(ref _isSplitEnabled, value))
                PublishNavigationSuppressionState();
        }
    }

    private bool _isChained;
    public bool IsChained
    {
        get => _isChained;
        set
        {
            if (SetProperty(ref _isChained, value))
                SaveChainedSetting(value);
        }
    }

    private string _activeElevationCode;
    public string ActiveElevationCode
    {
        get => _activeElevationCode;
        private set => SetProperty(ref _activeElevationCode, value);
    }

    /// <summary>
    /// Returning true lets Prism reuse this instance for every navigation to the view instead of
    /// creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Leaving the view released suppression, so it is published again while the filter is on.
        if (_isFilterByActiveElevationEnabled)
            PublishNavigationSuppressionState();
        LoadItems();
    }

    /// <summary>
    /// Does nothing while there is no job data cache, which leaves any previous list in place. If
    /// the filter is on but no active elevation code is known, the whole unfiltered list is shown.
    /// </summary>
    private void LoadItems()
    {
        if (_appService.JobDataCache == null) return;

        var items = CreateOperableWindowItems(_appService.JobDataCache);

        if (IsFilterByActiveElevationEnabled && ActiveElevationCode != null)
        {
            // This is an exact, case-sensitive string match. An item whose ElevationMark is "A1"
            // is kept only when the active code is also "A1".
            items = items.Where(i => i.ElevationMark == ActiveElevationCode).ToList();
        }

        OperableWindowItems = new ObservableCollection<OperableWindowItemViewModel>(items);
    }

    /// <summary>
    /// Flattens the generated operable windows of every elevation into one list, in the order the
    /// elevations and their windows enumerate. Each window gets exactly one view model, and equal
    /// windows are not grouped or merged here.
    /// </summary>
    public static List<OperableWindowItemViewModel> CreateOperableWindowItems(JobDataCache jobDataCache)
    {
        
        var windows = jobDataCache.Elevations.SelectMany(x => x.Value.GeneratedOperableWindows).ToList();
        
        var results = new List<OperableWindowItemViewModel>();

        foreach (var groupedItem in windows)
        {
            results.Add(new OperableWindowItemViewModel(groupedItem));
        }

        return results;
    }

    public DelegateCommand OpenReportCommand
    {
        get
        {
            return _openReportCommand ?? (_openReportCommand = new DelegateCommand(_OpenReport));
        }
    }

    private DelegateCommand _openReportCommand;
    private void _OpenReport()
    {
        try
        {
            _reportService.ShowReport(CalvobexReport.OperableWindowReport);
        }
        catch (Exception e)
        {
            _errorLogger.Catch2(e, true);
        }
    }

    public DelegateCommand ExportCsvCommand
    {
        get { return _exportCsvCommand ?? (_exportCsvCommand = new DelegateCommand(ExportCsv)); }
    }

    private DelegateCommand _exportCsvCommand;

    private void ExportCsv()
    {
        try
        {
            // A missing job is treated as an error and reported through the catch block. An empty
            // list simply exports nothing.
            if (_appService.Job == null) throw new InvalidOperationException("Expected the Job to be set but it was null.");
            if (OperableWindowItems.Count == 0) return;
            var defaultFileName = _appService.Job.Name;
            // localUserSettingsService comes from the base class. A null path ends the export
            // without writing a file.
            var path = localUserSettingsService.SaveDialogUsingCachedSaveDirectory(defaultFileName, "OperableWindows", "csv files(*.csv) | *.csv", ".csv");
            if (path == null) return;
            TextWriter textWriter = new StreamWriter(path);
            // A fixed en-US culture keeps the decimal separator as '.' whatever the user's locale
            // is, so numbers never contain the comma that separates fields.
            var culture = new CultureInfo("en-US");
            // Passing false as leaveOpen makes the CsvWriter dispose the StreamWriter along with
            // itself, which closes the file. The header goes straight to the underlying writer
            // before any record is buffered, so it lands on the first line. Unlike the fields
            // written through csv, the header gets no CSV quoting.
            using (var csv = new CsvHelper.CsvWriter(textWriter, culture, false))
            {
                textWriter.WriteLine("Quantity,Description,Width,Height");

                foreach (var lineItem in OperableWindowItems)
                {
                    csv.WriteField(lineItem.Quantity);
                    csv.WriteField(lineItem.Description);
                    csv.WriteField(lineItem.Width);
                    csv.WriteField(lineItem.Height);
                    csv.NextRecord();
                }
            };

            Toaster.ShowSuccessfulExportWithOpenFileLocationAction(path, _fileService);
        }
        catch (Exception e)
        {
            Toaster.ShowError(e.Message);
            _errorLogger.Catch2(e, true);
        }
    }

    public void OnActiveJobChangedAndLoaded(Job job)
    {

    }

    public void OnActiveJobClosed()
    {

    }

    public void Closed()
    {
        // Undoes the subscription made in Opening.
        _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Unsubscribe(OnActiveElevationMetadataChanged);
    }

    public void Opening()
    {
        // The handler runs on the UI thread because it can replace the bound collection.
        _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>()
            .Subscribe(OnActiveElevationMetadataChanged, ThreadOption.UIThread);

        // Seeds the code from the current metadata so filtering works before the first change
        // event arrives. Null metadata leaves the code null, and LoadItems then skips filtering.
        ActiveElevationCode = _appService.CurrentElevationMetadata?.Code;
    }

    private void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
    {
        // The code is tracked even while the filter is off, so turning the filter on later uses
        // the latest elevation without waiting for another event.
        ActiveElevationCode = args.ElevationMetadata?.Code;

        if (IsFilterByActiveElevationEnabled)
        {
            LoadItems();
        }
    }

    private void PublishNavigationSuppressionState()
    {
        // Navigation is suppressed only when the filter is on and split is off. With the filter on
        // and split off this gives true; with split on, or with the filter off, it gives false.
        bool suppressed = _isFilterByActiveElevationEnabled && !_isSplitEnabled;
        _eventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>().Publish(suppressed);
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        // Suppression is cleared on leaving, whatever the flags are; OnNavigatedTo publishes it
        // again on return if the filter is still on.
        _eventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>().Publish(false);
    }

    private void SaveChainedSetting(bool value)
    {
        var settings = _userSettingsService.RoamingUserSettings;
        // When the roaming settings or their editor section are absent, the new value lives only
        // in this view model and is not persisted.
        if (settings?.EditorSettings == null) return;
        settings.EditorSettings.ChainActiveElevationAndSplitScreen = value;
        _userSettingsService.UpdateRoamingUserSettings(settings);
    }
}
