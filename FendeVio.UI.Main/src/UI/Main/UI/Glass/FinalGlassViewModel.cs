/*
 * Exposes final glass list items as an observable collection that starts empty, not null.
 */
using System.Collections.ObjectModel;
using FendeVio.Modules.Main.UI.Glass;

namespace FendeVio.UI.Main.UI.Glass
{
    class FinalGlassViewModel
    {
        public ObservableCollection<FinalGlassListItem> ElevationGlassListItems { get; set; } = new ObservableCollection<FinalGlassListItem>();
    }
}
