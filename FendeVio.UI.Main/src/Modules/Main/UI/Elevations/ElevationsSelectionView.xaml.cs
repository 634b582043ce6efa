using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Interaction logic for ElevationsSelectionView.xaml
    /// </summary>
    public partial class ElevationsSelectionView : UserControl
    {
        /// <summary>
        /// The grid shown here is the one the Save To dialog's view model binds to.
        /// </summary>
        public ElevationsSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SelectedElevations has no setter, so the grid's selection is copied into it in place.
        /// </summary>
        private void OnSelectionChanged(object? sender, SelectionChangeEventArgs e)
        {
            if (DataContext is ElevationsSelectionViewModel vm)
            {
                foreach (var item in e.RemovedItems.OfType<Models.Elevation>())
                {
                    vm.SelectedElevations.Remove(item);
                }

                foreach (var item in e.AddedItems.OfType<Models.Elevation>())
                {
                    vm.SelectedElevations.Add(item);
                }
            }
        }
    }
    
}
