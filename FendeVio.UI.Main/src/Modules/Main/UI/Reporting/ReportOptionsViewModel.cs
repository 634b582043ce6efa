/*
 * Backs the report options panel for one report. On navigation it reads the ReportId parameter and
 * loads the definition, the persisted options and the supported options from IReportService. It
 * then builds one ReportOptionViewModel per String, Boolean or Integer option, plus an orientation
 * option when the report has both portrait and landscape layouts. Persisted values come first,
 * then a literal default expression for strings and booleans, and 0 for integers. SaveOptions
 * writes each option's Name and Value back as custom parameters, both from SaveOptionsCommand and
 * when a ReportOptionsView leaves "ReportOptionsRegion", which is what Close causes. The
 * RegionManager property must be set before navigation or Close, and exceptions go to the error
 * logger instead of propagating.
 */
#nullable enable


using System.Collections.Specialized;
using System.Globalization;
using System.Text.RegularExpressions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace FendeVio.Modules.Main.UI.Reporting;

using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.Reports;

public class ReportOptionsViewModel : BindableBase, INavigationAware, IRegionManagerAware
{
    private readonly IReportService _reportService;
    private readonly IRegionManager _regionManager;
    private readonly IErrorLogger _errorLogger;

    private string _reportName;

    private List<ReportOptionViewModel> _options;

    private DelegateCommand _closeCommand;

    public ReportOptionsViewModel(IReportService reportService, IRegionManager regionManager, IErrorLogger errorLogger)
    {
        _reportService = reportService;
        _regionManager = regionManager;
        _errorLogger = errorLogger;
    }

    // Used to access the Regions from outside to closeRegion thorugh a method
    public IRegionManager RegionManager { get; set; }

    // Properties

    public int ReportId { get; set; }

    public string ReportName
    {
        get { return _reportName; }
        set { SetProperty(ref _reportName, value); }
    }

    public List<ReportOptionViewModel> Options
    {
        get { return _options; }
        set { SetProperty(ref _options, value); }
    }

    public DelegateCommand CloseCommand =>
        _closeCommand ?? (_closeCommand = new DelegateCommand(Close));

    private void Close()
    {
        try
        {
            // Removing the first view raises the region's CollectionChanged, which saves the
            // options; an empty region makes First throw, and that is logged.
            var region = RegionManager.Regions["ReportOptionsRegion"];
            region.Remove(region.Views.First());
        }
        catch (Exception exc)
        {
            _errorLogger.Catch2(exc, true);
        }
    }

    private DelegateCommand? _saveOptionsCommand;

    public DelegateCommand SaveOptionsCommand =>
         _saveOptionsCommand ?? (_saveOptionsCommand = new DelegateCommand(SaveOptions));

    private void SaveOptions()
    {
        try
        {
            if (Options is null)
            {
                // Caught just below and logged, so nothing is saved when navigation never built
                // the list.
                throw new InvalidOperationException("Options is null");
            }
            ReportOptions reportOptions = new ReportOptions();
            foreach (var option in Options)
            {
                // Every option, including the synthetic "_landscape" one, is saved under its Name
                // with its current Value, which may be null.
                reportOptions.CustomParameters.Add(new Telerik.Reporting.Parameter(option.Name, option.Value));
            }
            _reportService.SaveReportPersistedOptions(ReportId, reportOptions);
        }
        catch (Exception exc)
        {
            _errorLogger.Catch2(exc, true);
        }
    }

    // Lifecycle

    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
            // Both prefixes are optional, so IsMatch succeeds wherever "true" appears,
            // case-insensitively, e.g. "=True" or "= true".
            Regex whenTrue = new Regex(@"=? ?true", RegexOptions.IgnoreCase);
            Regex whenFalse = new Regex(@"=? ?false", RegexOptions.IgnoreCase);

            ReportId = navigationContext.Parameters.GetValue<int>("ReportId");

            ReportDefinition reportDefinition = _reportService.GetReportDefinition(ReportId);

            String reportName = _reportService.GetReportDefinition(ReportId).Name;

            // Because this is async void, only exceptions caught by this try are logged; nothing
            // awaits the method.
            var reportOptions = await _reportService.GetReportPersistedOptionsOrEmpty(ReportId);
            var supportedReportOptions = _reportService.GetSupportedReportOptions(ReportId);

            ReportName = reportName;

            // Build list of report options

            var optionsViewModelList = new List<ReportOptionViewModel>();

            // Add "Portrait | Landscape" if both are supported

            if (reportDefinition.LandscapeFilePath is not null && reportDefinition.PortraitFilePath is not null)
            {
                // A missing or null-valued entry gives false (Portrait); the stored value is cast
                // directly to bool.
                bool landscape = (bool)(reportOptions.CustomParameters["_landscape"]?.Value ?? false);

                // Typed Boolean but given two items, so the template selector shows it as a
                // Portrait/Landscape dropdown.
                optionsViewModelList.Add(new ReportOptionViewModel("_landscape", "Orientation", null, ReportOptionType.Boolean, landscape,
                    new List<FendeVio.CommonModels.DropdownItem>
                    {
                        new FendeVio.CommonModels.DropdownItem(false, "Portrait"),
                        new FendeVio.CommonModels.DropdownItem(true, "Landscape"),
                    })
                    );

            }

            // Build list of report options

            foreach (var reportOption in supportedReportOptions)
            {
                // Null when the option has no persisted value, so each case falls back to a
                // default below.
                var parameter = reportOptions.CustomParameters[reportOption.Name];

                switch (reportOption.Type)
                {
                    case ReportOptionType.String:
                        // don't need to map the default value expression
                        var defaultValue = reportOption.DefaultValueExpression is not null && !reportOption.DefaultValueExpression.StartsWith("=") ? reportOption.DefaultValueExpression : null;
                        // A persisted string wins; otherwise a default such as "Invoice" is used,
                        // while one starting with "=" (an expression) gives null.
                        optionsViewModelList.Add(new ReportOptionViewModel(reportOption, parameter?.Value as string ?? defaultValue));
                        break;

                    case ReportOptionType.Boolean:

                        // A persisted value that is not a bool becomes null and falls through to
                        // the default expression.
                        bool? value = parameter?.Value as bool?;

                        if (!value.HasValue && reportOption.DefaultValueExpression is not null)
                        {
                            // "=True" gives true, "=False" gives false, and an expression matching
                            // neither leaves null; true is tested first.
                            value = whenTrue.IsMatch(reportOption.DefaultValueExpression) ?
                                true : whenFalse.IsMatch(reportOption.DefaultValueExpression) ?
                                    false : null;
                        }

                        optionsViewModelList.Add(new ReportOptionViewModel(reportOption, value));
                        break;

                    case ReportOptionType.Integer:
                        int? valueInteger = AsInt(parameter?.Value);
                        // Integers have no default-expression fallback: a missing or unparsable
                        // value shows as 0.
                        optionsViewModelList.Add(new ReportOptionViewModel(reportOption, valueInteger ?? 0));
                        break;

                    // Options of other types are not listed, so SaveOptions never writes them
                    // back.
                    default:
                        break;
                }
            }

            Options = optionsViewModelList;

            // Register for close view events

            var region = RegionManager.Regions["ReportOptionsRegion"];
            // Lets the removal of the view from the region trigger a save.
            region.Views.CollectionChanged += Regions_CollectionChanged;
        }
        catch (Exception exc)
        {
            _errorLogger.Catch2(exc, true);
        }
    }

    /// <summary>Persisted values may come back as int, long, or double; avoid unboxing directly to int.</summary>
    private static int? AsInt(object? persistedValue)
    {
        if (persistedValue is null)
        {
            return null;
        }

        // The value is formatted and re-parsed with the invariant culture, so 5L and 5.0 give 5,
        // while 5.5 or values outside the int range give null.
        if (!int.TryParse(
                Convert.ToString(persistedValue, CultureInfo.InvariantCulture),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out int value))
        {
            return null;
        }

        return value;
    }

    private void Regions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only the first removed item is checked; removing a ReportOptionsView saves the current
        // values.
        if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems[0] is ReportOptionsView)
        {
            SaveOptions();
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true makes Prism reuse this instance for every navigation to the view instead
        // of creating a new one.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
}


public class ReportOptionViewModel : BindableBase
{
    /// <summary>
    /// Copies the option's metadata; available values are rebuilt as new DropdownItem objects,
    /// keeping only items of that type, and stay null when the source has none.
    /// </summary>
    public ReportOptionViewModel(SupportedReportOption supportedReportOption, object value)
    {
        Name = supportedReportOption.Name;
        DisplayName = supportedReportOption.DisplayName;
        Description = supportedReportOption.Description;

        Type = supportedReportOption.Type;
        AllowNull = supportedReportOption.AllowNull;
        AllowEmpty = supportedReportOption.AllowEmpty;

        DefaultValueExpression = supportedReportOption.DefaultValueExpression;

        Value = value;

        if (supportedReportOption.AvailableValues is not null)
        {
            AvailableValues = new List<FendeVio.CommonModels.DropdownItem>();

            foreach (FendeVio.CommonModels.DropdownItem item in supportedReportOption.AvailableValues.OfType<FendeVio.CommonModels.DropdownItem>())
            {
                AvailableValues.Add(new FendeVio.CommonModels.DropdownItem(item.Value, item.DisplayText));
            }
        }
    }

    /// <summary>
    /// Used for options that have no SupportedReportOption, such as orientation; AllowNull,
    /// AllowEmpty and DefaultValueExpression keep their default values.
    /// </summary>
    public ReportOptionViewModel(string name, string displayName, string description, ReportOptionType type, object value, List<FendeVio.CommonModels.DropdownItem>? availableValue = null)
    {
        Name = name;
        DisplayName = displayName;
        Description = description;

        Type = type;

        Value = value;

        AvailableValues = availableValue;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public string Description { get; }

    public ReportOptionType Type { get; }
    public bool AllowNull { get; }
    public bool AllowEmpty { get; }

    public string? DefaultValueExpression { get; }

    /// <summary>
    /// Settable so the bound editor can change it; SaveOptions reads it back as the parameter
    /// value.
    /// </summary>
    public object? Value { get; set; }

    public List<FendeVio.CommonModels.DropdownItem>? AvailableValues { get; private set; }
}
