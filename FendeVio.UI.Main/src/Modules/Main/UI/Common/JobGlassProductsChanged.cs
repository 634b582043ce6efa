/*
 * Defines a Prism event reporting glass product changes as added, removed and updated sequences
 * built from optional lists. A list left null becomes an empty sequence, so its HasAddedItems,
 * HasRemovedItems or HasUpdatedItems flag is false and subscribers never meet null.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Common;

public class JobGlassProductsChangedEvent : PubSubEvent<JobGlassProductsChangedEventArgs>;

public class JobGlassProductsChangedEventArgs
{
    public JobGlassProductsChangedEventArgs(
        List<GlassProduct>? addedItems = null,
        List<GlassProduct>? removedItems = null,
        List<GlassProduct>? updatedItems = null)
    {
        AddedItems = addedItems ?? Enumerable.Empty<GlassProduct>();
        RemovedItems = removedItems ?? Enumerable.Empty<GlassProduct>();
        UpdatedItems = updatedItems ?? Enumerable.Empty<GlassProduct>();
    }

    public IEnumerable<GlassProduct> AddedItems { get; }

    public IEnumerable<GlassProduct> RemovedItems { get; }

    public IEnumerable<GlassProduct> UpdatedItems { get; }

    public bool HasAddedItems => AddedItems.Any();

    public bool HasRemovedItems => RemovedItems.Any();

    public bool HasUpdatedItems => UpdatedItems.Any();
}
