using CalvaVex.MVVM.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Core.Util;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Models.Assemblies;
using FendeVio.Core.Metadata.Generators;
using CalvaVex.MVVM.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances
{
	/// <summary>
	/// Helper class to resolve conflicts between Door/Frame opening width and fixed width panels
	/// </summary>
	public class FixedPanelConflictResolver
	{
		/// <summary>
		/// Static prop to cache if the "Don't show this message again this session" setting for 
		/// Generator Opening Width > Fixed Panels
		/// </summary>
		public static bool DoNotRemindThisSession { get; set; } = false;

		/// <summary>
		/// Checks if there's a width conflict between Door/Frame and fixed width panels
		/// </summary>
		/// <param name="metadata">The generator elevation metadata</param>
		/// <param name="selectedPanels">Selected panel numbers (1-based)</param>
		/// <param name="entrance">The entrance being modified</param>
		/// <param name="elevation">The elevation being modified</param>
		/// <returns>Conflict information if there's a conflict, null otherwise</returns>
		public FixedPanelConflictInfo CheckForConflict(ElevationMetadata metadata, int[] selectedPanels, Entrance entrance, Elevation elevation)
		{
			// Null metadata, no selection or an empty selection means there is nothing to compare,
			// so no conflict is reported.
			if (metadata?.Panels == null || selectedPanels == null || selectedPanels.Length == 0)
				return null;

			// Get the selected panels
			var selectedMetaPanels = GetPanelsInRange(metadata, selectedPanels);
			// Selected numbers that match no metadata panel also yield no conflict.
			if (selectedMetaPanels.Count == 0)
				return null;

			// Check if all selected panels are fixed width
			if (!selectedMetaPanels.All(p => p.IsFixedWidth))
				return null;

			// Calculate the total fixed panels width (including vertical profiles)
			double selectedPanelsWidth = 0;
			// The width is summed over every panel from the lowest to the highest selected number,
			// so gaps in the selection are filled in.
			int startPanel = selectedPanels.Min();
			int endPanel = selectedPanels.Max();
			
			// Panel numbers are used as indexes into Panels, so this assumes Panels is ordered by
			// number with no gaps; a number past the end throws.
			for (int panelNumber = startPanel; panelNumber <= endPanel; panelNumber++)
			{
				// Add panel width
				MetaPanel metaPanel = metadata.Panels[panelNumber - 1]; // Panels are 1-based, but array is 0-based
				selectedPanelsWidth += metaPanel.Width;

				// Add vertical profile width (except for the last panel in the range)
				if (panelNumber != endPanel && panelNumber < metadata.Verticals.Count)
				{
					// Verticals[n] is taken as the vertical right of panel n, e.g. panels 2..3 add
					// Panels[1].Width + Verticals[2].Profile + Panels[2].Width.
					selectedPanelsWidth += metadata.Verticals[panelNumber].Profile;
				}
			}

			// Calculate actual Door/Frame width
			double doorFrameWidth = CalculateActualDoorFrameWidth(entrance, elevation);

			// Check if there's a conflict (allowing for small floating point differences)
			if (MathEx.AreApproximatelySame(doorFrameWidth, selectedPanelsWidth))
				return null; // No conflict

			// Return conflict information
			return new FixedPanelConflictInfo(startPanel, endPanel, doorFrameWidth, selectedPanelsWidth);
		}

		/// <summary>
		/// Calculates the actual Door/Frame width including frame profiles for subframes
		/// </summary>
		private double CalculateActualDoorFrameWidth(Entrance entrance, Elevation elevation)
		{
			// With no door frame the width is 0, which compares against the panel sum and so
			// usually reports a conflict.
			if (entrance?.DoorFrame == null)
				return 0;

			double doorFrameWidth = entrance.DoorFrame.Width;

			// Add frame profiles for subframes (mulled options)
			// The Width field stores only the base opening width without frame deductions for mulled options
			// We need to add back the frame profiles to get the true overall width
			if (entrance.DoorFrame.FrameType == DoorFrameType.Subframe)
			{
				// Get frame profiles for left and right subframes
				SharedGenerator helper = new SharedGenerator();
				
				double leftFrameProfile = helper.GetDoorJambAssembly(entrance.DoorFrame, AssemblyType.LeftDoorJamb, elevation).Profile;
				double rightFrameProfile = helper.GetDoorJambAssembly(entrance.DoorFrame, AssemblyType.RightDoorJamb, elevation).Profile;
				
				// Example: opening 36 with 2 left and 2 right profiles and 0.25 caulk each side
				// gives 40.5.
				doorFrameWidth += leftFrameProfile + rightFrameProfile;
				
				// Add caulk widths between subframes
				if (entrance.DoorFrame.CaulkBetweenSubFrameLeft.HasValue)
				{
					doorFrameWidth += entrance.DoorFrame.CaulkBetweenSubFrameLeft.Value;
				}
				if (entrance.DoorFrame.CaulkBetweenSubFrameRight.HasValue)
				{
					doorFrameWidth += entrance.DoorFrame.CaulkBetweenSubFrameRight.Value;
				}
			}

			return doorFrameWidth;
		}

		/// <summary>
		/// Shows the conflict resolution dialog and returns the plugin dialog result
		/// </summary>
		/// <param name="elevationMark">Elevation mark/identifier</param>
		/// <param name="startPanel">Start panel number (1-based)</param>
		/// <param name="endPanel">End panel number (1-based)</param>
		/// <param name="doorFrameWidth">Current Door/Frame width</param>
		/// <param name="fixedPanelsWidth">Current fixed panels width</param>
		/// <param name="isMetric">Whether to show metric or imperial units</param>
		/// <param name="isFromGenerator">Flag for Showing Width Conflict Dialog from Generator should include the "Don't show this message again this session" checkbox</param>
		/// <returns>User's chosen resolution; the Nortetro choice without showing the dialog if called from Generator AND the "Don't show this message again this session" checkbox was checked earlier this session</returns>
		public FixedPanelConflictDialogReturn ShowConflictDialog(
			string elevationMark,
			int startPanel,
			int endPanel,
			double doorFrameWidth,
			double fixedPanelsWidth,
			bool isMetric,
			bool isFromGenerator = false)
		{
			// The remembered choice only applies to calls from Generator; other callers always see
			// the dialog.
			if (isFromGenerator)
			{
				// Generator: Opening Width > Fixed Panels is checked
				if (DoNotRemindThisSession)
				{
					//Do not show dialog, return the Nortetro choice, with "Don't show this message again this session" 
					return new FixedPanelConflictDialogReturn(FixedPanelConflictChoice.Nortetro, true);
				}
			}

			// Determine panel range string
			string panelRange = startPanel == endPanel
				? startPanel.ToString()
				: $"{startPanel}-{endPanel}";

			var window = ThemedDialogWindow.Create(
				"Fixed Panel Conflict",
				540, // Width
				540, // Height
				ResizeMode.NoResize,
				WindowStartupLocation.CenterOwner);

			var dialog = new FixedPanelConflictDialog(
				window,
				elevationMark,
				panelRange,
				doorFrameWidth,
				fixedPanelsWidth,
				isMetric,
				isFromGenerator);

			window.SetDialogContent(dialog);
			// Blocks until the user closes the dialog; Result may be null if it was closed without
			// a choice.
			window.ShowDialog();

			//update cached setting if dialog needs to be displayed and the state of the checkbox is checked
			if (isFromGenerator)
			{
				// The flag is only ever set to true, so once set it lasts for the rest of the
				// process.
				if(dialog.Result?.DoNotRemindThisSession == true)
				{
					DoNotRemindThisSession = true;
				}
			}

			return dialog.Result;
		}

		/// <summary>
		/// Resolves the conflict by matching Door/Frame width to the selected panels
		/// Only updates Entrance.DoorFrame.Width, then removes FixedWidthCommand for the calculated panel range
		/// </summary>
		public async Task<bool> ResolvByMatchingDoorFrameAsync(Entrance entrance, double newWidth, ElevationWrapper elevation)
		{
			// Without a door frame nothing is changed and no commands are removed.
			if (entrance?.DoorFrame == null)
				return false;

			// Update only the Entrance Door/Frame width
			entrance.DoorFrame.Width = newWidth;

			// Calculate panel range from entrance
			int[] panelRange = GetEntrancePanelRange(entrance, elevation);

			// Remove all FixedWidthCommands for these panels
			await RemoveFixedWidthCommandsForPanelsAsync(elevation, panelRange);
			// Also true when no entrance command exists and so no panels were unfixed.
			return true;
		}

		/// <summary>
		/// Resolves the conflict by unfixing the panels (removing FixedWidthCommand for affected panels)
		/// </summary>
		public async Task<bool> ResolveByUnfixingPanelsAsync(ElevationWrapper elevation, int[] panelNumbers)
		{
			return await RemoveFixedWidthCommandsForPanelsAsync(elevation, panelNumbers);
		}

		/// <summary>
		/// Removes FixedWidthCommand for the specified panels from the elevation
		/// </summary>
		/// <param name="elevation">The elevation wrapper</param>
		/// <param name="panelNumbers">Array of panel numbers to unfix</param>
		/// <returns>True if successful</returns>
		private async System.Threading.Tasks.Task<bool> RemoveFixedWidthCommandsForPanelsAsync(ElevationWrapper elevation, int[] panelNumbers)
		{
			// An empty or null panel list changes nothing and reports false.
			if (elevation == null || panelNumbers == null || panelNumbers.Length == 0)
				return false;

			// Convert to HashSet for efficient lookup
			var panelNumbersSet = new HashSet<int>(panelNumbers);

			// Find all FixedWidthCommands that affect any of these panels
			var fixedWidthCommands = elevation.ElevationCommands.OfType<FixedWidthCommand>().ToList();
			var commandsToUpdate = new List<FixedWidthCommand>();
			var commandsToRemove = new List<FixedWidthCommand>();

			// Commands are changed in place while iterating a snapshot, so removal below cannot
			// disturb this loop.
			foreach (var fixedWidthCommand in fixedWidthCommands)
			{
				if (fixedWidthCommand.Panels == null)
					continue;

				// Get panels that are NOT in our removal list
				var remainingPanels = fixedWidthCommand.Panels.Where(p => !panelNumbersSet.Contains(p)).ToList();

				// A command whose panels are all unfixed is dropped; a partly affected one keeps
				// only its other panels; an untouched one is left as is.
				if (remainingPanels.Count == 0)
				{
					// All panels in this command are being unfixed, remove the entire command
					commandsToRemove.Add(fixedWidthCommand);
				}
				else if (remainingPanels.Count < fixedWidthCommand.Panels.Count())
				{
					// Some panels in this command are being unfixed, update the command to only include remaining panels
					fixedWidthCommand.Panels = remainingPanels;
					commandsToUpdate.Add(fixedWidthCommand);
				}
			}

			// Remove commands that are no longer needed
			foreach (var commandToRemove in commandsToRemove)
			{
				// Removal happens after the loop because the collection is being enumerated
				// through the snapshot above.
				elevation.ElevationCommands.Remove(commandToRemove);
			}

			// Mark elevation as dirty if any changes were made
			if (commandsToRemove.Count > 0 || commandsToUpdate.Count > 0)
			{
				// UpdateModel runs before setting IsDirty so the flag is set on the model after it
				// has been refreshed.
				elevation.UpdateModel();
				elevation.Model.IsDirty = true;
			}

			return true;
		}

		/// <summary>
		/// Gets the panel range for an entrance
		/// </summary>
		private int[] GetEntrancePanelRange(Entrance entrance, ElevationWrapper elevation)
		{
			// Find the entrance command to get the panel range
			var entranceCommand = elevation.ElevationCommands.OfType<EntranceCommand>()
				.FirstOrDefault(c => c.EntranceId == entrance.Id);

			if (entranceCommand == null)
			{
				// No entrance command: no panels
				return Array.Empty<int>();
			}

			int startPanel = entranceCommand.StartPanel;
			int endPanel = entranceCommand.EndPanel;

			// Example: start 2, end 4 gives {2, 3, 4}; an end below the start throws from
			// Enumerable.Range.
			return Enumerable.Range(startPanel, endPanel - startPanel + 1).ToArray();
		}

		/// <summary>
		/// Gets panels within the selected range
		/// </summary>
		private List<MetaPanel> GetPanelsInRange(ElevationMetadata metadata, int[] selectedPanels)
		{
			// With two or more numbers only the first two are read, as start and end of an
			// inclusive range; any later ones are ignored.
			if (selectedPanels.Length > 1)
			{
				return metadata.Panels.FindAll(x => Enumerable.Range(selectedPanels[0], selectedPanels[1] - selectedPanels[0] + 1).Contains(x.Number));
			}
			else
			{
				// A single number selects just that panel.
				return metadata.Panels.FindAll(x => selectedPanels.Contains(x.Number));
			}
		}
	}

	/// <summary>
	/// Represents a conflict between Door/Frame width and fixed width panels
	/// </summary>
	public class FixedPanelConflictInfo
	{
		public int StartPanel { get; }
		public int EndPanel { get; }
		public double DoorFrameWidth { get; }
		public double FixedPanelsWidth { get; }

		public FixedPanelConflictInfo(int startPanel, int endPanel, double doorFrameWidth, double fixedPanelsWidth)
		{
			StartPanel = startPanel;
			EndPanel = endPanel;
			DoorFrameWidth = doorFrameWidth;
			FixedPanelsWidth = fixedPanelsWidth;
		}
	}
}
