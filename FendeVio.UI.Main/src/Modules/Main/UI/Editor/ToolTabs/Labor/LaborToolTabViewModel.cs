/*
 * View model for the Labor tool tab, which docks at the bottom of the editor. Activate fills the
 * labor application dropdown from the job vendor's metric flag, refreshes its data, and subscribes
 * to elevation labor changes, which Deactivate unsubscribes. It also publishes the tab's help
 * context and, once a job is loaded and the editor has finished restoring documents, opens the
 * Labor Hub in DocumentsRegion. Opening the hub reuses an existing LaborHubView when one is
 * present and otherwise navigates to a new one. Removing a ruleset clears it on the elevation,
 * reprocesses the elevations and then patches the job through the API.
 */
using AutoMapper;

using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;

using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.Labor;

using static FendeVio.Core.Infrastructure.Diagnostics.DebugTracer;
using FendeVio.Help;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Labor
{
    public class LaborToolTabViewModel : ActiveToolViewModel, IPaneModel, IWindowManagerAware, IRegionManagerAware
    {
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;

        private ElevationWithLaborViewModel? _activeElevationLaborItem;
        public DockState Position { get; set; } = DockState.DockedBottom;
        public string Header { get; set; } = "Labor";
        private List<LaborRulesetOption> _laborConfigOptions = [];
        /// <summary>
        /// Fixed list of the four labor categories, each pairing a LaborCategory value with the
        /// label shown in the dropdown.
        /// </summary>
        public List<DropdownItem> LaborCategories { get; set; } = [
            new DropdownItem(LaborCategory.Installation, "Installation"),
            new DropdownItem(LaborCategory.Fabrication, "Fabrication"),
            new DropdownItem(LaborCategory.Glazing, "Glazing"),
            new DropdownItem(LaborCategory.Misc, "Misc")
        ];
        private List<DropdownItem>? _laborApplications;
        public string LaborTabPlaceholderText { get; } = "Labor has a new view.\r\n\r\n" +
                          "In a future update this tab will disappear \r\n" +
                          "and the above view can be accessed from the menu,\r\n" +
                          "Job → Labor Rules (Ctrl + L)";
        public LaborToolTabViewModel(
            IAppService appService,
            IEventAggregator eventAggregator,
            IApiClient apiClient,
            ILocalUserSettingsService localUserSettingsService,
            IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _apiClient = apiClient;
            _errorLogger = errorLogger;

            // Subscribed once, for the lifetime of the view model, unlike
            // ElevationLaborConfigsChangedEvent, which is tied to Activate and Deactivate. The
            // subscription token is discarded, so this handler is never unsubscribed by token.
            _ = _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Subscribe(RefreshAvailableConfigurations);
        }
        public IWindowManager WindowManager { get; set; }
        public IRegionManager RegionManager { get; set; }
        public ElevationWithLaborViewModel? ActiveElevationLaborItem
        {
            get => _activeElevationLaborItem;
            set => SetProperty(ref _activeElevationLaborItem, value);
        }
        public List<LaborRulesetOption> LaborConfigOptions
        {
            get => _laborConfigOptions;
            set => SetProperty(ref _laborConfigOptions, value);
        }
        public List<DropdownItem>? LaborApplications
        {
            get => _laborApplications;
            set => SetProperty(ref _laborApplications, value);
        }
        public override void Activate()
        {
            base.Activate();

            // Initialize labor applications based on current job's metric setting
            LaborApplications = FendeVio.UI.Main.Labor.LaborApplications.GetDropdownItems(_appService.Job?.Vendor?.IsMetric ?? false);

            RefreshAvailableConfigurations();
            RefreshActiveElevation();
            // Paired with the Unsubscribe in Deactivate, so elevation labor changes only trigger a
            // refresh while this tab is active.
            _ = _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Subscribe(RefreshActiveElevation);
            // Points the help system at the labor tool tab documentation each time the tab becomes
            // active.
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-labor.md", "ToolTabChanged"));

            // Only navigate to Labor Hub if Editor has finished fully loading
            // During initial Editor load, navigation to DocumentsRegion can interfere with document restoration
            var isInitializingDocumentRegions = System.Windows.Application.Current.Resources["EditorInitializingDocumentRegions"] as bool? ?? false;
            // A missing or non-bool EditorInitializingDocumentRegions resource counts as false, so
            // the hub opens. With no job loaded, the hub is never opened.
            if (_appService.Job != null && !isInitializingDocumentRegions)
            {
                OpenLaborOverview();
            }
        }
        public override void Deactivate()
        {
            base.Deactivate();
            // Matches the subscription made in Activate, so an inactive tab stops reacting to
            // elevation labor changes.
            _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Unsubscribe(RefreshActiveElevation);
        }

        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);

            // Update labor viewmodel to show labor configuration for this elevation
            RefreshActiveElevation();
        }

        private DelegateCommand? _openLaborOverviewCommand;
        /// <summary>
        /// Created once and cached. It calls OpenLaborOverview with filterByActiveElevation left at
        /// false.
        /// </summary>
        public DelegateCommand OpenLaborOverviewCommand => _openLaborOverviewCommand ?? (_openLaborOverviewCommand = new DelegateCommand(() => OpenLaborOverview()));
        /// <summary>
        /// Keeps to a single Labor Hub document. If DocumentsRegion already holds a LaborHubView,
        /// that view is updated and brought forward; otherwise navigation creates it with the Labor
        /// Rules tab and the filter flag.
        /// </summary>
        public void OpenLaborOverview(bool filterByActiveElevation = false)
        {
            try
            {
                // Throws if the region is missing or is not an EditorDockingRegion, and the same
                // happens when RegionManager is null. The catch below logs the exception instead
                // of rethrowing it.
                var docRegion = (EditorDockingRegion)RegionManager.Regions["DocumentsRegion"];
                // Only the first LaborHubView in the region is considered for reuse.
                var existing = docRegion.Views.OfType<LaborHubView>().FirstOrDefault();
                if (existing != null)
                {
                    // Update the hub's filter toggle to reflect this menu's intention, then activate
                    if (existing.DataContext is LaborHubViewModel hubVm)
                    {
                        hubVm.LaborRules.IsFilterByActiveElevationEnabled = filterByActiveElevation;
                        // Sets the filter and the selected tab index before activation, so the hub
                        // shows the requested state as soon as it comes forward.
                        hubVm.SelectedTabIndex = 2;
                    }
                    docRegion.Activate(existing);
                    // When the view's parent is a RadPane, that pane is also marked active, in
                    // addition to the region-level activation.
                    if (existing.Parent is Telerik.Windows.Controls.RadPane pane)
                    {
                        pane.IsActive = true;
                    }
                }
                else
                {
                    RegionManager.RequestNavigate(
                        "DocumentsRegion",
                        "LaborHubView",
                        LaborHubNavigation.Create(LaborHubTab.LaborRules, filterByActiveElevation: filterByActiveElevation));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.LogSync(ex);
            }
        }

        private DelegateCommand<ElevationWithLaborViewModel>? _editLaborConfigCommand;
        /// <summary>
        /// Both row commands are created on first access and cached for the lifetime of the view
        /// model.
        /// </summary>
        public DelegateCommand<ElevationWithLaborViewModel> EditLaborConfigCommand => _editLaborConfigCommand ?? (_editLaborConfigCommand = new DelegateCommand<ElevationWithLaborViewModel>(EditLaborConfig));

        private DelegateCommand<ElevationWithLaborViewModel>? _removeLaborConfigCommand;
        public DelegateCommand<ElevationWithLaborViewModel> RemoveLaborConfigCommand => _removeLaborConfigCommand ?? (_removeLaborConfigCommand = new DelegateCommand<ElevationWithLaborViewModel>(RemoveLaborConfig));

        private DelegateCommand<object>? _validateLineItemCommand;
        private DelegateCommand<object>? _updateLineItemCommand;
        private DelegateCommand<object>? _deleteLineItemCommand;

        public DelegateCommand<object> ValidateLineItemCommand => _validateLineItemCommand ?? (_validateLineItemCommand = new DelegateCommand<object>(ValidateLineItem));
        public DelegateCommand<object> UpdateLineItemCommand => _updateLineItemCommand ?? (_updateLineItemCommand = new DelegateCommand<object>(UpdateLineItem));
        public DelegateCommand<object> DeleteLineItemCommand => _deleteLineItemCommand ?? (_deleteLineItemCommand = new DelegateCommand<object>(DeleteLineItem));

        private async void OnElevationConfigSelected(ElevationWithLaborViewModel item)
        {

        }
        /// <summary>
        /// Navigates to the Job Rulesets tab to edit the specified labor configuration,
        /// selecting it by ID in the list.
        /// </summary>
        private void EditLaborConfig(ElevationWithLaborViewModel item)
        {
            try
            {
                // An elevation with no assigned configuration has nothing to edit, so no
                // navigation happens. Unlike OpenLaborOverview, this method does not look for an
                // existing hub view and always requests navigation.
                if (item.LaborConfigurationId == null) return;

                RegionManager.RequestNavigate(
                    "DocumentsRegion",
                    "LaborHubView",
                    LaborHubNavigation.Create(LaborHubTab.JobRulesets, item.LaborConfigurationId));
            }
            catch (Exception ex)
            {
                _errorLogger.LogSync(ex);
            }
        }

        /// <summary>
        /// Runs as an async void command handler, so every failure must be caught inside it,
        /// including failures during reprocessing and saving.
        /// </summary>
        private async void RemoveLaborConfig(ElevationWithLaborViewModel item)
        {
            try
            {
                var job = _appService.Job;
                if (job == null) return;

                // Find the elevation and remove labor config
                var elevation = job.Elevations.FirstOrDefault(e => e.Id == item.ElevationId);
                // The row's ElevationId is looked up in the current job; if no elevation matches,
                // nothing is changed.
                if (elevation == null) return;

                // Remove labor configuration from elevation
                elevation.Labor = null;
                // The elevation is flagged dirty, and the row's id and name are cleared in memory
                // before the awaited work starts.
                elevation.IsDirty = true;

                item.LaborConfigurationId = null;
                item.LaborConfigurationName = null;

                // Reprocess the elevation to clear all labor calculations, then save to the database
                await _appService.ProcessElevations(startAtStage: 0, beginAfterStartAtStage: false);

                await _apiClient.JobPatchClient.UpdateJob(job);
            }
            catch (Exception ex)
            {
                // The inner exception is wrapped with a context message. Changes already made to
                // the elevation and the row stay in place when reprocessing or saving fails.
                await _errorLogger.Catch(new Exception("Error while removing labor ruleset from elevation.", ex));
            }
        }

        public void ValidateLineItem(object e)
        {

        }

        public async void UpdateLineItem(object e)
        {
        }

        public async void DeleteLineItem(object e)
        {
        }

        private void RefreshActiveElevation()
        {
        }

        private async void RefreshAvailableConfigurations()
        {
        }
        // Disable overrides
        public override void DisableControlsOnAsyncActionExecute()
        {
            // Returns without calling the base implementation, so this tab does nothing to its
            // controls before and after async actions.
            return;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            return;
        }
    }
}
