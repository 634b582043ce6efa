/*
 * Changes how the grid reacts to unmodified Tab and Enter at the end of its data, so that the keys
 * start a new row instead of only moving the current cell. ProvideCommandsForKey takes the command
 * list that the default Telerik provider builds for the key. For Tab or Enter, a helper may then
 * clear that list and put insert commands in its place. The grid runs whatever list is returned,
 * so the helpers change behaviour only by editing that list.
 */
using System;
using Telerik.Windows.Controls;
using System.Linq;
using Telerik.Windows.Controls.GridView;
using System.Windows.Input;
using System.Collections.Generic;

namespace FendeVio.Controls.CutList
{
	class CustomKeyboardCommandProvider : DefaultKeyboardCommandProvider
	{
		GridViewDataControl parentGrid;

		public CustomKeyboardCommandProvider(GridViewDataControl grid)
			: base(grid)
		{
			this.parentGrid = grid;
		}

		public override IEnumerable<ICommand> ProvideCommandsForKey(System.Windows.Input.Key key)
		{
			// Copied into a List so the helpers can clear it and add to it in place.
			var commandsToExecute = base.ProvideCommandsForKey(key).ToList();

			// Requiring no modifiers leaves Shift+Tab and Ctrl+Enter with their default commands.
			if (key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None)
			{
				HandleTabKeyNavigation(commandsToExecute);
			}

			if (key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
			{
				HandleEnterKeyNavigation(commandsToExecute);
			}
			return commandsToExecute;
		}

		private void HandleEnterKeyNavigation(List<ICommand> commandsToExecute)
		{
			// dataCount is the last index, for example 2 for three rows, and IndexOf returns 2
			// only when the third row is selected.
			var dataCount = parentGrid.Items.Count - 1;
			bool selectedItemIsLast = parentGrid.Items.IndexOf(parentGrid.SelectedItem) == dataCount;
			bool newRowIsSelected = parentGrid.Items.CurrentAddItem != null && parentGrid.CurrentItem == parentGrid.Items.CurrentAddItem;
			if (selectedItemIsLast || newRowIsSelected)
			{
				// The default Enter commands are dropped, and the current edit is committed before
				// the new row is begun, so the edited row is saved first.
				commandsToExecute.Clear();

				commandsToExecute.Add(RadGridViewCommands.CommitEdit);
				commandsToExecute.Add(RadGridViewCommands.BeginInsert);
			}
		}

		private void HandleTabKeyNavigation(List<ICommand> commandsToExecute)
		{
			var columnCount = parentGrid.Columns.Count - 1;
			// With no current cell the ?. gives null, which never equals a column, so Tab keeps
			// its default behaviour.
			bool lastColumnIsSelected = parentGrid.CurrentCell?.Column == parentGrid.Columns[columnCount];
			if (lastColumnIsSelected)
			{
				var dataCount = parentGrid.Items.Count - 1;
				bool selectedItemIsLast = parentGrid.Items.IndexOf(parentGrid.SelectedItem) == dataCount;
				bool newRowIsSelected = parentGrid.Items.CurrentAddItem != null && parentGrid.CurrentItem == parentGrid.Items.CurrentAddItem;
				if (lastColumnIsSelected && (selectedItemIsLast || newRowIsSelected))
				{
					commandsToExecute.Clear();

					// Only BeginInsert is queued here, without CommitEdit.
					commandsToExecute.Add(RadGridViewCommands.BeginInsert);
					// The first column is set right away, before the returned commands run, so
					// editing the new row starts at the left.
					parentGrid.CurrentColumn = parentGrid.Columns[0];
				}
			}
		}
	}
	
}
