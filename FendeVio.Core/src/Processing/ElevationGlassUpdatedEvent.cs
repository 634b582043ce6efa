/*
 * Declares Prism pub/sub events for optimizing, cut-list updates, filter changes, the final parts
 * list, elevation glass and labor summaries, plus the argument types some of them carry. The
 * events without a type argument carry no data. The cut-list argument types pair a JobDataCache
 * with lists of elevation IDs.
 */
using Prism.Events;
using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
  public class OptimizingEvent : PubSubEvent { }
  public class OptimizedEvent : PubSubEvent { }
  public class CutListUpdatingEvent : PubSubEvent<CutListUpdatingEventArgs> { }
  public class CutListUpdatingEventArgs
  {
    public JobDataCache JobDataCache { get; }
    public IEnumerable<string> ElevationsToUpdate { get; }
    public IEnumerable<string> ElevationsToRemove { get; }
    /// <summary>
    /// ElevationsToRemove is null, not empty, when the argument is left out, so subscribers must
    /// check it before enumerating.
    /// </summary>
    public CutListUpdatingEventArgs(JobDataCache jobDataCache, IEnumerable<string> elevationsToUpdate, IEnumerable<string> elevationsToRemove = null)
    {
      JobDataCache = jobDataCache;
      ElevationsToUpdate = elevationsToUpdate;
      ElevationsToRemove = elevationsToRemove;
    }
  }
  public class CutListUpdatedEvent : PubSubEvent<CutListUpdatedEventArgs> { }
  /// <summary>
  /// Its payload is a bare bool.
  /// </summary>
  public class FilterChanged : PubSubEvent<bool> { }
  public class CutListUpdatedEventArgs
  {
    public JobDataCache JobDataCache { get; }
    public IEnumerable<CutListItem> UpdatedCutListItems { get; }
    public IEnumerable<string> ElevationsUpdated { get; }
    public IEnumerable<string> ElevationsRemoved { get; }

    /// <summary>
    /// The parameter names are reversed against the properties: updatedElevations fills
    /// ElevationsUpdated, and removedElevations fills ElevationsRemoved, which stays null when left
    /// out.
    /// </summary>
    public CutListUpdatedEventArgs(JobDataCache jobDataCache, IEnumerable<CutListItem> updatedCutListItems, IEnumerable<string> updatedElevations, IEnumerable<string> removedElevations = null)
    {
      JobDataCache = jobDataCache;
      UpdatedCutListItems = updatedCutListItems;
      ElevationsUpdated = updatedElevations;
      ElevationsRemoved = removedElevations;
    }
  }
  public class UpdatingFinalPartsList : PubSubEvent { }
  public class UpdatedFinalPartsList : PubSubEvent { }
  public class ElevationGlassUpdatedEvent : PubSubEvent<ElevationGlassUpdatedEventArgs> { }
  /// <summary>An elevation's glass was rebuilt; a null ElevationId names no one elevation.</summary>
  public record ElevationGlassUpdatedEventArgs(string ElevationId, bool ShouldRedraw);
  public class ElevationLaborSummariesUpdatedEvent : PubSubEvent { }
}
