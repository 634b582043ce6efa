using System.Collections.Generic;
using System.Linq;

using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.FramingSystems;

public static class JointMappingViewExtensions
{
  /// <summary>
  /// Converts the JointConfigurations to JointAssembly objects, filtering out any that don't meet save criteria.
  /// </summary>
  /// <param name="jointMappingView">The JointMappingView containing the configurations.</param>
  /// <returns>A list of valid JointAssembly objects ready to be saved.</returns>
  public static List<JointConfiguration> GetValidJointAssemblies(this JointMappingView jointMappingView)
  {
    // A null collection yields an empty result instead of an exception.
    List<JointConfigurationViewModel> allConfigurations = jointMappingView.JointConfigurations?.ToList() ?? [];

    // Filter to only include configurations that meet save criteria
    List<JointConfigurationViewModel> validConfigurations = allConfigurations.Where(config => config.MeetsSaveCriteria()).ToList();

    // Log any configurations that were filtered out for debugging
    List<JointConfigurationViewModel> invalidConfigurations = allConfigurations.Where(config => !config.MeetsSaveCriteria()).ToList();
    // Configurations that fail the check are dropped silently from the save and only traced; the
    // index is its position among the failing configurations, not among all of them.
    if(invalidConfigurations.Any())
    {
      System.Collections.Generic.List<string> invalidConfigMessages = invalidConfigurations
        .Select((config, index) => $"Configuration {index + 1}: {config.GetValidationMessage()}").ToList();

      DebugTracer.Write(DebugCategory.Configuration,
        $"Joint configurations filtered out during save: {string.Join("; ", invalidConfigMessages)}");
    }

    // Convert to JointAssembly objects
    return validConfigurations.Select(config => config.ToJointAssembly()).ToList();
  }
}
