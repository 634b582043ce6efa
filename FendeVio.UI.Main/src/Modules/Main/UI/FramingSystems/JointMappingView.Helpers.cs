using System.Collections.Generic;
using System.Linq;

using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.FramingSystems;

/// <summary>
/// Helper extension methods for JointMappingView
/// for working with JointConfigurations.
/// </summary>
public static class JointMappingViewHelperExtensions
{
  /// <summary>
  /// Loads a collection of joint assemblies into the JointMappingView, converting them into
  /// JointConfigurationViewModel instances and adding them to the JointConfigurations collection.
  /// </summary>
  /// <param name="jointMappingView">The JointMappingView to load assemblies into.</param>
  /// <param name="jointAssemblies">The list of joint assemblies to load.</param>
  /// <param name="partsByPartNumber">Dictionary of parts indexed by part number for lookup.</param>
  public static void LoadJointAssemblies(this JointMappingView jointMappingView, List<JointConfiguration> jointAssemblies,
    IReadOnlyDictionary<string, Part> partsByPartNumber)
  {
    // A null or empty input returns before Clear, so the view keeps its existing configurations
    // rather than being emptied.
    if(jointAssemblies == null || !jointAssemblies.Any())
      return;

    // Clear existing configurations
    jointMappingView.JointConfigurations.Clear();

    foreach(JointConfiguration jointAssembly in jointAssemblies)
    {
      // Options are set first so FilteredSecondaryAssemblyOptions is filled before any selection
      // is shown.
      JointConfigurationViewModel configViewModel = new() { SecondaryAssemblyOptions = jointMappingView.SecondaryAssemblyOptions };

      // Set primary assemblies (many-to-many: multiple selections possible)
      if(jointAssembly.JointAssemblySelections != null && jointAssembly.JointAssemblySelections.Any())
        foreach(string selection in jointAssembly.JointAssemblySelections)
        {
          // Find the corresponding AssemblySelectionItem by matching the selection
          AssemblySelectionItem? primaryAssemblySelection = FindAssemblySelectionItem(selection, jointMappingView.PrimaryAssemblyOptions);
          // Stored selections that no longer match any option are dropped without notice, so a
          // reloaded configuration may then fail MeetsSaveCriteria.
          if(primaryAssemblySelection != null)
            configViewModel.PrimaryAssemblies.Add(primaryAssemblySelection);
        }

      // Set secondary assemblies (many-to-many: multiple selections possible)
      if(jointAssembly.MeetAssemblySelections != null && jointAssembly.MeetAssemblySelections.Any())
        foreach(string selection in jointAssembly.MeetAssemblySelections)
        {
          // Find the corresponding AssemblySelectionItem by matching the selection
          AssemblySelectionItem? secondaryAssemblySelection = FindAssemblySelectionItem(selection, jointMappingView.SecondaryAssemblyOptions);
          if(secondaryAssemblySelection != null)
            configViewModel.SecondaryAssemblies.Add(secondaryAssemblySelection);
        }

      // Convert plug parts (Other 1)
      if(jointAssembly.PlugParts != null)
        foreach(AssemblyPart assemblyPart in jointAssembly.PlugParts)
        {
          // A part number missing from the dictionary gives a null Part; such rows load but are
          // not counted or saved.
          AssemblyPartViewModel partViewModel = new(assemblyPart, partsByPartNumber.GetValueOrDefault(assemblyPart.PartNumber), false);
          configViewModel.EndPlugParts.Add(partViewModel);
        }

      // Convert bridge parts (Other 2)
      if(jointAssembly.BridgeParts != null)
        foreach(AssemblyPart assemblyPart in jointAssembly.BridgeParts)
        {
          AssemblyPartViewModel partViewModel = new(assemblyPart, partsByPartNumber.GetValueOrDefault(assemblyPart.PartNumber), false);
          configViewModel.SsgBridgeParts.Add(partViewModel);
        }

      // Convert per joint parts (Other 3)
      if(jointAssembly.PerJointParts != null)
        foreach(AssemblyPart assemblyPart in jointAssembly.PerJointParts)
        {
          AssemblyPartViewModel partViewModel = new(assemblyPart, partsByPartNumber.GetValueOrDefault(assemblyPart.PartNumber), false);
          configViewModel.PerJointParts.Add(partViewModel);
        }

      jointMappingView.JointConfigurations.Add(configViewModel);
    }
  }

  /// <summary>
  /// Same matching rule as FindAssemblySelectionItem, but returns the option itself.
  /// </summary>
  private static AssemblyOption? FindAssemblyOption(string selection, IEnumerable<AssemblyOption> assemblyOptions)
  {
    foreach(AssemblyOption option in assemblyOptions)
    {
      // For generic options, AssemblyId is null
      if(option.AssemblyId == null && option.DisplayName == selection)
        return option;

      // For specific assemblies, check if selection matches the AssemblyId
      if(option.AssemblyId == selection)
        return option;
    }
    return null;
  }

  /// <summary>
  /// Finds the AssemblySelectionItem that corresponds to a given selection string.
  /// </summary>
  /// <param name="selection">The selection string to search for (either DisplayName for generic options or AssemblyId for specific assemblies).</param>
  /// <param name="assemblyOptions">The collection of assembly options to search.</param>
  /// <returns>The corresponding AssemblySelectionItem, or null if not found.</returns>
  private static AssemblySelectionItem? FindAssemblySelectionItem(string selection, IEnumerable<AssemblyOption> assemblyOptions)
  {
    // The first match wins: a generic option whose DisplayName equals the selection is taken even
    // if a later option has that string as its id.
    foreach(AssemblyOption option in assemblyOptions)
    {
      // For generic options, AssemblyId is null
      if(option.AssemblyId == null && option.DisplayName == selection)
        return new AssemblySelectionItem
        {
          Name = option.DisplayName,
          AssemblyId = null,
          AssemblyTypes = option.AssemblyTypes,
          AssemblyDetails = option.AssemblyDetails,
        };

      // For specific assemblies, check if selection matches the AssemblyId
      if(option.AssemblyId == selection)
        return new AssemblySelectionItem
        {
          Name = option.DisplayName,
          AssemblyId = option.AssemblyId,
          AssemblyTypes = option.AssemblyTypes,
          AssemblyDetails = option.AssemblyDetails,
        };
    }
    return null;
  }
}
