/*
 * Backs the proposal report options page. On navigation it loads the persisted options for report
 * 21, lets the user edit seven report options, and turns them into Telerik report parameters for
 * printing or saving. Image-regeneration status events from the event aggregator drive a busy
 * state that disables all three commands while images are being prepared. The image mode picker
 * reads and writes roaming user settings directly instead of keeping its own field. Choosing the
 * custom mode also points the proposal drawing settings at the personal set named "Proposal".
 */
using System;

namespace FendeVio.UI.Main.UI.Proposal;

using CalvaVex.MVVM;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Reports.Data;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Services;
using System.Collections.Generic;
using System.Linq;


public class ProposalViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
{
    /// <summary>
    /// One entry in the image mode picker. UseCustomLayerSettings is the key that gets matched
    /// against the persisted setting.
    /// </summary>
    public class ProposalImageModeOption
    {
        public bool UseCustomLayerSettings { get; init; }
        public string DisplayText { get; init; } = "";
    }


    /// <summary>
    /// There are exactly two options, one for each value of UseCustomLayerSettings, so the First
    /// call in SelectedProposalImageMode always finds a match.
    /// </summary>
    public IReadOnlyList<ProposalImageModeOption> ProposalImageModeOptions { get; } =
    [
        new ProposalImageModeOption { DisplayText = "No Layer Settings (Bare)", UseCustomLayerSettings = false },
        new ProposalImageModeOption { DisplayText = "Proposal", UseCustomLayerSettings = true }
    ];


    private readonly IAppService _appService;
    private readonly IReportService _reportService;
    private readonly IReportReadinessService _reportReadinessService;
    private readonly IErrorLogger _errorLogger;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IEventAggregator _eventAggregator;

    public ProposalViewModel(IAppService appService,
        IReportService reportService,
        IReportReadinessService reportReadinessService,
        IErrorLogger errorLogger,
        IUserSettingsService userSettingsService,
        IEventAggregator eventAggregator)
    {
        _appService = appService;
        _reportService = reportService;
        _reportReadinessService = reportReadinessService;
        _errorLogger = errorLogger;
        _userSettingsService = userSettingsService;
        _eventAggregator = eventAggregator;
    }

    public IWindowManager WindowManager { get; set; }

    public Notifier QuickToaster { get; set; }
    public Notifier Toaster { get; set; }
    public Notifier ToasterQuickTip { get; set; }

    public bool ShowGlass
    {
        get => _showGlass;
        set => SetProperty(ref _showGlass, value);
    }

    public bool ShowEntrances
    {
        get => _showEntrances;
        set => SetProperty(ref _showEntrances, value);
    }

    public bool ShowPartsPerElevation
    {
        get => _showPartsPerElevation;
        set => SetProperty(ref _showPartsPerElevation, value);
    }

    public bool ShowPartsPrice
    {
        get => _showPartsPrice;
        set => SetProperty(ref _showPartsPrice, value);
    }

    public bool ByPackage
    {
        get => _byPackage;
        set => SetProperty(ref _byPackage, value);
    }

    public string UnitFormat
    {
        get => _unitFormat;
        set => SetProperty(ref _unitFormat, value);
    }

    public bool IncludeElevationDrawings
    {
        get => _includeElevationDrawings;
        set => SetProperty(ref _includeElevationDrawings, value);
    }

    private bool _isBusy;
    private string _busyMessage = "Preparing elevation images...";

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            // All three commands are gated on !IsBusy, so each change re-evaluates their
            // can-execute state and notifies IsUiEnabled as well.
            if (SetProperty(ref _isBusy, value))
            {
                RaisePropertyChanged(nameof(IsUiEnabled));
                PrintCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsUiEnabled => !IsBusy;

    public string BusyMessage
    {
        get => _busyMessage;
        set => SetProperty(ref _busyMessage, value);
    }

    /// <summary>
    /// A non-empty message such as "Rendering images" sets busy and shows that text. A null, empty
    /// or whitespace message clears busy and leaves the last BusyMessage in place for the next
    /// time.
    /// </summary>
    private void OnProposalImageStatus(string message)
    {
        IsBusy = !string.IsNullOrWhiteSpace(message);
        if (!string.IsNullOrWhiteSpace(message))
            BusyMessage = message;
    }

    public ProposalImageModeOption SelectedProposalImageMode
    {
        // Derived from the persisted flag: false, or missing roaming settings, selects "No Layer
        // Settings (Bare)", and true selects "Proposal".
        get => ProposalImageModeOptions.First(o => o.UseCustomLayerSettings == UseCustomProposalLayerSettings);
        set
        {
            // A null value, such as one pushed by a binding, is ignored.
            if (value == null)
                return;

            UseCustomProposalLayerSettings = value.UseCustomLayerSettings;

            if (value.UseCustomLayerSettings)
            {
                var settings = _userSettingsService.RoamingUserSettings;
                // When roaming settings are missing, the method returns here, before the change
                // notification is raised.
                if (settings == null)
                    return;

                // Settings are written only when the name or source kind differs, which avoids a
                // redundant roaming update on every selection.
                if (settings.ProposalDrawingSettingsName != "Proposal" ||
                    settings.ProposalDrawingSettingsSourceKind != DrawingSettingsSourceKind.Personal)
                {
                    settings.ProposalDrawingSettingsName = "Proposal";
                    settings.ProposalDrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
                    _userSettingsService.UpdateRoamingUserSettings(settings);
                }
            }

            RaisePropertyChanged(nameof(SelectedProposalImageMode));
        }
    }

    public bool UseCustomProposalLayerSettings
    {
        // There is no backing field; the value is read straight from roaming settings and reads as
        // false when there are none.
        get => _userSettingsService.RoamingUserSettings?.UseCustomProposalLayerSettings ?? false;
        set
        {
            var settings = _userSettingsService.RoamingUserSettings;

            // The setter is a no-op when settings are missing or the value is unchanged, so
            // nothing is written and no notification is raised.
            if (settings == null || settings.UseCustomProposalLayerSettings == value)
            {
                return;
            }

            settings.UseCustomProposalLayerSettings = value;
            _userSettingsService.UpdateRoamingUserSettings(settings);
            RaisePropertyChanged(nameof(UseCustomProposalLayerSettings));
        }
    }

    public List<DropdownItem> UnitFormatOptions
    {
        get => _unitFormatOptions;
        private set => SetProperty(ref _unitFormatOptions, value);
    }

    private List<DropdownItem> _unitFormatOptions;
    private DelegateCommand _printCommand;

    public class ProposalNavigationRequest
    {
        public ProposalNavigationRequest(string jobId)
        {
            JobId = jobId;
        }

        public string JobId { get; }
    }

    public DelegateCommand PrintCommand =>
        _printCommand ??= new DelegateCommand(PrintCommandExecute, () => !IsBusy);

    /// <summary>
    /// The command calls this as async void, so every exception is caught and logged here. When the
    /// readiness prompt returns true, the report is not shown.
    /// </summary>
    private async void PrintCommandExecute()
    {
        try
        {
            if (_reportReadinessService.JobHasErrorsPrompt()) return;

            await _reportService.ShowReport(CalvobexReport.ProposalReport, BuildOptions());
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(e, true);
        }
    }

    private DelegateCommand _saveCommand;
    public DelegateCommand SaveCommand =>
        _saveCommand ??= new DelegateCommand(SaveCommandExecute, () => !IsBusy);

    private async void SaveCommandExecute()
    {
        try
        {
            // The report key 21 has to match the one used to load and to query supported options
            // in OnNavigatedTo, or saved options would not come back.
            await _reportService.SaveReportPersistedOptions(21, BuildOptions());
            QuickToaster.ShowSuccess("Saved");
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(e, true);
        }
    }

    private DelegateCommand _cancelCommand;
    public DelegateCommand CancelCommand =>
        _cancelCommand ??= new DelegateCommand(CancelCommandExecute, () => !IsBusy);

    private async void CancelCommandExecute()
    {
        try
        {
            WindowManager.GoBack();
        }
        catch (Exception e)
        {
            await _errorLogger.Catch(e, true);
        }
    }

    public bool _showGlass;
    public bool _showEntrances;
    public bool _showPartsPerElevation;
    public bool _showPartsPrice;
    public bool _byPackage;
    public string _unitFormat;
    public bool _includeElevationDrawings;

    /// <summary>
    /// Adds one parameter per option, seven in all. The names must match the keys that
    /// OnNavigatedTo reads back from the persisted options.
    /// </summary>
    private ReportOptions BuildOptions()
    {
        var reportOptions = new ReportOptions();
        reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter("ShowGlass", ShowGlass));
        reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter("ShowEntrances", ShowEntrances));
        reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter("ShowPartsPerElevation", ShowPartsPerElevation));
        reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter("ShowPartsPrice", ShowPartsPrice));
        reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter("ByPackage", ByPackage));
        reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter("UnitFormat", UnitFormat));
        reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter("IncludeElevationDrawings", IncludeElevationDrawings));
        return reportOptions;
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        // Pairs with the Subscribe in OnNavigatedTo, so status events stop driving the busy state
        // once the view is left.
        _eventAggregator.GetEvent<JobFramingSystemsChangedEventArgs.ProposalImageStatusEvent>().Unsubscribe(OnProposalImageStatus);
    }

    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        _eventAggregator.GetEvent<JobFramingSystemsChangedEventArgs.ProposalImageStatusEvent>()
            .Subscribe(OnProposalImageStatus, ThreadOption.UIThread);

        // Seeds the busy state from the service, because regeneration may already be running
        // before this view subscribed. A null status message keeps the default text.
        IsBusy = _reportService.IsRegeneratingProposalImages;
        if (IsBusy)
        {
            BusyMessage = _reportService.ProposalImageStatusMessage ?? BusyMessage;
        }

        try
        {
            var currentSettings = await _reportService.GetReportPersistedOptionsOrEmpty(21);
            // A null parameter or value falls back to true. For fresh options, all six flags come
            // out true and UnitFormat comes out "Fractional".
            ShowGlass = (bool?)currentSettings.CustomParameters["ShowGlass"]?.Value ?? true;
            ShowEntrances = (bool?)currentSettings.CustomParameters["ShowEntrances"]?.Value ?? true;
            ShowPartsPerElevation = (bool?)currentSettings.CustomParameters["ShowPartsPerElevation"]?.Value ?? true;
            ShowPartsPrice = (bool?)currentSettings.CustomParameters["ShowPartsPrice"]?.Value ?? true;
            ByPackage = (bool?)currentSettings.CustomParameters["ByPackage"]?.Value ?? true;
            IncludeElevationDrawings = (bool?)currentSettings.CustomParameters["IncludeElevationDrawings"]?.Value ?? true;

            var unitFormatParam = _reportService.GetSupportedReportOptions(21)
                .FirstOrDefault(o => o.Name == "UnitFormat");
            // The dropdown list is replaced only when the service supplies available values, and
            // OfType drops any entry that is not a DropdownItem.
            if (unitFormatParam?.AvailableValues != null)
            {
                UnitFormatOptions = unitFormatParam.AvailableValues.OfType<DropdownItem>().ToList();
            }
            // A value that is missing or is not a string also falls back to "Fractional".
            UnitFormat = currentSettings.CustomParameters["UnitFormat"]?.Value as string ?? "Fractional";
        }
        catch (Exception e)
        {
            // If loading fails partway, the properties already assigned keep their new values and
            // the rest keep their old ones.
            await _errorLogger.Catch(e, true);
        }
    }
}
