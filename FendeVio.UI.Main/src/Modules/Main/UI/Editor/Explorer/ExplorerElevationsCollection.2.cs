using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

/// <summary>
/// Mixed list. Index 0 is always the Tables item, and every following entry is an elevation item.
/// </summary>
public class ExplorerElevationsCollection : ObservableCollection<object>
{
    private readonly ExplorerTablesListItem _tablesItem;

    public ExplorerElevationsCollection()
    {
        // The new Tables item will always be at the top of the list
        _tablesItem = new ExplorerTablesListItem();
        Add(_tablesItem);
    }

    /// <summary>
    /// This replaces the elevations while keeping the Tables item instance. Removal goes through a
    /// snapshot list because the collection cannot be modified while it is being enumerated.
    /// </summary>
    public void UpdateElevations(IEnumerable<ExplorerElevationListItem> elevations)
    {
        // Skip the first item because that will always be the Tables item
        foreach (var existingElevation in this.Skip(1).ToList())
        {
            Remove(existingElevation);
        }

        foreach (var elevation in elevations)
        {
            Add(elevation);
        }
    }

    public void ClearElevations()
    {
        foreach (var existingElevation in this.Skip(1).ToList())
        {
            Remove(existingElevation);
        }
    }
}
