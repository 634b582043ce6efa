/*
 * An observable list whose first item is a fixed ExplorerTablesListItem, followed by elevation
 * items. Both methods remove every item after the first one at a time, and UpdateElevations then
 * appends the new ones. Bound views therefore get one change notification per item, and the tables
 * entry stays in place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ExplorerElevationsCollection : ObservableCollection<object>
    {
        private readonly ExplorerTablesListItem _tablesItem;

        public ExplorerElevationsCollection()
        {
            _tablesItem = new ExplorerTablesListItem();
            Add(_tablesItem);
        }

        public void UpdateElevations(IEnumerable<ExplorerElevationListItem> elevations)
        {
            var existingElevations = this.Skip(1).ToList();
            foreach (var elevation in existingElevations)
            {
                Remove(elevation);
            }
            foreach (var elevation in elevations)
            {
                Add(elevation);
            }
        }
        public void ClearElevations()
        {
            var existingElevations = this.Skip(1).ToList();
            foreach(var elevation in existingElevations)
            {
                Remove(elevation);
            }
        }
    }
}
