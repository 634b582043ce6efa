/*
 * Defines a Prism event for changes to job parts in the same three-way shape of added, removed and
 * updated. Omitted lists default to empty sequences. Each Has flag calls Any on its stored list,
 * so a list altered after publishing changes the flag.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Common;

public class JobPartsChangedEvent : PubSubEvent<JobPartsChangedEventArgs>;

public class JobPartsChangedEventArgs
{
    public JobPartsChangedEventArgs(
        List<Part>? addedItems = null,
        List<Part>? removedItems = null,
        List<Part>? updatedItems = null)
    {
        AddedItems = addedItems ?? Enumerable.Empty<Part>();
        RemovedItems = removedItems ?? Enumerable.Empty<Part>();
        UpdatedItems = updatedItems ?? Enumerable.Empty<Part>();
    }

    public IEnumerable<Part> AddedItems { get; }

    public IEnumerable<Part> RemovedItems { get; }

    public IEnumerable<Part> UpdatedItems { get; }

    public bool HasAddedItems => AddedItems.Any();

    public bool HasRemovedItems => RemovedItems.Any();

    public bool HasUpdatedItems => UpdatedItems.Any();
}
