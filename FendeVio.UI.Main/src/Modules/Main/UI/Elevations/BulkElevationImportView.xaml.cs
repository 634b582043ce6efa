using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Preview and selection view for importing elevations in bulk.
    /// </summary>
    public partial class BulkElevationImportView : UserControl
    {
        public BulkElevationImportView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Keeps the view model's SelectedElevations in step with the grid, in place, since its
        /// collection-changed handler refreshes the import commands and the selected count.
        /// </summary>
        private void OnSelectionChanged(object? sender, SelectionChangeEventArgs e)
        {
            if (DataContext is BulkElevationImportViewModel vm)
            {
                foreach (var item in e.RemovedItems.OfType<ElevationImportItem>())
                {
                    vm.SelectedElevations.Remove(item);
                }

                foreach (var item in e.AddedItems.OfType<ElevationImportItem>())
                {
                    vm.SelectedElevations.Add(item);
                }
            }
        }
    }
}
