/*
 * Handles events for two Telerik grids, parts and splice parts, and works through the
 * DoorFrameAssemblyDetailViewModel found in DataContext. Part numbers typed into a new parts row
 * are resolved against the view model's PartsList, and new rows left without a part number are
 * cancelled or removed. Committed splice edits that change data run PartsGridSaveCommand.
 * Selecting cells in one grid clears the other grid's selection and enables option fields on the
 * view model. Row-load handlers set tooltips from part and member type descriptions.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Models;
using FendeVio.Modules.Main.Controls;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Assemblies;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
  /// <summary>
  /// Interaction logic for DoorFrameAssemblyDetailView.xaml
  /// </summary>
  public partial class DoorFrameAssemblyDetailView
  {
    public DoorFrameAssemblyDetailView()
    {
      InitializeComponent();
    }

    private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
    {
      if (DataContext == null)
        return;

      // Acts only on the PartNumber cell of the grid's new-row placeholder; edits to existing rows
      // pass through untouched.
      if (args.Cell.Column.UniqueName == "PartNumber" && args.Cell.ParentRow is GridViewNewRow)
      {
        if (args.EditAction == GridViewEditAction.Cancel)
        {
          // Clearing first leaves CancelRowEdit as the only queued command, so the unfinished new
          // row is discarded.
          PartsGridView.PendingCommands.Clear();
          PartsGridView.PendingCommands.Add(RadGridViewCommands.CancelRowEdit);
        }
        else
        {
          var viewModel = (DoorFrameAssemblyDetailViewModel)DataContext;
          var rowData = args.Cell.DataContext as AssemblyPartViewModel;
          if (rowData == null || rowData.PartNumber == null)
          {
            if (rowData != null)
            {
              rowData.Part = null;
            }

            // The edit is cancelled when there is no row data or when this row is still the one in
            // edit mode.
            if (rowData == null || rowData == PartsGridView.RowInEditMode?.Item)
            {
              PartsGridView.PendingCommands.Clear();
              PartsGridView.PendingCommands.Add(RadGridViewCommands.CancelRowEdit);
            }
          }
          else
          {
            // Takes the first exact PartNumber match; a number absent from PartsList sets Part to
            // null.
            var newPart = viewModel.PartsList.FirstOrDefault(p => p.PartNumber == rowData.PartNumber);
            rowData.Part = newPart;
          }
        }
      }
    }

    private void PartsGridView_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
    {
    }

    private void SplicesGridView_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
    {
      // Only the column whose header is the string "Part" gets its combo box editor set to a
      // height of 22.
      if ((string)SplicePartsGridView.CurrentColumn.Header == "Part")
      {
        RadComboBox radComboBox = e.EditingElement as RadComboBox;
        radComboBox.Height = 22.0;
      }
    }

    private void PartsGridView_RowLoaded(object sender, RowLoadedEventArgs e)
    {
      var row = e.Row as GridViewRow;

      if (row == null)
      {
        return;
      }

      var viewModel = PartsGridView.DataContext as DoorFrameAssemblyDetailViewModel;


      var dataRow = row.DataContext as AssemblyPartViewModel;
      if (dataRow != null && dataRow.PartNumber != null)
      {
        // A part number missing from PartsList leaves the tooltip empty.
        string value = viewModel.PartsList.FirstOrDefault(x => x.PartNumber == dataRow.PartNumber)?.Description;

        row.ToolTip = value;
      }

      // A row with no cells gets no member type tooltip.
      if (row.Cells != null && row.Cells.Count > 0)
      {
        // First throws when no cell's column has the unique name MemberTypeName.
        var memberTypeCell = (GridViewCell)row.Cells.First(c => c.Column.UniqueName == "MemberTypeName");
        // Matches the member type by its name (e.g. "FC" for Face Cap); an empty or unmatched value shows "null".
        var memberTypeValue = memberTypeCell.Value?.ToString();
        string description = string.IsNullOrEmpty(memberTypeValue) ? "null" : viewModel.MemberTypes.FirstOrDefault(x => x.Value.ToString() == memberTypeValue)?.Description ?? "null";
        memberTypeCell.ToolTip = description;
      }
    }

    private void SplicePartsGridView_RowLoaded(object sender, RowLoadedEventArgs e)
    {
      var row = e.Row as GridViewRow;

      if (row == null)
      {
        return;
      }

      var viewModel = SplicePartsGridView.DataContext as DoorFrameAssemblyDetailViewModel;

      var dataRow = row.DataContext as AssemblyPartViewModel;
      // As in the parts grid, a row whose data is not an AssemblyPartViewModel is skipped.
      if (dataRow != null && dataRow.PartNumber != null)
      {
        // Splice rows look up SplicePartsList instead of PartsList, so a part found only in
        // PartsList shows no tooltip here.
        string value = viewModel.SplicePartsList.FirstOrDefault(x => x.PartNumber == dataRow.PartNumber)?.Description;

        row.ToolTip = value;
      }
    }

    /// <summary>
    /// Each click handler forwards to one Enable method on the view model, with no check of the
    /// row's handling.
    /// </summary>
    private void ShowQuantityClick(object sender, MouseButtonEventArgs e)
    {
      (DataContext as DoorFrameAssemblyDetailViewModel).EnableQuantity();
    }

    private void ShowSpacingClick(object sender, MouseButtonEventArgs e)
    {
      (DataContext as DoorFrameAssemblyDetailViewModel).EnableSpacing();
    }

    private void ShowAddDeductClick(object sender, MouseButtonEventArgs e)
    {
      (DataContext as DoorFrameAssemblyDetailViewModel).EnableAddDeduct();
    }

    private void ShowSpliceQuantityClick(object sender, MouseButtonEventArgs e)
    {
      (DataContext as DoorFrameAssemblyDetailViewModel).EnableSpliceQuantity();
    }

    private void ShowSpliceSpacingClick(object sender, MouseButtonEventArgs e)
    {
      (DataContext as DoorFrameAssemblyDetailViewModel).EnableSpliceSpacing();
    }

    private void ShowSpliceAddDeductClick(object sender, MouseButtonEventArgs e)
    {
      (DataContext as DoorFrameAssemblyDetailViewModel).EnableSpliceAddDeduct();
    }

    private void OnSpliceCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
    {
      if (args.EditAction != GridViewEditAction.Commit)
        return;

      if (args.OldData == args.NewData)
        return;

      if (DataContext == null)
        return;

      ((DoorFrameAssemblyDetailViewModel)DataContext).PartsGridSaveCommand.Execute(null);
    }

    private void PartsGridView_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
    {
      if (DataContext == null)
        return;

      var viewModel = DataContext as DoorFrameAssemblyDetailViewModel;

      var addedCells = e.AddedCells;
      if (addedCells.Count == 0)
        return;

      // Clearing the splice selection keeps a selection in only one of the two grids at a time.
      SplicePartsGridView.SelectedItems.Clear();

      var assemblyParts = (AssemblyPartViewModel)addedCells[0].Item;
      // Only the first added cell decides the fields: an Optimize or Measure part enables
      // add/deduct, while a Count part enables quantity and spacing.
      if (assemblyParts.Handling == PartHandling.Optimize || assemblyParts.Handling == PartHandling.Measure)
      {
        viewModel.EnableAddDeduct();
      }
      if (assemblyParts.Handling == PartHandling.Count)
      {
        viewModel.EnableQuantity();
        viewModel.EnableSpacing();
      }
    }

    private void SplicePartsGridView_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
    {
      if (DataContext == null)
        return;

      var viewModel = DataContext as DoorFrameAssemblyDetailViewModel;

      // Any splice selection enables splice quantity and spacing, whatever the selected part's
      // handling.
      PartsGridView.SelectedItems.Clear();
      viewModel.EnableSpliceQuantity();
      viewModel.EnableSpliceSpacing();
    }

    private void PartsGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
    {
      if (DataContext == null)
        return;

      var viewModel = (DoorFrameAssemblyDetailViewModel)DataContext;

      if (viewModel.Assembly == null)
      {
        return;
      }

      // The new row wraps an AssemblyPart built from the assembly's type and carries the view
      // model's IsMetric flag.
      e.NewObject = new AssemblyPartViewModel(
          new FendeVio.Models.Assemblies.AssemblyPart(viewModel.Assembly.Type),
          null,
          viewModel.IsMetric);

      var partNumberColumn = this.PartsGridView.Columns["PartNumber"];

      if (partNumberColumn != null)
      {
        // Starting on PartNumber puts the first edit in the column that OnCellEditEnded resolves.
        this.PartsGridView.CurrentColumn = partNumberColumn;
      }
    }

    private void PartsGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
    {
      if (DataContext == null)
        return;

      var gridView = sender as RadGridView;
      var row = (AssemblyPartViewModel)e.Row.DataContext;

      // A row that still has no part number after editing is removed from the grid's items.
      if (row?.PartNumber == null)
      {
        gridView.Items.Remove(e.NewData);
      }
    }

    private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
    {
      if (DataContext == null)
        return;

      // Blank part numbers, a missing command, or a command whose CanExecute is false all stop
      // before anything is created.
      if (String.IsNullOrWhiteSpace(e.PartNumber))
        return;

      var viewModel = (DoorFrameAssemblyDetailViewModel)DataContext;
      if (viewModel.CreateNewPartCommand is null || !viewModel.CreateNewPartCommand.CanExecute(e))
        return;

      viewModel.CreateNewPartCommand.Execute(e);

      // The pane is focused before its QuantityInputBox, so entry continues in the quantity field
      // after the part is created.
      this.OptionsPane.Focus();
      this.OptionsPane.QuantityInputBox.Focus();
    }
  }
}
