/*
 * Code-behind for a Telerik RadGridView cut list that passes grid events to a JobCutListViewModel
 * and keeps the view model in step with what the grid shows. Cell edits, inserted rows, deletions
 * and selection changes are turned into view model commands or collection updates, while every
 * change to the grid's items refreshes the displayed and total counts and renumbers the rows. The
 * first load adds two read-only miter angle columns and then loads a saved layout; navigating away
 * saves column visibility, column order and layout. An equality filter on the ElevationMark column
 * follows the view model's elevation toggle and active code, through a PropertyChanged
 * subscription made on load and removed on unload. Text from the search box is run through the
 * grid's SearchByText command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CalvaVex.MVVM.IO;
using Prism.Regions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.UI;
using FendeVio.Modules.Main.UI.Controls;

namespace FendeVio.Modules.Main.UI.CutList;

public partial class JobCutListView : UserControl, INavigationAware, IClearFiltersHandler
{
    /// <summary>
    /// Replaced with a new list of the currently expanded top-level groups each time any group row
    /// is expanded or collapsed.
    /// </summary>
    public List<IGroup> GroupHeaderRows { get; set; } = [];
    /// <summary>
    /// Guards the one-time setup in OnGridViewLoaded, because Loaded can fire again when the
    /// control re-enters the visual tree; the subscription and filter sync above that check still
    /// run on every load.
    /// </summary>
    bool _isLoaded;

    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;
    /// <summary>
    /// The same base name is used to load and to save, so a layout saved on navigating away is the
    /// one found on the next first load.
    /// </summary>
    private const string LAYOUT_FILE_BASENAME = "JobCutlistView";

    /// <summary>
    /// Maps each AssemblyType value to its display text and is handed to every new row created for
    /// insertion; ToDictionary throws if GetAssemblyTypes yields the same value twice.
    /// </summary>
    public readonly IReadOnlyDictionary<AssemblyType, string> _assemblyTypeToDescriptionMap;

    public JobCutListView(IFileService fileService, IErrorLogger errorLogger)
    {
        InitializeComponent();
        _fileService = fileService;
        _errorLogger = errorLogger;

        this.PickerViewGridView.GroupRowIsExpandedChanged += PickerViewGridView_GroupRowIsExpandedChanged;
        PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
        _assemblyTypeToDescriptionMap = DropdownItem.GetAssemblyTypes()
            .ToDictionary(at => at.Value, ei => ei.DisplayText);
        // Rebuilds the list from scratch: with three top-level groups of which two are expanded,
        // GroupHeaderRows ends up with those two, in the grid's group order; nested subgroups are
        // not visited.
        void PickerViewGridView_GroupRowIsExpandedChanged(object? sender, GroupRowEventArgs e)
        {
            var routedEventArgs = (RoutedEventArgs)e;
            var source = routedEventArgs.Source;
            var groups = new List<IGroup>();
            foreach (var item in PickerViewGridView.Items.Groups)
            {
                if (PickerViewGridView.IsExpanded(item))
                {
                    var group = (IGroup)item;
                    groups.Add(group);
                }
            }

            this.GroupHeaderRows = groups;
        }
    }

    public void OnClearFilters()
    {
        // Turning the toggle off reaches SyncElevationFilter through OnViewModelPropertyChanged
        // when the view model raises that change, which then clears the elevation filter.
        if (DataContext is JobCutListViewModel vm)
        {
            vm.IsFilterByActiveElevationEnabled = false;
        }
    }
    /// <summary>
    /// Runs on every change to the grid's items view, such as filtering, sorting or grouping, and
    /// assumes any non-null DataContext is a JobCutListViewModel, since the cast throws otherwise.
    /// </summary>
    private void OnCollectionChanged(object? sender, EventArgs e)
    {
        if (this.DataContext is not null)
        {
            var vm = ((JobCutListViewModel)this.DataContext);
            vm.DisplayedResults = this.PickerViewGridView.Items.Count;
            vm.TotalResults = this.PickerViewGridView.Items.TotalItemCount;
            // Rows are numbered from 1 in the order the grid currently shows them, so after a sort
            // or filter the first visible cut gets 1; items of any other type are skipped and do
            // not use up a number.
            var index = 1;
            foreach (var item in this.PickerViewGridView.Items)
            {
                if (item is CutListGridItemViewModel cutListGridItemViewModel)
                {
                    cutListGridItemViewModel.RowIndex = index;
                    index++;
                }
            }
        }
    }

    public void DoSearch(string text)
    {
        var radGridView = this.PickerViewGridView;
        RadGridViewCommands.SearchByText.Execute(text, radGridView);
    }




    /// <summary>
    /// Does nothing when there is no DataContext, and casts any other DataContext to
    /// JobCutListViewModel.
    /// </summary>
    private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
    {
        var context = this.DataContext;
        if (context is null)
            return;

        var viewModel = (JobCutListViewModel)context;
        // The Part column is edited through an autocomplete box, so its committed value is the
        // box's SelectedItem, sent with a null old value and without the unchanged-value check
        // applied to other columns.
        if (args.EditAction == GridViewEditAction.Commit && ((GridViewDataColumn)args.Cell.DataColumn).UniqueName == nameof(CutListGridItemViewModel.Part))
        {
            var editingElement = (RadAutoCompleteBox)args.EditingElement!;
            var addedObject = editingElement.SelectedItem;
            var parameters = new CellEditedCommandParameters(nameof(CutListGridItemViewModel.Part), null,
                addedObject, (CutListGridItemViewModel)args.Cell.DataContext);
            viewModel.CellEditedCommand.Execute(parameters);
            return;
        }


        // Skips cancelled edits and unchanged values: 5 to 5 is skipped, while null to "A" and "A"
        // to null both go through, because Equals(null) is false.
        if (args.EditAction != GridViewEditAction.Commit ||
            (args.OldData is null && args.NewData is null) ||
            (args.OldData is not null && args.OldData.Equals(args.NewData)))
        {
            return;
        }

        var columnFieldInformation = args.Cell.DataColumn.GetDataMemberName();

        // because we add an additional column which overrides these ones, the column field information will be blank so we need to fill it in as well
        if (columnFieldInformation is null && args.Cell.DataColumn.UniqueName == nameof(CutListGridItemViewModel.PartNumber))
            columnFieldInformation = nameof(CutListGridItemViewModel.PartNumber);

        // Columns whose data member still cannot be determined are left without a command.
        if (columnFieldInformation != null)
        {
            var parameters = new CellEditedCommandParameters(columnFieldInformation, args.OldData, args.NewData, (CutListGridItemViewModel)args.Cell.DataContext);
            viewModel.CellEditedCommand.Execute(parameters);
        }

    }

    private void OnGridViewLoaded(object sender, RoutedEventArgs args)
    {

        if (DataContext is JobCutListViewModel vm)
        {
            // subscribe once to the view model's property changes
            vm.PropertyChanged -= OnViewModelPropertyChanged;
            // Syncing on every load brings the column filter back in line with the view model
            // after the view is reattached.
            vm.PropertyChanged += OnViewModelPropertyChanged;
            SyncElevationFilter();
        }

        if (_isLoaded)
        {
            return;
        }
        _isLoaded = true;

        try
        {
            // The "JobCutListView" key here matches the one used when saving column visibility and
            // order in OnNavigatedFrom.
            HeaderContextMenuInitializer.Initialize(PickerViewGridView, "JobCutListView");

            #region Miter Angle Columns
         
            var miterAngleColumnEnd1 = new GridViewDataColumn
            {
                DataMemberBinding = new Binding(nameof(CutListGridItemViewModel.End1MiterAngleText)),
                UniqueName = nameof(CutListGridItemViewModel.End1MiterAngleText),
                IsReadOnly = true,
                MinWidth = 100,
                Header = "End 1",
                ToolTip = "The miter angle of the bottom or left side of the cut in the drawing. Double check your miter direction before cutting."
            };

            var miterAngleColumnEnd2 = new GridViewDataColumn
            {
                DataMemberBinding = new Binding(nameof(CutListGridItemViewModel.End2MiterAngleText)),
                UniqueName = nameof(CutListGridItemViewModel.End2MiterAngleText),
                IsReadOnly = true,
                MinWidth = 100,
                Header = "End 2",
                ToolTip = "The miter angle of the top or right side of the cut in the drawing. Double check your miter direction before cutting."
            };
            this.PickerViewGridView.Columns.Add(miterAngleColumnEnd1);
            this.PickerViewGridView.Columns.Add(miterAngleColumnEnd2);
            #endregion

          

            // The layout is loaded only after the miter columns are added, so those columns
            // already exist when the saved layout is applied to the grid.
            var layout = new GridLayoutService(_fileService, _errorLogger);
            layout.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);

            if (DataContext is JobCutListViewModel pickerVm1)
            {
                // ExportRows is given the grid's live items view, so it reflects the grid's
                // filtering, sorting and grouping rather than the raw source list.
                pickerVm1.ExportRows = PickerViewGridView.Items;
                pickerVm1.HasActiveGridFilters = PickerViewGridView.FilterDescriptors.Count > 0;
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown; since _isLoaded is already true, this setup is
            // not retried on a later load.
            _errorLogger.Catch2(ex);
        }

    }

    private void OnFilterOperatorsLoading(object? sender, FilterOperatorsLoadingEventArgs args)
    {
        // Default to Contains where available, otherwise to IsEqualTo.
        if (args.AvailableOperators.Contains(FilterOperator.Contains))
        {
            args.DefaultOperator1 = FilterOperator.Contains;
        }
        else
        {
            // When neither operator is offered, the grid's own default is left unchanged.
            if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = FilterOperator.IsEqualTo;
            }
        }
    }

    private void OnSplitClicked(object sender, RoutedEventArgs e)
    {
        // Apply receives the current toggle state and returns the resulting state; the toolbar is
        // written only when the two differ.
        var result = PaneSplitHelper.Apply(this, Toolbar.IsSplitEnabled);
        if (result != Toolbar.IsSplitEnabled)
        {
            Toolbar.IsSplitEnabled = result;
        }
    }

    /// <summary>
    /// Applies or clears the filter on the Elevations column according to
    /// <see cref="JobCutListViewModel.IsFilterByActiveElevationEnabled"/> and
    /// <see cref="JobCutListViewModel.ActiveElevationCode"/>.
    /// When the filter is on without an active code, the first elevation is used.
    /// </summary>
    private void SyncElevationFilter()
    {
        if (DataContext is not JobCutListViewModel vm)
        {
            return;
        }

        var column = PickerViewGridView.Columns
            .OfType<GridViewDataColumn>()
            .FirstOrDefault(c => c.UniqueName == nameof(CutListGridItemViewModel.ElevationMark));
        if (column is null)
        {
            return;
        }

        // Toggle on with ActiveElevationCode "B2" targets "B2"; toggle on with an empty code uses
        // the first elevation's Code; toggle off, or toggle on with no elevations, gives null and
        // clears the filter.
        var targetCode = vm.IsFilterByActiveElevationEnabled
            ? (!string.IsNullOrEmpty(vm.ActiveElevationCode) ? vm.ActiveElevationCode : vm.Elevations.FirstOrDefault()?.Code)
            : null;

        if (!string.IsNullOrEmpty(targetCode))
        {
            // Batch the filter writes in a suspend/resume bracket.
            column.ColumnFilterDescriptor.SuspendNotifications();
            column.ColumnFilterDescriptor.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
            // The code is trimmed before comparison, and Filter2 is unset so only the single
            // equality condition applies.
            column.ColumnFilterDescriptor.FieldFilter.Filter1.Value = targetCode.Trim();
            column.ColumnFilterDescriptor.FieldFilter.Filter2.Value = OperatorValueFilterDescriptorBase.UnsetValue;
            column.ColumnFilterDescriptor.ResumeNotifications();
        }
        else
        {
            // This removes any filter on the column, including one the user set through the
            // column's filter UI.
            column.ClearFilters();
        }

        // Keep the export rows and the filter flag in step with the grid.
        vm.ExportRows = PickerViewGridView.Items;
        vm.HasActiveGridFilters = PickerViewGridView.FilterDescriptors.Count > 0;
    }

    private void JobCutListView_OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is JobCutListViewModel vm)
        {
            vm.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }

    private void Print_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is JobCutListViewModel vm)
        {
            // Re-publish the bound collection on every open so the command captures
            // the grid's current projection (group membership + sort/filter).
            vm.ExportRows = PickerViewGridView.Items;
            vm.HasActiveGridFilters = PickerViewGridView.FilterDescriptors.Count > 0;
        }

        // A ContextMenu is not part of the visual tree and does not inherit DataContext, so it is
        // copied over for the menu's bindings; placing it on the grid positions it relative to the
        // grid.
        Print.ContextMenu.DataContext = Print.DataContext;
        Print.ContextMenu.PlacementTarget = PickerViewGridView;
        Print.ContextMenu.IsOpen = true;
    }

    private void PickerViewGridView_Deleting(object? sender, GridViewDeletingEventArgs e)
    {
        // Without a JobCutListViewModel the method returns before cancelling, so the grid performs
        // its own deletion.
        if (DataContext is not JobCutListViewModel viewModel)
        {
            return;
        }

        // Stop the view from doing its own deletion, and instead pass off to the view model to do so
        e.Cancel = true;
        // This sequence is lazy and is enumerated twice, once by CanExecute and once by Execute.
        var cutListGridItemViewModels = e.Items.OfType<CutListGridItemViewModel>();
        if (viewModel.DeleteCutsCommand.CanExecute(cutListGridItemViewModels))
        {
            viewModel.DeleteCutsCommand.Execute(cutListGridItemViewModels);
        }
    }

    private void PickerViewGridView_AddingNewDataItem(object? sender, GridViewAddingNewEventArgs e)
    {
        if (DataContext is not JobCutListViewModel viewModel)
        {
            return;
        }
        if (viewModel.ElevationsById is null)
        {
            // Every new row needs the elevation lookup, so insertion fails at once instead of
            // creating a row without it.
            throw new NullReferenceException("ElevationsById is null.");
        }

        var item = new CutListGridItemViewModel(viewModel.ElevationsById, _assemblyTypeToDescriptionMap)
        {
            State = CutListItemState.NewElement
        };

        // The new row defaults to the first elevation; with no elevations ElevationId keeps
        // whatever the constructor gave it, and RowValidating rejects the row if that is null.
        var firstStateElevationId = viewModel.Elevations.FirstOrDefault()?.Id;
        if (firstStateElevationId is not null)
        {
            item.ElevationId = firstStateElevationId;
        }

        e.NewObject = item;
    }

    private void PickerViewGridView_RowValidating(object? sender, GridViewRowValidatingEventArgs e)
    {
        if (DataContext is not JobCutListViewModel viewModel)
        {
            return;
        }

        // Only rows still in the NewElement state are checked; edits to existing rows pass here
        // unconditionally.
        var item = (CutListItemViewModel)e.Row.DataContext;
        if (e.EditOperationType == GridViewEditOperationType.Insert || e.EditOperationType == GridViewEditOperationType.Edit)
        {
            if (item.State == CutListItemState.NewElement)
            {
                // A quantity or length of zero or less, or a missing elevation, marks the row
                // invalid, so the grid keeps it in edit mode until it is corrected or cancelled.
                if (item.Quantity <= 0 || item.Length <= 0 || item.ElevationId is null)
                {
                    e.IsValid = false;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the view model's SelectedItems, which Revert reads, in step with the grid's selection.
    /// </summary>
    private void PickerViewGridView_SelectionChanged(object? sender, SelectionChangeEventArgs e)
    {
        // Also returns when SelectedItems is null, leaving the grid's selection untracked.
        if (DataContext is not JobCutListViewModel { SelectedItems: { } selected })
        {
            return;
        }

        // Removals are applied before additions, so an item reported in both lists ends up
        // selected.
        foreach (var item in e.RemovedItems.OfType<CutListGridItemViewModel>())
        {
            selected.Remove(item);
        }
        foreach (var item in e.AddedItems.OfType<CutListGridItemViewModel>())
        {
            selected.Add(item);
        }
    }

    private void PickerViewGridView_RowEditEnded(object? sender, GridViewRowEditEndedEventArgs e)
    {
        if (DataContext is not JobCutListViewModel viewModel)
        {
            return;
        }

        // Only committed inserts reach AddCutCommand; changes to existing rows are handled cell by
        // cell in OnCellEditEnded.
        if (e.EditOperationType == GridViewEditOperationType.Insert && e.EditAction != GridViewEditAction.Cancel)
        {
            viewModel.AddCutCommand.Execute((CutListGridItemViewModel)e.Row.DataContext);
        }
    }
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is JobCutListViewModel vm)
        {
            // Re-publish the bound collection on every open so the command captures
            // the grid's current projection (group membership + sort/filter).
            vm.ExportRows = PickerViewGridView.Items;
            vm.HasActiveGridFilters = PickerViewGridView.FilterDescriptors.Count > 0;
        }

        // Same menu setup as Print_OnClick, for the Export button's menu.
        Export.ContextMenu.DataContext = Export.DataContext;
        Export.ContextMenu.PlacementTarget = PickerViewGridView;
        Export.ContextMenu.IsOpen = true;
    }




    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }


    /// <summary>
    /// Each save has its own try block, so a failure in one still lets the others run.
    /// </summary>
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        try
        {
            HeaderContextMenuInitializer.SaveGridColumnsVisibilities(PickerViewGridView, "JobCutListView");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
        try
        {
            HeaderContextMenuInitializer.SaveGridColumnsOrder(PickerViewGridView, "JobCutListView");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
        var layout = new GridLayoutService(_fileService, _errorLogger);
        try
        {
            layout.SaveLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
        }
        catch (System.Exception ex)
        {
            _errorLogger.Catch(ex, true);
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        
        // Throws if DataContext is null or is not a JobCutListViewModel; the decision itself
        // belongs to the view model.
        return ((JobCutListViewModel)this.DataContext).IsNavigationTarget(navigationContext);
    }

    /// <summary>
    /// Re-applies the elevation filter when the toggle or the active elevation code changes,
    /// and scrolls the newly selected item into view.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(JobCutListViewModel.IsFilterByActiveElevationEnabled):
            case nameof(JobCutListViewModel.ActiveElevationCode):
                SyncElevationFilter();
                break;
        }

        // Only a non-null selection scrolls; clearing the selection leaves the grid where it is.
        if (e.PropertyName == nameof(JobCutListViewModel.SelectedItem)
            && DataContext is JobCutListViewModel viewModel
            && viewModel.SelectedItem is not null)
        {
            ScrollSelectedItemIntoView(viewModel.SelectedItem);
        }
    }

    private void ScrollSelectedItemIntoView(CutListGridItemViewModel item)
    {
        try
        {
            // An item that is filtered out of the view gives index -1; moving to -1 leaves no
            // current item and returns false, so nothing scrolls.
            var index = PickerViewGridView.Items.IndexOf(item);
            var moved = PickerViewGridView.Items.MoveCurrentToPosition(index);
            var newCurrent = PickerViewGridView.Items.CurrentItem;
            if (moved && newCurrent is not null)
            {
                PickerViewGridView.ScrollIntoView(newCurrent);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    private void SearchControl_TextInput(object sender, TextCompositionEventArgs e)
    {
        // This path passes the text unquoted, unlike TextChanged below.
        DoSearch(SearchControl.Text);
    }

    private void SearchControl_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Blank or whitespace text clears the search with an empty string; any other text is
        // wrapped in double quotes, so 6061 T6 is searched as "6061 T6".
        if (string.IsNullOrWhiteSpace(SearchControl.Text))
        {
            DoSearch(string.Empty);
        }
        else
        {
            DoSearch("\"" + SearchControl.Text + "\"");
        }
    }
}
