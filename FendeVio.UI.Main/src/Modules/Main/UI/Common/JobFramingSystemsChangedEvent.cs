/*
 * Defines a Prism event that carries framing system changes split into added, removed and updated
 * lists. Null arguments become empty sequences, so subscribers can enumerate each list and read
 * the Has flags without null checks. Lists passed in are kept by reference, not copied. A nested
 * event carries a string.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Common;

public class JobFramingSystemsChangedEvent : PubSubEvent<JobFramingSystemsChangedEventArgs>;

public class JobFramingSystemsChangedEventArgs
{
    public JobFramingSystemsChangedEventArgs(
        List<FramingSystem>? addedItems = null,
        List<FramingSystem>? removedItems = null,
        List<FramingSystem>? updatedItems = null)
    {
        AddedItems = addedItems ?? Enumerable.Empty<FramingSystem>();
        RemovedItems = removedItems ?? Enumerable.Empty<FramingSystem>();
        UpdatedItems = updatedItems ?? Enumerable.Empty<FramingSystem>();
    }

    public IEnumerable<FramingSystem> AddedItems { get; }

    public IEnumerable<FramingSystem> RemovedItems { get; }

    public IEnumerable<FramingSystem> UpdatedItems { get; }

    public bool HasAddedItems => AddedItems.Any();

    public bool HasRemovedItems => RemovedItems.Any();

    public bool HasUpdatedItems => UpdatedItems.Any();

    public class ProposalImageStatusEvent : PubSubEvent<string>;
}
