/*
 * Hosts the cut-list grid for a job and uses the same insert and suggestion logic as
 * ElevationCutListView. It also binds to an ElevationCutListViewModel. That view model's
 * BeginInsert event passes a Part, which Vm_BeginInsert stores in partBeingInserted before
 * triggering the grid's insert. CutListGrid_AddingNewDataItem then builds the new row from that
 * part, or copies the selected or last row when no part is stored. The part-number suggestion box
 * fills the row's part data as the user types or picks a suggestion.
 */
using System;
using Telerik.Windows.Controls;
using System.Linq;
using Telerik.Windows.Controls.GridView;
using AutoSuggestBox = Telerik.Windows.Controls.AutoSuggestBox;
using System.Windows;
using System.Windows.Controls;
using FendeVio.Entities;
using FendeVio.ViewModels;

namespace FendeVio.Controls.CutList
{
	public partial class JobCutListView : UserControl
	{
		/// <summary>
		/// Stays null unless the DataContext is an ElevationCutListViewModel.
		/// </summary>
		private ElevationCutListViewModel vm;
		/// <summary>
		/// Holds the part for one pending insert, and is cleared when the grid asks for the new
		/// row.
		/// </summary>
		private Part partBeingInserted;

		public JobCutListView()
		{
			InitializeComponent();
			// Swaps in the provider that turns Tab and Enter at the end of the grid into a new-row
			// insert.
			CutListGrid.KeyboardCommandProvider = new CustomKeyboardCommandProvider(this.CutListGrid);
			this.DataContextChanged += CutListView_DataContextChanged;
		}

		private void CutListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The handler is added to the new view model and removed from the old one, so only the
			// current one can start inserts here.
			vm = e.NewValue as ElevationCutListViewModel;
			if(vm != null)
			{
				vm.BeginInsert += Vm_BeginInsert;
			}
			if(e.OldValue is ElevationCutListViewModel oldVm)
			{
				oldVm.BeginInsert -= Vm_BeginInsert;
			}

		}

		private void Vm_BeginInsert(Part selectedPart)
		{
			partBeingInserted = selectedPart;
			// The first column is made current between queueing and running BeginInsert, so the
			// new row's editing begins there.
			CutListGrid.PendingCommands.Add(RadGridViewCommands.BeginInsert);
			CutListGrid.CurrentColumn = CutListGrid.Columns[0];
			CutListGrid.ExecutePendingCommand();
		}

		#region PartNumber suggestion box handling

		private void RadAutoSuggestBox_TextChanged(object sender, Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs e)
		{
			// Only typed input and a chosen suggestion are handled here, and other reasons do
			// nothing.
			if (e.Reason == AutoSuggestBox.TextChangeReason.UserInput)
			{
				var autoSuggestBox = sender as RadAutoSuggestBox;
				if(autoSuggestBox == null)
				{
					return;
				}

				if(vm == null)
				{
					return;
				}

				// Suggestions are rebuilt from the current text on each keystroke.
				autoSuggestBox.ItemsSource = vm.QuerySuggestedParts(autoSuggestBox.Text);

				var selectedItem = autoSuggestBox.DataContext as CutListItemViewModel;

				// Compares the whole part number, ignoring case.
				var part = vm.Parts.FirstOrDefault(p => p.PartNumber.Equals(autoSuggestBox.Text, StringComparison.InvariantCultureIgnoreCase));
				if (part != null)
				{
					// Falls back from the job's default finish index to the part's first finish,
					// then to a new "None" finish with Index -1.
					var defaultFinish = part.Finishes.FirstOrDefault(pf => pf.Index == vm.Job.DefaultFinishIndex);
					if (defaultFinish == null)
					{
						defaultFinish = part.Finishes.FirstOrDefault();
						if(defaultFinish == null)
						{
							defaultFinish = new PartFinish();
							defaultFinish.FinishName = "None";
							defaultFinish.Index = -1;
						}
					}
					selectedItem.Description = part.Description;
					selectedItem.PartId = part.PartID;
					selectedItem.PartType = part.PartType;
					selectedItem.StockLength = part.StockLength;
					selectedItem.Finish = defaultFinish?.FinishName;
				}
				else
				{
					// When the text matches no part, the part fields return to empty or zero
					// values, and Finish is left as it was.
					selectedItem.Description = null;
					selectedItem.PartId = 0;
					selectedItem.PartType = null;
					selectedItem.StockLength = 0;
				}
			}
			else if (e.Reason == AutoSuggestBox.TextChangeReason.SuggestionChosen)
			{
				var autoSuggestBox = sender as RadAutoSuggestBox;
				if (autoSuggestBox == null)
				{
					return;
				}

				if (vm == null)
				{
					return;
				}

				var finish = autoSuggestBox.Text;
                var selectedItem = autoSuggestBox.DataContext as CutListItemViewModel;
                // Exact, case-sensitive comparison, unlike the typing branch above.
                var part = vm.Parts.FirstOrDefault(p => p.PartNumber == autoSuggestBox.Text);
				if (selectedItem == null || part == null)
				{
					return;
				}
				var defaultFinish = part.Finishes.FirstOrDefault(pf => pf.Index == vm.Job.DefaultFinishIndex);
				if (defaultFinish == null)
				{
					defaultFinish = part.Finishes.FirstOrDefault();
					if (defaultFinish == null)
					{
						defaultFinish = new PartFinish();
						defaultFinish.FinishName = "None";
						defaultFinish.Index = -1;
					}
				}
				selectedItem.Description = part.Description;
				selectedItem.PartId = part.PartID;
				selectedItem.PartType = part.PartType;
				selectedItem.StockLength = part.StockLength;
				selectedItem.Finish = defaultFinish?.FinishName;
			}
		}

		#endregion

		#region CutList Grid handling

		/// <summary>
		/// Provides the grid's new row. Without a stored part it clones the selected row or the
		/// last row. With a stored part, or an empty grid, it fills a fresh row from the stored
		/// part where there is one.
		/// </summary>
		private void CutListGrid_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
		{
			try
			{
				if (partBeingInserted == null)
				{
					var selected = CutListGrid.SelectedItem as CutListItemViewModel;
					if (selected == null && CutListGrid.Items.ItemCount > 0)
					{
						// ItemCount - 1 is the last row's index, for example 4 when there are five
						// rows.
						selected = CutListGrid.Items[CutListGrid.Items.ItemCount - 1] as CutListItemViewModel;
					}

					if (selected != null)
					{
                        var copy = selected.Copy();
						// Identity, numbering and stock count go back to 0 and the finish returns
						// to the job default, so the clone is saved as a new record.
						copy.Id = 0;
						copy.RecordNumber = 0;
						copy.StockNumber = 0;
						copy.Finish = vm.Job.DefaultFinish;
						copy.FinishIndex = (short)vm.Job.DefaultFinishIndex;
						copy.StocksRequired = 0;
						copy.AddedBy = "Cut List";
						copy.State = CutListItemState.Insert;
						copy.Status = null;
                        copy.Save = true;
						e.NewObject = copy;
						return;
					}
				}

				// Reads vm.Job and vm.Elevation, so a missing view model throws here and lands in
				// the catch.
				var newItem = new CutListItemViewModel
				{
					JobId = vm.Job.Id,
					ElevationId = vm.Elevation.Id,
					State = CutListItemState.Insert,
					AddedBy = "Cut List",
                    Save = true
                };

				if (partBeingInserted != null)
				{
					newItem.PartId = partBeingInserted.PartID;
					newItem.PartNumber = partBeingInserted.PartNumber;
					newItem.Description = partBeingInserted.Description;
					newItem.PartType = partBeingInserted.PartType;
					newItem.StockLength = partBeingInserted.StockLength;
					newItem.Weight = partBeingInserted.Weight;
					// The part is used once, so later inserts go back to copying rows.
					partBeingInserted = null;
				}

				e.NewObject = newItem;
			}
			catch (Exception)
			{
				// Exceptions are discarded after the stored part is cleared, and no NewObject is
				// set.
				partBeingInserted = null;
			}
		}

		#endregion

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Runs the grid's Delete command through the pending-command queue.
			CutListGrid.PendingCommands.Add(RadGridViewCommands.Delete);
			CutListGrid.ExecutePendingCommand();
		}
	}
}
