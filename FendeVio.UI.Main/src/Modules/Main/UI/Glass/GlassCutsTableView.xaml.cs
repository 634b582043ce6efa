/*
 * Code-behind for a view that shows glass cuts in two Telerik grids: a full list and a grouped
 * list, with the view model's mode choosing which one is active. The constructor hooks view-model
 * property changes, both grids' item collections, each grid's Loaded event and the control's
 * Unloaded event. Each grid's column layout is restored on its own Loaded event and saved for both
 * grids on Unloaded, each under its own file basename. Committed cell edits, row selection and row
 * deletion are passed to the view model's commands or methods rather than handled in the grid.
 */
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Controls;
using FendeVio.Modules.Reports.Data.FinalGlass;
using CalvaVex.MVVM.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using GridViewCell = Telerik.Windows.Controls.GridView.GridViewCell;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace FendeVio.Modules.Main.UI.Glass;

/// <summary>
/// Interaction logic for GlassCutsTableView.xaml
/// </summary>
public partial class GlassCutsTableView : UserControl
{
    /// <summary>
    /// Set the first time the full-list grid's search control is wired, so that wiring happens only
    /// once.
    /// </summary>
    private bool _isLoaded;
    private readonly IAppService _appService;
    private readonly IErrorLogger _errorLogger;
    private readonly IFileService _fileService;

    public GlassCutsTableView(IAppService appService, IErrorLogger errorLogger, IFileService fileService)
    {
        // The next statements cast DataContext to GlassCutsTableViewModel, so the XAML must have
        // set it by now; a null DataContext throws NullReferenceException when the handler is
        // attached.
        InitializeComponent();
        _fileService = fileService;
        ((GlassCutsTableViewModel)DataContext).PropertyChanged += GlassCutsTableView_PropertyChanged;
        _appService = appService;
        _errorLogger = errorLogger;
        // Both grids report item changes here, but the counts are always read from the active grid
        // only.
        PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
        GroupedGridView.Items.CollectionChanged += OnCollectionChanged;
        Unloaded += Control_Unloaded;
        PickerViewGridView.Loaded += GridView_Loaded;
        GroupedGridView.Loaded += GroupedGridView_Loaded;
    }

    /// <summary>
    /// Separate basenames let each grid keep its own saved column layout.
    /// </summary>
    private const string LAYOUT_FILE_BASENAME = "GlassCutTableView";
    private const string GROUPED_LAYOUT_FILE_BASENAME = "GlassCutTableView.Grouped";

    /// <summary>
    /// Casts on every access, so it throws InvalidCastException if DataContext is some other type.
    /// </summary>
    private GlassCutsTableViewModel ViewModel => (GlassCutsTableViewModel)DataContext;

    /// <summary>The grid for the current view mode: <see cref="PickerViewGridView"/> for the
    /// full list, <see cref="GroupedGridView"/> when grouped. Printing and the result
    /// counter go through this so they follow the active view.</summary>
    private RadGridView ActiveGrid => ViewModel.IsGroupedMode ? GroupedGridView : PickerViewGridView;

    public void OnClearFilters()
    {
    }

    private void OnCollectionChanged(object sender, EventArgs e)
    {
        // Called whenever either grid's items change, including changes from filtering.
        UpdateResultCounts();
    }

    private void UpdateResultCounts()
    {
        // Without this check ViewModel would be null and the assignments below would throw.
        if (DataContext is null)
        {
            return;
        }

        var activeGrid = ActiveGrid;
        // Items.Count and Items.TotalItemCount are written as separate values, so the view can
        // show both the displayed count and the total.
        ViewModel.DisplayedResults = activeGrid.Items.Count;
        ViewModel.TotalResults = activeGrid.Items.TotalItemCount;
    }

    private void GridView_Loaded(object sender, RoutedEventArgs e) => LoadLayout(PickerViewGridView, LAYOUT_FILE_BASENAME);

    private void GroupedGridView_Loaded(object sender, RoutedEventArgs e) => LoadLayout(GroupedGridView, GROUPED_LAYOUT_FILE_BASENAME);

    private void LoadLayout(RadGridView grid, string basename)
    {
        // Schedule the layout apply at ContextIdle priority (deferred) so
        // the Loaded event handler returns immediately.
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
        {
            // A new service is created for each call; any exception is passed to the error logger
            // instead of escaping from the dispatcher callback.
            var gridLayoutService = new GridLayoutService(_fileService, _errorLogger);
            try { gridLayoutService.LoadLayoutFor(grid, basename); }
            catch (Exception ex) { _errorLogger.Catch(ex, false); }
        });
    }


    private void Control_Unloaded(object sender, RoutedEventArgs e)
    {
        // Both layouts are saved whichever grid is active, so a grid that was never shown still
        // has its layout written.
        SaveLayout(PickerViewGridView, LAYOUT_FILE_BASENAME);
        SaveLayout(GroupedGridView, GROUPED_LAYOUT_FILE_BASENAME);
    }

    private void SaveLayout(RadGridView grid, string basename)
    {
        // Unlike loading, saving runs at once; a failure is logged, so the second save in
        // Control_Unloaded still runs.
        var gridLayoutService = new GridLayoutService(_fileService, _errorLogger);
        try { gridLayoutService.SaveLayoutFor(grid, basename); }
        catch (Exception ex) { _errorLogger.Catch(ex, false); }
    }

    private void GlassCutsTableView_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {

        if (e.PropertyName == nameof(GlassCutsTableViewModel.SelectedItem))
        {
            // Only the full-list grid is scrolled; the completion callback does nothing.
            var selectedItem = ViewModel.SelectedItem;

            if (selectedItem is not null)
            {
                PickerViewGridView.ScrollIntoViewAsync(selectedItem, _ => { }, null);
            }
        }
        else if (e.PropertyName == nameof(GlassCutsTableViewModel.ViewMode))
        {
            // Both calls are guarded by one-time flags, so only the first mode change wires each
            // search control; later calls only refresh the counts.
            OnGridViewLoaded(PickerViewGridView, new RoutedEventArgs());
            OnGroupedGridViewLoaded(GroupedGridView, new RoutedEventArgs());
            // ActiveGrid may now point at the other grid, so the counts are read again.
            UpdateResultCounts();
        }
    }

    private void OnCellEditEnded(object? sender, GridViewCellEditEndedEventArgs args)
    {
        // Cancelled edits are ignored.
        if (DataContext is null || args.EditAction != GridViewEditAction.Commit) return;

        var viewModel = (GlassCutsTableViewModel)DataContext;
        string uniqueName = args.Cell.DataColumn.UniqueName;
        GlassCutsDataRow row = (GlassCutsDataRow)args.Cell.DataContext;

        // Description edits are forwarded under the name SelectedGlassProduct before the
        // unchanged-value check, so they reach the command even when the value did not change.
        if (string.Equals(uniqueName, "Description", StringComparison.Ordinal))
        {
            viewModel.CellEditedCommand.Execute(new GlassCellEditedCommandParameters(
                "SelectedGlassProduct",
                args.OldData,
                args.NewData,
                row));
            return;
        }

        // Skips edits that leave the value unchanged: both null, or old equal to new (100 to 100).
        // Null to 5 passes on.
        if ((ReferenceEquals(args.OldData, null) && ReferenceEquals(args.NewData, null))
            || (!ReferenceEquals(args.OldData, null) && args.OldData.Equals(args.NewData)))
            return;

        // These three columns go through CellEditedCommand with the column name; any other changed
        // column calls UpdateGlassProduct on the row instead.
        if (string.Equals(uniqueName, "Height", StringComparison.Ordinal)
            || string.Equals(uniqueName, "Width", StringComparison.Ordinal)
            || string.Equals(uniqueName, "Quantity", StringComparison.Ordinal))
        {
            viewModel.CellEditedCommand.Execute(new GlassCellEditedCommandParameters(
                uniqueName,
                args.OldData,
                args.NewData,
                row));
            return;
        }

        viewModel.UpdateGlassProduct(row);
    }

    private void OnGroupedCellEditEnded(object? sender, GridViewCellEditEndedEventArgs args)
    {
        // Same commit and unchanged-value filters as the full list, but every changed column goes
        // to UpdateGlassProduct with no per-column routing.
        if (DataContext is null) return;
        if (args.EditAction != GridViewEditAction.Commit) return;

        if ((ReferenceEquals(args.OldData, null) && ReferenceEquals(args.NewData, null))
            || (!ReferenceEquals(args.OldData, null) && args.OldData.Equals(args.NewData)))
            return;

        ViewModel.UpdateGlassProduct((FinalGlassReportListItem)args.Cell.DataContext);
    }

    private void OnGridViewLoaded(object? sender, RoutedEventArgs args)
    {
        // Prevents a second filter descriptor being added to the grid on later calls.
        if (_isLoaded) return;

        _isLoaded = true;
        SearchControl.CreateFilterDescriptor(PickerViewGridView);
    }

    private bool _searchWiredForGrouped;

    /// <summary>
    /// One-time search wiring for the grouped grid, guarded by its own flag.
    /// </summary>
    private void OnGroupedGridViewLoaded(object? sender, RoutedEventArgs args)
    {
        if (_searchWiredForGrouped) return;
        _searchWiredForGrouped = true;
        GroupedSearchControl.CreateFilterDescriptor(GroupedGridView);
    }

    private void PrintButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Passes the active grid so the print command prints the current view.
        PrintListMenuItem.CommandParameter = ActiveGrid;
        ((Button)sender).ContextMenu.DataContext = ((Button)sender).DataContext;
        ((Button)sender).ContextMenu!.PlacementTarget = (Control)sender;
        ((Button)sender).ContextMenu!.IsOpen = true;
    }

    /// <summary>
    /// A WPF ContextMenu is not part of the button's visual tree and does not inherit its
    /// DataContext, so it is copied over before the menu is opened at the button.
    /// </summary>
    private void ExportButton_OnClick(object sender, RoutedEventArgs e)
    {
        ((Button)sender).ContextMenu.DataContext = ((Button)sender).DataContext;
        ((Button)sender).ContextMenu!.PlacementTarget = (Control)sender;
        ((Button)sender).ContextMenu!.IsOpen = true;
    }

    private void OnFilterOperatorsLoading(object? sender, FilterOperatorsLoadingEventArgs args)
    {
        // Prefer "contains" for text columns, otherwise fall back to equality.
        if (args.AvailableOperators.Contains(FilterOperator.Contains))
        {
            // Only the first default operator is set; if neither operator is available, the
            // defaults are left as they are.
            args.DefaultOperator1 = FilterOperator.Contains;
            return;
        }

        if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
        {
            args.DefaultOperator1 = FilterOperator.IsEqualTo;
        }
    }

    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        // Copied to an array first so lookups below do not enumerate the live collection while it
        // changes.
        FilterDescriptor[] descriptors = PickerViewGridView.FilterDescriptors
            .OfType<FilterDescriptor>()
            .ToArray();

        // Suspending notifications until ResumeNotifications lets all the column changes apply
        // together.
        PickerViewGridView.FilterDescriptors.SuspendNotifications();

        foreach (GridViewColumn column in PickerViewGridView.Columns)
        {
            if (column is CustomGridViewDataColumn customGridViewDataColumn)
            {
                customGridViewDataColumn.FilterText = string.Empty;
                // Matches the first descriptor whose Member equals the column's UniqueName;
                // descriptors with a null Member are skipped.
                FilterDescriptor? filterDescriptor = descriptors.FirstOrDefault(f => f?.Member != null && f.Member == column.UniqueName);
                if (filterDescriptor != null)
                    filterDescriptor.Value = string.Empty;
            }
            else
            {
                // ClearFilters resets the operator too, so it is saved and restored to keep the
                // column's chosen operator.
                FilterOperator operatorValue = column.ColumnFilterDescriptor.FieldFilter.Filter1.Operator;
                column.ClearFilters();
                column.ColumnFilterDescriptor.FieldFilter.Filter1.Operator = operatorValue;
            }
        }

        PickerViewGridView.FilterDescriptors.ResumeNotifications();

        // Only the full-list grid and its search box are cleared here.
        SearchControl.SearchText = string.Empty;
    }

    private void OnSplitClicked(object sender, RoutedEventArgs e)
    {
        // Apply returns whether the split actually took effect; if the toggle asked for a split
        // but Apply returns false, the toggle is turned off to match.
        bool applied = PaneSplitHelper.Apply(this, Toolbar.IsSplitEnabled);
        if (applied != Toolbar.IsSplitEnabled)
        {
            Toolbar.IsSplitEnabled = applied;
        }
    }

    /// <summary>
    /// Revert and delete read the view model's selection, which is refilled in place so its
    /// change handler re-checks them.
    /// </summary>
    private void PickerViewGridView_SelectionChanged(object? sender, SelectionChangeEventArgs e)
    {
        // The pattern match means a missing or different DataContext is ignored rather than
        // throwing.
        if (DataContext is not GlassCutsTableViewModel viewModel) return;

        // Cleared and refilled rather than replaced; only GlassCutsDataRow items are copied.
        viewModel.SelectedItems.Clear();
        foreach (var item in PickerViewGridView.SelectedItems.OfType<GlassCutsDataRow>())
            viewModel.SelectedItems.Add(item);
    }

        private void PickerViewGridView_Deleting(object sender, GridViewDeletingEventArgs e)
    {
        if (DataContext is null) return;
        // The grid's own delete is cancelled, so rows are removed only if the view model's command
        // runs; when CanExecute returns false nothing is deleted.
        e.Cancel = true;

        var viewModel = (GlassCutsTableViewModel)DataContext;
        // A lazy query, enumerated separately by CanExecute and by Execute.
        IEnumerable<GlassCutsDataRow> items = e.Items.OfType<GlassCutsDataRow>();
        if (viewModel.DeleteGlassCutsCommand.CanExecute(items))
        {
            viewModel.DeleteGlassCutsCommand.Execute(items);
        }
    }
}
