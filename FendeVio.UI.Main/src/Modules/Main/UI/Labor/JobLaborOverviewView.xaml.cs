/*
 * Code-behind for the labor overview. It connects the view model to the elevation grid and the
 * line-item grid while the control is loaded. On load it hands the view model two scroll
 * callbacks, watches the filter-by-active-elevation flag and mirrors the SelectedElevations
 * collection. On unload it detaches the two event handlers. Grid selection and the view model's
 * selection are copied both ways under a shared flag. Line-item edit events go to the view model,
 * and the split button goes through PaneSplitHelper.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Labor
{
    public partial class JobLaborOverviewView : UserControl
    {
        public JobLaborOverviewView()
        {
            InitializeComponent();
            // Each Loaded subscribes to the view model and each Unloaded unsubscribes, so the
            // handlers stay paired when the control is loaded again.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is JobLaborOverviewViewModel vm)
            {
                Core.Infrastructure.Diagnostics.DebugTracer.Write(Core.Infrastructure.Diagnostics.DebugCategory.UI,
                    () => $"[LaborOverviewView] Loaded. VM.IsSplitEnabled={vm.IsSplitEnabled} " +
                          $"VM.IsFilterByActiveElevation={vm.IsFilterByActiveElevationEnabled} " +
                          $"VM.IsChained={vm.IsChained} " +
                          $"Parent={Parent?.GetType().Name ?? "null"}");
                // The callbacks are assigned rather than added, so repeated loads replace them
                // instead of stacking them.
                vm.ScrollToItemRequested = ScrollToItem;
                vm.ScrollToLineItemRequested = ScrollToLineItem;
                vm.PropertyChanged += OnViewModelPropertyChanged;
                vm.SelectedElevations.CollectionChanged += OnSelectedElevationsChanged;
                // CollectionChanged reports only later changes, so the current selection is pushed
                // into the grid once here. The null event args are never read.
                OnSelectedElevationsChanged(vm.SelectedElevations, null);
                // The panel layout is applied at once to match the flag's current value.
                SyncElevationPanelVisibility(vm);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is JobLaborOverviewViewModel vm)
            {
                Core.Infrastructure.Diagnostics.DebugTracer.Write(Core.Infrastructure.Diagnostics.DebugCategory.UI,
                    () => $"[LaborOverviewView] Unloaded. VM.IsSplitEnabled={vm.IsSplitEnabled} " +
                          $"VM.IsFilterByActiveElevation={vm.IsFilterByActiveElevationEnabled} " +
                          $"Parent={Parent?.GetType().Name ?? "null"}");
                // Only the two event handlers are detached; the scroll callbacks assigned in
                // OnLoaded stay set on the view model.
                vm.PropertyChanged -= OnViewModelPropertyChanged;
                vm.SelectedElevations.CollectionChanged -= OnSelectedElevationsChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property change is ignored.
            if (e.PropertyName is nameof(JobLaborOverviewViewModel.IsFilterByActiveElevationEnabled)
                && DataContext is JobLaborOverviewViewModel vm)
            {
                Core.Infrastructure.Diagnostics.DebugTracer.Write(Core.Infrastructure.Diagnostics.DebugCategory.UI,
                    () => $"[LaborOverviewView] IsFilterByActiveElevationEnabled changed → {vm.IsFilterByActiveElevationEnabled}. Syncing panel visibility.");
                SyncElevationPanelVisibility(vm);
            }
        }

        // Hides the entire elevation panel (left column + splitter) when filter-by-active-elevation
        // is on, collapsing the body grid to the line items column operating at 100 %.
        private void SyncElevationPanelVisibility(JobLaborOverviewViewModel vm)
        {
            bool isSoloMode = vm.IsFilterByActiveElevationEnabled;

            // Outside solo mode, column 0 and column 2 split the leftover width 1:2. For example,
            // with 900 px left after the Auto splitter column, the elevations get 300 px and the
            // line items get 600 px.
            ContentGrid.ColumnDefinitions[0].Width = isSoloMode
                ? new GridLength(0, GridUnitType.Pixel)
                : new GridLength(1, GridUnitType.Star);

            ContentGrid.ColumnDefinitions[1].Width = isSoloMode
                ? new GridLength(0, GridUnitType.Pixel)
                : GridLength.Auto;

            // Always restore unselected column to 2× when exiting solo mode — defensive against
            // stale width if the active elevation was deleted while solo mode was on.
            if (!isSoloMode)
            {
                ContentGrid.ColumnDefinitions[2].Width = new GridLength(2, GridUnitType.Star);
            }

            // Besides zeroing the column widths, the border and the splitter are also collapsed.
            ElevationsBorder.Visibility = isSoloMode ? Visibility.Collapsed : Visibility.Visible;
            MainSplitter.Visibility = isSoloMode ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ScrollToItem(ElevationWithLaborViewModel item)
        {
            // The scroll is queued at Background priority. WPF runs that priority only after
            // queued work with higher priority, such as layout and rendering.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ElevationsGrid.ScrollIntoViewAsync(item, null);
            }), DispatcherPriority.Background);
        }

        private void ScrollToLineItem(ElevationLaborLineItemViewModel item)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Once the row is in view, editing starts on it, but only if it is a GridViewRow.
                LineItemsGrid.ScrollIntoViewAsync(item, (row) =>
                {
                    if (row is GridViewRow gridRow)
                        gridRow.BeginEdit();
                });
            }), DispatcherPriority.Background);
        }

        private void OnSplitClicked(object sender, RoutedEventArgs e)
        {
            Core.Infrastructure.Diagnostics.DebugTracer.Write(Core.Infrastructure.Diagnostics.DebugCategory.UI,
                () => $"[LaborOverviewView] OnSplitClicked — Toolbar.IsSplitEnabled={Toolbar.IsSplitEnabled} Parent={Parent?.GetType().Name ?? "null"}");

            // Apply receives the requested split state and returns the state actually in effect.
            bool actual = Controls.PaneSplitHelper.Apply(this, Toolbar.IsSplitEnabled);

            Core.Infrastructure.Diagnostics.DebugTracer.Write(Core.Infrastructure.Diagnostics.DebugCategory.UI,
                () => $"[LaborOverviewView] OnSplitClicked — PaneSplitHelper returned actual={actual}. " +
                      $"Correcting toolbar: {(actual != Toolbar.IsSplitEnabled ? $"IsSplitEnabled {Toolbar.IsSplitEnabled} → {actual}" : "no correction needed")}");

            // If no parent found, correct the toolbar so its icon reflects reality
            if (actual != Toolbar.IsSplitEnabled)
                Toolbar.IsSplitEnabled = actual;
        }



        /// <summary>
        /// This handler and the two below pass the grid's event args to the view model. They do
        /// nothing when the DataContext is not a JobLaborOverviewViewModel.
        /// </summary>
        private void LineItemsGrid_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            if (DataContext is JobLaborOverviewViewModel vm)
                vm.OnLineItemsAddingNewDataItem(e);
        }

        private void LineItemsGrid_RowValidating(object sender, GridViewRowValidatingEventArgs e)
        {
            if (DataContext is JobLaborOverviewViewModel vm)
                vm.OnLineItemRowValidating(e);
        }

        private void LineItemsGrid_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            if (DataContext is JobLaborOverviewViewModel vm)
                vm.OnLineItemRowEditEnded(e);
        }

        /// <summary>
        /// The elevation grid's selection and the view model's SelectedElevations follow each
        /// other; the flag stops each copy from echoing back.
        /// </summary>
        private bool _syncingSelection;

        /// <summary>
        /// The view model's collection is rebuilt from scratch. Clearing it and then adding each
        /// item raises one CollectionChanged per call, and OnSelectedElevationsChanged skips every
        /// one while the flag is set.
        /// </summary>
        private void ElevationsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (_syncingSelection || DataContext is not JobLaborOverviewViewModel vm)
                return;
            _syncingSelection = true;
            vm.SelectedElevations.Clear();
            foreach (var item in ElevationsGrid.SelectedItems)
                vm.SelectedElevations.Add(item);
            _syncingSelection = false;
        }

        /// <summary>
        /// The sender is cast to ObservableCollection&lt;object&gt;, and the grid selection is
        /// rebuilt in full whatever the change was. SelectionChanged events raised during the
        /// rebuild are skipped because of the flag.
        /// </summary>
        private void OnSelectedElevationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncingSelection)
                return;
            _syncingSelection = true;
            ElevationsGrid.SelectedItems.Clear();
            foreach (var item in (ObservableCollection<object>)sender)
                ElevationsGrid.SelectedItems.Add(item);
            _syncingSelection = false;
        }

        private void AddLineItem_Clicked(object sender, RoutedEventArgs e)
        {
            // Inserting the row raises the grid's AddingNewDataItem event, which is passed to the
            // view model by the handler above.
            LineItemsGrid.BeginInsert();
        }
    }
}
