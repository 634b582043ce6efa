/*
 * Code-behind for the labor overview view. It connects the view model to the view on Loaded and
 * detaches the property-change handler on Unloaded. Changes to the view model's
 * filter-by-active-elevation flag collapse or restore the elevation column and splitter. Scroll
 * requests from the view model are queued at background dispatcher priority, and a scroll to a
 * line item also opens that row for editing. Grid add, validate and edit-end events go to the view
 * model, and the split toggle is corrected to the state PaneSplitHelper reports.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Modules.Main.UI.Controls;

namespace FendeVio.Modules.Main.UI.Labor
{
    /// <summary>
    /// Interaction logic for JobLaborOverviewView.xaml
    /// </summary>
    public partial class JobLaborOverviewView : UserControl
    {
        public JobLaborOverviewView()
        {
            InitializeComponent();
            // Loaded and Unloaded can each fire more than once in a control's life, so wiring is
            // attached and detached per cycle instead of once here.
            Loaded   += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // If DataContext is not the overview view model, nothing is wired, and every
            // forwarding handler below also does nothing.
            if ( DataContext is JobLaborOverviewViewModel vm )
            {
                DebugTracer.Write(DebugCategory.ActiveElevation, () =>
                    $"[LaborOverviewView] Loaded. VM.IsSplitEnabled={vm.IsSplitEnabled} " +
                    $"VM.IsFilterByActiveElevation={vm.IsFilterByActiveElevationEnabled} " +
                    $"VM.IsChained={vm.IsChained} " +
                    $"Parent={Parent?.GetType().Name ?? "null"}");

                // The callbacks are assigned rather than added, so loading again replaces them
                // instead of stacking duplicates.
                vm.ScrollToItemRequested    = ScrollToItem;
                vm.ScrollToLineItemRequested = ScrollToLineItem;
                vm.PropertyChanged += OnViewModelPropertyChanged;

                // Apply panel collapse state immediately — covers the case where the VM
                // was set to "filter by active elevation" before this view was loaded.
                SyncElevationPanelVisibility( vm );
            }
        }

        private void OnUnloaded( object sender, RoutedEventArgs e )
        {
            if ( DataContext is JobLaborOverviewViewModel vm )
            {
                DebugTracer.Write(DebugCategory.ActiveElevation, () =>
                    $"[LaborOverviewView] Unloaded. VM.IsSplitEnabled={vm.IsSplitEnabled} " +
                    $"VM.IsFilterByActiveElevation={vm.IsFilterByActiveElevationEnabled} " +
                    $"Parent={Parent?.GetType().Name ?? "null"}");

                vm.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Other property changes are ignored; the view model is taken from DataContext, not
            // from sender.
            if ( e.PropertyName == nameof( JobLaborOverviewViewModel.IsFilterByActiveElevationEnabled ) &&
                 DataContext is JobLaborOverviewViewModel vm )
            {
                DebugTracer.Write(DebugCategory.ActiveElevation, () =>
                    $"[LaborOverviewView] IsFilterByActiveElevationEnabled changed → {vm.IsFilterByActiveElevationEnabled}. Syncing panel visibility.");
                SyncElevationPanelVisibility( vm );
            }
        }

        // ---------------- Helpers ----------------

        /// <summary>
        /// Collapses the elevation panel and splitter when "filter by active elevation" is enabled,
        /// and restores them otherwise. Called on attach and whenever the filter toggle changes.
        /// </summary>
        private void SyncElevationPanelVisibility( JobLaborOverviewViewModel vm )
        {
            bool isFilterMode = vm.IsFilterByActiveElevationEnabled;

            // Column 0 = left/elevation panel, Column 1 = GridSplitter, Column 2 = line items.
            ContentGrid.ColumnDefinitions[0].Width = isFilterMode ? new GridLength( 0 ) : new GridLength( 1, GridUnitType.Star );
            // In filter mode, columns 0 and 1 shrink to zero and column 2's star width takes all
            // the space.
            ContentGrid.ColumnDefinitions[1].Width = isFilterMode ? new GridLength( 0 ) : GridLength.Auto;
            // Dragging the splitter can leave column 2 at a fixed width, so leaving filter mode
            // resets it to 2*, restoring the 1:2 ratio against column 0.
            if ( !isFilterMode )
            {
                // Restore the line-items column to its star width.
                ContentGrid.ColumnDefinitions[2].Width = new GridLength( 2, GridUnitType.Star );
            }

            // The elements are also collapsed so they neither render nor take input while their
            // columns are zero width.
            ElevationsBorder.Visibility = isFilterMode ? Visibility.Collapsed : Visibility.Visible;
            MainSplitter.Visibility     = isFilterMode ? Visibility.Collapsed : Visibility.Visible;
        }

        // ---------------- Event handlers ----------------

        private void ScrollToItem( ElevationWithLaborViewModel item )
        {
            // BeginInvoke returns at once, and Background priority runs after pending layout and
            // render work, so the grid has updated its rows before scrolling; null means no
            // callback after the scroll.
            Dispatcher.BeginInvoke( new Action( () =>
                ElevationsGrid.ScrollIntoViewAsync( item, null ) ), DispatcherPriority.Background );
        }

        private void ScrollToLineItem( ElevationLaborLineItemViewModel item )
        {
            // Deferred the same way; the callback gets the realized row and starts editing only
            // when it is a GridViewRow.
            Dispatcher.BeginInvoke( new Action( () =>
                LineItemsGrid.ScrollIntoViewAsync( item, row =>
                {
                    // Put the scrolled-to row into edit mode so the
                    // estimator can start typing the line item immediately.
                    if ( row is GridViewRow gridRow )
                        gridRow.BeginEdit();
                } ) ), DispatcherPriority.Background );
        }

        // ---------------- Split toggle ----------------

        private void OnSplitClicked( object sender, RoutedEventArgs e )
        {
            DebugTracer.Write(DebugCategory.ActiveElevation, () =>
                $"[LaborOverviewView] OnSplitClicked — Toolbar.IsSplitEnabled={Toolbar.IsSplitEnabled} " +
                $"Parent={Parent?.GetType().Name ?? "null"}");

            // PaneSplitHelper reports the split state it actually applied;
            // the toolbar is corrected if it differs from the requested one.
            bool actual = PaneSplitHelper.Apply( this, Toolbar.IsSplitEnabled );

            DebugTracer.Write( DebugCategory.ActiveElevation, () =>
                $"[LaborOverviewView] OnSplitClicked — PaneSplitHelper returned actual={actual}. " +
                $"Correcting toolbar: {( actual != Toolbar.IsSplitEnabled ? $"IsSplitEnabled {Toolbar.IsSplitEnabled} → {actual}" : "no correction needed" )}" );
            // The toolbar is written only when it differs. Example: the toolbar requests true, the
            // helper returns false, so IsSplitEnabled becomes false.
            if ( actual != Toolbar.IsSplitEnabled )
                Toolbar.IsSplitEnabled = actual;
        }

        /// <summary>
        /// These grid handlers only forward the Telerik event args to the view model when
        /// DataContext has that type, so the grid's editing rules live in the view model.
        /// </summary>
        private void LineItemsGrid_AddingNewDataItem( object sender, GridViewAddingNewEventArgs e )
        {
           if (DataContext is JobLaborOverviewViewModel vm)
            {
                vm.OnLineItemsAddingNewDataItem(e);
            }
        }

        private void LineItemsGrid_RowValidating( object sender, GridViewRowValidatingEventArgs e )
        {
            if ( DataContext is JobLaborOverviewViewModel vm )
            {
                vm.OnLineItemRowValidating( e );
            }
        }

        private void LineItemsGrid_RowEditEnded( object sender, GridViewRowEditEndedEventArgs e )
        {
            if ( DataContext is JobLaborOverviewViewModel vm )
            {
                vm.OnLineItemRowEditEnded(e);
            }
        }

        private void AddLineItem_Clicked( object sender, RoutedEventArgs e )
        {
            // BeginInsert starts a new-row insert in the grid, which raises AddingNewDataItem, so
            // the new item passes through the handler above.
            LineItemsGrid.BeginInsert();
        }

    }
}
