/*
 * Hosts five labor view models as tabs in one document pane. It forwards the region manager,
 * window manager and notifiers to the children that take them, and passes pane lifecycle and
 * active-job events on to some of them. Every tab change ends in ApplyTab. ApplyTab clamps the
 * index, redirects job-only tabs to LaborRulesets when no job is open, writes the field under a
 * re-entry guard, starts a lazy catalog load or a ruleset reload, and queues a re-raise of the
 * property for the next dispatcher tick. Leaving the JobRulesets tab with unsaved changes is
 * deferred until that child's close check runs the callback.
 */
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Labor;

namespace FendeVio.Modules.Main.UI.Labor.Hub;

public class LaborHubViewModel : BindableBase, IJobAwareDocumentPaneModel, INavigationAware, IRegionManagerAware, IWindowManagerAware, IToasterAware
{
    private readonly IAppService _appService;
    private readonly IErrorLogger _errorLogger;

    private bool _hasJob;
    private int _selectedTabIndex;
    /// <summary>
    /// True only while ApplyTab writes the field. A binding that writes the value back during that
    /// notification then returns early instead of recursing.
    /// </summary>
    private bool _applyingTab;
    private IRegionManager _regionManager;
    private IWindowManager _windowManager;
    private Notifier _toaster;
    private Notifier _quickToaster;
    private Notifier _toasterQuickTip;
    /// <summary>
    /// Merges several ApplyTab calls within one dispatcher tick into a single pending re-raise.
    /// </summary>
    private bool _tabResyncQueued;

    /// <summary>Catalog body loaded once (Labor Rulesets and Defaults tabs).</summary>
    private bool _catalogLoaded;

    public LaborHubViewModel(
        IAppService appService,
        IErrorLogger errorLogger,
        LaborSettingsViewModel catalog,
        JobLaborOverviewViewModel laborRules,
        JobLaborCurrentSettingsViewModel jobSettings,
        JobLaborRulesetEditViewModel jobRulesets,
        ElevationLaborReportViewModel breakdown)
    {
        _appService = appService;
        _errorLogger = errorLogger;

        Catalog = catalog;
        LaborRules = laborRules;
        JobSettings = jobSettings;
        JobRulesets = jobRulesets;
        Breakdown = breakdown;

        HasJob = _appService.Job != null;
        // This callback calls ApplyTab directly, so it skips the unsaved-changes check in the
        // SelectedTabIndex setter.
        JobRulesets.ReturnToLaborRules = () => ApplyTab((int)LaborHubTab.LaborRules);
    }

    public LaborSettingsViewModel Catalog { get; }

    public JobLaborOverviewViewModel LaborRules { get; }

    public JobLaborCurrentSettingsViewModel JobSettings { get; }

    public JobLaborRulesetEditViewModel JobRulesets { get; }

    public ElevationLaborReportViewModel Breakdown { get; }

    /// <summary>
    /// Always returns "Labor"; assignments are ignored.
    /// </summary>
    public string Title { get => "Labor"; set { } }

    public bool HasJob
    {
        get => _hasJob;
        private set => SetProperty(ref _hasJob, value);
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_applyingTab) return;
            if (_selectedTabIndex == value) return;

            // Only leaving JobRulesets is guarded, and the check runs whatever the target tab is.
            if (_selectedTabIndex == (int)LaborHubTab.JobRulesets && JobRulesets.HasUnsavedChanges())
            {
                var requested = value;
                // The requested index is captured, and JobRulesets decides whether to call
                // ApplyTab with it.
                JobRulesets.BeginCloseWithUnsavedCheck(() => ApplyTab(requested));
                // The field has not changed, so this notification makes the bound tab strip show
                // JobRulesets again until the callback runs.
                RaisePropertyChanged(nameof(SelectedTabIndex));
                return;
            }

            ApplyTab(value);
        }
    }

    /// <summary>
    /// Only LaborRules and JobRulesets receive the region manager. Catalog, JobSettings and
    /// Breakdown do not.
    /// </summary>
    public IRegionManager RegionManager
    {
        get => _regionManager;
        set
        {
            _regionManager = value;
            LaborRules.RegionManager = value;
            JobRulesets.RegionManager = value;
        }
    }

    /// <summary>
    /// Passed on to Catalog and LaborRules only.
    /// </summary>
    public IWindowManager WindowManager
    {
        get => _windowManager;
        set
        {
            _windowManager = value;
            Catalog.WindowManager = value;
            LaborRules.WindowManager = value;
        }
    }

    /// <summary>
    /// This notifier and the two below are passed to Catalog and JobRulesets only.
    /// </summary>
    public Notifier Toaster
    {
        get => _toaster;
        set
        {
            _toaster = value;
            Catalog.Toaster = value;
            JobRulesets.Toaster = value;
        }
    }

    public Notifier QuickToaster
    {
        get => _quickToaster;
        set
        {
            _quickToaster = value;
            Catalog.QuickToaster = value;
            JobRulesets.QuickToaster = value;
        }
    }

    public Notifier ToasterQuickTip
    {
        get => _toasterQuickTip;
        set
        {
            _toasterQuickTip = value;
            Catalog.ToasterQuickTip = value;
            JobRulesets.ToasterQuickTip = value;
        }
    }

    /// <summary>
    /// This is async void, so exceptions cannot reach the caller. They are caught here and logged.
    /// </summary>
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
            HasJob = _appService.Job != null;

            var tab = ReadTab(navigationContext);
            if (!HasJob && IsJobTab(tab))
                tab = LaborHubTab.LaborRulesets;

            // Clearing the flag makes a return to a catalog tab load the catalog again, even if it
            // was loaded earlier.
            if (tab is LaborHubTab.LaborRulesets or LaborHubTab.Defaults)
                _catalogLoaded = false;

            // Assigning through the setter applies the unsaved-changes check. If the index already
            // equals tab, the setter returns without calling ApplyTab.
            SelectedTabIndex = (int)tab;
            LaborRules.OnNavigatedTo(navigationContext);

            // SelectedTabIndex is read back after the assignment, so configId is opened only when
            // the switch to JobRulesets took effect rather than being deferred or redirected.
            if (SelectedTabIndex == (int)LaborHubTab.JobRulesets
                && navigationContext.Parameters.TryGetValue("configId", out string configId)
                && !string.IsNullOrEmpty(configId))
            {
                JobRulesets.OpenConfig(configId);
            }

            // If ApplyTab has already started the load, _catalogLoaded is true and this call
            // returns at once, so the catalog loads only once.
            if (tab is LaborHubTab.LaborRulesets or LaborHubTab.Defaults)
                await EnsureCatalogLoadedAsync();
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext) { }

    /// <summary>
    /// Catalog and JobSettings are not part of this fan-out, nor of Closed below.
    /// </summary>
    public void Opening()
    {
        LaborRules.Opening();
        JobRulesets.Opening();
        Breakdown.Opening();
    }

    public void Closed()
    {
        LaborRules.Closed();
        JobRulesets.Closed();
        Breakdown.Closed();
    }

    /// <summary>
    /// Only LaborRules and JobRulesets receive job events; Catalog, JobSettings and Breakdown do
    /// not.
    /// </summary>
    public void OnActiveJobChangedAndLoaded(Job job)
    {
        HasJob = true;
        LaborRules.OnActiveJobChangedAndLoaded(job);
        JobRulesets.OnActiveJobChangedAndLoaded(job);
    }

    public void OnActiveJobClosed()
    {
        LaborRules.OnActiveJobClosed();
        JobRulesets.OnActiveJobClosed();
        // HasJob is cleared before ApplyTab runs, so ApplyTab's own job check agrees with the
        // redirect.
        HasJob = false;

        if (IsJobTab((LaborHubTab)_selectedTabIndex))
            ApplyTab((int)LaborHubTab.LaborRulesets);
    }

    public bool HasUnsavedJobRuleset() => JobRulesets.HasUnsavedChanges();

    public void BeginCloseWithUnsavedCheck(Action whenClosed) =>
        JobRulesets.BeginCloseWithUnsavedCheck(whenClosed);

    private void ApplyTab(int value)
    {
        // Relies on LaborRulesets and LaborBreakdown being the lowest and highest tab values. For
        // example, -1 becomes LaborRulesets.
        if (value < (int)LaborHubTab.LaborRulesets || value > (int)LaborHubTab.LaborBreakdown)
            value = (int)LaborHubTab.LaborRulesets;

        if (!HasJob && IsJobTab((LaborHubTab)value))
            value = (int)LaborHubTab.LaborRulesets;

        _applyingTab = true;
        try
        {
            // The property name is passed explicitly because the field is written directly. The
            // notification fires only if the value actually changed.
            SetProperty(ref _selectedTabIndex, value, nameof(SelectedTabIndex));
        }
        finally
        {
            _applyingTab = false;
        }

        if (_selectedTabIndex is (int)LaborHubTab.LaborRulesets or (int)LaborHubTab.Defaults)
            _ = EnsureCatalogLoadedAsync();

        if (_selectedTabIndex == (int)LaborHubTab.JobRulesets)
            JobRulesets.ReloadIfClean();

        QueueSelectedTabResync();
    }

    /// <summary>
    /// Radcontrols tab strips can miss an immediate state update. Re-raise the same property
    /// on the next dispatch tick as a deterministic safety net.
    /// </summary>
    private void QueueSelectedTabResync()
    {
        // A resync is already pending, and when it runs it raises whatever the index is then.
        if (_tabResyncQueued)
            return;

        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Without a running WPF application there is no dispatcher, so the resync is skipped.
        if (dispatcher == null)
            return;

        _tabResyncQueued = true;
        // Loaded priority is lower than Render, so the re-raise runs after pending render work.
        dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(ResyncSelectedTab));
    }

    private void ResyncSelectedTab()
    {
        // The flag is cleared before raising, so a tab change caused by this notification can
        // queue another resync.
        _tabResyncQueued = false;
        RaisePropertyChanged(nameof(SelectedTabIndex));
    }

    private async System.Threading.Tasks.Task EnsureCatalogLoadedAsync()
    {
        if (_catalogLoaded)
            return;

        // The flag is set before the await, so overlapping calls do not start a second load. It is
        // reset on failure so the next visit tries again.
        _catalogLoaded = true;
        try
        {
            await Catalog.LoadAsync();
        }
        catch (Exception ex)
        {
            _catalogLoaded = false;
            await _errorLogger.Catch(ex, true);
        }
    }

    private static LaborHubTab ReadTab(NavigationContext navigationContext)
    {
        // A null or unrecognized value falls through to the LaborRulesets default.
        var raw = navigationContext.Parameters["Tab"];
        switch (raw)
        {
            case LaborHubTab tab:
                return tab;
            // Enum.TryParse also accepts numeric strings that name no tab. For example, "99"
            // becomes (LaborHubTab)99, and ApplyTab later clamps it to LaborRulesets.
            case string s when Enum.TryParse(s, out LaborHubTab parsed):
                return parsed;
            // A boxed int must be a defined tab value; any other int falls to the default.
            case int i when Enum.IsDefined(typeof(LaborHubTab), i):
                return (LaborHubTab)i;
            default:
                return LaborHubTab.LaborRulesets;
        }
    }

    /// <summary>
    /// Every tab except LaborRulesets and Defaults needs an active job.
    /// </summary>
    private static bool IsJobTab(LaborHubTab tab) =>
        tab is LaborHubTab.LaborRules or LaborHubTab.JobSettings
            or LaborHubTab.JobRulesets or LaborHubTab.LaborBreakdown;
}
