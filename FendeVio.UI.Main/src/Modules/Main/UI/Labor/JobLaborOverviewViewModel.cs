/*
 * Backs a job-level labor page that lists every elevation of the current job with its assigned
 * labor ruleset and merged line items. From this page the user can assign, unset or clear rulesets
 * and edit individual line items. Prism navigation subscribes it to job, elevation and ruleset
 * events, and each event rebuilds or relabels the rows from the job model held by the app service.
 * Edits flow one way: view-model rows are written back into the elevation's labor model, the
 * elevation is marked dirty, elevations are reprocessed, and the job is patched through the API
 * client. A shared SelectedElevations collection drives the detail pane, command enablement and
 * the active-elevation filter, and the filter also publishes filter and navigation-suppression
 * events to other panes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.UI.Common.Prism;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Labor;

public class JobLaborOverviewViewModel : BindableBase, IJobAwareDocumentPaneModel, INavigationAware, IWindowManagerAware, IRegionManagerAware
{
    private readonly IAppService _appService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly ILaborRulesetOptionService _laborConfigOptionService;
    private readonly IUserSettingsService _userSettingsService;

    /// <summary>
    /// Holds the single elevation whose line items are shown for editing.
    /// OnSelectedElevationsChanged sets it only when exactly one elevation is selected, and every
    /// line-item add, delete and save path returns early while it is null.
    /// </summary>
    private ElevationWithLaborViewModel _selectedElevationDetail;
    /// <summary>
    /// The line item under the cursor in the detail grid. Its PropertyChanged is hooked so the
    /// delete command can re-evaluate when the item's IsDeleted flag flips.
    /// </summary>
    private ElevationLaborLineItemViewModel _selectedLineItem;
    private LaborRulesetOption _selectedConfigOption;
    private List<DropdownItem> _laborApplications;
    private bool _isFilterByActiveElevationEnabled;
    private bool _isSplitEnabled;
    private bool _isChained;
    private string _activeElevationCode;
    private ContextMenu _elevationContextMenu;
    private int _selectedLaborOverviewTabIndex;
    private DelegateCommand _unsetRulesetFromSelectedCommand;
    private DelegateCommand _removeAllRulesFromSelectedCommand;
    private DelegateCommand _editSelectedConfigCommand;
    private DelegateCommand _deleteSelectedLineItemCommand;
    private string _title = "Job Labor";
    /// <summary>
    /// Refresh replaces this whole collection rather than editing it, so row objects do not survive
    /// a rebuild; selection is restored by ElevationId instead.
    /// </summary>
    private ObservableCollection<ElevationWithLaborViewModel> _elevationLaborItems = new();
    /// <summary>
    /// Typed as object because it mirrors a multi-select grid. Every reader filters it with OfType,
    /// so entries of other types are ignored.
    /// </summary>
    public ObservableCollection<object> SelectedElevations { get; } = new();
    private List<LaborRulesetOption> _laborConfigOptions = new();

    public List<DropdownItem> LaborCategories { get; set; } = new()
    {
        new(LaborCategory.Installation,  "Installation"),
        new(LaborCategory.Fabrication,   "Fabrication"),
        new(LaborCategory.Glazing,       "Glazing"),
        new(LaborCategory.Misc,          "Misc")
    };

    public JobLaborOverviewViewModel(
        IAppService appService,
        IEventAggregator eventAggregator,
        IApiClient apiClient,
        IErrorLogger errorLogger,
        ILaborRulesetOptionService laborConfigOptionService,
        IUserSettingsService userSettingsService)
    {
        _appService = appService;
        _eventAggregator = eventAggregator;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _laborConfigOptionService = laborConfigOptionService;
        _userSettingsService = userSettingsService;

        // Hooked once for the view model's lifetime. Every add, remove or clear of the selection
        // recomputes the detail row, clears the line-item selection, refreshes the combo hint and
        // re-queries three commands.
        SelectedElevations.CollectionChanged += OnSelectedElevationsChanged;
    }

    // =========================================================
    // 1) Tab ("page") properties
    public string Title { get => _title; set => SetProperty(ref _title, value); }

    // =========================================================
    // 2) Prism-injected window handler
    public IWindowManager WindowManager { get; set; }

    // =========================================================
    // 3) Properties that support binding
    public ObservableCollection<ElevationWithLaborViewModel> ElevationLaborItems
    {
        get => _elevationLaborItems;
        set => SetProperty(ref _elevationLaborItems, value);
    }

    public ElevationWithLaborViewModel SelectedElevationDetail
    {
        get => _selectedElevationDetail;
        // HasSelectedElevationDetail is computed, so it is raised by hand, and only when the
        // backing value actually changed.
        set { if (SetProperty(ref _selectedElevationDetail, value)) RaisePropertyChanged(nameof(HasSelectedElevationDetail)); }
    }

    public bool HasSelectedElevationDetail => SelectedElevationDetail != null;

    public ElevationLaborLineItemViewModel SelectedLineItem
    {
        get => _selectedLineItem;
        set
        {
            // The old item is unhooked before the swap so its later IsDeleted changes no longer
            // re-query the delete command.
            if (_selectedLineItem != null)
                _selectedLineItem.PropertyChanged -= OnSelectedLineItemPropertyChanged;

            if (SetProperty(ref _selectedLineItem, value))
            {
                if (_selectedLineItem != null)
                    _selectedLineItem.PropertyChanged += OnSelectedLineItemPropertyChanged;
                _deleteSelectedLineItemCommand?.RaiseCanExecuteChanged();
            }
        }
    }

    private void OnSelectedLineItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only IsDeleted affects CanDeleteSelectedLineItem, so other property changes are ignored.
        if (e.PropertyName == nameof(ElevationLaborLineItemViewModel.IsDeleted))
            _deleteSelectedLineItemCommand?.RaiseCanExecuteChanged();
    }

    public List<LaborRulesetOption> LaborConfigOptions
    {
        get => _laborConfigOptions;
        set => SetProperty(ref _laborConfigOptions, value);
    }

    public LaborRulesetOption SelectedConfigOption
    {
        get => _selectedConfigOption;
        set
        {
            // Dividers are not selectable — ignore the change entirely.
            if (value?.IsDivider == true) return;
            // Picking an option that carries a configuration applies it at once to every selected
            // elevation. Picking the same option again does nothing, because SetProperty returns
            // false, and a null value clears the combo without applying anything.
            if (SetProperty(ref _selectedConfigOption, value))
            {
                if (value?.Configuration != null)
                    ApplyToSelected();
            }
        }
    }

    public List<DropdownItem> LaborApplications
    {
        get => _laborApplications;
        set => SetProperty(ref _laborApplications, value);
    }

    public bool IsFilterByActiveElevationEnabled
    {
        get => _isFilterByActiveElevationEnabled;
        set
        {
            // Turning the filter on jumps the selection to the active elevation's row, while
            // turning it off keeps the current selection. Both cases publish the new filter state
            // and recompute suppression.
            if (SetProperty(ref _isFilterByActiveElevationEnabled, value))
            {
                if (value) ApplyActiveElevationFilter();
                PublishFilterChangedEvent();
                PublishNavigationSuppressionState();
            }
        }
    }

    public bool IsSplitEnabled
    {
        get => _isSplitEnabled;
        set
        {
            if (SetProperty(ref _isSplitEnabled, value))
            {
                // Splitting changes only the suppression rule (see
                // PublishNavigationSuppressionState), not the filter itself.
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
                // Persisted to roaming user settings on every change. OnNavigatedTo writes the
                // field directly so that loading the setting does not save it again.
                SaveChainedSetting(value);
            }
        }
    }

    public string ActiveElevationCode
    {
        get => _activeElevationCode;
        set
        {
            if (SetProperty(ref _activeElevationCode, value))
            {
                // A new active elevation moves the selection only while the filter is on, but the
                // filter event is published either way so listeners always see the latest code.
                if (_isFilterByActiveElevationEnabled)
                    ApplyActiveElevationFilter();
                PublishFilterChangedEvent();
            }
        }
    }

    /// <summary>Set by the view code-behind; called after the filter picks a row.</summary>
    public Action<ElevationWithLaborViewModel> ScrollToItemRequested { get; set; }
    public Action<ElevationLaborLineItemViewModel> ScrollToLineItemRequested { get; set; }

    public ContextMenu ElevationContextMenu
    {
        get => _elevationContextMenu;
        private set => SetProperty(ref _elevationContextMenu, value);
    }

    // =========================================================
    // 4) Prism IRegionManagerAware
    public IRegionManager RegionManager { get; set; }

    /// <summary>Zero-based tab index for the tri-tab layout (0 = Elevation Labor Config, 1 = Labor Summary, 2 = Labor Inventory).</summary>
    public int SelectedLaborOverviewTabIndex
    {
        get => _selectedLaborOverviewTabIndex;
        // Out-of-range indices are clamped instead of rejected: 5 becomes 2 and -1 becomes 0.
        set => SetProperty(ref _selectedLaborOverviewTabIndex, Math.Clamp(value, 0, 2));
    }

    // =========================================================
    // 5) Prism navigation lifecycle methods
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        DebugTracer.Write(DebugCategory.LaborRulesets,
            () => $"[LaborOverviewVM] OnNavigatedTo — entry state: IsSplitEnabled={_isSplitEnabled} " +
                  $"IsFilterByActiveElevation={_isFilterByActiveElevationEnabled} IsChained={_isChained}");

        // IsNavigationTarget always returns true, so Prism reuses this instance; unsubscribing
        // first stops repeated navigations from adding duplicate handlers. It also publishes a
        // false suppression state.
        UnsubscribeFromEvents();

        _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnElevationsChanged);
        _eventAggregator.GetEvent<ElevationDeletedEvent>().Subscribe(OnElevationDeleted);
        _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Subscribe(RefreshAvailableConfigurations);
        _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Subscribe(Refresh);
        // Only this handler is marshalled to the UI thread, because it can change
        // SelectedElevations and scroll the view; the other subscriptions use Prism's default
        // publisher-thread option.
        _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Subscribe(OnActiveElevationChanged, ThreadOption.UIThread);

        // Start the Chain toggle from the user's global editor preference.
        var chainSetting = _userSettingsService.RoamingUserSettings?.EditorSettings?.ChainActiveElevationAndSplitScreen ?? false;
        // The field is set rather than the property, so SaveChainedSetting is not triggered; the
        // change notification is raised by hand for the binding.
        _isChained = chainSetting;
        RaisePropertyChanged(nameof(IsChained));

        // Respect any navigation parameter passed by the caller (e.g. from the Elevation Explorer).
        if (navigationContext.Parameters.TryGetValue<bool>("filterByActiveElevation", out bool filterOn) && filterOn)
            IsFilterByActiveElevationEnabled = true;
        // Unsubscribing above released suppression, so the current state is published again.
        PublishNavigationSuppressionState();

        // An int tab index is honoured only when present; otherwise the previous tab stays
        // selected.
        if (navigationContext.Parameters.ContainsKey("selectedLaborOverviewTabIndex")
            && navigationContext.Parameters.TryGetValue<int>("selectedLaborOverviewTabIndex", out var tabIdx))
            SelectedLaborOverviewTabIndex = tabIdx;

        DebugTracer.Write(DebugCategory.LaborRulesets,
            () => $"[LaborOverviewVM] OnNavigatedTo — after setup: IsSplitEnabled={_isSplitEnabled} " +
                  $"IsFilterByActiveElevation={_isFilterByActiveElevationEnabled} IsChained={_isChained} " +
                  $"chainSetting={chainSetting} filterByActiveElevation navParam={filterOn}");

        // Populate application options using the job's metric unit setting.
        LaborApplications = FendeVio.UI.Main.Labor.LaborApplications.GetDropdownItems(_appService.Job?.Vendor?.IsMetric ?? false);

        // RefreshAvailableConfigurations is async void and is not awaited, so Refresh rebuilds the
        // rows while the options are still loading. When the options arrive, only the names and
        // the context menu are updated.
        RefreshAvailableConfigurations();
        Refresh();
        // Refresh restores any earlier selection; a fallback selection is chosen only when nothing
        // was selected before.
        if (SelectedElevations.Count == 0)
            SelectInitialElevation();
        // Filter state (IsFilterByActiveElevationEnabled) is preserved across navigations.
    }

    /// <summary>
    /// Always true, so the same instance and its filter, split and selection state are reused for
    /// every navigation to this view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext) { }

    // =========================================================
    // 6) Prism Delegate Commands

    public DelegateCommand UnsetRulesetFromSelectedCommand =>
        _unsetRulesetFromSelectedCommand ??= new DelegateCommand(UnsetRulesetFromSelected, CanUnsetRulesetFromSelected);

    /// <summary>
    /// Commands are created lazily on first binding, which is why every RaiseCanExecuteChanged call
    /// uses the null-conditional operator.
    /// </summary>
    public DelegateCommand RemoveAllRulesFromSelectedCommand =>
        _removeAllRulesFromSelectedCommand ??= new DelegateCommand(RemoveAllRulesFromSelected, CanRemoveAllRulesFromSelected);

    public DelegateCommand EditSelectedConfigCommand =>
        _editSelectedConfigCommand ??= new DelegateCommand(EditSelectedConfig, CanActOnSelected);

    public DelegateCommand DeleteSelectedLineItemCommand =>
        _deleteSelectedLineItemCommand ??= new DelegateCommand(DeleteSelectedLineItem, CanDeleteSelectedLineItem);

    /// <summary>
    /// A soft-deleted line item cannot be deleted again.
    /// </summary>
    private bool CanDeleteSelectedLineItem() =>
        SelectedLineItem != null && !SelectedLineItem.IsDeleted;

    /// <summary>
    /// Deletion is delegated to the line item's own command; the item then reports back through
    /// OnDeleted, which OnLineItemDeleted handles.
    /// </summary>
    private void DeleteSelectedLineItem() => SelectedLineItem?.DeleteCommand.Execute();

    // =========================================================
    // 7) Helper Methods / Prism Delegate Command backings

    private async void ApplyToSelected(LaborRulesetOption optionOverride = null)
    {
        // Resolves the ruleset from the override (context menu) or the combo, puts it on the job,
        // assigns it to each selected elevation, then reprocesses and saves. Async void means
        // failures surface only through the catch below.
        try
        {
            var option = optionOverride ?? SelectedConfigOption;
            var ruleset = option?.Configuration;
            if (ruleset is null) return;

            var job = _appService.Job;
            if (job is null) return;

            var selectedItems = SelectedElevations.OfType<ElevationWithLaborViewModel>().ToList();
            if (selectedItems.Count == 0) return;

            // If this is a catalog/master rule and it already exists on the job, ask the user what to do.
            if (option.IsCatalogOption && job.LaborRulesets.Any(c => c.Name == ruleset.Name))
            {
                // The dialog appears only for a catalog ruleset whose name already exists on the
                // job. Yes forces a replace with the catalog copy, No keeps the job copy
                // unchanged, and Cancel aborts before any elevation is touched.
                var dialogResult = System.Windows.MessageBox.Show(
                    $"The labor ruleset \"{ruleset.Name}\" already exists on this job.\n\n" +
                    $"Would you like to overwrite the job copy with the latest catalog version? " +
                    $"Note: this will wipe any modified rules of the ruleset in your elevations.\n\n" +
                    $"Yes = Overwrite job copy with catalog version\n" +
                    $"No = Use the existing job copy",
                    "Labor Ruleset Already On Job",
                    System.Windows.MessageBoxButton.YesNoCancel,
                    System.Windows.MessageBoxImage.Question);

                if (dialogResult == System.Windows.MessageBoxResult.Cancel) return;
                if (dialogResult == System.Windows.MessageBoxResult.Yes)
                    JobOperationsService.TryAddOrReplaceLaborRuleset(job, ruleset, force: true);
            }
            else
            {
                // Job options, and catalog options not yet on the job, go through the same call
                // without forcing a replace.
                JobOperationsService.TryAddOrReplaceLaborRuleset(job, ruleset, force: false);
            }

            // Re-fetch the canonical job copy so the elevation references the actual job-stored ruleset.
            ruleset = job.LaborRulesets.First(n => n.Name == ruleset.Name);

            // At this point ruleset is the job copy looked up by name just above. First throws if
            // no job ruleset has that name, and the catch below logs it. Selected rows whose
            // elevation no longer exists are skipped.
            foreach (var item in selectedItems)
            {
                var elevation = job.Elevations.FirstOrDefault(e => e.Id == item.ElevationId);
                if (elevation is null) continue;

                // An elevation without labor gets a fresh rules object pointing at the ruleset.
                if (elevation.Labor is null)
                    elevation.Labor = new ElevationLaborRules { RulesetId = ruleset.Id };
                else
                {
                    // Switching rulesets keeps only user-added line items. For example, one Added
                    // and two Modified items leave one Added item.
                    elevation.Labor.RulesetId = ruleset.Id;
                    // Keep only user-added items when switching rulesets; modifications of the old ruleset are dropped.
                    elevation.Labor.LineItems = elevation.Labor.LineItems.Where(i => i.State == LaborLineItemState.Added).ToList();
                }

                // The dirty flag marks the elevation as changed; the processing and patch calls
                // below run after all elevations are updated.
                elevation.IsDirty = true;
                item.LaborConfigurationId = ruleset.Id;
                item.LaborConfigurationName = ruleset.Name;
                // The row's line items are rebuilt in place so the detail grid reflects the new
                // ruleset before the refresh triggered by the event.
                item.MergedLineItems = BuildMergedLineItems(elevation, job.LaborRulesets);
            }

            // Order: record the ruleset as recently applied, reprocess, patch the job, then
            // publish. The ElevationLaborConfigsChangedEvent subscription calls Refresh on this
            // same view model, and the options are rebuilt last.
            _laborConfigOptionService.RecordApplied(ruleset.Id);
            await _appService.ProcessElevations(0, false);
            await _apiClient.JobPatchClient.UpdateJob(job);
            _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Publish();
            RefreshAvailableConfigurations();
        }
        catch (System.Exception ex)
        {
            // The inner exception is wrapped with a message naming the action before logging.
            await _errorLogger.Catch(new System.Exception("Error while applying labor ruleset to elevations.", ex), true);
        }
    }

    /// <summary>
    /// Enabled when at least one selected elevation has a ruleset id on its job model; a job with
    /// no elevations or no selection disables it.
    /// </summary>
    private bool CanUnsetRulesetFromSelected()
    {
        var job = _appService.Job;
        if (job is null) return false;
        return SelectedElevations.OfType<ElevationWithLaborViewModel>().Any(vm =>
            job.Elevations.FirstOrDefault(e => e.Id == vm.ElevationId)?.Labor?.RulesetId != null);
    }

    private async void UnsetRulesetFromSelected()
    {
        try
        {
            var job = _appService.Job;
            if (job is null) return;

            var selectedItems = SelectedElevations.OfType<ElevationWithLaborViewModel>().ToList();
            if (selectedItems.Count == 0) return;

            foreach (var item in selectedItems)
            {
                var elevation = job.Elevations.FirstOrDefault(e => e.Id == item.ElevationId);
                // Elevations without a ruleset are skipped. Any other elevation keeps only its
                // Added items and drops its labor entirely when none remain: one Added item stays,
                // while zero Added items set Labor to null.
                if (elevation?.Labor?.RulesetId == null) continue;
                elevation.Labor.RulesetId = null;
                elevation.Labor.LineItems = elevation.Labor.LineItems
                    .Where(li => li.State == LaborLineItemState.Added).ToList();
                if (elevation.Labor.LineItems.Count == 0)
                    elevation.Labor = null;
                elevation.IsDirty = true;
            }

            await _appService.ProcessElevations(0, false);
            await _apiClient.JobPatchClient.UpdateJob(job);
            _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Publish();
            RefreshAvailableConfigurations();
        }
        catch (System.Exception ex)
        {
            await _errorLogger.Catch(new System.Exception("Error while removing labor rulesets from elevations.", ex), true);
        }
    }

    /// <summary>
    /// Enabled when any selected elevation has labor at all, including labor that holds only
    /// user-added items and no ruleset.
    /// </summary>
    private bool CanRemoveAllRulesFromSelected()
    {
        var job = _appService.Job;
        if (job is null) return false;
        return SelectedElevations.OfType<ElevationWithLaborViewModel>().Any(vm =>
            job.Elevations.FirstOrDefault(e => e.Id == vm.ElevationId)?.Labor != null);
    }

    private async void RemoveAllRulesFromSelected()
    {
        try
        {
            var job = _appService.Job;
            if (job is null) return;

            var selectedItems = SelectedElevations.OfType<ElevationWithLaborViewModel>().ToList();
            if (selectedItems.Count == 0) return;

            foreach (var item in selectedItems)
            {
                var elevation = job.Elevations.FirstOrDefault(e => e.Id == item.ElevationId);
                if (elevation is null) continue;
                // Clears both the ruleset and every line item, unlike UnsetRulesetFromSelected,
                // which keeps Added items.
                elevation.Labor = null;
                elevation.IsDirty = true;
            }

            await _appService.ProcessElevations(0, false);
            await _apiClient.JobPatchClient.UpdateJob(job);
            _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Publish();
            RefreshAvailableConfigurations();
        }
        catch (System.Exception ex)
        {
            await _errorLogger.Catch(new System.Exception("Error while removing all labor from elevations.", ex), true);
        }
    }

    private void EditSelectedConfig()
    {
        try
        {
            // With several elevations selected, only the first one that has a ruleset decides
            // which ruleset opens in the hub.
            var id = SelectedElevations.OfType<ElevationWithLaborViewModel>().FirstOrDefault(i => i.HasLaborConfig)?.LaborConfigurationId;
            if (id == null) return;
            // Opens the labor hub in the documents region on the job-rulesets tab, preselecting
            // that ruleset id.
            RegionManager.RequestNavigate("DocumentsRegion", "LaborHubView",
                LaborHubNavigation.Create(LaborHubTab.JobRulesets, configId: id));
        }
        catch (Exception ex)
        {
            _errorLogger.LogSync(ex, null);
        }
    }

    /// <summary>
    /// Called by the view (code-behind) when the user clicks "Add new line item".
    /// Creates an empty Add-state row in the selected elevation's grid.
    /// </summary>
    public void OnLineItemsAddingNewDataItem(GridViewAddingNewEventArgs e)
    {
        // The grid's new-row action is cancelled unless exactly one elevation is shown in detail.
        if (SelectedElevationDetail == null)
        {
            e.Cancel = true;
            return;
        }

        // New rows start in the Added state, so SyncMergedLineItemsToModel persists them as user
        // additions.
        var newItem = new ElevationLaborLineItemViewModel
        {
            LineItemState = LaborLineItemState.Added,
        };
        WireLineItemCallbacks(newItem);
        e.NewObject = newItem;
    }

    /// <summary>
    /// Called by the view (code-behind) for row-level validation.
    /// Rejects a save if the Label is blank on a non-template row.
    /// CellValidating doesn't fire for new (uncommitted) rows in WPF GridView since
    /// the widget passes through the AddingNewDataItem handler, so row validation is
    /// required for new row type-in behavior.
    /// </summary>
    public void OnLineItemRowValidating(Telerik.Windows.Controls.GridViewRowValidatingEventArgs e)
    {
        // Only new-row operations are validated here; edits to existing rows pass through
        // unchecked.
        if (e.EditOperationType == GridViewEditOperationType.Edit) return;
        if (e.Row?.Item is not ElevationLaborLineItemViewModel vm) return;

        // Template rows legitimately arrive with a name already populated from the config.
        if (!vm.IsTemplateItem && string.IsNullOrWhiteSpace(vm.Label))
        {
            e.IsValid = false;
            e.ValidationResults.Add(new Telerik.Windows.Controls.GridViewCellValidationResult
            {
                PropertyName = nameof(ElevationLaborLineItemViewModel.Label),
                ErrorMessage = "Name is required."
            });
        }
    }

    /// <summary>
    /// Called by the view (code-behind) after any row edit on the labor config grid
    /// (add new, label change, or toggle delete) to persist the change immediately.
    /// </summary>
    public async void OnLineItemRowEditEnded(Telerik.Windows.Controls.GridViewRowEditEndedEventArgs e)
    {
        // Any committed row edit rewrites the whole line-item list for the detail elevation and
        // saves the job.
        try
        {
            // Only save on commit, not on cancel.
            if (e.EditAction != GridViewEditAction.Commit) return;
            if (SelectedElevationDetail == null) return;

            await SaveLineItemsAsync(SelectedElevationDetail);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(new Exception("Error updating a labor line item on an elevation.", ex), true);
        }
    }

    public void Opening() { }

    /// <summary>
    /// Closing the pane unsubscribes all events and publishes a false suppression state.
    /// </summary>
    public void Closed() => UnsubscribeFromEvents();

    public void OnActiveJobChangedAndLoaded(Job job)
    {
        // Mirrors the setup in OnNavigatedTo for a job that loads while the view is already open,
        // but it does not change subscriptions or selection.
        LaborApplications = FendeVio.UI.Main.Labor.LaborApplications.GetDropdownItems(job.Vendor?.IsMetric ?? false);
        RefreshAvailableConfigurations();
        Refresh();
    }

    /// <summary>
    /// Only the rows are cleared; the selection and filter state are left as they are.
    /// </summary>
    public void OnActiveJobClosed() => ElevationLaborItems.Clear();

    private void UnsubscribeFromEvents()
    {
        _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Unsubscribe(OnElevationsChanged);
        _eventAggregator.GetEvent<ElevationDeletedEvent>().Unsubscribe(OnElevationDeleted);
        _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Unsubscribe(RefreshAvailableConfigurations);
        _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Unsubscribe(Refresh);
        _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Unsubscribe(OnActiveElevationChanged);
        // Publishing false whenever handlers are removed ensures a closed or re-entered pane does
        // not leave other panes suppressed.
        _eventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>().Publish(false);
    }

    private void OnActiveElevationChanged(ElevationWrapper args)
    {
        // A null wrapper yields a null code, which the filter treats as having no match.
        ActiveElevationCode = args?.Code;
    }

    private void ApplyActiveElevationFilter()
    {
        // A code such as "E1" selects the row whose Mark is "E1". An empty code or an unmatched
        // code leaves the selection untouched instead of clearing it.
        var match = string.IsNullOrEmpty(_activeElevationCode)
            ? null
            : ElevationLaborItems.FirstOrDefault(e => e.Mark == _activeElevationCode);

        if (match == null) return;
        SelectedElevations.Clear();
        SelectedElevations.Add(match);
        ScrollToItemRequested?.Invoke(match);
    }

    private void PublishFilterChangedEvent()
    {
        _eventAggregator.GetEvent<LaborActiveElevationFilterChangedEvent>()
            .Publish(new LaborActiveElevationFilterChangedPayload(_isFilterByActiveElevationEnabled, _activeElevationCode));
    }

    private void PublishNavigationSuppressionState()
    {
        // Suppressed only when the filter is on and split is off. Any other combination of the two
        // flags publishes false.
        var suppressed = _isFilterByActiveElevationEnabled && !_isSplitEnabled;
        _eventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>().Publish(suppressed);
    }

    private void SaveChainedSetting(bool value)
    {
        var settings = _userSettingsService.RoamingUserSettings;
        // Without loaded editor settings the toggle still changes in the view but is not
        // persisted.
        if (settings?.EditorSettings == null) return;
        settings.EditorSettings.ChainActiveElevationAndSplitScreen = value;
        _userSettingsService.UpdateRoamingUserSettings(settings);
    }

    private void OnElevationsChanged(ElevationsMetadataGeneratedEventArgs args) => Refresh();

    /// <summary>
    /// Removes the single matching row without a rebuild; an unknown id is ignored.
    /// </summary>
    private void OnElevationDeleted(string elevationId)
    {
        var match = ElevationLaborItems.FirstOrDefault(e => e.ElevationId == elevationId);
        if (match != null)
            ElevationLaborItems.Remove(match);
    }

    /// <summary>
    /// Shows the ruleset name of the first selected row, or a prompt when nothing is selected or
    /// that row has no ruleset.
    /// </summary>
    public string ConfigComboHint
    {
        get
        {
            var first = SelectedElevations.OfType<ElevationWithLaborViewModel>().FirstOrDefault();
            return first?.LaborConfigurationName ?? "Select a Labor Ruleset";
        }
    }

    private void OnSelectedElevationsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Multi-selection or an empty selection clears the detail pane, and any selection change
        // also clears the selected line item.
        SelectedElevationDetail = SelectedElevations.Count == 1 ? SelectedElevations[0] as ElevationWithLaborViewModel : null;
        SelectedLineItem = null;
        RaisePropertyChanged(nameof(ConfigComboHint));
        _editSelectedConfigCommand?.RaiseCanExecuteChanged();
        _unsetRulesetFromSelectedCommand?.RaiseCanExecuteChanged();
        _removeAllRulesFromSelectedCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Shared by the edit command; it needs at least one selected row with a ruleset.
    /// </summary>
    private bool CanActOnSelected()
        => SelectedElevations.OfType<ElevationWithLaborViewModel>().Any(i => i.HasLaborConfig);

    private void SelectInitialElevation()
    {
        // Prefers the app's active elevation; otherwise it falls back to the first row with a
        // ruleset, and selects nothing when neither exists.
        var activeId = _appService.ActiveElevation?.Model?.Id;
        var match = activeId != null
            ? ElevationLaborItems.FirstOrDefault(i => i.ElevationId == activeId)
            : null;
        match ??= ElevationLaborItems.FirstOrDefault(i => i.HasLaborConfig);
        if (match is null) return;
        SelectedElevations.Clear();
        SelectedElevations.Add(match);
        ScrollToItemRequested?.Invoke(match);
    }

    private void Refresh()
    {
        var job = _appService.Job;
        if (job is null) return;

        // Ids are captured before the rebuild because the new row objects will not equal the old
        // ones.
        var previouslySelectedIds = SelectedElevations
            .OfType<ElevationWithLaborViewModel>()
            .Select(e => e.ElevationId)
            .ToHashSet();

        var items = new ObservableCollection<ElevationWithLaborViewModel>();
        foreach (var elevation in job.Elevations)
        {
            var configName = ResolveConfigName(elevation, job.LaborRulesets);
            // The id is kept only when its name resolves, so a ruleset id pointing at no job
            // ruleset shows as unassigned.
            var configId = configName != null ? elevation.Labor?.RulesetId : null;

            var itemVm = new ElevationWithLaborViewModel
            {
                ElevationId = elevation.Id,
                Mark = elevation.Code ?? string.Empty,
                LaborConfigurationId = configId,
                LaborConfigurationName = configName,
                MergedLineItems = BuildMergedLineItems(elevation, job.LaborRulesets),
            };
            items.Add(itemVm);
        }

        // Replacing the collection raises a single property change instead of one notification per
        // row.
        ElevationLaborItems = items;

        // Restore selections by ElevationId — object references become stale after rebuild.
        if (previouslySelectedIds.Count > 0)
        {
            // Each Add raises CollectionChanged, so the detail pane and commands are recomputed
            // per restored row. Ids of deleted elevations simply drop out of the selection.
            SelectedElevations.Clear();
            foreach (var newItem in ElevationLaborItems.Where(e => previouslySelectedIds.Contains(e.ElevationId)))
                SelectedElevations.Add(newItem);
            var first = SelectedElevations.OfType<ElevationWithLaborViewModel>().FirstOrDefault();
            if (first != null) ScrollToItemRequested?.Invoke(first);
        }
    }

    private async void RefreshAvailableConfigurations()
    {
        try
        {
            // Options are rebuilt for the current job, and the job may be null.
            LaborConfigOptions = await _laborConfigOptionService.BuildOptionsAsync(_appService.Job);
            // Names are patched on existing rows rather than rebuilt, leaving any in-progress grid
            // edit intact.
            RefreshElevationConfigNames(_appService.Job);
            // The menu is rebuilt after the options so it lists exactly the current non-divider
            // options.
            BuildElevationContextMenu();
        }
        catch (System.Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    private void BuildElevationContextMenu()
    {
        var menu = new ContextMenu();

        // Dividers appear only as combo separators and are excluded from the menu. The remaining
        // options split into job and catalog groups.
        var jobOptions     = LaborConfigOptions.Where(o => !o.IsDivider && !o.IsCatalogOption).ToList();
        var catalogOptions = LaborConfigOptions.Where(o => !o.IsDivider && o.IsCatalogOption).ToList();

        if (jobOptions.Count > 0)
        {
            var fromJob = new MenuItem { Header = "From the Job" };
            foreach (var option in jobOptions)
            {
                // Each menu command invokes ApplyToSelected with its own option, bypassing the
                // combo selection.
                var captured = option;
                fromJob.Items.Add(new MenuItem
                {
                    Header  = captured.DisplayName,
                    Command = new DelegateCommand(() => ApplyToSelected(captured)),
                });
            }
            menu.Items.Add(fromJob);
        }

        if (catalogOptions.Count > 0)
        {
            // A separator is added only when both groups are present.
            if (menu.Items.Count > 0) menu.Items.Add(new Separator());
            var fromMaster = new MenuItem { Header = "From Master Labor Rulesets" };
            foreach (var option in catalogOptions)
            {
                var captured = option;
                fromMaster.Items.Add(new MenuItem
                {
                    Header  = captured.DisplayName,
                    Command = new DelegateCommand(() => ApplyToSelected(captured)),
                });
            }
            menu.Items.Add(fromMaster);
        }

        // Replacing the menu object raises the change notification so the view rebinds it.
        ElevationContextMenu = menu;
    }

    /// <summary>
    /// Updates LaborConfigurationName on every row already in ElevationLaborItems
    /// without rebuilding the collection — safe to call while the view is in edit mode.
    /// </summary>
    private void RefreshElevationConfigNames(Job job)
    {
        // Rows are matched by ruleset id; a missing job or an unknown id sets the name to null.
        foreach (var item in ElevationLaborItems)
            item.LaborConfigurationName = job?.LaborRulesets?.FirstOrDefault(c => c.Id == item.LaborConfigurationId)?.Name;
    }

    private static string ResolveConfigName(Elevation elevation, List<LaborRuleset> jobConfigs)
    {
        // Returns null both for an unassigned elevation and for an id not found among the job
        // rulesets.
        if (elevation.Labor?.RulesetId == null) return null;
        return jobConfigs?.FirstOrDefault(c => c.Id == elevation.Labor.RulesetId)?.Name;
    }

    /// <summary>
    /// Builds the observable line-item collection for a single elevation:
    /// first from the assigned config template, then overlaid with sticky elevation modifications.
    /// </summary>
    private ObservableCollection<ElevationLaborLineItemViewModel> BuildMergedLineItems(
        Elevation elevation,
        List<LaborRuleset> jobConfigs)
    {
        // Elevations without labor get an empty list, so the detail grid shows no rows.
        if (elevation.Labor is null) return new ObservableCollection<ElevationLaborLineItemViewModel>();

        // The engine combines the ruleset template with the elevation's stored modifications into
        // a single list of line items.
        var merged = JobProcessingEngine.MergeLaborConfigAndModifications(elevation.Labor, jobConfigs);

        var result = new ObservableCollection<ElevationLaborLineItemViewModel>();
        foreach (var li in merged)
        {
            // OriginalMinutes and Minutes start equal, with the original value kept beside the
            // editable one.
            var vm = new ElevationLaborLineItemViewModel
            {
                Label = li.Label ?? string.Empty,
                Category = li.Category,
                Application = li.Application,
                OriginalMinutes = li.Minutes,
                Minutes = li.Minutes,
                LineItemState = li.State,
            };
            // Every row built here and every new grid row gets the same delete and restore
            // callbacks.
            WireLineItemCallbacks(vm);
            result.Add(vm);
        }

        return result;
    }

    /// <summary>
    /// Wires soft-delete and edit-autosave callbacks on a line item view model.
    /// </summary>
    private void WireLineItemCallbacks(ElevationLaborLineItemViewModel vm)
    {
        // Both callbacks route back to this view model, which then saves the whole detail
        // elevation.
        vm.OnDeleted = OnLineItemDeleted;
        vm.OnRestored = OnLineItemRestored;
        // Edit-ended save is handled by OnLineItemRowEditEnded (view code-behind),
        // following Telerik early-saving best practices.
    }

    private async void OnLineItemDeleted(ElevationLaborLineItemViewModel item)
    {
        try
        {
            if (SelectedElevationDetail == null) return;

            // The detail elevation is captured before the await below, so a selection change
            // during the save cannot redirect it.
            var elevItem = SelectedElevationDetail;

            // For template items, keep the row visible in the grid so the user can
            // see it was deleted (displayed with red strikethrough via LineItemState.Deleted).
            // For Added items, remove the row entirely.
            if (!item.IsTemplateItem)
                elevItem.MergedLineItems.Remove(item);

            // Template rows stay in the list and are saved with their state; Added rows are
            // removed from the list first and therefore vanish from the saved modifications.
            await SaveLineItemsAsync(elevItem);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(new Exception("Error removing a labor line item from an elevation.", ex), true);
        }
    }

    private async void OnLineItemRestored(ElevationLaborLineItemViewModel item)
    {
        try
        {
            if (SelectedElevationDetail == null) return;
            // Restoring saves the full list, so the restored row's state replaces the stored
            // Deleted record.
            await SaveLineItemsAsync(SelectedElevationDetail);
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(new Exception("Error restoring a labor line item on an elevation.", ex), true);
        }
    }

    /// <summary>
    /// Converts the current MergedLineItems view state back into LaborRuleModification records,
    /// persists them to the elevation model, triggers engine recalculation, and syncs the database.
    /// </summary>
    private async Task SaveLineItemsAsync(ElevationWithLaborViewModel elevItem)
    {
        // Order: write the rows to the model, reprocess elevations, then patch the job, so the
        // saved job holds the recalculated results.
        SyncMergedLineItemsToModel(elevItem);
        await _appService.ProcessElevations(0, false);
        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
    }

    private void SyncMergedLineItemsToModel(ElevationWithLaborViewModel elevItem)
    {
        var job = _appService.Job;
        if (job is null) return;

        var elevation = job.Elevations.FirstOrDefault(e => e.Id == elevItem.ElevationId);
        if (elevation is null) return;

        // Editing line items on an elevation with no labor creates rules with no ruleset id,
        // holding only the edits.
        if (elevation.Labor is null)
            elevation.Labor = new ElevationLaborRules();

        // Unmodified template rows are not stored, because the template supplies them. Other rows
        // are stored with their state, and null minutes are saved as 0; for example, an Added
        // "Caulk" row with no minutes becomes a 0-minute Added record.
        elevation.Labor.LineItems = elevItem.MergedLineItems
            .Where(i => i.LineItemState != LaborLineItemState.Unmodified)
            .Select(i => new LaborRuleModification(i.Label, i.Category, i.Application, i.Minutes ?? 0, i.LineItemState))
            .ToList();

        // Flags the elevation as dirty after its line items are replaced; the caller then
        // reprocesses and patches the job.
        elevation.IsDirty = true;
    }
}
