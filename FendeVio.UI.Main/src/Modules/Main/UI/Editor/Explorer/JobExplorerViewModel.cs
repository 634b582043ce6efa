/*
 * Drives a docked job explorer tree: it wraps the open job as the single root item and rebuilds
 * that tree whenever a job is opened or its content is synced. Change events keep the tree's
 * framing-system, glass-product and labor-ruleset tables in step with the job. Right-click menus
 * are built per selection type by LoadContextMenuForItem, and edit entries are disabled when the
 * permission context forbids editing. Each menu entry invokes a lazily created Prism command that
 * changes the job held by the app service (labor, framing systems, copies, mirrors, deletes,
 * purges, ordering), then usually reprocesses elevations and saves the job through the patch
 * client. Selection changes are republished as lists of elevation IDs, and elevations open in the
 * documents region, reusing an existing tab when one is found. A few subscriptions are made in the
 * constructor, the rest on the first navigation to the pane.
 */
using ValvoTec.Controls;
using ValvoTec.Controls.Icons;
using ValvoTec.Controls.Input;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Models.Json;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.CutList;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.Modules.Main.UI.Labor.Hub;
using FendeVio.Modules.Main.UI.PatchNotes;
using FendeVio.Modules.Main.UI.Reporting;
using FendeVio.Modules.Main.UI.ShopDrawings;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public partial class JobExplorerViewModel : BindableBase, IPaneModel, INavigationAware, IRegionManagerAware, IWindowManagerAware, IToasterAware, IJobExplorerDropHandler
    {
        /// <summary>
        /// Pane title shown on the docked tab.
        /// </summary>
        public string Header { get; set; } = "Job Explorer";
        /// <summary>
        /// Used both to receive job, elevation and labor events and to publish selection,
        /// navigation and labor-change events back out.
        /// </summary>
        public readonly IEventAggregator _eventAggregator;
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private readonly IMessageDialog _messageDialog;
        private readonly IErrorLogger _errorLogger;
        private readonly IErrorListService _errorListService;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly ILaborRulesetOptionService _laborConfigOptionService;
        private readonly IEditorPermissionContext _editorPermissionContext;
        /// <summary>
        /// Mirrors ActiveElevationFilterNavigationSuppressedEvent. While true, OpenElevation does
        /// not open a tab when the labor hub, cut list or reports document is active; it only
        /// publishes the new active elevation.
        /// </summary>
        private bool _suppressElevationNavigation;
        /// <summary>
        /// Root collection bound to the tree. CompileExplorerListItems clears it and adds just the
        /// job item; closing the job or finding the job missing from the dataset empties it.
        /// </summary>
        private ObservableCollection<object> _jobExplorerItems = new ObservableCollection<object>();
        /// <summary>
        /// Wrapper around the open job. Its Elevations collection mixes elevation items with a
        /// tables item that carries the framing-system, glass-product and ruleset lists, so most
        /// code filters it with OfType. The glass and framing refreshes read that tables item at
        /// index 0.
        /// </summary>
        private ExplorerJobListItem _job;
        private User _user;
        private bool _isValvoTecUser;
        private bool _showElevationIds;
        /// <summary>
        /// Assigned a new list on each menu build, so SetProperty sees a new reference and raises
        /// change notification.
        /// </summary>
        private List<MenuItem> _contextMenuItems;
        /// <summary>
        /// Single selection, used by commands that act on one item: open in new tab, copy, mirror,
        /// edit details, copy ID, and the framing-system, ruleset and glass entries.
        /// </summary>
        private object _selectedItem;
        /// <summary>
        /// Multi-selection used by the bulk labor, delete and framing actions. Its
        /// CollectionChanged handler republishes the selected elevation IDs, so the SelectedItems
        /// setter has to move that handler when the collection is replaced.
        /// </summary>
        private ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        private bool _canDeleteJob;
        private bool _isBetaEnabled;
        /// <summary>
        /// Rulesets taken from LaborConfigOptions, leaving out dividers and options without a
        /// configuration. RemoveLabor looks up an elevation's ruleset here by ID.
        /// </summary>
        private List<LaborRuleset> _laborConfigurationMenuItems;
        /// <summary>
        /// Options from the ruleset option service, dividers included. BuildChangeLaborMenuItem
        /// splits the non-divider options into job and catalog submenus.
        /// </summary>
        private List<LaborRulesetOption> _laborConfigOptions = new();
        /// <summary>
        /// Set only while OnActiveElevationChanged assigns SelectedItem, and reset right after.
        /// </summary>
        private bool _tabAlreadyOpen;
        /// <summary>
        /// Guards the subscriptions in OnNavigatedTo so that repeat navigations do not register the
        /// handlers again.
        /// </summary>
        private bool _eventsSubscribed;

        /// <summary>
        /// Takes the injected services and wires only the events needed before the pane is first
        /// shown: navigation suppression, elevation processing state, selection changes and
        /// permission changes. The job-level events are subscribed later, in OnNavigatedTo.
        /// </summary>
        public JobExplorerViewModel(IEventAggregator eventAggregator, IAppService appService
            , IApiClient apiClient, IMessageDialog messageDialog, IErrorLogger errorLogger
            , IErrorListService errorListService, IJobOperationsService jobOperationsService
            , ILaborRulesetOptionService laborConfigOptionService
            , IEditorPermissionContext editorPermissionContext)
        {
            _eventAggregator = eventAggregator;
            _appService = appService;
            _apiClient = apiClient;
            _messageDialog = messageDialog;
            _errorLogger = errorLogger;
            _errorListService = errorListService;
            _jobOperationsService = jobOperationsService;
            _laborConfigOptionService = laborConfigOptionService;
            _editorPermissionContext = editorPermissionContext;
            // The pane starts docked on the left.
            Position = DockState.DockedLeft;
            // All three notifiers start null and are assigned later through IToasterAware.
            // QuickToaster is usually called with ?., but calls through Toaster, and some
            // QuickToaster calls, have no null check and need the notifier assigned first.
            Toaster = null;
            QuickToaster = null;
            ToasterQuickTip = null;
            // An empty list lets RemoveLabor's FirstOrDefault lookup run before the first
            // LoadLaborConfigurations call has completed.
            LaborConfigurations = new List<LaborRuleset>();
            // With ThreadOption.UIThread, Prism runs these handlers on the dispatcher, so they can
            // change bound properties and collections even when the event is published from a
            // worker thread.
            _eventAggregator.GetEvent<ActiveElevationFilterNavigationSuppressedEvent>()
                .Subscribe(OnNavigationSuppressionChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ElevationProcessingStateChangedEvent>().Subscribe(OnElevationProcessingStateChanged, ThreadOption.UIThread);
            // Hooks the initial collection. If SelectedItems is replaced, the setter unhooks the
            // old collection and hooks the new one.
            _selectedItems.CollectionChanged += OnSelectedItemsCollectionChanged;
            // A plain .NET event on the permission context, not an aggregator event, so this
            // handler stays attached for the lifetime of the context.
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;
        }

        /// <summary>
        /// Re-builds the right-click context menu when the active job's permission state changes so
        /// gated items reflect read-only status without requiring a re-click.
        /// </summary>
        private void OnActiveJobPermissionChanged(object sender, EventArgs e)
        {
            // Prefers the last item in the multi-selection and falls back to the single selection.
            // With nothing selected, the current menu is left as it is.
            var targetItem = _selectedItems.LastOrDefault() ?? _selectedItem;
            if (targetItem != null)
            {
                LoadContextMenuForItem(targetItem);
            }
        }

        public DockState Position { get; set; }
        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }
        /// <summary>
        /// Header of the labor submenu built by BuildChangeLaborMenuItem.
        /// </summary>
        public const string CHANGE_LABOR_CONFIG_CONTEXT_MENU_TEXT = "Change Elevation Labor Rules...";
        /// <summary>
        /// Tooltips that GatedItem and the menu builders attach to disabled entries. The catalog
        /// text is used only on the framing-system edit entry.
        /// </summary>
        private const string NoJobEditPermissionTooltip = "You don't have permission to edit this job.";
        private const string NoCatalogEditPermissionTooltip = "You don't have permission to edit the catalog.";

        public ExplorerJobListItem Job
        {
            get => _job;
            set => SetProperty(ref _job, value);
        }

        public User User
        {
            get => _user;
            set
            {
                SetProperty(ref _user, value);
                // The flag is set when the label before the top-level domain of the email's domain part
                // is the company's, with case ignored. A null user or null email gives false. It gates
                // the ID copy and ID display menu entries.
                IsValvoTecUser = value?.Email?.Split('@') is { Length: > 1 } parts && parts[^1].Split('.') is { Length: >= 2 } labels
                    && string.Equals(labels[^2], "valvotec", StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsValvoTecUser
        {
            get => _isValvoTecUser;
            set => SetProperty(ref _isValvoTecUser, value);
        }

        /// <summary>
        /// Only a real change calls UpdateElevationIdDisplay, which copies the flag to the job item
        /// and to every elevation item.
        /// </summary>
        public bool ShowElevationIds
        {
            get => _showElevationIds;
            set
            {
                if (SetProperty(ref _showElevationIds, value))
                {
                    UpdateElevationIdDisplay();
                }
            }
        }

        public List<MenuItem> ContextMenuItems
        {
            get => _contextMenuItems;
            set => SetProperty(ref _contextMenuItems, value);
        }

        public ObservableCollection<object> JobExplorerItems
        {
            get => _jobExplorerItems;
            set => SetProperty(ref _jobExplorerItems, value);
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public ObservableCollection<object> SelectedItems
        {
            get => _selectedItems;
            set
            {
                // The handler is removed before replacement so a discarded collection can no
                // longer publish. A new non-null collection is hooked and its current contents are
                // published at once, because adding a handler raises no CollectionChanged for
                // items already present. Setting null publishes nothing.
                if (_selectedItems != null)
                {
                    _selectedItems.CollectionChanged -= OnSelectedItemsCollectionChanged;
                }
                SetProperty(ref _selectedItems, value);
                if (_selectedItems != null)
                {
                    _selectedItems.CollectionChanged += OnSelectedItemsCollectionChanged;
                    PublishElevationSelection();
                }
            }
        }

        private void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PublishElevationSelection();
        }

        /// <summary>
        /// Publishes the IDs of selected elevation items only; job, table and glass items are left
        /// out. A selection with no elevations publishes an empty list rather than nothing.
        /// </summary>
        private void PublishElevationSelection()
        {
            var elevationIds = _selectedItems.OfType<ExplorerElevationListItem>()
                .Select(e => e.Model.Id).ToList();

            _eventAggregator.GetEvent<ExplorerElevationSelectionChangedEvent>()
                .Publish(elevationIds);
        }

        private bool CanDeleteJob
        {
            get => _canDeleteJob;
            set => SetProperty(ref _canDeleteJob, value);
        }

        public bool IsBetaEnabled
        {
            get => _isBetaEnabled;
            set => SetProperty(ref _isBetaEnabled, value);
        }

        public List<LaborRuleset> LaborConfigurations
        {
            get => _laborConfigurationMenuItems;
            set => SetProperty(ref _laborConfigurationMenuItems, value);
        }

        public List<LaborRulesetOption> LaborConfigOptions
        {
            get => _laborConfigOptions;
            set => SetProperty(ref _laborConfigOptions, value);
        }

        /// <summary>
        /// Runs on every navigation to the pane. It takes the user from the "user" parameter when
        /// one is passed, registers the job-level handlers once, reads the beta flag and reloads
        /// the labor options.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["user"] is User user)
            { User = user; }


            // These subscriptions are added only the first time the pane is navigated to. Prism's
            // default subscriptions hold weak references keyed by delegate, so listeners register
            // once.
            if (!_eventsSubscribed)
            {
                _eventsSubscribed = true;
            // JobOpenedEvent and JobContentSyncedEvent both rebuild the whole tree through
            // CompileExplorerListItems. JobClosedEvent and CloseJobEvent share CloseJobHandler,
            // and both labor events reload the options.
            _eventAggregator.GetEvent<JobOpenedEvent>().Subscribe(CompileExplorerListItems, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobContentSyncedEvent>().Subscribe(CompileExplorerListItems, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobUpdatedEvent>().Subscribe(OnJobUpdated, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ElevationAddedEvent>().Subscribe(OnElevationAdded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ElevationsImportedEvent>().Subscribe(OnElevationsImported, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ElevationNameAndCodeUpdated>().Subscribe(OnElevationNameAndCodeChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobClosedEvent>().Subscribe(CloseJobHandler, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CloseJobEvent>().Subscribe(CloseJobHandler, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobDeletedEvent>().Subscribe(OnJobDeleted, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Subscribe(OnActiveElevationChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<NextElevation>().Subscribe(OpenNextElevation, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PrevElevation>().Subscribe(OpenPrevElevation, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Subscribe(LoadLaborConfigurations, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Subscribe(LoadLaborConfigurations, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobGlassProductsChangedEvent>().Subscribe(OnGlassProductsChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobFramingSystemsChangedEvent>().Subscribe(OnFramingSystemsChanged, ThreadOption.UIThread);
            }
            // The cast expects the application resources to hold a bool under "BetaEnabled". A
            // missing key or a value of another type makes this line throw.
            IsBetaEnabled = (bool)System.Windows.Application.Current.Resources["BetaEnabled"];
            LoadLaborConfigurations();
        }

        /// <summary>
        /// Builds options for the app service's current job, which may be null, and derives
        /// LaborConfigurations from them. When a job is open it also refreshes the rulesets table.
        /// The method is async void; after the await it continues on the captured context, so a
        /// call from the UI thread updates the bound lists on that thread.
        /// </summary>
        private async void LoadLaborConfigurations()
        {
            LaborConfigOptions = await _laborConfigOptionService.BuildOptionsAsync(_appService.Job);
            LaborConfigurations = LaborConfigOptions
                .Where(o => !o.IsDivider && o.Configuration is not null)
                .Select(o => o.Configuration)
                .ToList();

            if (_appService.Job != null)
            {
                RefreshLaborConfigurationsTableItems(_appService.Job);
            }
        }

        /// <summary>
        /// Clears labor from the selected elevations. Elevations whose ruleset is in
        /// LaborConfigurations are split by comparing the ruleset's JSON with the elevation's labor
        /// JSON: differing ones count as custom, equal ones as discardable. Elevations with labor
        /// whose ruleset is not listed are cleared with the rest but fall into neither group. If
        /// any are custom, the user picks all, only the non-custom ones, or cancel.
        /// </summary>
        private async void RemoveLabor()
        {
            try
            {
                var elevationsWithLabor = new List<Elevation>();
                var elevationsWithCustomLabor = new List<Elevation>();
                var elevationsToDiscard = new List<Elevation>();

                foreach (var item in SelectedItems)
                {
                    if (item is ExplorerElevationListItem selectedExplorerElevation)
                    {
                        // Resolves the elevation in the app service's job by ID instead of using
                        // the list item's model, so the change is made on the instance in that
                        // job.
                        Elevation el = _appService.Job?.Elevations.FirstOrDefault(el => el.Id == selectedExplorerElevation.Model.Id);

                        if (el?.Labor != null)
                        {

                            elevationsWithLabor.Add(el);
                            LaborRuleset rs = LaborConfigurations.FirstOrDefault(l => l.Id == el.Labor?.RulesetId);
                            if (rs != null)
                            {
                                // Equality is judged on the serialized text, so any difference in
                                // any serialized property makes the elevation count as custom.
                                string rsSerialized = JsonConvert.SerializeObject(rs);
                                string elSerialized = JsonConvert.SerializeObject(selectedExplorerElevation.Model.Labor);
                                if (rsSerialized != elSerialized)
                                {
                                    elevationsWithCustomLabor.Add(el);
                                }
                                else
                                {
                                    elevationsToDiscard.Add(el);
                                }
                            }
                        }
                    }
                }

                List<Elevation> elevationsToUpdate = new List<Elevation>();

                if (elevationsWithCustomLabor.Any())
                {
                    // Builds newline-separated lists of mark and description for the dialog's two
                    // sections: the custom elevations and the ones without custom changes.
                    string customModified = "";
                    foreach (string mD in elevationsWithCustomLabor.Select(Elevation.GetMarkAndDescription).ToList())
                    {
                        customModified += mD + "\r\n";
                    }

                    string withoutCustomMods = "";
                    foreach (string mD in elevationsToDiscard.Select(Elevation.GetMarkAndDescription).ToList())
                    {
                        withoutCustomMods += mD + "\r\n";
                    }

                    // The wording depends on whether any discardable elevations exist. When there
                    // are none, otherAction below is null, so no second choice is offered.
                    string yesChangesM = elevationsToDiscard.Count == 0 ? "Remove Labor"
                                : "Remove All Labor";
                    string yesChangesMessage = elevationsToDiscard.Count == 0 ? 
                                    (elevationsWithCustomLabor.Count == 1 ? "This elevation has custom modifications" 
                                                                    : "These elevations have custom modifications")
                                    :
                                    $"Some elevations have custom modifications.\r\n"; 

                    int width = elevationsToDiscard.Count == 0 ? 600 : 600;

                    string otherAction = elevationsToDiscard.Count == 0 ? null
                                : "Remove Labor Without Custom Mods";

                    ModalReturn result = _messageDialog.PromptModal(new PromptModalRequest(
                        "Confirm Labor Removal",
                        yesChangesMessage,
                        yesChangesM,
                        "Elevation(s) Impacted:",
                           customModified,
                        otherAction,
                           withoutCustomMods,
                        Width: width,
                        MinWidth: 340,
                        AllowScrolling: true,
                        MinScrollHeight: 300,
                        MinScrollWidth: 200,
                        HeaderIconKind: PathIconKind.AlertTriangle));

                    // OK clears every elevation with labor and Other clears only the non-custom
                    // ones. Any other result returns without changing anything.
                    switch (result)
                    {
                        case ModalReturn.OK:
                            elevationsToUpdate = elevationsWithLabor;
                            break;
                        case ModalReturn.Other:
                            elevationsToUpdate = elevationsToDiscard;
                            break;
                        default:
                            return;
                    }
                }
                else
                {
                    // With no custom elevations there is no prompt; every selected elevation with
                    // labor is cleared.
                    elevationsToUpdate = elevationsWithLabor;
                }

                // Reached with an empty list when no selected elevation had labor.
                if (elevationsToUpdate.Count == 0)
                {
                    QuickToaster?.ShowInformation("No labor to remove.");
                    return;
                }

                // The success text is built before the loop below clears labor, listing each
                // affected elevation by mark and description.
                string elevationsUpdated = $"Labor Removed:\r\n";
                foreach (Elevation el in elevationsToUpdate)
                {
                    string mD = Elevation.GetMarkAndDescription(el);
                    elevationsUpdated += mD + "\r\n";
                }
                // Labor is cleared and the dirty flag set before ProcessElevations, so
                // reprocessing sees the change. Then the job is saved, and
                // ElevationLaborConfigsChangedEvent triggers this class's own
                // LoadLaborConfigurations.
                foreach (Elevation cp in elevationsToUpdate)
                { 
                    cp.Labor = null;
                    cp.IsDirty = true;
                }

                await _appService.ProcessElevations();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                QuickToaster?.ShowSuccess(elevationsUpdated);
                _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Publish();
            }
            catch (Exception ex)
            {
                // Errors here are shown as a toast with the exception message, not sent to the
                // error logger.
                QuickToaster?.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Assigns a ruleset to the selected elevations. If some already have labor, the user
        /// chooses to replace labor on all of them (OK), to fill only those without labor (Other),
        /// or to cancel. If none has labor, every selected elevation is assigned without a prompt.
        /// Catalog rulesets are added to the job first, then usage is recorded, elevations are
        /// reprocessed and the job is saved.
        /// </summary>
        private async void ChangeLaborConfigurations(LaborRuleset config)
        {
            try
            {
                if (_appService.Job == null) return;

                // Capture explorer item IDs up-front so a selection change while the prompt
                // is open does not affect which elevations are updated.
                var selectedExplorerIds = SelectedItems
                    .OfType<ExplorerElevationListItem>()
                    .Distinct()
                    .Select(e => e.Model.Id)
                    .ToList();

                /////////////////////////Split the elevations up///////////////////////////////////////////
                IEnumerable<Elevation> elevationsWithLabor = _appService.Job.Elevations.Where(e => selectedExplorerIds.Contains(e.Id) && e.Labor != null);
                // Both queries are lazy and are re-evaluated at each Any, Count or foreach, so
                // they reflect Labor values at that moment. When elevationsToUpdate is
                // elevationsWithoutLabor, the label text at 492 must be built before the
                // assignment loop; afterwards the query would match nothing.
                IEnumerable<Elevation> elevationsWithoutLabor = _appService.Job.Elevations.Where(e => selectedExplorerIds.Contains(e.Id) && e.Labor == null);
                IEnumerable<Elevation> elevationsToUpdate = new List<Elevation>();
                //////////////////////////////////////////////////////////////////////////////////////

                ////////////If some with and some without 
                if (elevationsWithLabor.Any())
                {
                    string elWithLabor = "";
                    foreach (string mD in elevationsWithLabor.Select(Elevation.GetMarkAndDescription))
                    {
                        elWithLabor += mD + "\r\n";
                    }

                    string elWoLabor = "";
                    foreach (string mD in elevationsWithoutLabor.Select(Elevation.GetMarkAndDescription))
                    {
                        elWoLabor += mD + "\r\n";
                    }

                    // When every selected elevation already has labor, the dialog only asks about
                    // replacing, at width 600. Otherwise it offers replace-all or fill-unassigned
                    // at width 800.
                    string message = elevationsWithoutLabor.Count() == 0 
                                    ? "Are you sure you want to replace the elevations existing labor?"
                                    : "Some elevation(s) already have labor applied.\r\n Replace all or only add to unassigned?";
                    int width = elevationsWithoutLabor.Count() == 0 ? 600 : 800;
                    // The OK text reads "Update All" when more than one elevation already has
                    // labor, and "Update Elevation" otherwise.
                    string okLabor = elevationsWithLabor.Count() > 1 ? "Update All" : "Update Elevation";
                    // Null when every selected elevation already has labor, so only replace or
                    // cancel remain.
                    string otherLabor = elevationsWithoutLabor.Count() > 0 ? "Update Elevation(s) without Labor" : null;

                    ModalReturn result = _messageDialog.PromptModal(new PromptModalRequest(
                        "Confirm Labor Changes",
                        message,
                        okLabor,
                        "Elevation(s) Impacted:",
                           elWithLabor,
                        otherLabor,
                           elWoLabor,
                        Width: width,
                        MinWidth: 340,
                        AllowScrolling: true,
                        MinScrollHeight: 300,
                        MinScrollWidth: 200,
                        HeaderIconKind: PathIconKind.AlertTriangle));

                    switch (result)
                    {
                        case ModalReturn.OK:
                            // Re-queries every selected elevation, with or without labor, so
                            // existing labor is replaced too.
                            elevationsToUpdate = _appService.Job.Elevations.Where(e => selectedExplorerIds.Contains(e.Id)); // Dont filter in this case
                            break;
                        case ModalReturn.Other:
                            elevationsToUpdate = elevationsWithoutLabor;
                            break;
                        default:
                            return;
                    }
                }
                else { elevationsToUpdate = elevationsWithoutLabor; }
                //END ELEVATIONS REPLACING LABOR TO ADD MESSAGING

                if (!_appService.Job.LaborRulesets.Any(c => c.Id == config.Id))
                {
                    JobOperationsService.TryAddOrReplaceLaborRuleset(_appService.Job, config, true);
                }

                // Example: ruleset "Standard" assigned to two elevations gives "Standard Assigned
                // To:" followed by one mark-and-description line per elevation.
                string elevationsUpdated = $"{config.Name} Assigned To:\r\n";
                foreach (Elevation el in elevationsToUpdate)
                {
                    string mD = Elevation.GetMarkAndDescription(el);
                    elevationsUpdated += mD + "\r\n";
                }
                foreach (Elevation cp in elevationsToUpdate)
                {
                    // Each elevation gets a new ElevationLaborRules holding only the ruleset ID,
                    // which replaces any earlier labor, including custom changes.
                    cp.Labor = new ElevationLaborRules()
                    {
                        RulesetId = config.Id
                    };
                    cp.IsDirty = true;
                }

                // Recorded before processing and saving, so the ruleset counts as applied even if
                // a later step throws.
                _laborConfigOptionService.RecordApplied(config.Id);
                await _appService.ProcessElevations();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                QuickToaster?.ShowSuccess(elevationsUpdated);
                _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Publish();
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors the editor's active elevation into SelectedItem by matching IDs. A null
        /// elevation or no open job clears the selection. An ID that is not in the tree leaves the
        /// selection unchanged.
        /// </summary>
        private void OnActiveElevationChanged(ElevationWrapper obj)
        {
            _tabAlreadyOpen = true;
            if (obj != null && Job != null)
            {
                foreach (ExplorerElevationListItem e in Job.Elevations.OfType<ExplorerElevationListItem>())
                {
                    if (e.Model.Id == obj.Id)
                    {
                        SelectedItem = e;
                        break;
                    }
                }
            }
            else
            {
                SelectedItem = null;
            }
            _tabAlreadyOpen = false;
        }

        /// <summary>
        /// Returning true makes Prism reuse this one instance for every navigation to the pane.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The command parameter is ignored; OpenElevationInNewTab takes the elevation from
        /// SelectedItem.
        /// </summary>
        private DelegateCommand<object> _openElevationInNewTabCommand; public DelegateCommand<object> OpenElevationInNewTabCommand => _openElevationInNewTabCommand ?? (_openElevationInNewTabCommand = new DelegateCommand<object>(this.OpenElevationInNewTab));

        private void OpenElevationInNewTab(object item)
        {
            if (SelectedItem is ExplorerElevationListItem ExplorerElevationItem)
            {
                OpenElevation(ExplorerElevationItem.Model, true);
            }
        }

        /// <summary>
        /// Opens or focuses an elevation in DocumentsRegion. The steps run in order: the
        /// suppressed-navigation check, then reuse of an existing tab, then navigation. A null
        /// elevation, Job or RegionManager throws, and every exception is caught and logged, so
        /// callers see no failure.
        /// </summary>
        internal void OpenElevation(Elevation elevation, bool openInNewTab = false, bool forceOpen = false)
        {
            try
            {
                if (elevation == null)
                    throw new ArgumentNullException(nameof(elevation));

                if (Job == null)
                    throw new InvalidOperationException($"Property '{nameof(Job)}' must be set before opening an elevation.");

                if (RegionManager == null)
                    throw new InvalidOperationException($"Property '{nameof(RegionManager)}' must be set before opening an elevation.");

                var frameId = elevation.FrameId;

                // The wrapper gets the job framing system whose ID equals the elevation's FrameId,
                // or null when the job has none (for example a punched opening).
                ElevationWrapper selectedElevation = new ElevationWrapper(elevation)
                {
                    FramingSystem = Job.Model.FramingSystems.FirstOrDefault(fs => fs.Id == frameId)
                };

                // The cast expects DocumentsRegion to be an EditorDockingRegion. Any other region
                // type throws InvalidCastException, which the catch logs.
                var docReg = (EditorDockingRegion)RegionManager.Regions["DocumentsRegion"];

                // While navigation is suppressed and a job-level document (labor hub, cut list,
                // reports) is active, only publish the active elevation instead of opening its tab.
                if (_suppressElevationNavigation
                    && !openInNewTab
                    && !forceOpen
                    && (docReg.LastActiveDocumentView is LaborHubView
                        || docReg.LastActiveDocumentView is JobCutListView
                        || docReg.LastActiveDocumentView is ReportsView))
                {
                    _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(selectedElevation);
                    return;
                }

                // An existing tab is found by elevation ID. If it is not the first active view it
                // is activated and the method ends; if it already is, the code falls through and
                // navigates again.
                var foundView = docReg.Views.OfType<ElevationDrawingView>()
                    .FirstOrDefault(v => v.ElevationWrapper.Id == elevation.Id);

                if (foundView != null && docReg.ActiveViews.FirstOrDefault() != foundView)
                {
                    docReg.Activate(foundView);
                    return;
                }

                // When not opening a new tab, the active drawing view's data context is passed as
                // the "target" navigation parameter; for a new tab that parameter is null.
                var currentElevationVm = !openInNewTab ? docReg.ActiveElevationDrawingView?.DataContext : null;

                var navigationParameters = new NavigationParameters
                {
                    { "elevation", selectedElevation },
                    { "target", currentElevationVm }
                };

                RegionManager.RequestNavigate("DocumentsRegion", "ElevationDrawingView", result =>
                {
                    // ElevationOpenedEvent is published only when navigation reports success, and
                    // only then can the doors tool tab be requested.
                    if (result.Result == true)
                    {
                        _eventAggregator.GetEvent<ElevationOpenedEvent>().Publish(selectedElevation);

                        // A punched opening without an entrance opens the doors tool tab.
                        if (selectedElevation.Model.IsPunchOpening && selectedElevation.ElevationCommands.OfType<EntranceCommand>().FirstOrDefault() == null)
                        {
                            RegionManager.RequestNavigate("DocumentsRegion", "DoorsToolTabContainer");
                        }
                    }
                }, navigationParameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _openPrintCommand;
        /// <summary>
        /// CanOpenPrint always returns true, so the command never disables itself.
        /// </summary>
        public DelegateCommand OpenPrintCommand => _openPrintCommand ?? (_openPrintCommand = new DelegateCommand(this.OpenPrint, this.CanOpenPrint));

        private bool CanOpenPrint()
        {
            return true;
        }

        private void OpenPrint()
        {
            if (Job == null)
                throw new InvalidOperationException($"Property '{nameof(Job)}' must be set before opening an elevation.");

            // The print picker receives the model of every elevation in the tree. It must return a
            // List of ElevationWrapper; null, another type or an empty list ends the command
            // without opening shop drawings.
            var navigationParameters2 = new NavigationParameters { { "request", new PrintNavigationRequest(Job.Elevations.OfType<ExplorerElevationListItem>().Select(el => el.Model).ToList()) } };

            if (WindowManager.ShowDialog("PrintElevationsView", navigationParameters2) is not List<ElevationWrapper> printElevations || printElevations.Count() == 0)
            { return; }

            var navigationParameters = new NavigationParameters { { "elevationWrappers", printElevations } };
            WindowManager.ShowDialog("ShopDrawingsView", navigationParameters);
        }

        public DelegateCommand _deleteJobCommand;
        public DelegateCommand DeleteJobCommand => _deleteJobCommand ?? (_deleteJobCommand = new DelegateCommand(DeleteJob));

        private void DeleteJob()
        {
            // Telerik's RadWindow.Confirm calls OnDeleted when the dialog closes, whatever the
            // answer.
            RadWindow.Confirm("Delete this job?", OnDeleted);
        }

        /// <summary>
        /// The null-Job check runs before the answer is read. Only a true DialogResult deletes: the
        /// delete request is started without being awaited, the pane drops its job, and
        /// CloseJobEvent is published, whose handler here also empties the tree.
        /// </summary>
        private void OnDeleted(object sender, WindowClosedEventArgs e)
        {
            if (Job == null)
                throw new InvalidOperationException($"Property '{nameof(Job)}' must be set before deleting the job.");

            if (e.DialogResult == true)
            {
                _ = _apiClient.Jobs.DeleteAsync(Job.Model.Id);
                CanDeleteJob = false;
                Job = null;
                _eventAggregator.GetEvent<CloseJobEvent>().Publish();
            }
        }

        private DelegateCommand _newElevationCommand;
        public DelegateCommand NewElevationCommand => _newElevationCommand ?? (_newElevationCommand = new DelegateCommand(this.OpenNewElevation, this.CanOpenElevation));

        private bool CanOpenElevation()
        {
            return true;
        }

        private void OpenNewElevation()
        {
            // Publishes NewElevationEvent and does nothing else here.
            _eventAggregator.GetEvent<NewElevationEvent>().Publish();
        }

        public DelegateCommand _copyElevationCommand;
        public DelegateCommand CopyElevationCommand => _copyElevationCommand ?? (_copyElevationCommand = new DelegateCommand(this.CopyElevation));

        private DelegateCommand _mirrorElevationCommand;
        public DelegateCommand MirrorElevationCommand => _mirrorElevationCommand ?? (_mirrorElevationCommand = new DelegateCommand(this.MirrorElevation));

        private DelegateCommand _importElevationCommand;
        public DelegateCommand ImportElevationCommand => _importElevationCommand ?? (_importElevationCommand = new DelegateCommand(this.ImportElevation));

        private void ImportElevation()
        {
            try
            {
                // Navigates DocumentsRegion to the import view. A missing RegionManager or region
                // throws, and the exception is logged.
                RegionManager.RequestNavigate("DocumentsRegion", "ImportElevationView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _importElevationFromShapeExchangeCommand;
        public DelegateCommand ImportElevationFromShapeExchangeCommand => _importElevationFromShapeExchangeCommand ?? (_importElevationFromShapeExchangeCommand = new DelegateCommand(this.ImportElevationFromShapeExchange));

        private void ImportElevationFromShapeExchange()
        {
            try
            {
                var navParams = new NavigationParameters();
                // Opens the bulk import dialog with no parameters. The dialog's return value is
                // not used.
                WindowManager.ShowDialog("BulkElevationImportView", navParams);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Duplicates the selected elevation through a JSON round trip with the app's serializer
        /// settings, which yields a separate object graph. It then proposes a unique mark and loops
        /// on an input dialog until the mark is non-empty and unique and the trimmed description is
        /// at most 250 characters; cancel returns. PersistAndOpenCopiedElevation adds, processes,
        /// saves and opens the copy.
        /// </summary>
        private async void CopyElevation()
        {
            try
            {
                if (Job == null)
                    throw new InvalidOperationException($"Property '{nameof(Job)}' must be set before copying an elevation.");

                if (!(SelectedItem is ExplorerElevationListItem ExplorerElevationItem))
                    return;

                JsonSerializerSettings settings = JsonSettings.CreateJsonSettings();
                var serializedObject = JsonConvert.SerializeObject(ExplorerElevationItem.Model, settings);
                var copyElevation = JsonConvert.DeserializeObject<Elevation>(serializedObject, settings);

                if (copyElevation == null)
                    throw new Exception("Copied object unexpected null.");

                // Example: for mark "A1" it tries "A1 - copy", then "A1 - copy 2", "A1 - copy 3"
                // and so on until IsItValid accepts one. count starts at 1 and is raised before
                // use, so the second attempt is numbered 2.
                int count = 1;
                string newMark = ExplorerElevationItem.Mark + " - copy";

                while (!ElevationCodeValidation.IsItValid(Job.Model, newMark))
                {
                    count++;
                    newMark = $"{ExplorerElevationItem.Mark} - copy {count}";
                }

                Dictionary<string, string> values = new Dictionary<string, string>
                {
                    { "Mark", newMark },
                    { "Description", ExplorerElevationItem.Description ?? null }
                };
                string error = null;
                bool isValid = false;

                // Each pass shows the dialog with the last entered values and the last error. A
                // failed check sets error and breaks out of the foreach, so the dialog reopens
                // with that message while isValid is still false.
                while (isValid == false)
                {
                    values = _messageDialog.InputModal("Copy Elevation", values, "Copy", error);

                    // A null result means the dialog was cancelled; nothing has been added to the
                    // job at this point.
                    if (values == null) return;

                    // Set GUID
                    copyElevation.Id = ObjectId.GenerateNewId().ToString();
                    copyElevation.IsDirty = true;

                    foreach (KeyValuePair<string, string> item in values)
                    {
                        if (item.Key == "Description")
                        {
                            string description = item.Value;
                            description = description?.Trim();
                            if (description != null && description.Length > 250)
                            {
                                error = "Elevation description is too long (max 250 characters).";
                                break;
                            }
                            else
                            {
                                // Name receives the untrimmed value; the trimmed copy is used only
                                // for the length check.
                                copyElevation.Name = item.Value;
                            }
                        }
                        else if (item.Key == "Mark")
                        {
                            if (item.Value == null || item.Value == string.Empty)
                            {
                                error = "Elevation mark is required.";
                                break;
                            }
                            else if (!ElevationCodeValidation.IsItValid(Job.Model, item.Value))
                            {
                                error = "An elevation with that mark exists. The mark must be unique.";
                                break;
                            }
                            else
                            {
                                // Only a non-empty mark that IsItValid accepts is set as the
                                // copy's Code and marks the input as valid.
                                copyElevation.Code = item.Value;
                                isValid = true;
                            }
                        }
                    }
                }

                await PersistAndOpenCopiedElevation(copyElevation);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Builds a mirrored clone and proposes a mark from the existing codes with a "mirrored"
        /// suffix. It loops the mirror dialog until the trimmed description fits 250 characters and
        /// the mark is non-empty and unique; a null result cancels. Each retry keeps the user's
        /// last mark, description and door-handing choice. When handing flip is on, referenced
        /// entrances are cloned flipped and leaf lite indices are flipped before the elevation is
        /// persisted and opened.
        /// </summary>
        private async void MirrorElevation()
        {
            try
            {
                if (Job == null)
                    throw new InvalidOperationException($"Property '{nameof(Job)}' must be set before mirroring an elevation.");

                // The explorer wrapper and the app service's job are checked separately, because
                // the entrance cloning below reads the app service's job.
                if (_appService.Job == null)
                    throw new InvalidOperationException("Job must be set before mirroring an elevation.");

                if (!(SelectedItem is ExplorerElevationListItem ExplorerElevationItem))
                    return;

                Elevation mirroredElevation = ElevationMirror.Clone(ExplorerElevationItem.Model);
                ElevationMirror.Apply(mirroredElevation);

                // The handing-flip option is offered, and starts checked, only when the mirrored
                // elevation has entrance commands.
                bool hasDoorEntrances = mirroredElevation.Commands.OfType<EntranceCommand>().Any();
                bool flipDoorHanding = hasDoorEntrances;

                string suggestedMarkBase = ElevationMirror.AllocateSuffixedMark(
                    Job.Model.Elevations.Select(e => e.Code),
                    ExplorerElevationItem.Mark,
                    "mirrored");
                string description = ExplorerElevationItem.Description;
                string error = null;
                MirrorElevationDialogResult result;

                while (true)
                {
                    result = MirrorElevationDialog.Show(
                        suggestedMarkBase,
                        description,
                        hasDoorEntrances,
                        flipDoorHanding,
                        error);

                    if (result == null)
                        return;

                    suggestedMarkBase = result.Mark;
                    description = result.Description;
                    flipDoorHanding = result.FlipDoorHanding;

                    string trimmedDescription = description?.Trim();
                    if (trimmedDescription != null && trimmedDescription.Length > 250)
                    {
                        error = "Elevation description is too long (max 250 characters).";
                        continue;
                    }

                    if (string.IsNullOrEmpty(result.Mark))
                    {
                        error = "Elevation mark is required.";
                        continue;
                    }

                    // Leaves the loop only with a mark that IsItValid accepts. Otherwise the
                    // uniqueness error is shown on the next pass.
                    if (ElevationCodeValidation.IsItValid(Job.Model, result.Mark))
                        break;

                    error = "An elevation with that mark exists. The mark must be unique.";
                }

                // Description and mark come from the last dialog result; as in CopyElevation, the
                // description is stored untrimmed.
                mirroredElevation.Name = result.Description;
                mirroredElevation.Code = result.Mark;

                // The flipped entrance clones go into the job cache first, then
                // FlipDoorLeafLiteIndices runs on the elevation.
                if (flipDoorHanding)
                {
                    CloneAndFlipEntrances(mirroredElevation);
                    ElevationMirror.FlipDoorLeafLiteIndices(mirroredElevation);
                }

                await PersistAndOpenCopiedElevation(mirroredElevation);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Clones the entrances referenced by the mirrored elevation with flipped handing and adds the clones to the job cache.
        /// </summary>
        private void CloneAndFlipEntrances(Elevation mirroredElevation)
        {
            // Both the job and its cache must exist. If either is missing this throws before any
            // clone is made, and MirrorElevation's catch logs it.
            Job job = _appService.Job
                ?? throw new InvalidOperationException("Job must be set before mirroring an elevation.");
            JobDataCache cache = _appService.JobDataCache
                ?? throw new InvalidOperationException("Job cache must be set before mirroring an elevation.");

            foreach (Entrance clone in ElevationMirror.CloneAndFlipReferencedEntrances(job, mirroredElevation))
            {
                cache.AddEntrance(clone);
            }
        }

        /// <summary>
        /// Shared by copy and mirror, and needs the job cache and the job, otherwise it throws. The
        /// elevation gets a fresh ObjectId and the dirty flag, is added through the job operations
        /// service, is processed on its own and the job is saved. Then ElevationAddedEvent is
        /// published, the elevation is opened and the matching tree item is selected. If no tree
        /// item matches, SelectedItem ends up null.
        /// </summary>
        private async Task PersistAndOpenCopiedElevation(Elevation copyElevation)
        {
            JobDataCache jobDataCache = _appService.JobDataCache
                ?? throw new InvalidOperationException("Job cache must be set before adding an elevation.");
            Job job = _appService.Job
                ?? throw new InvalidOperationException("Job must be set before adding an elevation.");

            copyElevation.Id = ObjectId.GenerateNewId().ToString();
            copyElevation.IsDirty = true;

            _jobOperationsService.AddNewElevation(jobDataCache, copyElevation);
            await _appService.ProcessElevation(copyElevation);
            await _apiClient.JobPatchClient.UpdateJob(job);

            // This class handles ElevationAddedEvent by setting SelectedItem to a new list item.
            // The assignment at the end of this method replaces that with the item actually in the
            // tree.
            _eventAggregator.GetEvent<ElevationAddedEvent>().Publish(copyElevation.Id);
            OpenElevation(copyElevation);

            SelectedItem = Job.Elevations.FirstOrDefault(obj =>
                obj is ExplorerElevationListItem exItem && exItem.Model.Id == copyElevation.Id);
        }

        private DelegateCommand _deleteElevationCommand; public DelegateCommand DeleteElevationCommand => _deleteElevationCommand ?? (_deleteElevationCommand = new DelegateCommand(ExecuteDeleteElevationCommand));

        /// <summary>
        /// After one confirmation, each selected elevation item is closed if its tab is open,
        /// removed from the cache, cleared from the error list, announced with
        /// ElevationDeletedEvent and removed from the tree. Then elevations are reprocessed and the
        /// job is saved. A null cache returns silently, and only Cancel aborts.
        /// </summary>
        private async void ExecuteDeleteElevationCommand()
        {
            try
            {
                if (Job == null)
                    throw new InvalidOperationException($"Property '{nameof(Job)}' must be set before deleting an elevation.");

                JobDataCache jobDataCache = _appService.JobDataCache;

                if (jobDataCache == null) return;

                if (SelectedItems == null)
                    throw new InvalidOperationException("No elevation selected to delete.");

                Job job = jobDataCache.Model;

                string elevationsToDelete = "";
                bool showElevationCount = true;

                // Example: marks A1 and A2 produce "A1,\r\nA2", one mark per line with a comma
                // after all but the last.
                foreach (ExplorerElevationListItem e in SelectedItems.Where(s => s is ExplorerElevationListItem))
                {
                    if (showElevationCount)
                    {
                        elevationsToDelete += e.Mark;
                        showElevationCount = false;
                    }
                    else
                    {
                        elevationsToDelete += ",\r\n" + e.Mark;
                    }
                }

                ModalReturn cResult = _messageDialog.PromptModal(new PromptModalRequest(
                    "Confirm Delete",
                    "Delete Elevations?",
                    "Yes",
                    "Elevation(s):",
                       elevationsToDelete,
                    Width: 400,
                    MinWidth: 340,
                    AllowScrolling: true,
                    MinScrollHeight: 300,
                    MinScrollWidth: 200,
                    HeaderIconKind: PathIconKind.AlertTriangle));
                if (cResult == ModalReturn.Cancel) return;

                // Copied into a list first, so the loop does not enumerate SelectedItems while
                // items are being removed from the tree.
                List<ExplorerElevationListItem> itemsToDelete = SelectedItems.Where(s => s is ExplorerElevationListItem).Cast<ExplorerElevationListItem>().ToList();

                foreach (ExplorerElevationListItem item in itemsToDelete)
                {
                    Elevation elevation = item.Model;

                    // The tab is closed before the cache removal, while the elevation's drawing
                    // view can still be found by its ID.
                    CloseElevationTab(elevation);

                    jobDataCache.RemoveElevation(elevation.Id);
                    _errorListService.ClearErrorsForElevation(elevation.Id);
                    _eventAggregator.GetEvent<ElevationDeletedEvent>().Publish(elevation.Id);

                    Job.Elevations.Remove(item);
                }

                // Runs after all removals, so processing and the save see the final elevation set.
                await _appService.ProcessElevations(new List<ElevationDataCache>(), 30);
                await _apiClient.JobPatchClient.UpdateJob(job);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _editElevationDetailsCommand; public DelegateCommand EditElevationDetailsCommand => _editElevationDetailsCommand ?? (_editElevationDetailsCommand = new DelegateCommand(ExecuteEditElevationDetailsCommand));

        /// <summary>
        /// Opens the modal edit dialog with the selected model. When it returns,
        /// ElevationDetailsChangedEvent is published with that same model, even if nothing changed.
        /// The matching tree item is then given the model again and reselected.
        /// </summary>
        private void ExecuteEditElevationDetailsCommand()
        {
            try
            {
                if (Job == null) return;
                if (!(SelectedItem is ExplorerElevationListItem ExplorerElevationItem)) return;
                Elevation elevationModel = ExplorerElevationItem.Model;

                var navigationParameters = new NavigationParameters { { "request", new CreateEditElevationRequest(elevationModel, ModificationMode.Edit) } };
                WindowManager.ShowDialog("NewElevationView", navigationParameters);

                _eventAggregator.GetEvent<ElevationDetailsChangedEvent>().Publish(elevationModel);

                ExplorerElevationListItem draggedItem = Job.Elevations.OfType<ExplorerElevationListItem>().FirstOrDefault(i => i.Model.Id == elevationModel.Id);
                // When the item is no longer in the tree after the dialog, the method ends without
                // reselecting.
                if (draggedItem is null) return;
                draggedItem.Model = elevationModel;
                SelectedItem = draggedItem;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _editJobGlassCommand; public DelegateCommand EditJobGlassCommand => _editJobGlassCommand ?? (_editJobGlassCommand = new DelegateCommand(ExecuteEditJobGlassCommand));

        private void ExecuteEditJobGlassCommand()
        {
            // Opens the glass cuts table in the documents region. There is no try/catch here, so a
            // missing RegionManager throws to the caller.
            RegionManager.RequestNavigate("DocumentsRegion", "GlassCutsTableView");
        }

        private DelegateCommand _editJobNameCommand; public DelegateCommand EditJobNameCommand => _editJobNameCommand ?? (_editJobNameCommand = new DelegateCommand(ExecuteEditJobNameCommand));

        private void ExecuteEditJobNameCommand()
        {
            WindowManager.ShowDialog("EditJobDetailsView");
        }

        /// <summary>
        /// Removes every drawing view whose view model holds this elevation ID. The views are
        /// copied to a list first, because Remove changes the region's views during the loop. Each
        /// view's DataContext is expected to be an ElevationDrawingViewModel.
        /// </summary>
        private void CloseElevationTab(Elevation elevation)
        {
            var foundView = RegionManager.Regions["DocumentsRegion"].Views.OfType<ElevationDrawingView>().ToList();

            foreach (ElevationDrawingView v in foundView)
            {
                ElevationDrawingViewModel vm = v.DataContext as ElevationDrawingViewModel;

                if (vm.Elevation.Id == elevation.Id)
                {
                    RegionManager.Regions["DocumentsRegion"].Remove(v);
                }
            }
        }

        private DelegateCommand _openJobPartsListCommand; public DelegateCommand OpenJobPartsListCommand => _openJobPartsListCommand ?? (_openJobPartsListCommand = new DelegateCommand(this.OpenJobPartsList));

        private void OpenJobPartsList()
        {
            try
            {
                if (Job == null)
                    throw new InvalidOperationException("Cannot open job parts list. Job is null.");

                // With no vendor ID the parts picker is not opened and nothing is shown.
                if (Job.Model.VendorId == null)
                    return;

                var navigationParameters = new NavigationParameters { { "request", new PartsPickerRequest(Job.Model.VendorId, PartsPickerMode.JobPartsViewer) } };
                WindowManager.ShowDialog("PartsPickerView", navigationParameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _copyElevationsToNewJobCommand;
        public DelegateCommand CopyElevationsToNewJobCommand => _copyElevationsToNewJobCommand ?? (_copyElevationsToNewJobCommand = new DelegateCommand(this.CopySelectedElevationToJob));

        // Set after the selected elevations were copied to a new job. The next job compile purges
        // unused entrances, framing systems and operable window templates, then clears the flag.
        private bool _copyElevationsToNewJobInProgress;

        // Creates a new job that contains copies of the selected elevations
        private async void CopySelectedElevationToJob()
        {
            // Fails first when there is no job or no selection collection. Both exceptions go to
            // the awaited error logger.
            try
            {
                if (Job == null)
                    throw new System.Exception("Job cannot but null when trying to create a copy.");

                if (SelectedItems == null)
                    throw new InvalidOperationException("No elevation selected to delete.");

                // Name loop: each pass reopens the dialog prefilled with the job name plus " -
                // copy", not with the typed text. Names shorter than three characters reopen with
                // an error. A name missing from all job metadata, archived jobs included, passes.
                // A taken name asks for confirmation, and declining reopens the dialog. Cancel
                // returns.
                bool inputIsVerified = false;
                var jobCopyName = new Dictionary<string, string>();
                string validationErrorMessage = null;

                while (!inputIsVerified)
                {
                    jobCopyName = _messageDialog.InputModal("Copy Job", new Dictionary<string, string>
                    {
                        { "Job Name", Job.Name + " - copy" }
                    }, "Copy Job", validationErrorMessage);

                    if (jobCopyName == null) return;

                    if (jobCopyName.First().Value.Length < 3)
                    {
                        validationErrorMessage = "Job name must be at least three characters long.";

                        continue;
                    }
                    else if (!(await _apiClient.Jobs.GetByDatasetIdJobMetadataAsync(includeArchived: true)).Any(j => j.Name == jobCopyName.First().Value))
                    {
                        inputIsVerified = true;

                        continue;
                    }

                    if (_messageDialog.PromptModal(new PromptModalRequest(
                        "Confirm Duplicate Name",
                        "That Job name is already in use.\r\n\r\nSave anyway?",
                        "Yes",
                        Width: 360,
                        MinWidth: 300,
                        AllowScrolling: true,
                        MinScrollHeight: 300,
                        MinScrollWidth: 200,
                        HeaderIconKind: PathIconKind.AlertTriangle)) == ModalReturn.OK)
                    {
                        inputIsVerified = true;
                    }
                    else
                    {
                        continue; // retry input until Yes or Cancel
                    }
                }

                if (jobCopyName.First().Value != null)
                {
                    // The copy starts from the job fetched again from the API, not from the
                    // in-memory job. Clearing Id lets CreateAsync create a new job, and
                    // SourceJobId points back to the source.
                    JobModel jobToCopy = new JobModel((await _apiClient.Jobs.GetByJobIdAsync(Job.Model.Id)).Job);
                    jobToCopy.Job.Id = null;
                    jobToCopy.Job.Name = jobCopyName.First().Value;
                    jobToCopy.SourceJobId = Job.Model.Id;

                    var elevationIdsToCopy = SelectedItems.OfType<ExplorerElevationListItem>()
                        .Select(i => i.Model.Id).ToList();

                    int totalElevationCount = jobToCopy.Job.Elevations.Count;

                    // Removing in place and stepping i back keeps the index on the element that
                    // slid into the removed slot. Example: with IDs [a,b,c] and only c kept, i=0
                    // removes a and returns to 0, removes b, then c at 0 stays.
                    for (int i = 0; i < jobToCopy.Job.Elevations.Count; i++)
                    {
                        Elevation el = jobToCopy.Job.Elevations[i];

                        if (!elevationIdsToCopy.Contains(el.Id))
                        {
                            jobToCopy.Job.Elevations.Remove(el);
                            i--;
                        }
                    }

                    // Flags the new job as a partial copy only when at least one elevation was
                    // left out.
                    if (jobToCopy.Job.Elevations.Count < totalElevationCount)
                        jobToCopy.IsPartialCopy = true;

                    Job target = await _apiClient.Jobs.CreateAsync(jobToCopy.Job);

                    var ec = new RequestOpenJobEventArgs("OpenJob", target.Id);
                    // The purge in CompileExplorerListItems depends on this flag being set before
                    // the new job's opened or synced event reaches that handler.
                    _eventAggregator.GetEvent<RequestOpenJobEvent>().Publish(ec);
                    // CompileExplorerListItems purges unused items once the new job is opened.
                    _copyElevationsToNewJobInProgress = true;
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _copyJobCommand;
        public DelegateCommand CopyJobCommand => _copyJobCommand ?? (_copyJobCommand = new DelegateCommand(this.CopyJob));

        // This creates a new job and sets all the elevations as the same as this one
        private async void CopyJob()
        {
            // Same name loop as CopySelectedElevationToJob, but the copy keeps every elevation and
            // no purge flag is set.
            try
            {
                if (Job == null)
                    throw new System.Exception("Job cannot but null when trying to create a copy.");

                bool inputIsVerified = false;
                var jobCopyName = new Dictionary<string, string>();
                string validationErrorMessage = null;

                while (!inputIsVerified)
                {
                    jobCopyName = _messageDialog.InputModal("Copy Job", new Dictionary<string, string>
                    {
                        { "Job Name", Job.Name + " - copy" }
                    }, "Copy Job", validationErrorMessage);

                    if (jobCopyName == null) return;

                    if (jobCopyName.First().Value.Length < 3)
                    {
                        validationErrorMessage = "Job name must be at least three characters long.";

                        continue;
                    }
                    else if(!(await _apiClient.Jobs.GetByDatasetIdJobMetadataAsync(includeArchived: true)).Any(j => j.Name == jobCopyName.First().Value))
                    {
                        inputIsVerified = true;

                        continue;
                    }
                    if (_messageDialog.PromptModal(new PromptModalRequest(
                        "Confirm Duplicate Name",
                        "That Job name is already in use.\r\n\r\nSave anyway?",
                        "Yes",
                        Width: 360,
                        MinWidth: 300,
                        AllowScrolling: true,
                        MinScrollHeight: 300,
                        MinScrollWidth: 200,
                        HeaderIconKind: PathIconKind.AlertTriangle)) == ModalReturn.OK)
                    {
                        inputIsVerified = true;
                    }
                    else
                    {
                        continue; // retry input until Yes or Cancel
                    }
                }

                if (jobCopyName.First().Value != null)
                {
                    JobModel jobToCopy = new JobModel((await _apiClient.Jobs.GetByJobIdAsync(Job.Model.Id)).Job);
                    jobToCopy.Job.Id = null;
                    jobToCopy.Job.Name = jobCopyName.First().Value;

                    // Set the source job ID for API reference
                    jobToCopy.SourceJobId = Job.Model.Id;

                    // The job is created from the fetched copy, and an open request for the new ID
                    // is then published.
                    Job target = await _apiClient.Jobs.CreateAsync(jobToCopy.Job);
                    var ec = new RequestOpenJobEventArgs("OpenJob", target.Id);

                    _eventAggregator.GetEvent<RequestOpenJobEvent>().Publish(ec);
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
            }
        }

        private DelegateCommand _openCopyToVendorViewCommand; public DelegateCommand OpenCopyToVendorViewCommand => _openCopyToVendorViewCommand ?? (_openCopyToVendorViewCommand = new DelegateCommand(this.OpenCopyToVendorView));

        private void OpenCopyToVendorView()
        {
            try
            {
                // User comes from the "user" navigation parameter; without it the command throws
                // into the logger.
                if (User is null)
                {
                    throw new InvalidOperationException($"Cannot run operation without first setting the '{nameof(User)}' property.");
                }

                if (Job != null && Job.Model.Id != null)
                {
                    var navigationParameters = new NavigationParameters { { "request", new NewJobNavigationRequest(User, Job.Model.Id, "Copy of " + Job.Model.Name) } };

                    // The new-job dialog returns the new job's ID as a string. Any other result,
                    // including cancel, ends the command without opening anything.
                    if (WindowManager.ShowDialog("NewJobView", navigationParameters) is not string JobId) { return; }

                    _eventAggregator.GetEvent<OpenJobRequestMessage>().Publish(new OpenJobRequestMessageArgs(JobId));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _openJobLaborViewCommand; public DelegateCommand OpenJobLaborViewCommand => _openJobLaborViewCommand ?? (_openJobLaborViewCommand = new DelegateCommand(this.OpenJobLaborView));

        private void OpenJobLaborView()
        {
            try
            {
                if (Job != null)
                {
                    // Opens the labor hub on its job-settings tab. The command does nothing while
                    // no job is loaded.
                    RegionManager.RequestNavigate("DocumentsRegion", "LaborHubView",
                        LaborHubNavigation.Create(LaborHubTab.JobSettings));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _openJobLaborRulesOverviewCommand;
        /// <summary>
        /// CanExecute is re-evaluated only when Job changes, because ObservesProperty watches just
        /// that property. A change of JobDataCache alone does not re-enable the command.
        /// </summary>
        public DelegateCommand OpenJobLaborRulesOverviewCommand => _openJobLaborRulesOverviewCommand ?? (_openJobLaborRulesOverviewCommand =
            new DelegateCommand(this.OpenJobLaborRulesOverview, () => Job is not null && _appService.JobDataCache is not null)
                .ObservesProperty(() => Job));

        private void OpenJobLaborRulesOverview()
        {
            try
            {
                // Opens the labor hub on its labor-rules tab.
                RegionManager.RequestNavigate("DocumentsRegion", "LaborHubView",
                    LaborHubNavigation.Create(LaborHubTab.LaborRules));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _openNextElevationCommand;
        public DelegateCommand OpenNextElevationCommand => _openNextElevationCommand ?? (_openNextElevationCommand = new DelegateCommand(this.OpenNextElevation, () => Job != null).ObservesProperty(() => Job));

        /// <summary>
        /// Finds the active elevation in the tree by comparing item marks with the wrapper's Code
        /// and opens the next item. Past the last item it requests a new elevation instead. With no
        /// active elevation it opens the first. First() throws when no mark matches, and duplicate
        /// marks resolve to the earliest one.
        /// </summary>
        private void OpenNextElevation()
        {
            if (Job == null) return;
            List<ExplorerElevationListItem> elevationList = Job.Elevations.OfType<ExplorerElevationListItem>().ToList();
            ElevationWrapper activeElevation = _appService.ActiveElevation;

            if (activeElevation != null)
            {
                ExplorerElevationListItem specificExplorerElevationItem = elevationList.First(e => e.Mark == activeElevation.Code);
                int nextIndex = elevationList.IndexOf(specificExplorerElevationItem) + 1;

                // Example: with items A1, A2, A3 and A3 active, nextIndex is 3, which is above
                // Count-1 = 2, so a new elevation is requested.
                if (nextIndex <= elevationList.Count - 1)
                {
                    ExplorerElevationListItem itemToOpen = elevationList[nextIndex];

                    this.OpenElevation(itemToOpen.Model);
                }
                else
                {
                    OpenNewElevation();
                }
            }
            else
            {
                if (elevationList.Any()) this.OpenElevation(elevationList.First().Model);
            }
        }

        private DelegateCommand _openPrevElevationCommand;
        public DelegateCommand OpenPrevElevationCommand => _openPrevElevationCommand ?? (_openPrevElevationCommand = new DelegateCommand(this.OpenPrevElevation, () => Job != null).ObservesProperty(() => Job));

        /// <summary>
        /// Reverse of OpenNextElevation. On the first item nothing happens, and with no active
        /// elevation the last item opens. The same First() lookup throws when no mark matches.
        /// </summary>
        private void OpenPrevElevation()
        {
            if (Job == null) return;
            List<ExplorerElevationListItem> elevationList = Job.Elevations.OfType<ExplorerElevationListItem>().ToList();
            ElevationWrapper activeElevation = _appService.ActiveElevation;

            if (activeElevation != null)
            {
                ExplorerElevationListItem specificExplorerElevationItem = elevationList.First(e => e.Mark == activeElevation.Code);
                int prevIndex = elevationList.IndexOf(specificExplorerElevationItem) - 1;

                // Example: with A1 active, prevIndex is -1 and nothing opens.
                if (prevIndex >= 0)
                {
                    ExplorerElevationListItem itemToOpen = elevationList[prevIndex];
                    this.OpenElevation(itemToOpen.Model);
                }
            }
            else
            {
                if (elevationList.Any()) this.OpenElevation(elevationList.Last().Model);
            }
        }

        private DelegateCommand _purgeUnusedEntrancesCommand; public DelegateCommand PurgeUnusedEntrancesCommand => _purgeUnusedEntrancesCommand ?? (_purgeUnusedEntrancesCommand = new DelegateCommand(this.PurgeUnusedEntrances));

        private DelegateCommand _toggleShowElevationIdsCommand;
        public DelegateCommand ToggleShowElevationIdsCommand => _toggleShowElevationIdsCommand ?? (_toggleShowElevationIdsCommand = new DelegateCommand(this.ToggleShowElevationIds));

        /// <summary>
        /// Flips the flag and announces the new state. Menus built afterwards show "Hide IDs" or
        /// "Show IDs" to match.
        /// </summary>
        private void ToggleShowElevationIds()
        {
            ShowElevationIds = !ShowElevationIds;
            string message = ShowElevationIds ? "Elevation IDs are now visible" : "Elevation IDs are now hidden";
            QuickToaster?.ShowInformation(message);
        }

        private DelegateCommand _copyElevationIdCommand;
        public DelegateCommand CopyElevationIdCommand => _copyElevationIdCommand ?? (_copyElevationIdCommand = new DelegateCommand(this.CopyElevationId));

        private void CopyElevationId()
        {
            try
            {
                if (SelectedItem is ExplorerElevationListItem ExplorerElevationItem)
                {
                    // Clipboard.SetText can throw when the clipboard is busy; the catch logs that
                    // case.
                    Clipboard.SetText(ExplorerElevationItem.Model.Id);
                    QuickToaster?.ShowSuccess("Elevation ID copied to clipboard");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _copyJobIdCommand;
        public DelegateCommand CopyJobIdCommand => _copyJobIdCommand ?? (_copyJobIdCommand = new DelegateCommand(this.CopyJobId));

        private void CopyJobId()
        {
            try
            {
                // Copies only when a job with an ID is loaded; otherwise the command does nothing.
                if (Job?.Model.Id != null)
                {
                    Clipboard.SetText(Job.Model.Id);
                    QuickToaster?.ShowSuccess("Job ID copied to clipboard");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Removes every job entrance that no elevation command references by EntranceId. It
        /// iterates a copy of the list, so removal during the loop is allowed. The save task is not
        /// awaited, so the toast appears before the save completes. QuickToaster is called without
        /// a null check, including when CompileExplorerListItems runs this purge.
        /// </summary>
        private void PurgeUnusedEntrances()
        {
            if (_appService.Job == null)
            {
                QuickToaster.ShowWarning("No job data found!");
                return;
            }

            foreach (Entrance currentEntrance in _appService.Job.Entrances.ToList())
            {
                if (!_appService.Job.Elevations.Any(currentElevation => currentElevation.Commands.Any(cmd => cmd is EntranceCommand ee && ee.EntranceId == currentEntrance.Id)))
                {
                    _appService.Job.Entrances.Remove(currentEntrance);
                }
            }

            _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            QuickToaster.ShowSuccess("Entrances not used in any elevation have been removed!");
        }

        private DelegateCommand _purgeUnusedJobFramingSystemsCommand; public DelegateCommand PurgeUnusedJobFramingSystemsCommand => _purgeUnusedJobFramingSystemsCommand ?? (_purgeUnusedJobFramingSystemsCommand = new DelegateCommand(this.PurgeUnusedJobFramingSystems));

        /// <summary>
        /// A framing system counts as unused when no elevation's FrameId equals its ID. The removed
        /// objects are captured before RemoveFramingSystems, so DeleteOwnedAssemblySetsAsync still
        /// receives them. When something was removed, the order is: toast, save, delete the owned
        /// assembly sets, reprocess.
        /// </summary>
        private async void PurgeUnusedJobFramingSystems()
        {
            try
            {
            Job job = _appService.Job;
            if (job is null) return;

            var allSystems = job.FramingSystems.ToList();
            List<string> framingSystemsToRemove = new List<string>();

            foreach (FramingSystem fs in allSystems)
            {
                if (!job.Elevations.Any(e => e.FrameId == fs.Id))
                {
                    framingSystemsToRemove.Add(fs.Id);
                }
            }

            var removedSystems = allSystems.Where(fs => framingSystemsToRemove.Contains(fs.Id)).ToList();
            _jobOperationsService.RemoveFramingSystems(job, framingSystemsToRemove);

            if (framingSystemsToRemove.Count > 0)
            {
                QuickToaster.ShowSuccess($"Purged {framingSystemsToRemove.Count} Unused Framing System(s)");
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                await _jobOperationsService.DeleteOwnedAssemblySetsAsync(job, removedSystems);
                await _appService.ProcessElevations();
            }
            else
            {
                // Nothing was unused; the job is neither saved nor reprocessed.
                QuickToaster.ShowSuccess("Nothing To Purge");
            }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _purgeUnusedGlassProductsCommand;
        public DelegateCommand PurgeUnusedGlassProductsCommand => _purgeUnusedGlassProductsCommand ?? (_purgeUnusedGlassProductsCommand = new DelegateCommand(this.PurgeUnusedGlassProducts));

        /// <summary>
        /// The unused products come from the job operations service. A false return from
        /// RemoveGlassProducts becomes an exception that the catch logs, and the job is not saved.
        /// </summary>
        private async void PurgeUnusedGlassProducts()
        {
            try
            {
                Job job = _appService.Job;
                if (job is null) return;

                var unusedGlassProducts = _jobOperationsService.GetUnusedGlassProducts(job);
                if (unusedGlassProducts.Any())
                {
                    var productIdsToRemove = unusedGlassProducts.Select(gp => gp.Id).ToList();
                    if (_jobOperationsService.RemoveGlassProducts(job, productIdsToRemove))
                    {
                        QuickToaster.ShowSuccess($"Purged {unusedGlassProducts.Count} Unused Glass Product(s)");
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    }
                    else
                    {
                        throw new Exception("Failed to purge unused glass products in job with id: " + job.Id);
                    }
                }
                else
                {
                    QuickToaster.ShowSuccess("Nothing To Purge");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _purgeUnusedOperableWindowTemplatesCommand;
        public DelegateCommand PurgeUnusedOperableWindowTemplatesCommand => _purgeUnusedOperableWindowTemplatesCommand ?? (_purgeUnusedOperableWindowTemplatesCommand = new DelegateCommand(this.TriggerPurgeUnusedOperableWindowTemplates));

        private async void TriggerPurgeUnusedOperableWindowTemplates()
        {
            // Passes the main Toaster. CompileExplorerListItems passes QuickToaster to the same
            // purge.
            await PurgeUnusedOperableWindowTemplates(_appService, _apiClient, _eventAggregator, Toaster);
        }

        /// <summary>
        /// Removes any parts that aren't used by any assemblies.
        /// </summary>
        private DelegateCommand _purgeUnusedJobPartsCommand; public DelegateCommand PurgeUnusedJobPartsCommand => _purgeUnusedJobPartsCommand ?? (_purgeUnusedJobPartsCommand = new DelegateCommand(this.PurgeUnusedJobParts));

        /// <summary>
        /// The toasts go through TryShowToast, so a failing toast is logged quietly and neither
        /// skips the save nor reaches the outer catch.
        /// </summary>
        private async void PurgeUnusedJobParts()
        {
            try
            {
                Job job = _appService.Job;

                if (job is null)
                {
                    return;
                }

                List<Part> unusedParts = _jobOperationsService.GetUnusedParts(job);
                if (unusedParts.Any())
                {
                    var partIdsToRemove = unusedParts.Select(p => p.Id).ToList();
                    if (_jobOperationsService.RemoveParts(job, partIdsToRemove))
                    {
                        TryShowToast(() => QuickToaster.ShowSuccess($"Purged {unusedParts.Count} Unused Part(s)"));
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    }
                    else
                    {
                        throw new Exception("Failed to purge unused parts in job with id: " + job.Id);
                    }
                }
                else
                {
                    TryShowToast(() => QuickToaster.ShowSuccess("Nothing To Purge"));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Shows a toast so that a failure in the toast infrastructure is only logged and
        /// does not abort an action that has already completed.
        /// </summary>
        private void TryShowToast(System.Action showToast)
        {
            try
            {
                // Any exception from the toast delegate is logged through Catch2 with false as its
                // second argument, and nothing is rethrown.
                showToast.Invoke();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false);
            }
        }

        private DelegateCommand _changeAllFramingSystemCommand;
        public DelegateCommand ChangeAllFramingSystemCommand => _changeAllFramingSystemCommand ?? (_changeAllFramingSystemCommand = new DelegateCommand(() =>
        {
            if (Job != null)
            {
                // Applies to every elevation item in the tree. Distinct drops any repeated
                // reference before the models are collected.
                ChangeSelectedItemsFramingSystems(Job.Elevations.OfType<ExplorerElevationListItem>().Distinct().Select(e => e.Model).ToList());
            }
        }, () => Job != null).ObservesProperty(() => Job));

        private DelegateCommand _changeSelectedItemsFramingSystemCommand;
        /// <summary>
        /// Same flow as the all-elevations command but limited to the selection. It has no
        /// CanExecute, so it stays enabled with no job, and ChangeSelectedItemsFramingSystems then
        /// does nothing.
        /// </summary>
        public DelegateCommand ChangeSelectedItemsFramingSystemCommand => _changeSelectedItemsFramingSystemCommand ?? (_changeSelectedItemsFramingSystemCommand = new DelegateCommand(() =>
            ChangeSelectedItemsFramingSystems(SelectedItems.OfType<ExplorerElevationListItem>().Distinct().Select(e => e.Model).ToList())));

        private DelegateCommand _openJobCommand; public DelegateCommand OpenJobCommand => _openJobCommand ?? (_openJobCommand = new DelegateCommand(this.OpenJob));

        private DelegateCommand _openFramingSystemDetailViewCommand;
        public DelegateCommand OpenFramingSystemDetailViewCommand => _openFramingSystemDetailViewCommand ?? (_openFramingSystemDetailViewCommand = new DelegateCommand(this.OpenFramingSystemDetailView));

        private DelegateCommand _addGlassProductCommand;
        public DelegateCommand AddGlassProductCommand => _addGlassProductCommand ?? (_addGlassProductCommand = new DelegateCommand(this.OpenAddGlassProduct));

        private DelegateCommand<ExplorerGlassProductListItem> _editGlassProductCommand;
        public DelegateCommand<ExplorerGlassProductListItem> EditGlassProductCommand => _editGlassProductCommand ?? (_editGlassProductCommand = new DelegateCommand<ExplorerGlassProductListItem>(this.OpenEditGlassProduct));

        private DelegateCommand _deleteGlassProductsCommand;
        public DelegateCommand DeleteGlassProductsCommand => _deleteGlassProductsCommand ?? (_deleteGlassProductsCommand = new DelegateCommand(this.DeleteSelectedGlassProducts));

        private DelegateCommand _selectElevationsUsingFramingSystemCommand;
        public DelegateCommand SelectElevationsUsingFramingSystemCommand => _selectElevationsUsingFramingSystemCommand ?? (_selectElevationsUsingFramingSystemCommand = new DelegateCommand(this.SelectElevationsUsingFramingSystem));

        private DelegateCommand _openLaborConfigurationEditViewCommand;
        public DelegateCommand OpenLaborConfigurationEditViewCommand => _openLaborConfigurationEditViewCommand ?? (_openLaborConfigurationEditViewCommand = new DelegateCommand(this.OpenLaborConfigurationEditView));

        private DelegateCommand _selectElevationsUsingLaborConfigurationCommand;
        public DelegateCommand SelectElevationsUsingLaborConfigurationCommand => _selectElevationsUsingLaborConfigurationCommand ?? (_selectElevationsUsingLaborConfigurationCommand = new DelegateCommand(this.SelectElevationsUsingLaborConfiguration));

        private void OpenJob()
        {
            try
            {
                // Publishes an "OpenJob" request with no job ID; whatever subscribes to
                // RequestOpenJobEvent acts on it.
                var ec = new RequestOpenJobEventArgs("OpenJob", null);

                _eventAggregator.GetEvent<RequestOpenJobEvent>().Publish(ec);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _NewJobCommand;
        public DelegateCommand NewJobCommand => _NewJobCommand ?? (_NewJobCommand = new DelegateCommand(this.NewJob));

        private void NewJob()
        {
            try
            {
                // Same request shape as OpenJob, with the action string "NewJob".
                var ec = new RequestOpenJobEventArgs("NewJob", null);

                _eventAggregator.GetEvent<RequestOpenJobEvent>().Publish(ec);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// A missing job, a selection of another type or a missing WindowManager each throw
        /// NullReferenceException, which is passed to the logger. The request edits the selected
        /// frame in job scope, using the user catalog as copy source, and hands over Toaster for
        /// the editor's messages.
        /// </summary>
        private void OpenFramingSystemDetailView()
        {
            try
            {
                Job j = _appService.Job;
                if (j == null) throw new NullReferenceException("job is null. Cannot complete OpenFramingSystemDetailView()");
                if (!(SelectedItem is ExplorerFramingSystemListItem selectedItem)) throw new NullReferenceException("selectedItem is null. Cannot complete OpenFramingSystemDetailView()");
                if (WindowManager == null) throw new NullReferenceException("WindowManager is null. Cannot complete OpenFramingSystemDetailView()");

                var request = new EditFramingSystemNavigationRequest(
                    j.VendorId,
                    ModificationMode.Edit,
                    targetScope: ObjectScope.Job,
                    frameId: selectedItem.FrameId,
                    copySource: VendorObjectCopySource.UserCatalog,
                    editorToaster: Toaster);
                var parameters = new NavigationParameters { { "request", request } };
                WindowManager.ShowDialog("EditFramingSystemView", parameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private void SelectElevationsUsingFramingSystem()
        {
            try
            {
                if (Job == null) return;
                // The framing-system entry has to be the single selected item; anything else
                // throws into the logger.
                if (!(SelectedItem is ExplorerFramingSystemListItem selectedItem)) throw new NullReferenceException("selectedItem is null. Cannot complete SelectElevationsUsingFramingSystem()");

                var elevationsToSelect = Job.Elevations.OfType<ExplorerElevationListItem>()
                                             .Where(e => e.Model.FrameId == selectedItem.FrameId)
                                             .ToList();

                if (elevationsToSelect.Any())
                {
                    // The multi-selection is replaced only when at least one elevation matches.
                    // Clearing and adding go through the collection's change notifications, which
                    // republish the elevation selection. With no match the selection is kept.
                    SelectedItems.Clear();
                    SelectedItems.AddRange(elevationsToSelect);
                    Toaster.ShowSuccess($"Selected {elevationsToSelect.Count} elevation(s) using the '{selectedItem.Description}' framing system.");
                }
                else
                {
                    Toaster.ShowInformation($"No elevations are currently using the '{selectedItem.Description}' framing system.");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private void OpenLaborConfigurationEditView()
        {
            try
            {
                if (RegionManager == null)
                    throw new InvalidOperationException($"Property '{nameof(RegionManager)}' must be set before opening labor ruleset edit view.");

                // Only a ruleset item opens the hub; other selections return silently. The hub
                // opens on the job-rulesets tab with that ruleset's ID.
                if (!(SelectedItem is ExplorerLaborConfigurationListItem laborConfiguration)) return;

                RegionManager.RequestNavigate("DocumentsRegion", "LaborHubView",
                    LaborHubNavigation.Create(LaborHubTab.JobRulesets, laborConfiguration.ConfigId));
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private void SelectElevationsUsingLaborConfiguration()
        {
            try
            {
                if (Job == null) return;
                if (!(SelectedItem is ExplorerLaborConfigurationListItem selectedItem)) throw new NullReferenceException("selectedItem is null. Cannot complete SelectElevationsUsingLaborConfiguration()");

                // Ruleset IDs are compared ordinally, so case differences do not match. Elevations
                // without labor compare null and never match.
                var elevationsToSelect = Job.Elevations.OfType<ExplorerElevationListItem>()
                                             .Where(e => string.Equals(e.Model.Labor?.RulesetId, selectedItem.ConfigId, StringComparison.Ordinal))
                                             .ToList();

                if (elevationsToSelect.Any())
                {
                    SelectedItems.Clear();
                    SelectedItems.AddRange(elevationsToSelect);
                    Toaster.ShowSuccess($"Selected {elevationsToSelect.Count} elevation(s) using the '{selectedItem.Name}' labor ruleset.");
                }
                else
                {
                    Toaster.ShowInformation($"No elevations are currently using the '{selectedItem.Name}' labor rulset.");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private void OpenAddGlassProduct()
        {
            try
            {
                if (_appService.Job == null) throw new InvalidOperationException("Job must be set to add a glass product.");
                if (WindowManager == null) throw new InvalidOperationException("WindowManager must be set to add a glass product.");

                // Opens the glass builder in create mode, with an empty dropdown list and job
                // scope.
                var request = new AddGlassNavigationRequest(
                    ModificationMode.Create,
                    new List<DropdownItem>(),
                    false,
                    ObjectScope.Job);

                var parameters = new NavigationParameters { { "request", request } };
                WindowManager.ShowDialog("GlassProductBuilderView", parameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private void OpenEditGlassProduct(ExplorerGlassProductListItem glassProductItem)
        {
            try
            {
                if (_appService.Job == null) throw new InvalidOperationException("Job must be set to edit a glass product.");
                if (WindowManager == null) throw new InvalidOperationException("WindowManager must be set to edit a glass product.");
                // The command parameter is not used. The product comes from SelectedItem: null
                // throws ArgumentNullException into the logger, and another item type returns
                // silently.
                if (SelectedItem == null) throw new ArgumentNullException(nameof(SelectedItem));
                if (!(SelectedItem is ExplorerGlassProductListItem selectedItem)) return;

                var request = new AddGlassNavigationRequest(
                    ModificationMode.Edit,
                    new List<DropdownItem>(),
                    false,
                    ObjectScope.Job,
                    glassProductId: selectedItem.Id);

                var parameters = new NavigationParameters { { "request", request } };
                WindowManager.ShowDialog("GlassProductBuilderView", parameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private async void DeleteSelectedGlassProducts()
        {
            try
            {
                if (_appService.Job == null) throw new InvalidOperationException("Job must be set to delete glass products.");
                if (SelectedItems == null || !SelectedItems.Any()) return;

                var selectedGlassProducts = SelectedItems.OfType<ExplorerGlassProductListItem>().ToList();
                if (!selectedGlassProducts.Any()) return;

                // Builds one line per product as "(description) thickness", using 0 when the job
                // no longer holds the product. Example: "(Clear) 0.25".
                string glassProductName = string.Join("\r\n", selectedGlassProducts.Select(gp =>
                {
                    var actualGlassProduct = _appService.Job.GlassProducts.FirstOrDefault(p => p.Id == gp.Id);
                    double thickness = actualGlassProduct?.Thickness ?? 0;
                    return $"({gp.Description}) {thickness}";
                }));

                // Only Cancel stops the delete; any other dialog result continues.
                if (_messageDialog.PromptModal(new PromptModalRequest(
                    "Confirm Delete",
                    $"Delete {selectedGlassProducts.Count} Glass Product(s)?",
                    "Yes",
                    "Glass Product(s):",
                       glassProductName,
                    Width: 500,
                    MinWidth: 340,
                    AllowScrolling: true,
                    MinScrollHeight: 300,
                    MinScrollWidth: 200,
                    HeaderIconKind: PathIconKind.AlertTriangle)) == ModalReturn.Cancel) return;

                var productIdsToRemove = selectedGlassProducts.Select(gp => gp.Id).ToList();
                // A false result means nothing is saved or reprocessed and the in-use warning is
                // shown instead.
                if (_jobOperationsService.RemoveGlassProducts(_appService.Job, productIdsToRemove))
                {
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    await _appService.ProcessElevations();

                    QuickToaster?.ShowSuccess($"Successfully deleted {selectedGlassProducts.Count} glass product(s).");
                }
                else
                {
                    QuickToaster?.ShowWarning("Cannot delete one or more glass products as they are currently in use by elevations or glass list modifications.");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }


        #region Toaster feature

        public ToastNotifications.Notifier Toaster { get; set; }
        public ToastNotifications.Notifier QuickToaster { get; set; }
        public ToastNotifications.Notifier ToasterQuickTip { get; set; }

        #endregion Toaster feature

        /// <summary>
        /// Picks a framing system from the vendor catalog, confirms with up to five elevations
        /// listed, then applies it to each non-null elevation that is not a punched opening. The
        /// active elevation's framing system is resynced if needed, the job is saved and the
        /// affected elevations are reprocessed. The selection is cleared whether or not the user
        /// confirmed, but not when the picker is cancelled.
        /// </summary>
        public async void ChangeSelectedItemsFramingSystems(List<Elevation> elevationsToApplyFramingSystemTo)
        {
            if (Job != null && _appService.JobDataCache != null)
            {
                FramingSystemsPickerRequest request = new FramingSystemsPickerRequest(Job.Model.VendorId);

                if (WindowManager.ShowDialog("FramingSystemsPickerView", new NavigationParameters { { "request", request } }) is not FramingSystem selectedFrame) { return; }

                var changeList = elevationsToApplyFramingSystemTo.Where(e => e != null).ToList();

                // Example: with 8 elevations the first 5 are listed and cappedAt is 3. With 4, all
                // are listed and cappedAt is 0, because Math.Max stops it going negative.
                int cappedAt = Math.Max(0, changeList.Count - 5);
                string elevations = SharedSystemChangeImpact.JoinElevationIdentities(
                    changeList.Take(5).Select(e => (e.Code, e.Name)), cappedAt);

                if (_messageDialog.PromptModal(SharedSystemChangeImpact.ForApplyFramingSystem(selectedFrame.Description, elevations)) == ModalReturn.OK)
                {
                    // The picked system keeps its catalog ID as OriginalId and gets a new
                    // ObjectId, so the copy applied to the job is a separate entry from the
                    // catalog one.
                    selectedFrame.OriginalId = selectedFrame.Id;
                    selectedFrame.Id = ObjectId.GenerateNewId().ToString();

                    foreach (Elevation el in elevationsToApplyFramingSystemTo)
                    {
                        if (el != null)
                        {
                            if (!el.IsPunchOpening)
                            {
                                await this._jobOperationsService.ApplyFramingSystemToElevation(this._appService.JobDataCache, el, selectedFrame);
                            }
                            else
                            {
                                Toaster.ShowInformation($"Punched Opening Does Not Require A Framing System:\r\n" + Elevation.GetMarkAndDescription(el));
                            }
                        }
                    }

                    Toaster.ShowSuccess($"Changed frame for {elevationsToApplyFramingSystemTo.Count()} elevations.");
                    var jobCache = _appService.JobDataCache;

                    if (_appService.ActiveElevation != null && _appService.Job != null)
                    {
                        // Resyncs the active editor's framing system when its ID no longer equals
                        // the model's FrameId, taking the job's system with that ID, or null when
                        // none matches.
                        if (_appService.ActiveElevation.FramingSystem?.Id != _appService.ActiveElevation.Model.FrameId)
                        {
                            _appService.ActiveElevation.FramingSystem = _appService.Job.FramingSystems.FirstOrDefault(fs => fs.Id == _appService.ActiveElevation.Model.FrameId);
                        }
                    }

                    await _apiClient.JobPatchClient.UpdateJob(jobCache.Model);
                    // Filters by the newly generated ID, so only elevations now on this system are
                    // reprocessed.
                    await _appService.ProcessElevations(jobCache.Model.Elevations.Where(e => e.FrameId == selectedFrame.Id).ToList());
                }

                SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Copies the flag to the job item and to each elevation item. With no job open nothing
        /// changes.
        /// </summary>
        private void UpdateElevationIdDisplay()
        {
            if (Job == null) return;

            Job.ShowIdPrefix = ShowElevationIds;
            foreach (ExplorerElevationListItem elevation in Job.Elevations.OfType<ExplorerElevationListItem>())
            {
                elevation.ShowIdPrefix = ShowElevationIds;
            }
        }

        /// <summary>
        /// Handles job opened and job synced. It replaces the wrapper, makes it the only root item,
        /// runs the pending purges after a copy to a new job, then rebuilds the framing, glass and
        /// ruleset tables and reloads the labor options. The framing purge is async void and is not
        /// awaited; the window-template purge is awaited.
        /// </summary>
        private async void CompileExplorerListItems(Job job)
        {
            Job = new ExplorerJobListItem(job);

            JobExplorerItems.Clear();
            JobExplorerItems.Add(Job);

            // After elevations were copied to a new job, purge what the copy carried over unused.
            if (_copyElevationsToNewJobInProgress)
            {
                // These purges act on the app service's current job, not on the job argument. The
                // flag is cleared only after the awaited template purge returns.
                PurgeUnusedEntrances();
                PurgeUnusedJobFramingSystems();
                await PurgeUnusedOperableWindowTemplates(_appService, _apiClient, _eventAggregator, QuickToaster);

                _copyElevationsToNewJobInProgress = false;
            }

            RefreshFramingSystemsTableItems(job);
            RefreshGlassProductsTableItems(job);
            RefreshLaborConfigurationsTableItems(job);
            LoadLaborConfigurations();
        }

        /// <summary>
        /// Reads the table item from the wrapper but the rulesets from the given job, sorted by
        /// name. It returns quietly when there is no wrapper or table item.
        /// </summary>
        private void RefreshLaborConfigurationsTableItems(Job job)
        {
            if (Job == null) return;

            var laborConfigTable = Job.Elevations.OfType<ExplorerTablesListItem>().FirstOrDefault();
            if (laborConfigTable == null) return;

            laborConfigTable.LaborConfigurations.Configurations.Clear();
            foreach (var item in job.LaborRulesets.OrderBy(c => c.Name))
            {
                laborConfigTable.LaborConfigurations.Configurations.Add(new ExplorerLaborConfigurationListItem(item.Name, item.Id));
            }
        }

        /// <summary>
        /// Unlike the ruleset refresh, this casts the item at index 0 directly, so it needs Job set
        /// and the tables item first; otherwise it throws. Products are sorted by thickness, then
        /// description. Example: a formatter result F and description "Clear\r\nTempered" give "(F
        /// OA) Clear Tempered".
        /// </summary>
        private void RefreshGlassProductsTableItems(Job job)
        {
            bool isMetric = job.Vendor.IsMetric;

            var laborConfigTable = (ExplorerTablesListItem)Job.Elevations[0];
            laborConfigTable.GlassProducts.Products.Clear();
            foreach (GlassProduct p in job.GlassProducts.OrderBy(gp => gp.Thickness).ThenBy(p => p.Description))
            {
                laborConfigTable.GlassProducts.Products.Add(
                    new ExplorerGlassProductListItem("(" + $"{MeasurementUtils.FormatMeasurement(p.Thickness, isMetric, "Fractional")} OA) " + p.Description.Replace("\r\n", " "), p.Id));
            }
        }

        private void RefreshFramingSystemsTableItems(Job job)
        {
            // Same index-0 requirement as the glass refresh. Entries are sorted by description,
            // which is also their label.
            var laborConfigTable = (ExplorerTablesListItem)Job.Elevations[0];
            laborConfigTable.FramingSystems.Systems.Clear();
            foreach (FramingSystem fs in job.FramingSystems.OrderBy(fs => fs.Description))
            {
                laborConfigTable.FramingSystems.Systems.Add(new ExplorerFramingSystemListItem(fs.Description, fs.Id));
            }
        }

        private void OnJobUpdated(Job job)
        {
            if (Job == null)
                return;

            // Only the name is copied into the wrapper; other job changes are not reflected here.
            Job.Name = job.Name;
        }

        private void OnElevationAdded(string elevationId)
        {
            if (Job == null)
                return;

            // The wrapper is asked to update from its model. SelectedItem is then set to a new
            // list item for the added elevation, and First() throws if the model has no elevation
            // with that ID.
            Job.UpdateWrapperFromModel();
            var obj = new ExplorerElevationListItem(Job.Model.Elevations.First(e => e.Id == elevationId));
            SelectedItem = obj;
        }

        private void OnElevationsImported(List<Elevation> elevationObjects)
        {
            try
            {
                // A null or empty list is treated as a failed import, and an error toast is shown.
                if (elevationObjects == null || elevationObjects.Count == 0)
                {
                    Toaster.ShowError("Error with importing elevation data.");
                    return;
                }

                // Example: one elevation with code "E1" gives "Elevation "E1" imported
                // successfully!"; three elevations give "3 Elevations imported successfully!".
                if (elevationObjects.Count == 1)
                {
                    Toaster.ShowSuccess("Elevation \"" + elevationObjects.First().Code + "\" imported successfully!");
                }
                else
                {
                    Toaster.ShowSuccess($"{elevationObjects.Count} Elevations imported successfully!");
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private void CloseJobHandler()
        {
            // Empties the tree and drops the wrapper. The command CanExecute checks that observe
            // Job re-evaluate as a result.
            JobExplorerItems.Clear();
            Job = null;
        }

        private void OnElevationNameAndCodeChanged(Elevation elevation)
        {
            if (Job == null)
                return;

            // Every item with a matching ID gets the new model assigned; the loop does not stop at
            // the first match.
            foreach (ExplorerElevationListItem obj in Job.Elevations.OfType<ExplorerElevationListItem>())
            {
                if (elevation.Id == obj.Model.Id)
                {
                    obj.Model = elevation;
                }
            }
        }

        private void OnElevationProcessingStateChanged(ElevationProcessingStateChangedEventArgs args)
        {
            // Forwards the processing state to the matching elevation item. With no job or no
            // match nothing happens.
            Job?.Elevations.OfType<ExplorerElevationListItem>().FirstOrDefault(e => e.Model.Id == args.ElevationId)?.ApplyProcessingState(args);
        }

        /// <summary>
        /// Added or updated products rebuild the glass table from the app service's job; removed
        /// ones are deleted by ID without a rebuild. The list is then re-sorted by the thickness
        /// found in the job, with 0 for products that are gone. It needs the wrapper, the job and a
        /// tables item.
        /// </summary>
        private void OnGlassProductsChanged(JobGlassProductsChangedEventArgs args)
        {
            if (Job == null || _appService.Job == null) return;

            var laborConfigTable = Job.Elevations.OfType<ExplorerTablesListItem>().FirstOrDefault();
            if (laborConfigTable == null) return;

            // Added: rebuild the explorer items
            if (args.HasAddedItems)
            {
                RefreshGlassProductsTableItems(_appService.Job);
            }

            // Removed: simple remove
            if (args.HasRemovedItems)
            {
                var removedIds = args.RemovedItems.Select(gp => gp.Id).ToHashSet();
                foreach (var item in laborConfigTable.GlassProducts.Products.Where(i => removedIds.Contains(i.Id)).ToList())
                {
                    laborConfigTable.GlassProducts.Products.Remove(item);
                }
            }

            // Updated: rebuild the explorer items
            if (args.HasUpdatedItems)
            {
                foreach (var product in args.UpdatedItems)
                {
                    // Each updated product triggers the same full rebuild, so any number of
                    // updates gives the same final list as one.
                    RefreshGlassProductsTableItems(_appService.Job);
                }
            }

            // Re-sort explorer items by thickness; materialize before Clear()+AddRange().
            var sortedItems = laborConfigTable.GlassProducts.Products
                .OrderBy(item => GetGlassProductThickness(item))
                .ToList();
            // OrderBy is a stable sort, so products of equal thickness keep their current relative
            // order, which after a rebuild is description order.
            laborConfigTable.GlassProducts.Products.Clear();
            laborConfigTable.GlassProducts.Products.AddRange(sortedItems);
        }


        /// <summary>
        /// Added systems trigger a rebuild and removed ones are dropped by FrameId. Updated systems
        /// trigger a rebuild only when a table entry exists with a different description, since
        /// entries are labelled and sorted by description. An updated system not yet in the table
        /// changes nothing.
        /// </summary>
        private void OnFramingSystemsChanged(JobFramingSystemsChangedEventArgs args)
        {
            if (Job == null || _appService.Job == null) return;

            var laborConfigTable = Job.Elevations.OfType<ExplorerTablesListItem>().FirstOrDefault();
            if (laborConfigTable == null) return;

            // Added: rebuild the explorer items
            if (args.HasAddedItems)
            {
                RefreshFramingSystemsTableItems(_appService.Job);
            }

            // Removed: simple remove
            if (args.HasRemovedItems)
            {
                var removedIds = args.RemovedItems.Select(fs => fs.Id).ToHashSet();
                foreach (var item in laborConfigTable.FramingSystems.Systems.Where(i => removedIds.Contains(i.FrameId)).ToList())
                {
                    laborConfigTable.FramingSystems.Systems.Remove(item);
                }
            }

            // Updated: rebuild when a description changed
            if (args.HasUpdatedItems)
            {
                foreach (var framingSystem in args.UpdatedItems)
                {
                    var existing = laborConfigTable.FramingSystems.Systems.FirstOrDefault(item => item.FrameId == framingSystem.Id);
                    if (existing != null && existing.Description != framingSystem.Description)
                    {
                        RefreshFramingSystemsTableItems(_appService.Job);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the menu for one target, either a single item or a selection collection. With no
        /// job it offers only open and new job. Otherwise the branch is picked by type, in this
        /// order: one elevation, two or more elevations, a non-empty all-glass collection, the job,
        /// a framing system, a ruleset, one glass product, and the three table headers. A
        /// collection holding a single elevation matches none of these and gets an empty menu.
        /// </summary>
        internal void LoadContextMenuForItem(object selectedItems)
        {
            try
            {
                // Permissions are read once per build. When they change later,
                // OnActiveJobPermissionChanged rebuilds the menu.
                bool canEditJob = _editorPermissionContext.CanEditActiveJob;
                bool canEditCatalog = _editorPermissionContext.CanEditCatalog;

                var items = new List<MenuItem>();

                if (Job == null || _appService.Job == null)
                {
                    items.Add(new MenuItem { Header = "Open Job...", Command = OpenJobCommand });
                    items.Add(new MenuItem { Header = "New Job...", Command = NewJobCommand });
                }
                else
                {
                    if (selectedItems is ExplorerElevationListItem elevationItem)
                    {
                        // Single-elevation menu: open, add, copy, mirror, delete, and change framing system or labor.
                        items.Add(new MenuItem { Header = "Open in New Tab", Command = OpenElevationInNewTabCommand });

                        // The reference entry appears only when the elevation has a non-empty
                        // ReferenceUri. The URI is copied into a local variable, which the
                        // command's lambda captures.
                        if (!string.IsNullOrEmpty(elevationItem.Model.ReferenceUri))
                        {
                            string referenceUri = elevationItem.Model.ReferenceUri;
                            items.Add(new MenuItem
                            {
                                Header = GetOpenReferenceMenuHeader(referenceUri),
                                Command = new DelegateCommand(() => OpenReferenceUri(referenceUri))
                            });
                        }

                        items.Add(GatedItem("Add New Elevation...", NewElevationCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Copy Elevation...", CopyElevationCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Mirror Elevation...", MirrorElevationCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Copy to New Job...", CopyElevationsToNewJobCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Delete Elevation", DeleteElevationCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(ContextMenuSeparator());
                        items.Add(GatedItem("Edit Elevation Details...", EditElevationDetailsCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(BuildChangeFramingSystemMenuItem(canEditJob));
                        items.Add(BuildChangeLaborMenuItem(canEditJob));
                        // A new command is made on each build. RemoveLabor reads SelectedItems
                        // when the entry is clicked, not when the menu was built.
                        items.Add(GatedItem("Delete Labor...", new DelegateCommand(() => RemoveLabor()), canEditJob, NoJobEditPermissionTooltip));

                        // The ID entries are shown only to users whose email domain set
                        // IsValvoTecUser in the User setter.
                        if (IsValvoTecUser)
                        {
                            items.Add(ContextMenuSeparator());
                            items.Add(new MenuItem { Header = "Copy Elevation ID", Command = CopyElevationIdCommand });

                            var toggleText = ShowElevationIds ? "Hide IDs" : "Show IDs";
                            items.Add(new MenuItem { Header = toggleText, Command = ToggleShowElevationIdsCommand });
                        }
                    }
                    else if (selectedItems is IEnumerable<object> collection && collection.Count() > 1
                             && collection.All(i => i is ExplorerElevationListItem))
                    {
                        // Multi-elevation menu is limited to bulk actions
                        // (copy to new job, delete, change framing/labor).
                        items.Add(GatedItem("Copy to New Job...", CopyElevationsToNewJobCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Delete Elevations", DeleteElevationCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(ContextMenuSeparator());
                        items.Add(BuildChangeFramingSystemMenuItem(canEditJob));
                        items.Add(BuildChangeLaborMenuItem(canEditJob));
                        items.Add(GatedItem("Delete Labor...", new DelegateCommand(() => RemoveLabor()), canEditJob, NoJobEditPermissionTooltip));

                        if (IsValvoTecUser)
                        {
                            items.Add(ContextMenuSeparator());
                            var toggleText = ShowElevationIds ? "Hide IDs" : "Show IDs";
                            items.Add(new MenuItem { Header = toggleText, Command = ToggleShowElevationIdsCommand });
                        }
                    }
                    else if (selectedItems is IEnumerable<object> glassSelection && glassSelection.Any()
                             && glassSelection.All(i => i is ExplorerGlassProductListItem))
                    {
                        items.Add(GatedItem("Add Glass Product...", AddGlassProductCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Delete Glass Products...", DeleteGlassProductsCommand, canEditJob, NoJobEditPermissionTooltip));
                    }
                    else if (selectedItems is ExplorerJobListItem)
                    {
                        // Job-level menu: job details, elevations, copies and purges.
                        items.Add(GatedItem("Edit Job Details...", EditJobNameCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Edit Job Glass...", EditJobGlassCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Edit Parts...", OpenJobPartsListCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Edit Labor...", OpenJobLaborViewCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Add Glass Product...", AddGlassProductCommand, canEditJob, NoJobEditPermissionTooltip));

                        // ADD ELEVATION(S)
                        items.Add(ContextMenuSeparator());
                        items.Add(GatedItem("Add New Elevation...", NewElevationCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(BuildImportElevationMenuItem(canEditJob));

                        // COPY
                        items.Add(ContextMenuSeparator());
                        // Copy Job is left enabled even without job edit permission, unlike the
                        // other job-level edit entries.
                        items.Add(new MenuItem { Header = "Copy Job...", Command = CopyJobCommand });
                        items.Add(GatedItem("Copy to Vendor...", OpenCopyToVendorViewCommand, canEditJob, NoJobEditPermissionTooltip));

                        items.Add(GatedItem("Change Framing System For All Elevations...", ChangeAllFramingSystemCommand, canEditJob, NoJobEditPermissionTooltip));

                        // PURGES
                        items.Add(ContextMenuSeparator());
                        items.Add(GatedItem("Purge Unused Framing Systems", PurgeUnusedJobFramingSystemsCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Purge Unused Operable Window Templates", PurgeUnusedOperableWindowTemplatesCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Purge Unused Entrance Configurations", PurgeUnusedEntrancesCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Purge Unused Job Parts", PurgeUnusedJobPartsCommand, canEditJob, NoJobEditPermissionTooltip));

                        // ID COPY
                        if (IsValvoTecUser)
                        {
                            items.Add(ContextMenuSeparator());
                            items.Add(new MenuItem { Header = "Copy Job ID", Command = CopyJobIdCommand });

                            var toggleText = ShowElevationIds ? "Hide IDs" : "Show IDs";
                            items.Add(new MenuItem { Header = toggleText, Command = ToggleShowElevationIdsCommand });
                        }
                    }
                    else if (selectedItems is ExplorerFramingSystemListItem)
                    {
                        // Framing-system edits are gated by catalog permission rather than job
                        // permission.
                        items.Add(GatedItem("Edit Framing System...", OpenFramingSystemDetailViewCommand, canEditCatalog, NoCatalogEditPermissionTooltip));
                        items.Add(new MenuItem { Header = "Select Elevations Using this System", Command = SelectElevationsUsingFramingSystemCommand });
                    }
                    else if (selectedItems is ExplorerLaborConfigurationListItem)
                    {
                        items.Add(GatedItem("Edit Labor Ruleset...", OpenLaborConfigurationEditViewCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(new MenuItem { Header = "Select Elevations Using this Configuration", Command = SelectElevationsUsingLaborConfigurationCommand });
                    }
                    else if (selectedItems is ExplorerGlassProductListItem)
                    {
                        items.Add(GatedItem("Edit Glass Product...", EditGlassProductCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Add Glass Product...", AddGlassProductCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Delete Glass Product", DeleteGlassProductsCommand, canEditJob, NoJobEditPermissionTooltip));
                    }
                    else if (selectedItems is ExplorerGlassProductsTableListItem)
                    {
                        items.Add(GatedItem("Add Glass Product...", AddGlassProductCommand, canEditJob, NoJobEditPermissionTooltip));
                        items.Add(GatedItem("Purge Unused", PurgeUnusedGlassProductsCommand, canEditJob, NoJobEditPermissionTooltip));
                    }
                    else if (selectedItems is ExplorerFramingSystemsTableListItem)
                    {
                        items.Add(GatedItem("Purge Unused", PurgeUnusedJobFramingSystemsCommand, canEditJob, NoJobEditPermissionTooltip));
                    }
                    else if (selectedItems is ExplorerLaborConfigurationsTableListItem)
                    {
                        // Enabled only while a job and its data cache exist, per that command's
                        // CanExecute.
                        items.Add(new MenuItem { Header = "Open Labor Rules...", Command = OpenJobLaborRulesOverviewCommand });
                    }
                }

                // An unmatched selection type still replaces the menu, with an empty list.
                ContextMenuItems = items;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private static MenuItem ContextMenuSeparator()
        {
            // A plain MenuItem flagged through MenuItemAssist as a separator, so it fits in the
            // same List of MenuItem as the real entries.
            var separator = new MenuItem();
            MenuItemAssist.SetIsSeparator(separator, true);
            return separator;
        }

        /// <summary>
        /// Builds a context-menu item that is disabled, with a tooltip giving the reason,
        /// when the user may not edit.
        /// </summary>
        private static MenuItem GatedItem(string header, ICommand command, bool canEdit, string reasonIfDisabled = null)
        {
            var item = new MenuItem
            {
                Header = header,
                Command = command,
                IsEnabled = canEdit,
            };
            // With canEdit true the item is enabled and has no tooltip. When reasonIfDisabled is
            // null, a disabled item gets no tooltip.
            if (!canEdit && reasonIfDisabled != null)
            {
                item.ToolTip = reasonIfDisabled;
            }
            return item;
        }

        private static string GetOpenReferenceMenuHeader(string referenceUri)
        {
            // A case-insensitive prefix match against one fixed site gives that site's label;
            // every other URI gets the generic label.
            if (referenceUri.StartsWith("https://app.shape.exchange/", StringComparison.OrdinalIgnoreCase))
            {
                return "Open reference in Shape Exchange";
            }

            return "Open Reference URI";
        }

        private void OpenReferenceUri(string uri)
        {
            try
            {
                // Only absolute http or https URIs go to the shell. Relative paths, file URIs and
                // other schemes get a warning instead.
                if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri parsedUri)
                    || (parsedUri.Scheme != Uri.UriSchemeHttp && parsedUri.Scheme != Uri.UriSchemeHttps))
                {
                    QuickToaster?.ShowWarning("The reference is not a web address and cannot be opened.");
                    return;
                }

                // UseShellExecute hands the address to the system's default handler for web links.
                // Failures to start it are logged.
                Process.Start(new ProcessStartInfo
                {
                    FileName = parsedUri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private MenuItem BuildImportElevationMenuItem(bool canEditJob)
        {
            // Disabling the parent also blocks its submenu, so the two child entries need no
            // gating of their own.
            var mainItem = new MenuItem
            {
                Header = "Import Elevation(s)...",
                IsEnabled = canEditJob,
            };
            if (!canEditJob)
            {
                mainItem.ToolTip = NoJobEditPermissionTooltip;
            }

            // Import from another job first, then from Shape Exchange.
            mainItem.Items.Add(new MenuItem
            {
                Header = "from another Job",
                Command = ImportElevationCommand,
                Icon = new PathIcon
                {
                    Width = 15,
                    Height = 15,
                    Kind = PathIconKind.ArrowDownCircle
                }
            });

            mainItem.Items.Add(new MenuItem
            {
                Header = BuildShapeExchangeMenuHeader(),
                Command = ImportElevationFromShapeExchangeCommand
            });

            return mainItem;
        }

        /// <summary>
        /// Builds an inline header composed of "from " text followed by the Shape Exchange logo
        /// taken from Resources/ShapeExchangeLogoIcon.xaml.
        /// </summary>
        private static object BuildShapeExchangeMenuHeader()
        {
            var header = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            header.Children.Add(new TextBlock
            {
                Text = "from ",
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            });

            // The dictionary is loaded from the pack URI on every call. When its
            // "ShapeExchangeLogoCanvas" entry is not a Canvas, the header is just the text.
            var dictionary = new ResourceDictionary
            {
                Source = new Uri("/FendeVio.UI.Main;component/Resources/ShapeExchangeLogoIcon.xaml", UriKind.Relative)
            };

            if (dictionary["ShapeExchangeLogoCanvas"] is System.Windows.Controls.Canvas logoCanvas)
            {
                header.Children.Add(new System.Windows.Controls.Viewbox
                {
                    Height = 12,
                    Width = 80,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Child = logoCanvas
                });
            }

            return header;
        }

        /// <summary>
        /// The job-systems submenu appears only when the job has framing systems, sorted by
        /// description; the catalog picker entry is always added. Each job entry's command captures
        /// its own system.
        /// </summary>
        private MenuItem BuildChangeFramingSystemMenuItem(bool canEditJob)
        {
            var mainItem = new MenuItem
            {
                Header = "Change Framing System...",
                IsEnabled = canEditJob,
            };
            if (!canEditJob)
            {
                mainItem.ToolTip = NoJobEditPermissionTooltip;
            }

            var framingSystems = _appService.Job?.FramingSystems
                .OrderBy(fs => fs.Description)
                .ToList() ?? new List<FramingSystem>();

            if (framingSystems.Count > 0)
            {
                var fromJobMenu = new MenuItem
                {
                    Header = "From the Job"
                };

                foreach (FramingSystem framingSystem in framingSystems)
                {
                    FramingSystem captured = framingSystem;
                    fromJobMenu.Items.Add(new MenuItem
                    {
                        Header = captured.Description,
                        Command = new DelegateCommand(() => ApplyJobFramingSystemToSelected(captured))
                    });
                }

                mainItem.Items.Add(fromJobMenu);
            }

            mainItem.Items.Add(new MenuItem
            {
                Header = "From Catalog...",
                Command = ChangeSelectedItemsFramingSystemCommand
            });

            return mainItem;
        }

        /// <summary>
        /// Job-level counterpart of the catalog path. It applies the job's system as it is, without
        /// a new ID, after a confirmation listing up to five elevations. Punched openings are
        /// skipped with a notice. It then resyncs the active elevation, saves, reprocesses the
        /// elevations on this system and clears the selection. An empty selection or a cancelled
        /// prompt changes nothing.
        /// </summary>
        private async void ApplyJobFramingSystemToSelected(FramingSystem framingSystem)
        {
            try
            {
                if (Job == null || _appService.JobDataCache == null) return;

                var elevations = SelectedItems.OfType<ExplorerElevationListItem>()
                    .Distinct()
                    .Select(e => e.Model)
                    .ToList();

                if (elevations.Count == 0) return;

                // Same capping as the catalog path: 7 elevations list 5 with cappedAt 2.
                int cappedAt = Math.Max(0, elevations.Count - 5);
                string elevationsText = SharedSystemChangeImpact.JoinElevationIdentities(
                    elevations.Take(5).Select(e => (e.Code, e.Name)), cappedAt);

                if (_messageDialog.PromptModal(SharedSystemChangeImpact.ForApplyFramingSystem(
                        framingSystem.Description, elevationsText)) != ModalReturn.OK)
                {
                    return;
                }

                foreach (Elevation el in elevations)
                {
                    if (!el.IsPunchOpening)
                    {
                        await _jobOperationsService.ApplyFramingSystemToElevation(_appService.JobDataCache, el, framingSystem);
                    }
                    else
                    {
                        Toaster.ShowInformation($"Punched Opening Does Not Require A Framing System:\r\n" + Elevation.GetMarkAndDescription(el));
                    }
                }

                if (_appService.ActiveElevation != null && _appService.Job != null &&
                    _appService.ActiveElevation.FramingSystem?.Id != _appService.ActiveElevation.Model.FrameId)
                {
                    _appService.ActiveElevation.FramingSystem = _appService.Job.FramingSystems
                        .FirstOrDefault(fs => fs.Id == _appService.ActiveElevation.Model.FrameId);
                }

                var jobCache = _appService.JobDataCache;
                await _apiClient.JobPatchClient.UpdateJob(jobCache.Model);
                await _appService.ProcessElevations(jobCache.Model.Elevations.Where(e => e.FrameId == framingSystem.Id).ToList());

                Toaster.ShowSuccess($"Changed frame for {elevations.Count} elevation(s).");
                SelectedItems.Clear();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Options are split by IsCatalogOption into job and global submenus, and empty submenus
        /// are left out; with no options the entry has no children. LaborConfigOptions is filled
        /// asynchronously, so a menu built before loading finishes shows the previous options.
        /// </summary>
        private MenuItem BuildChangeLaborMenuItem(bool canEditJob)
        {
            var mainItem = new MenuItem
            {
                Header = CHANGE_LABOR_CONFIG_CONTEXT_MENU_TEXT,
                IsEnabled = canEditJob,
            };
            if (!canEditJob)
            {
                mainItem.ToolTip = NoJobEditPermissionTooltip;
            }
            var fromJobMenu = new MenuItem
            {
                Header = "From Job Rulesets"
            };

            var fromCatalogMenu = new MenuItem
            {
                Header = "From Global Rulesets"
            };

            foreach (LaborRulesetOption opt in LaborConfigOptions.Where(o => !o.IsDivider))
            {
                var config = opt.Configuration;
                var item = new MenuItem
                {
                    Header = opt.DisplayName,
                    Command = new DelegateCommand(() => ChangeLaborConfigurations(config))
                };

                if (opt.IsCatalogOption)
                {
                    fromCatalogMenu.Items.Add(item);
                }
                else
                {
                    fromJobMenu.Items.Add(item);
                }
            }

            if (fromJobMenu.Items.Count > 0)
            {
                mainItem.Items.Add(fromJobMenu);
            }

            if (fromCatalogMenu.Items.Count > 0)
            {
                mainItem.Items.Add(fromCatalogMenu);
            }

            return mainItem;
        }

        /// <summary>
        /// Rewrites the model's elevation list in the tree's current order from the elevation items
        /// only, then saves the app service's job. This makes the saved order match the tree,
        /// whatever the model order was before.
        /// </summary>
        internal async void OnElevationOrderChanged()
        {
            try
            {
                if (Job == null)
                    return;

                Job.Model.Elevations.Clear();
                foreach (ExplorerElevationListItem eleVm in Job.Elevations.OfType<ExplorerElevationListItem>())
                {
                    Job.Model.Elevations.Add(eleVm.Model);
                }
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private async void OnJobDeleted()
        {
            try
            {
                // The current job is looked for in the dataset's job list; Contains uses the job
                // type's equality, and the tree is cleared only when no entry matches.
                if (!(await _apiClient.Jobs.GetByDatasetIdAsync()).Contains(_appService.Job))
                {
                    JobExplorerItems.Clear();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Places the dragged item just after the target, in both the tree and the model list.
        /// Example: in [A,B,C,D], dragging A (0) after C (2) removes A to get [B,C,D] and, since
        /// oldIndex &lt; newIndex, inserts at 2 to give [B,C,A,D]. Dragging D (3) after A (0)
        /// inserts at 1 to give [A,D,B,C].
        /// </summary>
        public void MoveAfter(ExplorerElevationListItem draggedItem, ExplorerElevationListItem itemDroppedOn)
        {
            if (Job == null)
                return;

            // Move the item in the UI
            ExplorerElevationsCollection items = Job.Elevations;
            int oldIndex = items.IndexOf(draggedItem);
            int newIndex = items.IndexOf(itemDroppedOn);

            if (oldIndex == -1 || newIndex == -1)
            {
                // Item not found in list
                return;
            }

            if (oldIndex == newIndex)
            {
                // Dropped on itself.
                return;
            }

            items.RemoveAt(oldIndex);
            var adjustedNewIndex = newIndex + 1;

            if (oldIndex < newIndex)
            {
                adjustedNewIndex = newIndex;
            }

            items.Insert(adjustedNewIndex, draggedItem);

            // Move the item in the model elevation list
            var jobModelElevations = Job.Model.Elevations;
            // The model list is reordered separately, finding elevations by Code equal to the
            // item's Mark; First() throws when no code matches. OnElevationOrderChanged then
            // rebuilds the model order from the tree anyway.
            oldIndex = jobModelElevations.IndexOf(jobModelElevations.First(e => e.Code == draggedItem.Mark));
            newIndex = jobModelElevations.IndexOf(jobModelElevations.First(e => e.Code == itemDroppedOn.Mark));
            var elevation = jobModelElevations[oldIndex];
            jobModelElevations.RemoveAt(oldIndex);

            adjustedNewIndex = newIndex + 1;
            if (oldIndex < newIndex)
            {
                adjustedNewIndex = newIndex;
            }

            jobModelElevations.Insert(adjustedNewIndex, elevation);

            // Not awaited. The save runs in the background and its errors go to the logger inside
            // OnElevationOrderChanged.
            OnElevationOrderChanged();
        }

        /// <summary>
        /// Places the dragged item just before the target. Example: in [A,B,C,D], dragging D (3)
        /// before B (1) gives [A,D,B,C]. Dragging A (0) before C (2) removes A to get [B,C,D] and
        /// inserts at 1 to give [B,A,C,D].
        /// </summary>
        public void MoveBefore(ExplorerElevationListItem draggedItem, ExplorerElevationListItem itemDroppedOn)
        {
            if (Job == null)
                return;

            // Move the item in the UI
            ExplorerElevationsCollection items = Job.Elevations;
            int oldIndex = items.IndexOf(draggedItem);
            int targetIndex = items.IndexOf(itemDroppedOn);

            if (oldIndex == -1 || targetIndex == -1)
            {
                return;
            }

            if (oldIndex == targetIndex)
            {
                return;
            }

            items.RemoveAt(oldIndex);
            // For insert-before semantics: dropping on the item AT position targetIndex should place
            // the dragged item at targetIndex. When oldIndex < targetIndex the RemoveAt has already
            // shifted the target down by one, so subtract to compensate.
            var adjustedTargetIndex = targetIndex;
            if (oldIndex < targetIndex)
            {
                adjustedTargetIndex = targetIndex - 1;
            }

            items.Insert(adjustedTargetIndex, draggedItem);

            // Move the item in the model elevation list
            var jobModelElevations = Job.Model.Elevations;
            // Same model-list lookup by code as in MoveAfter, with the same First() behaviour when
            // a code is missing.
            oldIndex = jobModelElevations.IndexOf(jobModelElevations.First(e => e.Code == draggedItem.Mark));
            targetIndex = jobModelElevations.IndexOf(jobModelElevations.First(e => e.Code == itemDroppedOn.Mark));
            var elevation = jobModelElevations[oldIndex];
            jobModelElevations.RemoveAt(oldIndex);

            adjustedTargetIndex = targetIndex;
            if (oldIndex < targetIndex)
            {
                adjustedTargetIndex = targetIndex - 1;
            }

            jobModelElevations.Insert(adjustedTargetIndex, elevation);

            OnElevationOrderChanged();
        }

        private void OnNavigationSuppressionChanged(bool suppress)
        {
            // OpenElevation reads this flag, set from the navigation-suppressed event, on its next
            // call.
            _suppressElevationNavigation = suppress;
        }

        /// <summary>
        /// Sort key for the glass list. It reads _appService.Job without a check, relying on
        /// OnGlassProductsChanged having confirmed the job exists. Products missing from the job
        /// get 0 and sort first.
        /// </summary>
        private double GetGlassProductThickness(ExplorerGlassProductListItem item)
        {
            // Find actual glass product and get thickness
            var actualGlassProduct = _appService.Job.GlassProducts.FirstOrDefault(gp => gp.Id == item.Id);
            return actualGlassProduct?.Thickness ?? 0;
        }
    }
}
