/*
 * Code-behind that keeps three Telerik grids of assembly parts (main parts, splice parts and end
 * dam parts) in step with the FramingSystemAssemblyDetailViewModel held in DataContext. New rows
 * start as blank AssemblyPartViewModel items with the PartNumber column current. A row whose part
 * number is still null when editing stops is cancelled or removed, and a chosen number is resolved
 * to a Part from the view model's lists. Selection in the parts or splice grid clears the other
 * grid and switches which inputs the view model enables, while committed splice and end dam edits
 * run PartsGridSaveCommand.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.UI.Cad;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Models.Assemblies;
using System.Collections.Generic;
using System;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Interaction logic for FramingSystemAssemblyDetailView.xaml
    /// </summary>
    public partial class FramingSystemAssemblyDetailView : UserControl
    {
        public FramingSystemAssemblyDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the PartNumber cell of the grid's new-row placeholder is handled. A cancelled edit
        /// replaces any queued grid commands with CancelRowEdit, so the half-made row is discarded
        /// rather than committed.
        /// </summary>
        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            if (DataContext == null)
            {
                return;
            }
            if (args.Cell.Column.UniqueName == "PartNumber"
                &&
                args.Cell.ParentRow is GridViewNewRow)
            {
                if (args.EditAction == GridViewEditAction.Cancel)
                {
                    PartsGridView.PendingCommands.Clear();
                    PartsGridView.PendingCommands.Add(RadGridViewCommands.CancelRowEdit);
                }
                else
                {
                    var bom = (FramingSystemAssemblyDetailViewModel)DataContext;
                    var rowData = (AssemblyPartViewModel)args.Cell.DataContext;
                    // A cleared number also clears Part. If this row is still the one in edit
                    // mode, its row edit is cancelled so that a part-less new row is not
                    // committed.
                    if (rowData.PartNumber == null)
                    {
                        rowData.Part = null;
                        var cellEditing = (PartsGridView.RowInEditMode as RadRowItem)?.Item;
                        if (rowData == cellEditing)
                        {
                            PartsGridView.PendingCommands.Clear();
                            PartsGridView.PendingCommands.Add(RadGridViewCommands.CancelRowEdit);
                        }
                    }
                    else
                    {
                        // Resolves the typed number to the first PartsList entry with the same
                        // number. An unknown number leaves the row with Part set to null.
                        var part = bom.PartsList.FirstOrDefault(p => p.PartNumber == rowData.PartNumber);
                        rowData.Part = part;
                    }
                }
            }
        }

        private void OnSpliceCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            // Only committed edits that changed the value trigger a save; cancels, and edits where
            // OldData equals NewData, return here.
            if (args.EditAction != GridViewEditAction.Commit || args.OldData == args.NewData)
            {
                return;
            }
            if (DataContext == null)
            {
                return;
            }
            if (DataContext is FramingSystemAssemblyDetailViewModel view)
            {
                view.PartsGridSaveCommand.Execute(null);
            }
        }

        private void SplicesGridView_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
        {
            var header = (string)SplicePartsGridView.CurrentColumn.Header;
            // When the column headed "Part" starts editing, its combo box editor gets a fixed
            // height of 22; other columns and non-combo editors are left untouched.
            if (header == "Part")
            {
                var combobox = e.EditingElement as RadComboBox;
                if (combobox != null)
                {
                    combobox.Height = 22; //set the size directly
                }
            }
        }

        private void PartsGridView_RowLoaded(object sender, RowLoadedEventArgs e)
        {
            if (e.Row is GridViewRow row)
            {
                if (PartsGridView.DataContext is not FramingSystemAssemblyDetailViewModel viewModel)
                {
                    return;
                }

                // The row's tooltip is the matched part's description from PartsList; with no
                // match, the tooltip is set to null.
                if (row.DataContext is AssemblyPartViewModel dataRow)
                {
                    if (dataRow.PartNumber != null)
                    {
                        var part = viewModel.PartsList.FirstOrDefault(x => x.PartNumber == dataRow.PartNumber);
                        var description = part?.Description;
                        row.ToolTip = description;
                    }
                }
                // The member type tooltip is set separately from the part lookup above. A missing
                // MemberTypeName cell, or one with no value, ends the handler without that
                // tooltip.
                if (row.Cells != null && row.Cells.Count > 0)
                {
                    var memberTypeCell = row.Cells.FirstOrDefault(c => c.Column.UniqueName == "MemberTypeName") as GridViewCell;

                    if (memberTypeCell == null || memberTypeCell.Value == null)
                    {
                        return; // Ensure cell exists and has a value
                    }
                    // The cell holds the member type's name (B, P, FC); the tooltip is that
                    // member's description. No match gives "null".
                    string cellValue = memberTypeCell.Value.ToString();
                    string abbreviation = viewModel.MemberTypes
                        .FirstOrDefault(x => x.Value.ToString() == cellValue)
                        ?.Description ?? "null";

                    memberTypeCell.ToolTip = abbreviation;
                }
            }
        }

        private void SplicePartsGridView_RowLoaded(object sender, RowLoadedEventArgs e)
        {
            if (e.Row is GridViewRow row)
            {
                if (SplicePartsGridView.DataContext is not FramingSystemAssemblyDetailViewModel viewModel)
                {
                    return;
                }

                // Splice rows look up their description in SplicePartsList rather than PartsList,
                // so a number that appears only in the main list gives no tooltip here.
                if (row.DataContext is AssemblyPartViewModel dataRow && dataRow?.PartNumber != null)
                {
                    var part = viewModel.SplicePartsList.FirstOrDefault(x => x.PartNumber == dataRow.PartNumber);
                    var description = part?.Description;
                    row.ToolTip = description;
                }
            }

        }

        /// <summary>
        /// Each of these click handlers only forwards to the matching Enable method on the view
        /// model; the splice variants act on the splice inputs.
        /// </summary>
        private void ShowQuantityClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as FramingSystemAssemblyDetailViewModel).EnableQuantity();
        }

        private void ShowSpacingClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as FramingSystemAssemblyDetailViewModel).EnableSpacing();
        }

        private void ShowAddDeductClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as FramingSystemAssemblyDetailViewModel).EnableAddDeduct();
        }

        private void ShowSpliceQuantityClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as FramingSystemAssemblyDetailViewModel).EnableSpliceQuantity();
        }

        private void ShowSpliceSpacingClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as FramingSystemAssemblyDetailViewModel).EnableSpliceSpacing();
        }

        private void ShowSpliceAddDeductClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as FramingSystemAssemblyDetailViewModel).EnableSpliceAddDeduct();
        }

        private void PartsGridView_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            var view = (FramingSystemAssemblyDetailViewModel)DataContext;

            var added = e.AddedCells;

            if (added.Count == 0)
            {
                return;
            }

            // Selecting in the parts grid clears the splice grid's selection, so only one grid
            // drives the option inputs at a time.
            SplicePartsGridView.SelectedItems.Clear();

            // Only the first added cell's row decides what is enabled. Add/deduct handling (amount
            // or percentage) enables the add/deduct input, Normal enables both quantity and
            // spacing, and any other handling enables nothing.
            var rowItem = (AssemblyPartViewModel)added[0].Item;
            if (rowItem.Handling == PartHandling.AddDeductAmount || rowItem.Handling == PartHandling.AddDeductPercentage)
            {
                view.EnableAddDeduct();
            }
            if (rowItem.Handling == PartHandling.Normal)
            {
                view.EnableQuantity();
                view.EnableSpacing();
            }
        }

        private void SplicePartsGridView_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            var view = (FramingSystemAssemblyDetailViewModel)DataContext;
            // Mirrors the parts grid: it clears that grid's selection, then enables splice
            // quantity and spacing whatever the selected row's handling.
            PartsGridView.SelectedItems.Clear();
            view.EnableSpliceQuantity();
            view.EnableSpliceSpacing();
        }

        private void PartsGridView_SelectionChanging(object sender, SelectionChangingEventArgs e)
        {
            // Before selection leaves a new row whose part number is still null, CancelRowEdit is
            // put first in the cleared command queue so the blank row is dropped instead of
            // committed.
            if (PartsGridView.RowInEditMode is GridViewNewRow editRow)
            {
                var newRow = editRow.DataContext as AssemblyPartViewModel;
                if (newRow != null && newRow.PartNumber == null)
                {
                    PartsGridView.PendingCommands.Clear();
                    PartsGridView.PendingCommands.Insert(0, RadGridViewCommands.CancelRowEdit);
                }
            }
        }

        private void PartsGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            var vm = (FramingSystemAssemblyDetailViewModel)DataContext;
            if (vm.Assembly == null)
            {
                return;
            }
            // Seeds the new row with an AssemblyPart of the assembly's type and the view model's
            // metric setting, then makes PartNumber the current column so entry starts there. With
            // no DataContext or Assembly, NewObject is left unset.
            e.NewObject = new AssemblyPartViewModel(new AssemblyPart(vm.Assembly.Type), null, vm.IsMetric);
            var column = PartsGridView.Columns["PartNumber"];
            if (column != null)
            {
                PartsGridView.CurrentColumn = column;
            }
        }

        private void SplicePartsGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            var vm = (FramingSystemAssemblyDetailViewModel)DataContext;
            if (vm.Assembly == null)
            {
                return;
            }
            // Same seeding as in the parts grid, applied to the splice grid.
            e.NewObject = new AssemblyPartViewModel(new AssemblyPart(vm.Assembly.Type), null, vm.IsMetric);
            var column = SplicePartsGridView.Columns["PartNumber"];
            if (column != null)
            {
                SplicePartsGridView.CurrentColumn = column;
            }
        }

        private void PartsGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            var senderGrid = (RadGridView)sender;
            // A row that finishes editing without a part number is removed from the grid's items,
            // so blank entries do not stay in the list.
            if (((AssemblyPartViewModel)e.Row.DataContext)?.PartNumber == null)
            {
                senderGrid.Items.Remove(e.NewData);
            }
        }

        private void SplicesGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            var senderGrid = (RadGridView)sender;
            if (((AssemblyPartViewModel)e.Row.DataContext)?.PartNumber == null)
            {
                senderGrid.Items.Remove(e.NewData);
            }
        }

        private void TabItem_AddingNewPart(object sender, AddingNewPartEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(e.PartNumber))
            {
                return;
            }

            // Blank or whitespace part numbers have already been ignored above. The new part is
            // created only if the command accepts these event arguments; the grid edit is then
            // committed and focus moves to the quantity input box.
            if (DataContext is FramingSystemAssemblyDetailViewModel view && view.CreateNewPartCommand != null && view.CreateNewPartCommand.CanExecute(e))
            {
                view.CreateNewPartCommand.Execute(e);
                (sender as RadGridView)?.CommitEdit();
                OptionsPane.QuantityInputBox.Focus();
            }
        }

        private void OnEndDamCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            // Same rule as for splice cells: only a committed change triggers a save.
            if (args.EditAction != GridViewEditAction.Commit || args.OldData == args.NewData)
            {
                return;
            }
            if (DataContext == null)
            {
                return;
            }
            if (DataContext is FramingSystemAssemblyDetailViewModel view)
            {
                view.PartsGridSaveCommand.Execute(null);
            }
        }

        private void EndDamPartsGridView_RowLoaded(object sender, RowLoadedEventArgs e)
        {
        }

        private void EndDamPartsGridView_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            var view = (FramingSystemAssemblyDetailViewModel)DataContext;
            // Records the selected end dam row on the view model. Unlike the other two grids, this
            // clears no other selection and enables no inputs.
            if (EndDamPartsGridView.SelectedItem is AssemblyPartViewModel selected)
            {
                view.SelectedEndDamPart = selected;
            }
        }

        private void EndDamPartsGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            var vm = (FramingSystemAssemblyDetailViewModel)DataContext;
            if (vm.Assembly == null)
            {
                return;
            }
            // Same seeding as in the parts grid, applied to end dam rows.
            e.NewObject = new AssemblyPartViewModel(new AssemblyPart(vm.Assembly.Type), null, vm.IsMetric);
            var column = EndDamPartsGridView.Columns["PartNumber"];
            if (column != null)
            {
                EndDamPartsGridView.CurrentColumn = column;
            }
        }

        private void EndDamPartsGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            var senderGrid = (RadGridView)sender;
            var row = (AssemblyPartViewModel)e.Row.DataContext!;
            // A row without a part number is removed. Otherwise the save runs when the row edit
            // ends, in addition to the save that committed cell edits trigger.
            if (row?.PartNumber == null)
            {
                senderGrid.Items.Remove(row);
            }
            else
            {
                // Save new end dam part
                ((FramingSystemAssemblyDetailViewModel)DataContext).PartsGridSaveCommand.Execute(null);
            }
        }
    }
}
