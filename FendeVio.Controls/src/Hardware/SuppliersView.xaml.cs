using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.Hardware
{
    /// <summary>
    /// Interaction logic for SuppliersView.xaml
    /// </summary>
    public partial class SuppliersView : UserControl
    {
        public SuppliersView()
        {
            InitializeComponent();
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the filter descriptors shows every supplier again.
            SuppliersGrid.FilterDescriptors.Clear();
        }

        /// <summary>
        /// A grid's selected rows cannot be bound: the view model's SelectedSuppliers follows them.
        /// </summary>
        private void SuppliersGrid_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            var selected = ((SuppliersViewModel)DataContext).SelectedSuppliers;
            foreach (FendeVio.ViewModels.ContactViewModel supplier in e.RemovedItems)
                selected.Remove(supplier);
            foreach (FendeVio.ViewModels.ContactViewModel supplier in e.AddedItems)
                selected.Add(supplier);
        }
    }
}
