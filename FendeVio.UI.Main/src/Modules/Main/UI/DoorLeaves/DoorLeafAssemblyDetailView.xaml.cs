/*
 * Code-behind for the door leaf assembly detail screen, handling Telerik RadGridView events for
 * the parts grid and the splice parts grid. Each handler reads the DoorLeafAssemblyDetailViewModel
 * from DataContext and works through it: tooltips come from its PartsList and MemberTypes, and a
 * typed part number is resolved to a Part when a cell edit ends. An empty new-item row is
 * cancelled or removed from three places in turn: CellEditEnded, SelectionChanging and
 * RowEditEnded. A committed splice cell edit runs PartsGridSaveCommand. Adding a part from the tab
 * runs CreateNewPartCommand and then moves focus to the quantity box.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using AssemblyPartViewModel = FendeVio.Modules.Main.UI.FramingSystems.AssemblyPartViewModel;

namespace FendeVio.Modules.Main.UI.DoorLeaves;

public partial class DoorLeafAssemblyDetailView : UserControl
{
    public DoorLeafAssemblyDetailView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The editor is treated as a RadComboBox and fixed at height 22 only when the current column
    /// header is exactly "Part", so renaming that header stops the sizing.
    /// </summary>
    private void PartsGridView_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
    {
        if (PartsGridView.CurrentColumn.Header as string == "Part")
        {
            var comboBox = e.EditingElement as RadComboBox;
            comboBox.Height = 22;
        }
    }

    private void PartsGridView_RowLoaded(object sender, RowLoadedEventArgs e)
    {
        // Rows that are not GridViewRow instances get no tooltips.
        if (e.Row is not GridViewRow gridRow) return;

        // The view model is read from the grid's DataContext here, not from the control's.
        var viewModel = PartsGridView.DataContext as DoorLeafAssemblyDetailViewModel;
        var dataRow = gridRow.DataContext as AssemblyPartViewModel;
        // The row tooltip is the description of the first PartsList entry with the same part
        // number; with no match the tooltip is set to null.
        if (dataRow is { PartNumber: not null })
        {
            //Add tooltip for Part
            var partDescription = viewModel.PartsList.FirstOrDefault(x => x.PartNumber == dataRow.PartNumber)
                ?.Description;
            gridRow.ToolTip = partDescription;
        }

        //Add tooltip for Member Type
        if (gridRow.Cells is { Count: > 0 })
        {
            // First throws when no cell has the UniqueName "MemberTypeName", so the grid must
            // define a column with that name.
            var memberTypeCell =
                (GridViewCell)gridRow.Cells.First(c => c.Column.UniqueName == "MemberTypeName");
            // The member type is matched only on the first character of the cell text against each
            // description's start, so the first description sharing that letter wins. No match
            // shows "null".
            var memberTypeText = memberTypeCell.Value?.ToString();
            var memberTypeItem = string.IsNullOrEmpty(memberTypeText) ? null :
                viewModel.MemberTypes.FirstOrDefault(x => x.Description.StartsWith(memberTypeText.First().ToString()))?.Description ??
                "null";
            memberTypeCell.ToolTip = memberTypeItem;
        }
    }

    /// <summary>
    /// Runs PartsGridSaveCommand after a committed edit whose old and new data differ; cancelled
    /// edits do not save.
    /// </summary>
    private void OnSpliceCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
    {
        if (args.EditAction != GridViewEditAction.Commit) return;
        if (args.OldData == args.NewData) return;

        if (DataContext == null) return;
        ((DoorLeafAssemblyDetailViewModel)DataContext).PartsGridSaveCommand.Execute(null);
    }

    private void ShowQuantityClick(object sender, MouseButtonEventArgs e)
    {
        (DataContext as DoorLeafAssemblyDetailViewModel).EnableQuantity();
    }

    private void ShowSpacingClick(object sender, MouseButtonEventArgs e)
    {
        (DataContext as DoorLeafAssemblyDetailViewModel).EnableSpacing();
    }

    private void ShowAddDeductClick(object sender, MouseButtonEventArgs e)
    {
        (DataContext as DoorLeafAssemblyDetailViewModel).EnableAddDeduct();
    }

    private void ShowSpliceQuantityClick(object sender, MouseButtonEventArgs e)
    {
        (DataContext as DoorLeafAssemblyDetailViewModel).EnableSpliceQuantity();
    }

    private void ShowSpliceSpacingClick(object sender, MouseButtonEventArgs e)
    {
        (DataContext as DoorLeafAssemblyDetailViewModel).EnableSpliceSpacing();
    }

    private void ShowSpliceAddDeductClick(object sender, MouseButtonEventArgs e)
    {
        (DataContext as DoorLeafAssemblyDetailViewModel).EnableSpliceAddDeduct();
    }

    /// <summary>
    /// Only the row of the first newly selected cell is used. AddDeduct or Both handling enables
    /// add/deduct, Count enables quantity and spacing, and any other handling enables nothing.
    /// </summary>
    private void PartsGridView_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
    {
        if (DataContext == null) return;
        var viewModel = DataContext as DoorLeafAssemblyDetailViewModel;

        var cellInfos = e.AddedCells;
        if (cellInfos.Count == 0) return;
        var vm = (AssemblyPartViewModel)cellInfos[0].Item;
        if (vm.Handling is PartHandling.AddDeduct or PartHandling.Both)
            viewModel.EnableAddDeduct();

        if (vm.Handling is PartHandling.Count)
        {
            viewModel.EnableQuantity();
            viewModel.EnableSpacing();
        }
    }

    private void SplicePartsGridView_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
    {
        if (DataContext == null) return;
        var viewModel = DataContext as DoorLeafAssemblyDetailViewModel;
        // Selecting in the splice grid clears the parts grid's selected items before the splice
        // quantity and spacing options are enabled.
        PartsGridView.SelectedItems.Clear();
        viewModel.EnableSpliceQuantity();
        viewModel.EnableSpliceSpacing();
    }

    /// <summary>
    /// A new row starts as an empty AssemblyPart of the loaded assembly's type, with no part and
    /// the view model's unit system, and focus moves to the PartNumber column. With no assembly
    /// loaded, the grid's default new object is left as it is.
    /// </summary>
    private void PartsGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
    {
        if (DataContext == null) return;
        var viewModel = (DoorLeafAssemblyDetailViewModel)DataContext;

        if (viewModel.Assembly == null) return;
        e.NewObject = new AssemblyPartViewModel(new AssemblyPart(viewModel.Assembly.Type), null,viewModel.IsMetric);

        var column = PartsGridView.Columns["PartNumber"];
        if (column != null)
        {
            PartsGridView.CurrentColumn = column;
        }
    }

    private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
    {
        if (DataContext == null) return;

        // Only the PartNumber cell of the new-item row is handled; edits in existing rows pass
        // through untouched.
        if (args.Cell.Column.UniqueName == "PartNumber" && args.Cell.ParentRow is GridViewNewRow)
        {
            if (args.EditAction == GridViewEditAction.Cancel)
            {
                // Pending commands are cleared before CancelRowEdit is queued, so the cancel is
                // the only command left to run and the half-filled new row is dropped, not
                // committed.
                PartsGridView.PendingCommands.Clear();
                PartsGridView.PendingCommands.Add(RadGridViewCommands.CancelRowEdit);
                return;
            }

            var viewModel = (DoorLeafAssemblyDetailViewModel)DataContext;
            var rowData = (AssemblyPartViewModel)args.Cell.DataContext;
            // An empty part number clears Part, and if this row is the one in edit mode the whole
            // row edit is cancelled.
            if (rowData.PartNumber is null)
            {
                rowData.Part = null;

                if (rowData == (AssemblyPartViewModel)(PartsGridView.RowInEditMode?.Item))
                {
                    PartsGridView.PendingCommands.Clear();
                    PartsGridView.PendingCommands.Add(RadGridViewCommands.CancelRowEdit);
                    return;
                }

                //If the NewItem is highlighted and actively being edited, this logic commits the edit and
                //effectively adds a new row beneath the new item row. To prevent this behavior, if all the new row
                //properties are null, the row is canceled.
            }
            else
            {
                // The lookup matches part numbers exactly; an unknown number leaves Part null.
                var part = viewModel.PartsList.FirstOrDefault(p => p.PartNumber == rowData.PartNumber);
                rowData.Part = part;
            }
        }

        return;
    }

    /// <summary>
    /// Moving the selection away from a new row that has no part number puts CancelRowEdit first in
    /// the pending commands, so the empty row is discarded ahead of any other queued command.
    /// </summary>
    private void PartsGridView_SelectionChanging(object sender, SelectionChangingEventArgs e)
    {
        if (PartsGridView.RowInEditMode is GridViewNewRow newRow)
        {
            var model = newRow.DataContext as AssemblyPartViewModel;
            if (model is { PartNumber: null })
            {
                PartsGridView.PendingCommands.Clear();
                PartsGridView.PendingCommands.Insert(0, RadGridViewCommands.CancelRowEdit);
            }
        }
    }

    private void PartsGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
    {
        var grid = sender as RadGridView;
        var model = e.Row.DataContext as AssemblyPartViewModel;

        // A row whose edit ends without a part number is removed from the grid's items, catching
        // empty rows that got past the cancellations above.
        if (model?.PartNumber == null)
        {
            grid.Items.Remove(e.NewData);
        }
    }

    /// <summary>
    /// Blank part numbers are ignored. The command runs only when it exists and CanExecute accepts
    /// these event args, and only then does focus move to the options pane's quantity box.
    /// </summary>
    private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
    {
        if (DataContext == null) return;
        if (string.IsNullOrWhiteSpace(e.PartNumber))
            return;
        var viewModel = (DoorLeafAssemblyDetailViewModel)DataContext;
        if (viewModel.CreateNewPartCommand == null) return;
            
        if (viewModel.CreateNewPartCommand.CanExecute(e))
        {
            viewModel.CreateNewPartCommand.Execute(e);
            OptionsPane.QuantityInputBox.Focus();
        }
            
    }
}
