/*
 * Code-behind for the editor: it persists and restores the docking layout, shows an empty-state
 * overlay over the document area, runs a search box over the main menu, and enables the tool-tab
 * panes for the active elevation. Layout saves are debounced through `_layoutSaveTimer` and
 * written to the user-settings cache with document and change-log panes removed. Restores clear
 * the stored XML when it fails to parse. The overlay's visibility and margins are recomputed at
 * dispatcher priority whenever panes, theme, size or load state change, with a capped retry loop
 * while the document host is not yet measured. Menu search merges declared menu entries with
 * vendor commands, ranks them per query, and pins the selected result open in the menu. A second
 * Enter, or the end of an 850 ms preview, runs that result's command. Elevation events from the
 * event aggregator decide which bottom-group panes are enabled.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.DocumentsEmptyState;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Modules.Main.UI.Editor.MenuSearch;
using FendeVio.Modules.Main.UI.Editor.QuickReports;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Utils;

namespace FendeVio.Modules.Main.UI.Editor
{
    /// <summary>
    /// Interaction logic for EditorView.xaml
    /// </summary>
    public partial class EditorView : UserControl
    {
        /// <summary>
        /// True only while `LoadLayoutAsync` runs. During that time the overlay is kept collapsed
        /// and pane state changes do not start a layout save, so restoring a layout never writes
        /// itself back.
        /// </summary>
        private bool _isRestoringLayout;
        /// <summary>
        /// Set by `ResetToDefaultLayout` just before the restart. `SaveLayout` then returns early,
        /// so the cleared layout is not overwritten by a save from the timer or from window
        /// closing. Nothing in this class sets it back to false.
        /// </summary>
        private bool _isResettingLayout;
        /// <summary>
        /// Stays false until `NotifyStartupDocumentsReady` is called. Until then, every visibility
        /// update keeps the empty-state overlay collapsed.
        /// </summary>
        private bool _documentsEmptyStateReady;

        // Debounces layout saves after pane state changes.
        private readonly DispatcherTimer _layoutSaveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
        /// <summary>
        /// Restarted on every theme change, so only one resync runs, 750 ms after the last change.
        /// It runs a single visibility update, then stops itself.
        /// </summary>
        private readonly DispatcherTimer _emptyStateResyncTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(750) };
        /// <summary>
        /// `DocumentHost` found by searching Docking's visual tree. It is reused while it still has
        /// a presentation source and a visual parent. It is cleared on theme change, load, unload,
        /// and when a transform to the grid fails.
        /// </summary>
        private DocumentHost? _cachedDocumentHost;
        /// <summary>
        /// Ensures at most one bounds retry is queued on the dispatcher at a time.
        /// </summary>
        private bool _emptyStateBoundsRetryQueued;
        /// <summary>
        /// Counts retries queued since the last successful sync or cache invalidation.
        /// `EmptyStateBoundsMaxRetries` caps it.
        /// </summary>
        private int _emptyStateBoundsRetryCount;
        /// <summary>
        /// When 10 retries pass without a measurable, connected document host, the overlay is
        /// collapsed instead of retried again.
        /// </summary>
        private const int EmptyStateBoundsMaxRetries = 10;
        /// <summary>
        /// `OnDockingLoaded` can run more than once. This flag keeps the window, docking and
        /// factory handlers from being subscribed twice.
        /// </summary>
        private bool _dockingEventsHooked;

        /// <summary>
        /// `MigrateRenamedPaneTags` replaces this older pane tag text with "Reports Explorer" in
        /// stored layout XML before it is loaded.
        /// </summary>
        private const string LEGACY_REPORTS_EXPLORER_TAG = "Reports Explorer (Beta)";

        // Every searchable menu item: menu paths (declared by the MenuSearch attached
        // properties) plus vendor commands (resolved from the vendor view models).
        private List<MenuSearchEntry> _menuSearchIndex = new List<MenuSearchEntry>();

        // Declared half of the index - built from the main menu's MenuSearch
        // attached properties.
        private List<MenuSearchEntry> _declaredSearchIndex = new List<MenuSearchEntry>();

        // Vendor half of the index. Rebuilt on the next search after the vendor
        // collection or its count changes.
        private List<MenuSearchEntry> _vendorSearchEntries = new List<MenuSearchEntry>();
        /// <summary>
        /// Vendor collection instance the vendor entries were last built from. It is compared by
        /// reference, not by contents.
        /// </summary>
        private object? _indexedVendorSource;
        /// <summary>
        /// Count of that collection, or -1 when it was null. The initial pair (null, -1) already
        /// matches a missing vendor list, so no rebuild happens until a collection appears.
        /// </summary>
        private int _indexedVendorCount = -1;

        // RadMenu containers expanded to reveal search targets. Closed again when
        // the search pin is cleared.
        private List<RadMenuItem> _openedSearchAncestors = new List<RadMenuItem>();

        // Set while the popup is being dismissed programmatically; the close handlers
        // ignore the events raised during that dismissal.
        private bool _menuSearchDismissing;
        // Monotonic counter; async pin-resolution continuations check it to discard a
        // pin that was superseded while they were awaiting (different entry, cleared).
        private int _pinGeneration;

        // The search entry currently pinned open in the menu.
        private MenuSearchEntry? _pinnedSearchEntry;
        // True while an entry is pinned; a popup close then only drops the pin
        // instead of closing the search.
        private bool _menuSearchPinned;

        // How long the selected entry stays previewed before it is invoked.
        private const int INVOKE_AFTER_PREVIEW_MS = 850;

        // Deferred invocation; a second Enter invokes at once, while a selection
        // move or a new query cancels it.
        private System.Windows.Threading.DispatcherTimer? _invokeAfterPreviewTimer;
        /// <summary>
        /// Entry waiting for the preview timer. If Enter is pressed again while the same entry is
        /// pending, it is invoked immediately.
        /// </summary>
        private MenuSearchEntry? _pendingInvokeEntry;

        // Last position the hover tracking reacted to; mouse moves that don't
        // change it are ignored.
        private Point _lastHoverPosition;
        private readonly ITelemetry _telemetry;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAppService _appService;
        private readonly ILogger<EditorView> _logger;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IErrorLogger _errorLogger;
        private readonly IThemeManager _themeManager;

        /// <summary>
        /// RadPane headers that belong to the Tool Tabs visibility setting. The
        /// Elevation tab is handled separately.
        /// </summary>
        private static readonly HashSet<string> ToolTabHeaders = new HashSet<string>
        {
            "Adjust Panels", "Horizontals", "Entrances", "Splices",
            "Rakes", "Merges", "Alternate", "Exclude", "Glass", "Labor", "Stops/Adapters",
            "Operable Windows", "Annotations", FendeVioConstants.TOOLTAB_ARCHES, "Joints",
            FendeVioConstants.TOOLTAB_TEST
        };

        /// <summary>
        /// Headers of bottom-group panes that `OnElevationOpened` disables while the active
        /// elevation is a punched opening. The comparison is exact and case-sensitive.
        /// </summary>
        public List<string> DisabledForPunchedOpeningTypeElevations = new List<string>{
            "Horizontals",
            "Adjust Panels",
            "Merges",
            "Exclude",
            "Rakes",
            "Operable Windows",
            "Stops/Adapters",
            "Joints"
        };

        /// <summary>
        /// Stores the injected services, builds the XAML tree, wires the timers and theme handler,
        /// then subscribes to three aggregator events. Elevation changes and metadata regeneration
        /// both end up in `OnElevationOpened`.
        /// </summary>
        public EditorView(ITelemetry telemetery, IEventAggregator eventAggregator, IAppService appService,
            ILogger<EditorView> logger, IUserSettingsService userSettingsService, IErrorLogger errorLogger,
            IThemeManager themeManager)
        {
            _telemetry = telemetery;
            _eventAggregator = eventAggregator;
            _appService = appService;
            _logger = logger;
            _userSettingsService = userSettingsService;
            _errorLogger = errorLogger;
            _themeManager = themeManager;
            InitializeComponent();
            // Must follow `InitializeComponent`, because it touches the named `Docking` element
            // created by the XAML.
            InitializeLayout();

            _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Subscribe(OnElevationOpened);
            _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnElevationMetadataGenerated);
            _eventAggregator.GetEvent<ReportsExplorerItemExecuteEvent>().Subscribe(OnQuickAccessItemExecute);
        }

        private void InitializeLayout()
        {
            // Clearing the animation selector turns off Telerik pane animations for this docking
            // control.
            AnimationManager.SetAnimationSelector(Docking, null);
            _layoutSaveTimer.Tick += LayoutSaveTimer_Tick;
            _emptyStateResyncTimer.Tick += EmptyStateResyncTimer_Tick;
            // Removed again in `Window_Closing`. That unsubscribe only happens if a host window
            // was found when docking loaded.
            _themeManager.ThemeChanged += ThemeManager_ThemeChanged;
        }

        /// <summary>
        /// Runs only when the docking control uses `FendeVioDockingPanesFactory`, because the pane
        /// add/remove events come from that factory. It hooks the handlers once, then either hides
        /// the overlay (startup documents not ready) or queues a visibility update.
        /// </summary>
        private void OnDockingLoaded(object sender, RoutedEventArgs args)
        {
            if (Docking.DockingPanesFactory is not FendeVioDockingPanesFactory factory)
            {
                return;
            }

            // Climbs the logical `Parent` chain to the topmost element. Only when that element is
            // a `Window` is `Closing` hooked, and it is that hook that saves the layout on exit.
            FrameworkElement root = this;
            var parent = root.Parent;
            while (parent != null)
            {
                root = (FrameworkElement)parent;
                parent = root.Parent;
            }

            if (!_dockingEventsHooked)
            {
                if (root is Window window)
                {
                    window.Closing += Window_Closing;
                }

                Docking.PaneStateChange += Docking_PaneStateChange;
                Docking.Close += Docking_PaneClosed;
                factory.PaneAdded += DockingFactory_PaneAddedOrRemoved;
                factory.PaneRemoved += DockingFactory_PaneAddedOrRemoved;
                _dockingEventsHooked = true;
            }

            // Before startup documents are ready, the overlay stays collapsed.
            // `NotifyStartupDocumentsReady` schedules the first real update later.
            if (!_documentsEmptyStateReady)
            {
                DocumentsEmptyState.Visibility = Visibility.Collapsed;
                return;
            }

            ScheduleDocumentsEmptyStateUpdate();
        }

        private void DockingFactory_PaneAddedOrRemoved(object sender, RadPane pane)
        {
            ScheduleDocumentsEmptyStateUpdate();
        }

        /// <summary>
        /// A size change of the grid moves the document host inside it, so the overlay margins are
        /// recomputed right away. That call does nothing while the overlay is not visible.
        /// </summary>
        private void DockingHostGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SyncEmptyStateBoundsToDocumentHost();
        }

        /// <summary>
        /// A theme change can re-template the docking control and replace its `DocumentHost`. The
        /// cache and retry budget are reset, an update is queued now, and a second update runs 750
        /// ms after the last theme change.
        /// </summary>
        private void ThemeManager_ThemeChanged(object? sender, ThemeChangedEventArgs e)
        {
            DebugTracer.Write(DebugCategory.Docking,
                () => $"Theme changed {e.OldEffectiveTheme} -> {e.EffectiveTheme}; re-asserting documents empty state.");
            InvalidateCachedDocumentHost();
            ScheduleDocumentsEmptyStateUpdate();
            _emptyStateResyncTimer.Stop();
            _emptyStateResyncTimer.Start();
        }

        private void EmptyStateResyncTimer_Tick(object? sender, EventArgs e)
        {
            _emptyStateResyncTimer.Stop();
            UpdateDocumentsEmptyStateVisibility();
        }

        /// <summary>
        /// Queued at Background priority so it runs after pending layout and pane changes have been
        /// processed. Several calls queue several updates, which is harmless because each one
        /// recomputes from the current panes.
        /// </summary>
        private void ScheduleDocumentsEmptyStateUpdate()
        {
            Dispatcher.BeginInvoke(new Action(UpdateDocumentsEmptyStateVisibility), DispatcherPriority.Background);
        }

        /// <summary>
        /// The overlay is visible only when the control is loaded, startup documents are ready, no
        /// restore is running, and no document pane is showing content. After setting visibility,
        /// it re-aligns the bounds.
        /// </summary>
        private void UpdateDocumentsEmptyStateVisibility()
        {
            if (DocumentsEmptyState == null || !IsLoaded)
            {
                return;
            }

            if (!_documentsEmptyStateReady || _isRestoringLayout)
            {
                DocumentsEmptyState.Visibility = Visibility.Collapsed;
                return;
            }

            // A document pane counts only if it is not hidden and has content. For example, with
            // one hidden pane and one pane whose Content is null, `hasDocumentPanes` is false and
            // the overlay shows.
            var hasDocumentPanes = Docking.Panes
                .OfType<RadDocumentPane>()
                .Any(p => !p.IsHidden && p.Content != null);

            DocumentsEmptyState.Visibility = hasDocumentPanes ? Visibility.Collapsed : Visibility.Visible;
            DebugTracer.Write(DebugCategory.Docking,
                () => $"Documents empty state visibility={DocumentsEmptyState.Visibility} hasDocumentPanes={hasDocumentPanes} paneCount={Docking.Panes.Count()}");

            SyncEmptyStateBoundsToDocumentHost();
        }

        /// <summary>
        /// Sets the overlay's Margin so that, inside `DockingHostGrid`, it covers exactly the
        /// document host's rectangle. Example: grid 1000×800, host at (200,50) sized 600×700 gives
        /// right = 1000−800 = 200 and bottom = 800−750 = 50, so the margin is (200,50,200,50).
        /// </summary>
        private void SyncEmptyStateBoundsToDocumentHost()
        {
            if (!IsLoaded || DocumentsEmptyState == null || DockingHostGrid == null ||
                DocumentsEmptyState.Visibility != Visibility.Visible)
            {
                return;
            }

            var host = GetDocumentHost();
            // A host that is missing, hidden or not yet measured cannot be positioned. A retry is
            // queued instead of placing the overlay with zero sizes.
            if (host == null || !host.IsVisible || host.ActualWidth <= 0 || host.ActualHeight <= 0 ||
                DockingHostGrid.ActualWidth <= 0 || DockingHostGrid.ActualHeight <= 0)
            {
                ScheduleEmptyStateBoundsRetry();
                return;
            }

            try
            {
                var origin = host.TransformToAncestor(DockingHostGrid).Transform(new Point(0, 0));
                var right = DockingHostGrid.ActualWidth - (origin.X + host.ActualWidth);
                var bottom = DockingHostGrid.ActualHeight - (origin.Y + host.ActualHeight);
                // Each side is clamped at 0. A host that extends past the grid therefore never
                // produces a negative margin.
                var bounds = new Thickness(Math.Max(0, origin.X), Math.Max(0, origin.Y),
                    Math.Max(0, right), Math.Max(0, bottom));

                // A 0.5 pixel tolerance skips margin writes for sub-pixel differences. This avoids
                // repeated layout passes from nearly identical values.
                if (!IsSameBounds(DocumentsEmptyState.Margin, bounds))
                {
                    DebugTracer.Write(DebugCategory.Docking,
                        () => $"Documents empty state bounds {DocumentsEmptyState.Margin} -> {bounds}");
                    DocumentsEmptyState.Margin = bounds;
                }

                // Only a successful measurement restores the full retry budget.
                _emptyStateBoundsRetryCount = 0;
            }
            catch (InvalidOperationException)
            {
                // `TransformToAncestor` throws `InvalidOperationException` when the host is not a
                // descendant of the grid, for example a host from an old template. Dropping the
                // cache makes the next retry search the tree again.
                _cachedDocumentHost = null;
                ScheduleEmptyStateBoundsRetry();
            }
        }

        /// <summary>
        /// Queues one `SyncEmptyStateBoundsToDocumentHost` at Loaded priority, but only while the
        /// overlay is visible and the budget allows it. The count is spent when a retry is queued,
        /// not when it runs.
        /// </summary>
        private void ScheduleEmptyStateBoundsRetry()
        {
            if (!IsLoaded || DocumentsEmptyState == null || DocumentsEmptyState.Visibility != Visibility.Visible)
            {
                return;
            }

            // Once the cap is hit, the overlay stays collapsed until something resets the count
            // (`EditorRoot_Loaded`, `EditorRoot_Unloaded` or a theme change via
            // `InvalidateCachedDocumentHost`). Any later visibility update would make it visible
            // and then collapse it again here.
            if (_emptyStateBoundsRetryCount >= EmptyStateBoundsMaxRetries)
            {
                DebugTracer.Write(DebugCategory.Docking,
                    "Documents empty state bounds retry cap reached; collapsing overlay.");
                DocumentsEmptyState.Visibility = Visibility.Collapsed;
                return;
            }

            if (_emptyStateBoundsRetryQueued)
            {
                return;
            }

            _emptyStateBoundsRetryQueued = true;
            _emptyStateBoundsRetryCount++;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The queued flag is cleared before syncing, so a failed sync can queue the next
                // retry.
                _emptyStateBoundsRetryQueued = false;
                SyncEmptyStateBoundsToDocumentHost();
            }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Returns the cached host while it is still connected. Otherwise it runs a breadth-first
        /// search of Docking. A null result is cached too, and it is searched for again on the next
        /// call because null never counts as connected.
        /// </summary>
        private DocumentHost? GetDocumentHost()
        {
            if (IsDocumentHostConnected(_cachedDocumentHost))
            {
                return _cachedDocumentHost;
            }

            _cachedDocumentHost = Docking == null ? null : FindVisualChild<DocumentHost>(Docking);
            return _cachedDocumentHost;
        }

        private void InvalidateCachedDocumentHost()
        {
            _cachedDocumentHost = null;
            _emptyStateBoundsRetryCount = 0;
        }

        /// <summary>
        /// A host counts as connected when it has both a presentation source and a visual parent. A
        /// host from a discarded template fails this check.
        /// </summary>
        private static bool IsDocumentHostConnected(DocumentHost? host)
        {
            return host != null &&
                   PresentationSource.FromVisual(host) != null &&
                   VisualTreeHelper.GetParent(host) != null;
        }

        private static bool IsSameBounds(Thickness a, Thickness b)
        {
            return Math.Abs(a.Left - b.Left) < 0.5 &&
                   Math.Abs(a.Top - b.Top) < 0.5 &&
                   Math.Abs(a.Right - b.Right) < 0.5 &&
                   Math.Abs(a.Bottom - b.Bottom) < 0.5;
        }

        /// <summary>
        /// Breadth-first search over visual children. It returns the shallowest match, and the
        /// first one in child order at that depth. The parent passed in is never tested itself, and
        /// null is returned when nothing matches.
        /// </summary>
        private static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T match)
                    {
                        return match;
                    }

                    queue.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Maps each closed pane header to the matching view-model flag, so the menu toggles show
        /// the pane as off. Without an `EditorViewModel` the loop exits at once. The `finally`
        /// block still queues an overlay update after any close.
        /// </summary>
        private void Docking_PaneClosed(object? sender, StateChangeEventArgs e)
        {
            try
            {
                foreach (var pane in e.Panes.ToList())
                {
                    if (DataContext is not EditorViewModel viewModel)
                    {
                        return;
                    }

                    switch (pane.Header?.ToString())
                    {
                        case "Reports Explorer":
                            viewModel.ShowReportExplorer = false;
                            break;
                        case "Elevation Totals":
                            viewModel.ShowElevationTotals = false;
                            break;
                        case "Layer Settings":
                            viewModel.ShowLayerSettings = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugTracer.Write(DebugCategory.Docking, "Error in Docking_PaneClosed: " + ex.Message);
            }
            finally
            {
                ScheduleDocumentsEmptyStateUpdate();
            }
        }

        /// <summary>
        /// Saves the layout on window close, detaches the theme handler and flushes telemetry.
        /// `SaveLayout` already logs its own failures, so closing carries on even if saving fails.
        /// </summary>
        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            try
            {
                SaveLayout();
            }
            catch (IOException)
            {
            }

            _themeManager.ThemeChanged -= ThemeManager_ThemeChanged;
            _telemetry.Flush();
        }

        /// <summary>
        /// When a pane or pane group is floated into a `ToolWindow`, the window is stretched, its
        /// minimum width is set to the content's current width, and its minimum height to 600.
        /// Other created elements, and content that is not a `FrameworkElement`, are left as they
        /// are.
        /// </summary>
        private void OnToolWindowCreated(object? sender, ElementCreatedEventArgs args)
        {
            if (args.CreatedElement is not ToolWindow toolWindow)
            {
                return;
            }

            object? content = null;
            if (args.SourceElement is RadPane pane)
            {
                content = pane.Content;
            }
            else if (args.SourceElement is RadPaneGroup group)
            {
                content = group.SelectedContent;
            }

            if (content is not FrameworkElement element)
            {
                return;
            }

            toolWindow.VerticalAlignment = VerticalAlignment.Stretch;
            toolWindow.HorizontalAlignment = HorizontalAlignment.Stretch;
            // `ActualWidth` is read from the content as it was laid out before floating. A pane
            // that was never measured gives 0 here.
            toolWindow.MinWidth = element.ActualWidth;
            toolWindow.MinHeight = 600;
        }

        /// <summary>
        /// When a drag targets the pane group named "bottomGroup", the compass and all five
        /// indicators are hidden, so nothing can be docked into or around that group. Every other
        /// target shows the compass.
        /// </summary>
        private void Docking_OnPreviewShowCompass(object? sender, PreviewShowCompassEventArgs e)
        {
            if (e.TargetGroup?.Name == "bottomGroup")
            {
                e.Compass.Visibility = Visibility.Collapsed;
                e.Compass.IsLeftIndicatorVisible = false;
                e.Compass.IsTopIndicatorVisible = false;
                e.Compass.IsRightIndicatorVisible = false;
                e.Compass.IsBottomIndicatorVisible = false;
                e.Compass.IsCenterIndicatorVisible = false;
                return;
            }

            e.Compass.Visibility = Visibility.Visible;
        }

        private void Docking_OnActivePaneChanged(object? sender, ActivePangeChangedEventArgs e)
        {
            ScheduleDocumentsEmptyStateUpdate();
        }

        private void ResetLayoutHandler(object sender, RadRoutedEventArgs e)
        {
            ResetToDefaultLayout();
        }

        /// <summary>
        /// Returns the first pane whose header string matches exactly, case-sensitive, or null if
        /// none matches.
        /// </summary>
        private RadPane? FindPaneByHeader(string header)
        {
            return Docking.Panes.FirstOrDefault(p => p.Header?.ToString() == header);
        }

        /// <summary>
        /// Applies the view model's current `ShowToolTabs` value to every tool-tab pane. The
        /// handler does not flip the flag itself; it only reflects the value the view model already
        /// holds.
        /// </summary>
        private void ToggleToolTabsHandler(object sender, RadRoutedEventArgs e)
        {
            if (DataContext is not EditorViewModel viewModel)
            {
                return;
            }

            foreach (var pane in Docking.Panes)
            {
                var header = pane.Header?.ToString();
                if (header != null && ToolTabHeaders.Contains(header))
                {
                    SetPaneHidden(pane, !viewModel.ShowToolTabs);
                }
            }

            // The Elevation pane follows the same flag but is not in `ToolTabHeaders`. It is also
            // selected afterwards, so it becomes the active tab in its group.
            var elevationPane = FindPaneByHeader("Elevation");
            if (elevationPane != null)
            {
                SetPaneHidden(elevationPane, !viewModel.ShowToolTabs);
                elevationPane.IsSelected = true;
            }
        }

        private void ToggleLayerSettingsHandler(object sender, RadRoutedEventArgs e)
        {
            if (DataContext is not EditorViewModel viewModel)
            {
                return;
            }

            var pane = FindPaneByHeader("Layer Settings");
            if (pane != null)
            {
                SetPaneHidden(pane, !viewModel.ShowLayerSettings);
            }
        }

        private void ToggleElevationTotalsHandler(object sender, RadRoutedEventArgs e)
        {
            if (DataContext is not EditorViewModel viewModel)
            {
                return;
            }

            var pane = FindPaneByHeader("Elevation Totals");
            if (pane != null)
            {
                SetPaneHidden(pane, !viewModel.ShowElevationTotals);
            }
        }

        private void ToggleQuickReportsHandler(object sender, RadRoutedEventArgs e)
        {
            if (DataContext is not EditorViewModel viewModel)
            {
                return;
            }

            var pane = FindPaneByHeader("Reports Explorer");
            if (pane != null)
            {
                SetPaneHidden(pane, !viewModel.ShowReportExplorer);
            }
        }

        /// <summary>
        /// Setting `IsHidden` on an auto-hidden pane can throw `ArgumentOutOfRangeException` from
        /// the docking control. The recovery pins the pane first so it leaves auto-hide, then
        /// retries. A second failure is logged and swallowed, leaving the pane in whatever state it
        /// reached.
        /// </summary>
        private void SetPaneHidden(RadPane pane, bool hidden)
        {
            try
            {
                pane.IsHidden = hidden;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                _logger.LogWarning(ex,
                    "Recovering pane '{Header}' from invalid auto-hide index while setting IsHidden={Hidden}.",
                    pane.Header, hidden);
                _errorLogger.Catch(ex, false);
                try
                {
                    pane.IsPinned = true;
                    pane.IsHidden = hidden;
                }
                catch (Exception retryEx)
                {
                    _logger.LogError(retryEx,
                        "Failed to recover pane '{Header}' visibility after auto-hide index error.", pane.Header);
                    _errorLogger.Catch(retryEx, false);
                }
            }
        }

        /// <summary>
        /// Combines the four toggle handlers. It pushes every view-model visibility flag onto its
        /// pane, and runs after a layout load so the restored layout cannot override the flags.
        /// </summary>
        private void ApplyDockPaneVisibilitySettings()
        {
            if (DataContext is not EditorViewModel viewModel)
            {
                return;
            }

            foreach (var pane in Docking.Panes)
            {
                var header = pane.Header?.ToString();
                if (header != null && ToolTabHeaders.Contains(header))
                {
                    SetPaneHidden(pane, !viewModel.ShowToolTabs);
                }
            }

            var elevationPane = FindPaneByHeader("Elevation");
            if (elevationPane != null)
            {
                SetPaneHidden(elevationPane, !viewModel.ShowToolTabs);
                elevationPane.IsSelected = true;
            }

            var layerSettingsPane = FindPaneByHeader("Layer Settings");
            if (layerSettingsPane != null)
            {
                SetPaneHidden(layerSettingsPane, !viewModel.ShowLayerSettings);
            }

            var elevationTotalsPane = FindPaneByHeader("Elevation Totals");
            if (elevationTotalsPane != null)
            {
                SetPaneHidden(elevationTotalsPane, !viewModel.ShowElevationTotals);
            }

            var reportsExplorerPane = FindPaneByHeader("Reports Explorer");
            if (reportsExplorerPane != null)
            {
                SetPaneHidden(reportsExplorerPane, !viewModel.ShowReportExplorer);
            }
        }

        /// <summary>
        /// Serializes the docking layout to an XML string, strips document panes and change-log
        /// panes, and hands the result to the user-settings cache. It is skipped during a reset or
        /// while the view model suspends layout saving. Every failure is logged, never thrown.
        /// </summary>
        private void SaveLayout()
        {
            try
            {
                var viewModel = DataContext as EditorViewModel;
                if (_isResettingLayout || viewModel?.SuspendLayoutSaving == true)
                {
                    return;
                }

                string layoutXml;
                using (var stream = new MemoryStream())
                {
                    Docking.SaveLayout(stream);
                    // `SaveLayout` leaves the stream at its end. Without rewinding, `ReadToEnd`
                    // would return an empty string.
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var reader = new StreamReader(stream))
                    {
                        layoutXml = reader.ReadToEnd();
                    }
                }

                // Document panes are removed before caching, so a restored layout only holds the
                // non-document panes.
                layoutXml = RemoveDocumentPanesFromLayoutXml(layoutXml);
                layoutXml = RemoveChangeLogPanesFromLayoutXml(layoutXml);
                _userSettingsService.UpdateCachedDockLayout(layoutXml);
                _logger.LogDebug("Docking layout saved successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save docking layout.");
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Removes every `RadDocumentPane` element at any depth, then every `RadPaneGroup` whose
        /// `Items` child exists and is now empty. Example: a group holding two document panes loses
        /// both, and then the group itself, so the log reads 2 panes and 1 group. If parsing fails,
        /// the input is returned unchanged.
        /// </summary>
        private string RemoveDocumentPanesFromLayoutXml(string xml)
        {
            try
            {
                var document = XDocument.Parse(xml);

                // Materialized with `ToList` before removal, because removing elements while
                // `Descendants` is still being enumerated would disturb the traversal.
                var documentPanes = document.Descendants()
                    .Where(e => e.Name.LocalName == "RadDocumentPane")
                    .ToList();
                foreach (var pane in documentPanes)
                {
                    pane.Remove();
                }

                var emptyGroups = document.Descendants()
                    .Where(e =>
                    {
                        if (e.Name.LocalName != "RadPaneGroup")
                        {
                            return false;
                        }

                        // `Items` is looked up in the group's own XML namespace. A group with no
                        // `Items` element at all is kept.
                        var items = e.Element(XName.Get("Items", e.Name.NamespaceName));
                        return items != null && !items.Elements().Any();
                    })
                    .ToList();
                foreach (var group in emptyGroups)
                {
                    group.Remove();
                }

                _logger.LogDebug(
                    $"Removed {documentPanes.Count} document pane(s) and {emptyGroups.Count} empty pane group(s) from layout XML.");
                return document.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to remove document panes from layout XML. Saving original XML.");
                return xml;
            }
        }

        /// <summary>
        /// Removes every `RadPane` element that `IsLegacyChangeLogPane` recognizes. Null or empty
        /// input is returned unchanged, and so is input that fails to parse, so a save or load
        /// still goes ahead.
        /// </summary>
        private string RemoveChangeLogPanesFromLayoutXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }

            try
            {
                var document = XDocument.Parse(xml);
                var changeLogPanes = document.Descendants()
                    .Where(e => e.Name.LocalName == "RadPane" && IsLegacyChangeLogPane(e))
                    .ToList();
                foreach (var pane in changeLogPanes)
                {
                    pane.Remove();
                }

                return document.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to remove Change Log panes from layout XML. Saving original XML.");
                return xml;
            }
        }

        /// <summary>
        /// True when any attribute whose local name is `SerializationTag` or `Header` holds exactly
        /// "Change Log" or "Change Feed". The namespace is ignored, and other attributes with those
        /// values do not count.
        /// </summary>
        private static bool IsLegacyChangeLogPane(XElement element)
        {
            foreach (var attribute in element.Attributes())
            {
                if (attribute.Value != "Change Log" && attribute.Value != "Change Feed")
                {
                    continue;
                }

                var name = attribute.Name.LocalName;
                if (name == "SerializationTag" || name == "Header")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A plain text replace over the whole XML, so the old tag is rewritten wherever it
        /// appears, not only in tag attributes. Null and empty input are passed straight through,
        /// despite the non-null return type.
        /// </summary>
        private static string MigrateRenamedPaneTags(string? xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml!;
            }

            return xml.Replace(LEGACY_REPORTS_EXPLORER_TAG, "Reports Explorer");
        }

        /// <summary>
        /// Marks the restore, reads roaming settings, migrates and cleans the stored XML, and loads
        /// it into Docking. If no XML is stored, the panes keep their default positions. The
        /// restore flag is always cleared in `finally`, even when loading fails.
        /// </summary>
        private async Task LoadLayoutAsync()
        {
            try
            {
                _isRestoringLayout = true;
                RoamingUserSettings settings = await _userSettingsService.GetRoamingUserSettings();
                var layoutXml = MigrateRenamedPaneTags(settings.DockLayoutSettings?.EditorDockLayoutXml);
                if (!string.IsNullOrEmpty(layoutXml))
                {
                    layoutXml = RemoveChangeLogPanesFromLayoutXml(layoutXml);
                }

                if (!string.IsNullOrEmpty(layoutXml))
                {
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(layoutXml)))
                    {
                        try
                        {
                            Docking.LoadLayout(stream);
                            _logger.LogDebug("Docking layout loaded successfully from saved user layout.");
                        }
                        catch (Exception ex)
                        {
                            // Classifies the failure as a parse error by exception type or by
                            // message keywords, compared case-insensitively. For example, a
                            // message "Invalid layout data" counts as a parse error, so the stored
                            // XML is cleared and saved. Any other failure keeps the stored layout
                            // for the next session.
                            var isParseError = ex is XmlException ||
                                               ex is InvalidOperationException ||
                                               ex.Message.Contains("layout", StringComparison.OrdinalIgnoreCase) ||
                                               ex.Message.Contains("serialization", StringComparison.OrdinalIgnoreCase) ||
                                               ex.Message.Contains("deserialization", StringComparison.OrdinalIgnoreCase) ||
                                               ex.Message.Contains("xml", StringComparison.OrdinalIgnoreCase);
                            if (isParseError)
                            {
                                _logger.LogWarning(ex,
                                    "Failed to load docking layout due to parse error. Clearing bad XML and using default layout.");
                                _errorLogger.Catch(ex, true);
                                if (settings.DockLayoutSettings != null)
                                {
                                    settings.DockLayoutSettings.EditorDockLayoutXml = null;
                                    await _userSettingsService.SaveRoamingUserSettings(settings);
                                }

                                return;
                            }

                            _logger.LogWarning(ex,
                                "Failed to load docking layout due to transient error. Saved layout preserved, using default layout for this session.");
                            _errorLogger.Catch(ex, true);
                        }

                        // Leaves after any load attempt, successful or not, so the "no saved
                        // layout" message is logged only when no XML was stored.
                        return;
                    }
                }

                _logger.LogDebug("No saved docking layout found. Using default positions from pane ViewModels.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error loading docking layout.");
                _errorLogger.Catch(ex, true);
            }
            finally
            {
                _isRestoringLayout = false;
            }
        }

        /// <summary>
        /// Reloading may come with a new template, so the cached host is dropped. An overlay update
        /// is queued only once startup documents are ready.
        /// </summary>
        private void EditorRoot_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateCachedDocumentHost();
            if (_documentsEmptyStateReady)
            {
                ScheduleDocumentsEmptyStateUpdate();
            }
        }

        /// <summary>
        /// Stops the pending resync and hides the overlay while the view is out of the tree. The
        /// next Loaded recomputes both.
        /// </summary>
        private void EditorRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            _emptyStateResyncTimer.Stop();
            InvalidateCachedDocumentHost();
            if (DocumentsEmptyState != null)
            {
                DocumentsEmptyState.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Every pane state change queues an overlay update. Outside a restore, it also restarts
        /// the 1 s save timer. For example, three changes 300 ms apart produce a single save about
        /// 1 s after the last one.
        /// </summary>
        private void Docking_PaneStateChange(object? sender, RadRoutedEventArgs e)
        {
            ScheduleDocumentsEmptyStateUpdate();
            if (_isRestoringLayout)
            {
                return;
            }

            _layoutSaveTimer.Stop();
            _layoutSaveTimer.Start();
        }

        private void LayoutSaveTimer_Tick(object? sender, EventArgs e)
        {
            _layoutSaveTimer.Stop();
            SaveLayout();
        }

        /// <summary>
        /// Asks for confirmation, clears the stored layout XML, and restarts the application.
        /// Because the method is `async void`, an exception escaping it would be raised on the
        /// dispatcher. It is caught here and reported as an error toast instead.
        /// </summary>
        public async void ResetToDefaultLayout()
        {
            try
            {
                if (DataContext is not EditorViewModel viewModel)
                {
                    return;
                }

                var message =
                    "Reset Layout will restore all dock panels to their default positions and clear your custom arrangement.\n\n" +
                    "This is useful if:\n" +
                    "• Panes are misplaced or hidden\n" +
                    "• Layout appears corrupted\n" +
                    "• You want to start fresh with default positions\n\n" +
                    "The application will restart to apply the reset.\n\n" +
                    "Continue?";
                if (!viewModel.MessageDialog.Prompt(message, "Reset Dock Layout?"))
                {
                    return;
                }

                // Set before the first await, so any save triggered while the settings are written
                // or the app restarts is skipped by `SaveLayout`.
                _isResettingLayout = true;
                RoamingUserSettings settings = await _userSettingsService.GetRoamingUserSettings();
                if (settings.DockLayoutSettings != null)
                {
                    settings.DockLayoutSettings.EditorDockLayoutXml = null;
                    await _userSettingsService.SaveRoamingUserSettings(settings);
                }

                // The pending debounce save is stopped and the state-change handler detached, so
                // no layout is re-saved before the restart.
                _layoutSaveTimer.Stop();
                Docking.PaneStateChange -= Docking_PaneStateChange;
                _logger.LogDebug("Docking layout cleared. Restarting application.");
                ApplicationRestart.Restart();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error resetting docking layout to default.");
                _errorLogger.Catch(ex, true);
                if (DataContext is EditorViewModel viewModel)
                {
                    viewModel.QuickToaster.ShowError("Error resetting layout: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Queues the restore at Loaded priority, so it runs after the panes exist.
        /// `InvokeAsync&lt;Task&gt;` yields an operation whose result is the inner task. `Unwrap`
        /// makes the outer await wait for the whole async body and surface its exceptions here.
        /// `OpenPatchNotesIfUnseenAsync` is not awaited.
        /// </summary>
        public async Task LoadLayoutAfterPanesCreatedAsync()
        {
            try
            {
                await Dispatcher.InvokeAsync<Task>(async () =>
                {
                    await LoadLayoutAsync();
                    // Runs after the layout load, so the view model's visibility flags win over
                    // whatever the stored layout set.
                    ApplyDockPaneVisibilitySettings();
                    if (DataContext is EditorViewModel viewModel)
                    {
                        viewModel.OpenPatchNotesIfUnseenAsync();
                    }
                }, DispatcherPriority.Loaded).Task.Unwrap();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in LoadLayoutAfterPanesCreated");
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Called from outside this class once startup documents are in place. From then on, the
        /// overlay may become visible.
        /// </summary>
        public void NotifyStartupDocumentsReady()
        {
            _documentsEmptyStateReady = true;
            ScheduleDocumentsEmptyStateUpdate();
        }

        /// <summary>
        /// The declared half is built once. The vendor half is rebuilt whenever the vendor
        /// collection instance or its count differs from the last build.
        /// </summary>
        private void EnsureMenuSearchIndex()
        {
            EnsureDeclaredSearchIndex();
            EnsureVendorSearchEntries();
        }

        private void EnsureDeclaredSearchIndex()
        {
            // A non-empty declared index is never rebuilt. If `BuildIndex` returns nothing or
            // throws, the list stays empty and is tried again on the next search.
            if (_declaredSearchIndex.Count > 0)
            {
                return;
            }

            if (MainMenu == null)
            {
                return;
            }

            try
            {
                _declaredSearchIndex = MenuSearchNavigation.BuildIndex(MainMenu);
                RebuildCombinedSearchIndex();
                _logger.LogInformation("[MenuSearch] Declared index built: {Count} entries.", _declaredSearchIndex.Count);
                if (_declaredSearchIndex.Count == 0)
                {
                    _logger.LogWarning("[MenuSearch] Empty index - the main menu reported no declared RadMenuItems.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[MenuSearch] BuildIndex threw.");
                _errorLogger.Catch(ex, false);
            }
        }

        /// <summary>
        /// Rebuilds vendor entries when the view model's vendor collection changes. Example: the
        /// same instance growing from 3 to 4 items triggers a rebuild, and so does a new instance
        /// of equal size. Swapping one item in the same instance does not. Any pin is cleared
        /// first, because its entry may disappear.
        /// </summary>
        private void EnsureVendorSearchEntries()
        {
            var vendors = (DataContext as EditorViewModel)?.VendorMenuItems;
            var count = vendors?.Count ?? -1;
            if (ReferenceEquals(vendors, _indexedVendorSource) && count == _indexedVendorCount)
            {
                return;
            }

            ClearPinnedSearchEntry();
            _indexedVendorSource = vendors;
            _indexedVendorCount = count;
            try
            {
                _vendorSearchEntries = BuildVendorSearchEntries(vendors);
            }
            catch (Exception ex)
            {
                _vendorSearchEntries = new List<MenuSearchEntry>();
                _logger.LogError(ex, "[MenuSearch] Building vendor entries threw.");
                _errorLogger.Catch(ex, false);
            }

            RebuildCombinedSearchIndex();
            _logger.LogInformation(
                "[MenuSearch] Vendor entries rebuilt: {Vendors} vendors, {Entries} entries, index now {Total}.",
                vendors?.Count ?? 0, _vendorSearchEntries.Count, _menuSearchIndex.Count);
        }

        /// <summary>
        /// Declared entries come first, then vendor entries. Because LINQ ordering is stable,
        /// entries tied on every sort key keep this order in the results.
        /// </summary>
        private void RebuildCombinedSearchIndex()
        {
            _menuSearchIndex = _declaredSearchIndex.Concat(_vendorSearchEntries).ToList();
        }

        /// <summary>
        /// Creates one entry per vendor sub-item that has a command and non-blank text. Its path is
        /// the vendor-catalogs menu path plus the vendor name, with rank 0 and no target. Its data
        /// path is [vendor, sub-item], which `ResolvePinnedTargetAsync` later walks to find the
        /// generated menu containers.
        /// </summary>
        private List<MenuSearchEntry> BuildVendorSearchEntries(ObservableCollection<VendorMenuItemViewModel>? vendors)
        {
            var entries = new List<MenuSearchEntry>();
            if (vendors == null || vendors.Count == 0)
            {
                return entries;
            }

            if (MainMenu == null || VendorCatalogsMenuItem == null)
            {
                return entries;
            }

            // Vendor entries reuse the catalogs item's path and ancestors. If that item is not in
            // the declared index, no vendor entries are made.
            var location = MenuSearchNavigation.FindLocation(MainMenu, VendorCatalogsMenuItem);
            if (location == null)
            {
                _logger.LogWarning(
                    "[MenuSearch] Vendor catalogs menu item is not reachable in the declared menu; vendor items stay unsearchable.");
                return entries;
            }

            foreach (var vendor in vendors)
            {
                // Vendors that are null or have blank names are skipped.
                var vendorName = vendor?.Name?.Trim() ?? string.Empty;
                if (vendor == null || vendorName.Length == 0)
                {
                    continue;
                }

                var pathSegments = location.PathSegments.Concat(new[] { vendorName }).ToArray();
                var tags = VendorNameTags(vendorName);
                foreach (var subItem in vendor.SubItems)
                {
                    var text = subItem?.Text?.Trim() ?? string.Empty;
                    if (subItem?.Command != null && text.Length != 0)
                    {
                        entries.Add(new MenuSearchEntry(text, pathSegments, tags, 0, subItem.Command,
                            subItem.CommandParameter, null, location.Ancestors, new object[] { vendor, subItem }, false));
                    }
                }
            }

            return entries;
        }

        /// <summary>
        /// Returns the lowercased full name, followed by each distinct word longer than one
        /// character after splitting on the listed separators. Example: "North-Bay Glass" gives
        /// "north-bay glass", "north", "bay", "glass".
        /// </summary>
        private static IReadOnlyList<string> VendorNameTags(string vendorName)
        {
            var lowered = vendorName.ToLowerInvariant();
            var tags = new List<string> { lowered };
            foreach (var word in lowered.Split(new[] { ' ', '-', '_', '/', '.', ',', '&' },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.Length > 1 && !tags.Contains(word))
                {
                    tags.Add(word);
                }
            }

            return tags;
        }

        /// <summary>
        /// Refreshes the index, then ranks the whole index against the trimmed query and shows at
        /// most 50 results, with the first one selected. An empty query closes the search. Text
        /// changes made while `DismissMenuSearch` clears the box are ignored.
        /// </summary>
        private void MenuSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_menuSearchDismissing)
            {
                return;
            }

            EnsureMenuSearchIndex();
            var query = MenuSearchBox.Text?.Trim() ?? string.Empty;
            if (query.Length == 0)
            {
                CloseMenuSearch();
                return;
            }

            // A new query drops any pin and pending invoke, because the pinned entry may no longer
            // be among the results.
            ClearPinnedSearchEntry();
            // Results are ordered by match tier, then entry rank, then match score (each highest
            // first), then by header and finally by path, case-insensitively. Entries whose tier
            // is None are dropped.
            var results = _menuSearchIndex
                .Select(entry => new { Entry = entry, Match = MenuSearchNavigation.Match(query, entry) })
                .Where(x => x.Match.Tier != MenuMatchTier.None)
                .OrderByDescending(x => x.Match.Tier)
                .ThenByDescending(x => x.Entry.Rank)
                .ThenByDescending(x => x.Match.Score)
                .ThenBy(x => x.Entry.Header, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.Entry.Path, StringComparer.OrdinalIgnoreCase)
                .Select(x => x.Entry)
                .Take(50)
                .ToList();

            MenuSearchResults.ItemsSource = results;
            _logger.LogInformation("[MenuSearch] Query='{Query}' index={Index} matches={Matches} top=[{Top}]",
                query, _menuSearchIndex.Count, results.Count,
                string.Join(" | ", results.Take(5).Select(m =>
                    string.IsNullOrEmpty(m.Path) ? m.Header : m.Path + " › " + m.Header)));

            MenuSearchNoResults.Visibility = results.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            MenuSearchResults.Visibility = results.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            MenuSearchPopup.IsOpen = true;
            if (results.Count > 0)
            {
                MenuSearchResults.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Keys are handled in Preview, so Enter, Escape and the arrow keys drive the result list
        /// instead of reaching the text box.
        /// </summary>
        private void MenuSearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    InvokeSelectedSearchEntry();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    DismissMenuSearch();
                    e.Handled = true;
                    break;
                case Key.Up:
                    MoveMenuSearchSelection(-1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    MoveMenuSearchSelection(1);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Moves the selection by `delta`, clamped to the list bounds with no wrap-around. Example:
        /// with 3 items and index 2 selected, Down stays at 2, and because the index did not
        /// change, the pin is kept.
        /// </summary>
        private void MoveMenuSearchSelection(int delta)
        {
            if (MenuSearchResults.Items.Count == 0)
            {
                return;
            }

            var index = MenuSearchResults.SelectedIndex + delta;
            if (index < 0)
            {
                index = 0;
            }

            if (index >= MenuSearchResults.Items.Count)
            {
                index = MenuSearchResults.Items.Count - 1;
            }

            if (index != MenuSearchResults.SelectedIndex)
            {
                ClearPinnedSearchEntry();
            }

            MenuSearchResults.SelectedIndex = index;
            MenuSearchResults.ScrollIntoView(MenuSearchResults.SelectedItem);
        }

        private void MenuSearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hovering over a result selects it and drops the current pin. Moves that report the same
        /// position as last time are ignored, so a stationary pointer does not take the selection
        /// back from the keyboard.
        /// </summary>
        private void MenuSearchResults_MouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(MenuSearchResults);
            if (position == _lastHoverPosition)
            {
                return;
            }

            _lastHoverPosition = position;
            var entry = ResultEntryFromSource(e.OriginalSource as DependencyObject);
            if (entry == null)
            {
                return;
            }

            if (!ReferenceEquals(entry, MenuSearchResults.SelectedItem))
            {
                ClearPinnedSearchEntry();
                MenuSearchResults.SelectedItem = entry;
            }
        }

        /// <summary>
        /// A click invokes the entry directly, with no preview step. Handling the event stops the
        /// list from processing the click further.
        /// </summary>
        private void MenuSearchResults_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var entry = ResultEntryFromSource(e.OriginalSource as DependencyObject);
            if (entry == null)
            {
                return;
            }

            InvokeSearchEntry(entry);
            e.Handled = true;
        }

        /// <summary>
        /// Walks visual parents up to the nearest `ListBoxItem` and returns its `DataContext` as an
        /// entry. It returns null for clicks outside any item.
        /// </summary>
        private static MenuSearchEntry? ResultEntryFromSource(DependencyObject? source)
        {
            for (; source != null; source = VisualTreeHelper.GetParent(source))
            {
                if (source is ListBoxItem item)
                {
                    return item.DataContext as MenuSearchEntry;
                }
            }

            return null;
        }

        /// <summary>
        /// Closes triggered by a programmatic dismissal are ignored. While an entry is pinned, a
        /// close only drops the pin state and discards the list of opened ancestors without closing
        /// them, so the menus the search opened stay open. Otherwise the search is closed.
        /// </summary>
        private void MenuSearchPopup_Closed(object? sender, EventArgs e)
        {
            if (_menuSearchDismissing)
            {
                return;
            }

            if (_menuSearchPinned)
            {
                CancelPendingInvoke();
                _menuSearchPinned = false;
                _pinnedSearchEntry = null;
                _openedSearchAncestors = new List<RadMenuItem>();
                return;
            }

            CloseMenuSearch();
        }

        /// <summary>
        /// While the popup is open, handling `PreviewLostKeyboardFocus` stops focus from moving
        /// into the main menu when a pinned search opens submenus. The search box keeps the
        /// keyboard.
        /// </summary>
        private void MenuSearchBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (MenuSearchPopup == null || !MenuSearchPopup.IsOpen)
            {
                return;
            }

            if (MainMenu == null)
            {
                return;
            }

            if (e.NewFocus is not DependencyObject newFocus)
            {
                return;
            }

            if (IsDescendantOf(newFocus, MainMenu))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Follows the visual parent, and falls back to the logical parent where there is none, so
        /// elements inside popups can still reach their owning menu.
        /// </summary>
        private static bool IsDescendantOf(DependencyObject candidate, DependencyObject ancestor)
        {
            var current = candidate;
            while (current != null)
            {
                if (ReferenceEquals(current, ancestor))
                {
                    return true;
                }

                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            }

            return false;
        }

        /// <summary>
        /// The search stays open when focus moved into the popup or the menu, or while the pointer
        /// is over the results, which is the case during a click. Any other focus loss closes it.
        /// </summary>
        private void MenuSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (MenuSearchPopup != null && MenuSearchPopup.IsKeyboardFocusWithin)
            {
                return;
            }

            if (MenuSearchResults != null && MenuSearchResults.IsMouseOver)
            {
                return;
            }

            if (MainMenu != null && MainMenu.IsKeyboardFocusWithin)
            {
                return;
            }

            CloseMenuSearch();
        }

        /// <summary>
        /// Pins an entry: it clears the previous pin, opens the entry's ancestor menus, and
        /// highlights its target. Entries with no data path use their stored `Target` directly.
        /// Data-bound entries resolve their container asynchronously. Pinning the already pinned
        /// entry does nothing.
        /// </summary>
        private void PinSearchEntry(MenuSearchEntry? entry)
        {
            if (ReferenceEquals(entry, _pinnedSearchEntry))
            {
                return;
            }

            ClearPinnedSearchEntry();
            if (entry == null)
            {
                return;
            }

            _pinnedSearchEntry = entry;
            _menuSearchPinned = true;
            _openedSearchAncestors = MenuSearchNavigation.OpenAncestors(entry.Ancestors);
            if (entry.DataPath.Count == 0)
            {
                if (entry.Target != null)
                {
                    HighlightPinnedTarget(entry, entry.Target);
                }

                return;
            }

            if (entry.Ancestors.Count == 0)
            {
                _logger.LogWarning("[MenuSearch] Entry '{Header}' has no ancestors to resolve a target through.",
                    entry.Header);
                return;
            }

            // `ClearPinnedSearchEntry` has just incremented `_pinGeneration`, so the value passed
            // here identifies this pin. Any later clear makes the resolution stop.
            _ = ResolvePinnedTargetAsync(entry, _pinGeneration);
        }

        /// <summary>
        /// Starts from the innermost ancestor and resolves one data-path item per level, opening
        /// each intermediate submenu. Example for a vendor entry: depth 0 finds the vendor's item
        /// and opens its submenu, and depth 1 finds the sub-item and highlights it.
        /// </summary>
        private async Task ResolvePinnedTargetAsync(MenuSearchEntry entry, int generation)
        {
            try
            {
                ItemsControl current = entry.Ancestors[entry.Ancestors.Count - 1];
                for (var depth = 0; depth < entry.DataPath.Count; depth++)
                {
                    // Yielding twice at Background priority gives the menu time to generate
                    // containers for a submenu that was just opened, before `ResolveContainer`
                    // looks for them.
                    await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Background);
                    await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Background);
                    if (generation != _pinGeneration)
                    {
                        return;
                    }

                    var container = MenuSearchNavigation.ResolveContainer(current, entry.DataPath[depth]);
                    if (container == null)
                    {
                        _logger.LogWarning(
                            "[MenuSearch] No container generated for '{Header}' at depth {Depth} of {Total}; leaving it unhighlighted.",
                            entry.Header, depth, entry.DataPath.Count);
                        return;
                    }

                    if (depth == entry.DataPath.Count - 1)
                    {
                        // The resolved container is stored on the entry.
                        // `ClearAllSearchHighlights` can then unmark it, and `InvokeSearchEntry`
                        // prefers its command.
                        entry.Target = container;
                        HighlightPinnedTarget(entry, container);
                        return;
                    }

                    if (!container.IsSubmenuOpen)
                    {
                        container.IsSubmenuOpen = true;
                        // Only submenus this search opened are tracked, so clearing the pin does
                        // not close menus the user had already opened.
                        _openedSearchAncestors.Add(container);
                    }

                    current = container;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[MenuSearch] Resolving the target for '{Header}' threw.", entry.Header);
                _errorLogger.Catch(ex, false);
            }
        }

        /// <summary>
        /// Marks the target through the `MenuSearchNavigation` attached flag, scrolls it into view
        /// once layout settles, and gives keyboard focus back to the search box.
        /// </summary>
        private void HighlightPinnedTarget(MenuSearchEntry entry, RadMenuItem target)
        {
            MenuSearchNavigation.SetIsSearchTarget(target, true);
            Dispatcher.BeginInvoke(new Action(() => target.BringIntoView()), DispatcherPriority.Background);
            _logger.LogInformation(
                "[MenuSearch] Pin '{Header}' path='{Path}' ancestorsOpened={Opened} targetVisible={Visible} targetConnected={Connected}",
                entry.Header, entry.Path, _openedSearchAncestors.Count, target.IsVisible,
                VisualTreeHelper.GetParent(target) != null);
            RestoreMenuSearchFocus();
        }

        /// <summary>
        /// Increments the generation first, so any in-flight resolution stops. It then cancels a
        /// pending invoke, unmarks every indexed entry's target, and closes the submenus the search
        /// opened.
        /// </summary>
        private void ClearPinnedSearchEntry()
        {
            _pinGeneration++;
            CancelPendingInvoke();
            _pinnedSearchEntry = null;
            _menuSearchPinned = false;
            ClearAllSearchHighlights();
            MenuSearchNavigation.CloseAncestors(_openedSearchAncestors);
        }

        private void CancelPendingInvoke()
        {
            _invokeAfterPreviewTimer?.Stop();
            _pendingInvokeEntry = null;
        }

        private void ClearAllSearchHighlights()
        {
            foreach (var entry in _menuSearchIndex)
            {
                var target = entry.Target;
                if (target != null)
                {
                    MenuSearchNavigation.SetIsSearchTarget(target, false);
                }
            }
        }

        /// <summary>
        /// The first Enter pins the entry and starts an 850 ms preview before invoking it. Enter on
        /// the entry already pending invokes it immediately. Disabled entries are pinned for
        /// preview but never scheduled.
        /// </summary>
        private void InvokeSelectedSearchEntry()
        {
            if (MenuSearchResults.SelectedItem is not MenuSearchEntry entry)
            {
                return;
            }

            if (ReferenceEquals(entry, _pendingInvokeEntry))
            {
                CancelPendingInvoke();
                InvokeSearchEntry(entry);
                return;
            }

            PinSearchEntry(entry);
            RestoreMenuSearchFocus();
            if (!entry.IsEnabled)
            {
                return;
            }

            if (_invokeAfterPreviewTimer == null)
            {
                // Created on first use and reused afterwards. Stop followed by Start always
                // restarts the full interval.
                _invokeAfterPreviewTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(INVOKE_AFTER_PREVIEW_MS)
                };
                _invokeAfterPreviewTimer.Tick += InvokeAfterPreviewTimer_Tick;
            }

            _pendingInvokeEntry = entry;
            _invokeAfterPreviewTimer.Stop();
            _invokeAfterPreviewTimer.Start();
        }

        /// <summary>
        /// Queued at Background priority so it runs after menu opening has moved focus. It is
        /// skipped while the search is being dismissed, and when the box already holds focus.
        /// </summary>
        private void RestoreMenuSearchFocus()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MenuSearchBox == null || _menuSearchDismissing)
                {
                    return;
                }

                if (!MenuSearchBox.IsKeyboardFocusWithin)
                {
                    Keyboard.Focus(MenuSearchBox);
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// One-shot: the timer stops itself, and the pending entry is taken and cleared before it
        /// is invoked.
        /// </summary>
        private void InvokeAfterPreviewTimer_Tick(object? sender, EventArgs e)
        {
            _invokeAfterPreviewTimer?.Stop();
            var entry = _pendingInvokeEntry;
            _pendingInvokeEntry = null;
            if (entry != null)
            {
                InvokeSearchEntry(entry);
            }
        }

        /// <summary>
        /// Prefers the command bound on the resolved menu container, falling back to the entry's
        /// own command and parameter. The search is dismissed before the command runs, so the popup
        /// and the submenus it opened are closed first. The command only runs if `CanExecute`
        /// allows it.
        /// </summary>
        private void InvokeSearchEntry(MenuSearchEntry entry)
        {
            if (!entry.IsEnabled)
            {
                return;
            }

            var target = entry.Target;
            ICommand? command;
            object? parameter;
            if (target != null && target.Command != null)
            {
                command = target.Command;
                parameter = target.CommandParameter;
            }
            else
            {
                command = entry.Command;
                parameter = entry.CommandParameter;
            }

            DismissMenuSearch();
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Closes the popup and pin but keeps the typed text. The dismissing flag suppresses the
        /// `TextChanged` and popup `Closed` handlers while this runs.
        /// </summary>
        private void CloseMenuSearch()
        {
            _menuSearchDismissing = true;
            try
            {
                CloseMenuSearchCore();
            }
            finally
            {
                _menuSearchDismissing = false;
            }
        }

        /// <summary>
        /// Like `CloseMenuSearch`, but it also empties the box. The resulting `TextChanged` is
        /// ignored because the flag is still set.
        /// </summary>
        private void DismissMenuSearch()
        {
            _menuSearchDismissing = true;
            try
            {
                CloseMenuSearchCore();
                if (MenuSearchBox != null)
                {
                    MenuSearchBox.Text = string.Empty;
                }
            }
            finally
            {
                _menuSearchDismissing = false;
            }
        }

        private void CloseMenuSearchCore()
        {
            ClearPinnedSearchEntry();
            if (MenuSearchResults != null)
            {
                MenuSearchResults.ItemsSource = null;
            }

            if (MenuSearchNoResults != null)
            {
                MenuSearchNoResults.Visibility = Visibility.Collapsed;
            }

            if (MenuSearchPopup != null)
            {
                MenuSearchPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Re-runs tool-tab enablement only when the regenerated list contains metadata for the
        /// active elevation and that metadata is not null. Updates for other elevations are
        /// ignored.
        /// </summary>
        private void OnElevationMetadataGenerated(ElevationsMetadataGeneratedEventArgs obj)
        {
            var currentElevation = _appService.ActiveElevation;
            if (currentElevation is not null)
            {
                var updatedMetadata =
                    obj.UpdatedMetadataList.FirstOrDefault(m => m is not null && m.ElevationId == currentElevation.Id);
                if (updatedMetadata != null && updatedMetadata.Metadata != null!)
                {
                    OnElevationOpened(currentElevation!);
                }
            }
        }

        /// <summary>
        /// For an active elevation, each bottom-group pane is decided in turn. On a punched
        /// opening, listed panes are disabled. If height, width or panel count is 0, only Elevation
        /// stays enabled and is selected. Otherwise the pane is enabled. A null elevation disables
        /// every pane. A missing `JobDataCache` throws.
        /// </summary>
        private void OnElevationOpened(ElevationWrapper? elevation)
        {
            if (elevation != null) // an elevation was opened
            {
                if (_appService.JobDataCache is null)
                {
                    throw new InvalidOperationException("Cannot open an elevation while JobDataCache is null.");
                }
                
                _appService.JobDataCache.Elevations.TryGetValue(elevation.Id, out ElevationDataCache? cache);

                SetToolTipsForToolTabs();
                _logger.LogDebug(
                    "Active elevation changed to '{Mark}'. StandardElevation={IsStandardType}. Enabling supported tool tabs.",
                    elevation.Code, !elevation.IsPunchOpening);

                // the bottomGroup contains the RadPanes for the various tool tabs. enable or disable them depending on the elevation
                foreach (var item in bottomGroup.Items)
                {                    
                    if (item is RadPane pane)
                    {
                        if (pane.Header == null)
                        {
                            throw new NullReferenceException("RadPane.Header must have a non-null value.");
                        }
                        var header = pane.Header.ToString();
                        if (header == null)
                        {
                            throw new NullReferenceException("RadPane.Header of type " +
                                                             pane.Header.GetType().Name + " has a toString method that returned null. It must have a non-null value.");
                        }
                        // Example: on a punched opening with width 0, "Merges" is disabled by the
                        // first rule. "Glass" is not in the list, so it falls to the zero-size
                        // check and is disabled there, while "Elevation" is enabled and selected.
                        if (elevation.IsPunchOpening && DisabledForPunchedOpeningTypeElevations.Contains(header))
                        {
                            pane.IsEnabled = false;
                        }
                        else if (elevation.OriginalHeight == 0 || elevation.OriginalWidth == 0 ||
                            elevation.NumberOfPanels == 0)
                        {
                            if (header == "Elevation")
                            {
                                pane.IsEnabled = true;
                                pane.IsSelected = true;
                            }

                            else pane.IsEnabled = false;
                        }
                        else pane.IsEnabled = true; // standard elevation with height/width > 0
                    }
                }
            }
            else //no elevation is active
            {
                // turn off the tool tabs
                _logger.LogDebug("No elevation is active, disabling tool tabs.");
                foreach (var pane in bottomGroup.Items.OfType<RadPane>())
                {
                    pane.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Sets the hover title text for known tool-tab headers. Panes whose header has no case
        /// here, such as "Joints" or "Annotations", keep their existing title.
        /// </summary>
        private void SetToolTipsForToolTabs()
        {
            foreach (var item in bottomGroup.Items)
            {
                if (item is RadPane pane)
                {
                    var header = pane.Header!.ToString();
                    if (header == "Elevation")
                    {
                        pane.Title =
                            "Elevation - Set the basic panel layout, sizing and framing system details.";
                    }

                    if (header == "Adjust Panels")
                    {
                        pane.Title =
                            "Adjust Panels - Add fixed height dimensions, fixed width dimensions or bulkheads to individual panels.";
                    }

                    if (header == "Horizontals")
                    {
                        pane.Title =
                            "Horizontals - Add horizontal mullions across selected panels.";
                    }


                    if (header == "Entrances")
                    {
                        pane.Title =
                            "Entrances - Add a new entrance/door to your elevation at selected panels.";
                    }

                    if (header == "Splices")
                    {
                        pane.Title =
                            "Splices - Add splices to vertical/horizontal elements of your elevation.";
                    }

                    if (header == "Rakes")
                    {
                        pane.Title =
                            "Rakes - Create angled panel shapes by drawing a raked boundary across the frame.";
                    }

                    if (header == "Merges")
                    {
                        pane.Title =
                            "Merges - Combine two or more adjacent panels together.";
                    }

                    if (header == "Alternate")
                    {
                        pane.Title =
                            "Alternate - Set specific vertical/horizonal elements to an alternate parts assembly defined in the Framing System menu.";
                    }

                    if (header == "Exclude")
                    {
                        pane.Title =
                            "Exclude - Disable specific vertical/horizontal elements in the elevation frame.";
                    }

                    if (header == "Glass")
                    {
                        pane.Title =
                            "Glass - Apply glass products to selected panels.";
                    }

                    if (header == "Labor")
                    {
                        pane.Title =
                            "Labor - Assign and modify a labor configuration to generate pricing estimates.";
                    }

                    if (header == "Stops/Adapters")
                    {
                        pane.Title =
                            "Stops/Adapters - Apply stop or operable window adapter options to selected daylight openings.";
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl+/ (the OEM question key) focuses the search box and selects its text. Otherwise,
        /// Escape asks the view model to cancel the current tab selection.
        /// </summary>
        private void EditorRoot_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemQuestion && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                MenuSearchBox != null)
            {
                MenuSearchBox.Focus();
                MenuSearchBox.SelectAll();
                e.Handled = true;
                return;
            }

            if (DataContext == null)
            {
                return;
            }

            if (DataContext is EditorViewModel viewModel && e.Key == Key.Escape)
            {
                viewModel.CancelTabSelection();
            }
        }

        /// <summary>
        /// Makes checkable menu items that share a Tag behave as a radio group. Checking one
        /// unchecks every sibling under the same parent whose Tag is equal.
        /// </summary>
        private void RadMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            if (e.OriginalSource is RadMenuItem item && item.IsCheckable && item.Tag != null)
            {
                var siblings = GetSiblingGroupItems(item);
                if (siblings != null)
                {
                    foreach (var sibling in siblings)
                    {
                        if (!ReferenceEquals(sibling, item))
                        {
                            sibling.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the generated containers under the same parent item whose Tag equals the current
        /// one, including the current item. Items without a generated container are skipped.
        /// Top-level items, which have no parent menu item, return null.
        /// </summary>
        private List<RadMenuItem>? GetSiblingGroupItems(RadMenuItem currentItem)
        {
            var parent = currentItem.ParentOfType<RadMenuItem>();
            if (parent == null)
            {
                return null;
            }

            var siblings = new List<RadMenuItem>();
            foreach (var item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is RadMenuItem container &&
                    container.Tag != null && container.Tag.Equals(currentItem.Tag))
                {
                    siblings.Add(container);
                }
            }

            return siblings;
        }

        /// <summary>
        /// Removes search highlights only while the search popup is closed, then moves focus back
        /// to the docking control.
        /// </summary>
        private void RadMenu_LostFocus(object sender, RoutedEventArgs e)
        {
            if (MenuSearchPopup == null || !MenuSearchPopup.IsOpen)
            {
                ClearAllSearchHighlights();
            }

            Docking.Focus();
        }

        /// <summary>
        /// Only logs the received item. Nothing else happens in response to the event here.
        /// </summary>
        private void OnQuickAccessItemExecute(ReportsExplorerItemExecuteEventPayload payload)
        {
            _logger.LogDebug($"QuickAccessItemExecuteEvent received: {payload.Name} ({payload.ItemType})");
        }
    }
}
