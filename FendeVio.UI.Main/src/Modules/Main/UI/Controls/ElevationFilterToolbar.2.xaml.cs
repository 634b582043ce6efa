using System.Windows;
using System.Windows.Controls;
using FendeVio.Core.Infrastructure.Diagnostics;

namespace FendeVio.Modules.Main.UI.Controls;

/// <summary>
/// Reusable filter/split toolbar control.
///
/// Exposes three host-controlled dependency properties, each binding two-way by default:
/// <list type="bullet">
///   <item><see cref="IsActiveElevationFilterEnabled"/> — the active elevation filter state.</item>
///   <item><see cref="IsSplitEnabled"/>                — the pane-split state.</item>
///   <item><see cref="IsChained"/>                     — when <c>true</c>, the two toggles are
///         chained so that changing one sets the other to the same value. Default <c>false</c>.</item>
/// </list>
/// One routed event is raised when the user clicks the split <c>ToggleButton</c>:
/// <list type="bullet"><item><see cref="SplitClickedEvent"/></item></list>
///
/// Chaining rule (when <see cref="IsChained"/> = true, and not mid-chain):
///   • <see cref="IsActiveElevationFilterEnabled"/> changes → also sets the Split state
///     and fires <see cref="SplitClickedEvent"/>.
///   • The Split state changes → also sets <see cref="IsActiveElevationFilterEnabled"/> to the same value.
/// The <c>_chainingInProgress</c> guard prevents the inner set from re-entering the handlers.
/// </summary>
public partial class ElevationFilterToolbar : UserControl
{
    public ElevationFilterToolbar()
    {
        InitializeComponent();
    }

    // ── Routed event: toggle clicked ─────────────────────────────────────────

    public static readonly RoutedEvent SplitClickedEvent =
        EventManager.RegisterRoutedEvent(nameof(SplitClicked), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ElevationFilterToolbar));

    /// <summary>
    /// Bubbling event, raised both by the split button and by the chaining handler.
    /// </summary>
    public event RoutedEventHandler SplitClicked
    {
        add    => AddHandler(SplitClickedEvent, value);
        remove => RemoveHandler(SplitClickedEvent, value);
    }

    // ── Dependency properties ────────────────────────────────────────────────

    public static readonly DependencyProperty IsActiveElevationFilterEnabledProperty =
        DependencyProperty.Register(
            nameof(IsActiveElevationFilterEnabled),
            typeof(bool),
            typeof(ElevationFilterToolbar),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIsActiveElevationChanged));

    public static readonly DependencyProperty IsSplitEnabledProperty =
        DependencyProperty.Register(
            nameof(IsSplitEnabled),
            typeof(bool),
            typeof(ElevationFilterToolbar),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIsSplitChanged));

    /// <summary>
    /// Two-way by default so a host binding can turn chaining on or off without extra binding
    /// settings.
    /// </summary>
    public static readonly DependencyProperty IsChainedProperty =
        DependencyProperty.Register(
            nameof(IsChained),
            typeof(bool),
            typeof(ElevationFilterToolbar),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public bool IsActiveElevationFilterEnabled
    {
        get => (bool)GetValue(IsActiveElevationFilterEnabledProperty);
        set => SetValue(IsActiveElevationFilterEnabledProperty, value);
    }

    public bool IsSplitEnabled
    {
        get => (bool)GetValue(IsSplitEnabledProperty);
        set => SetValue(IsSplitEnabledProperty, value);
    }

    public bool IsChained
    {
        get => (bool)GetValue(IsChainedProperty);
        set => SetValue(IsChainedProperty, value);
    }

    // ── Chaining guard ───────────────────────────────────────────────────────
    private bool _chainingInProgress;

    // ── Dependency-property change handlers ──────────────────────────────────

    private static void OnIsActiveElevationChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var ctrl = (ElevationFilterToolbar)d;
        DebugTracer.Write(DebugCategory.ElevationExplorer,
            () => $"[ElevationFilterToolbar] IsActiveElevation: {e.OldValue} → {e.NewValue} " +
                  $"(isChained={ctrl.IsChained} chainingInProgress={ctrl._chainingInProgress} isSplit={ctrl.IsSplitEnabled})");

        // The guard stops the inner set from bouncing back into this handler and raising
        // SplitClicked twice.
        if (ctrl._chainingInProgress) return;
        if (!ctrl.IsChained) return;

        ctrl._chainingInProgress = true;
        try
        {
            var isActive = (bool)e.NewValue;
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[ElevationFilterToolbar] chain: ActiveElevation={isActive} → setting IsSplitEnabled={isActive} and raising SplitClicked");
            // If IsSplitEnabled already equals the new value, no split change handler runs, but
            // SplitClicked is still raised.
            ctrl.IsSplitEnabled = isActive;
            ctrl.RaiseEvent(new RoutedEventArgs(SplitClickedEvent, ctrl));
        }
        finally
        {
            // Cleared in finally so an exception in a listener does not leave chaining disabled
            // for good.
            ctrl._chainingInProgress = false;
        }
    }

    private static void OnIsSplitChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var ctrl = (ElevationFilterToolbar)d;
        DebugTracer.Write(DebugCategory.ElevationExplorer,
            () => $"[ElevationFilterToolbar] IsSplit: {e.OldValue} → {e.NewValue} " +
                  $"(isChained={ctrl.IsChained} chainingInProgress={ctrl._chainingInProgress} isActiveElevation={ctrl.IsActiveElevationFilterEnabled})");

        if (ctrl._chainingInProgress) return;
        if (!ctrl.IsChained) return;

        ctrl._chainingInProgress = true;
        try
        {
            var isSplit = (bool)e.NewValue;
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[ElevationFilterToolbar] chain: IsSplit={isSplit} → setting IsActiveElevationFilterEnabled={isSplit}");
            // Unlike the other handler, this direction raises no SplitClicked, because split
            // changes are expected to come from the button that already raised it.
            ctrl.IsActiveElevationFilterEnabled = isSplit;
        }
        finally
        {
            ctrl._chainingInProgress = false;
        }
    }

    // ── Button click — raise event ───────────────────────────────────────────
    // The routed event is raised; chaining is handled by the DP change handlers.

    private void OnSplitButtonClick(object sender, RoutedEventArgs e)
    {
        DebugTracer.Write(DebugCategory.ElevationExplorer,
            $"[ElevationFilterToolbar] SplitButton clicked (isSplit={IsSplitEnabled} isActiveElevation={IsActiveElevationFilterEnabled} isChained={IsChained})");
        // Marked handled so the button's own Click stops here; listeners get SplitClicked instead.
        e.Handled = true;
        RaiseEvent(new RoutedEventArgs(SplitClickedEvent, this));
    }
}
