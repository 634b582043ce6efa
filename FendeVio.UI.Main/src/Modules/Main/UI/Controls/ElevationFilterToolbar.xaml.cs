/*
 * Exposes three two-way bindable flags for an elevation filter toolbar and a bubbling SplitClicked
 * routed event. While IsChained is true, the two change callbacks keep
 * IsActiveElevationFilterEnabled and IsSplitEnabled equal. A change to the active-elevation flag
 * copies its value into the split flag and raises SplitClicked, while a change to the split flag
 * only copies its value back. The shared _chainingInProgress flag stops each callback from
 * re-entering the other. The split button handler raises SplitClicked directly, whatever the flags
 * hold.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;

namespace FendeVio.Modules.Main.UI.Controls
{
    public partial class ElevationFilterToolbar : UserControl
    {
        /// <summary>
        /// Bubbling, so an ancestor element can handle SplitClicked for any toolbar inside it; the
        /// CLR event below only forwards to AddHandler and RemoveHandler.
        /// </summary>
        public static readonly RoutedEvent SplitClickedEvent =
            EventManager.RegisterRoutedEvent(nameof(SplitClicked), RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(ElevationFilterToolbar));

        public event RoutedEventHandler SplitClicked
        {
            add => AddHandler(SplitClickedEvent, value);
            remove => RemoveHandler(SplitClickedEvent, value);
        }

        /// <summary>
        /// Binds two-way by default, so values written by the chaining callbacks flow back to the
        /// bound source without Mode=TwoWay in the binding.
        /// </summary>
        public static readonly DependencyProperty IsActiveElevationFilterEnabledProperty =
            DependencyProperty.Register(nameof(IsActiveElevationFilterEnabled), typeof(bool),
                typeof(ElevationFilterToolbar),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsActiveElevationChanged));

        public static readonly DependencyProperty IsSplitEnabledProperty =
            DependencyProperty.Register(nameof(IsSplitEnabled), typeof(bool),
                typeof(ElevationFilterToolbar),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsSplitChanged));

        /// <summary>
        /// Has no change callback, so toggling IsChained does not bring the two flags into line;
        /// they only start tracking each other on their next change.
        /// </summary>
        public static readonly DependencyProperty IsChainedProperty =
            DependencyProperty.Register(nameof(IsChained), typeof(bool),
                typeof(ElevationFilterToolbar),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ElevationFilterToolbar()
        {
            InitializeComponent();
        }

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

        /// <summary>
        /// True only while a callback is writing the other flag. That write re-fires the other
        /// flag's callback synchronously, which sees this flag and returns instead of writing back.
        /// </summary>
        private bool _chainingInProgress;

        private static void OnIsActiveElevationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (ElevationFilterToolbar)d;
            DebugTracer.Write(DebugCategory.UiEvents, () =>
                $"[ElevationFilterToolbar] IsActiveElevation: {e.OldValue} → {e.NewValue} " +
                $"(isChained={ctrl.IsChained} chainingInProgress={ctrl._chainingInProgress} isSplit={ctrl.IsSplitEnabled})");
            // Example with IsChained true: the active flag goes false→true, the guard is set,
            // IsSplitEnabled becomes true (its callback returns early), SplitClicked is raised,
            // and finally clears the guard even if a handler throws.
            if (ctrl._chainingInProgress) return;
            if (!ctrl.IsChained) return;
            ctrl._chainingInProgress = true;
            try
            {
                var newVal = (bool)e.NewValue;
                DebugTracer.Write(DebugCategory.UiEvents, () =>
                    $"[ElevationFilterToolbar] chain: ActiveElevation={newVal} → setting IsSplitEnabled={newVal} and raising SplitClicked");
                ctrl.IsSplitEnabled = newVal;
                // Raised after the split flag is written, so SplitClicked handlers already see
                // both flags equal.
                ctrl.RaiseEvent(new RoutedEventArgs(SplitClickedEvent, ctrl));
            }
            finally { ctrl._chainingInProgress = false; }
        }

        private static void OnIsSplitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (ElevationFilterToolbar)d;
            DebugTracer.Write(DebugCategory.UiEvents, () =>
                $"[ElevationFilterToolbar] IsSplit: {e.OldValue} → {e.NewValue} " +
                $"(isChained={ctrl.IsChained} chainingInProgress={ctrl._chainingInProgress} isActiveElevation={ctrl.IsActiveElevationFilterEnabled})");
            // A split change that starts here never raises SplitClicked: the write below re-enters
            // OnIsActiveElevationChanged, and the guard stops it before it reaches the raise.
            if (ctrl._chainingInProgress) return;
            if (!ctrl.IsChained) return;
            ctrl._chainingInProgress = true;
            try
            {
                var newVal = (bool)e.NewValue;
                DebugTracer.Write(DebugCategory.UiEvents, () =>
                    $"[ElevationFilterToolbar] chain: IsSplit={newVal} → setting IsActiveElevationFilterEnabled={newVal}");
                ctrl.IsActiveElevationFilterEnabled = newVal;
            }
            finally { ctrl._chainingInProgress = false; }
        }

        private void OnSplitButtonClick(object sender, RoutedEventArgs e)
        {
            DebugTracer.Write(DebugCategory.UiEvents,
                $"[ElevationFilterToolbar] SplitButton clicked (isSplit={IsSplitEnabled} isActiveElevation={IsActiveElevationFilterEnabled} isChained={IsChained})");
            // Marking the click handled stops the button's Click from bubbling further; listeners
            // get the SplitClicked event raised from the toolbar instead.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(SplitClickedEvent, this));
        }
    }
}
