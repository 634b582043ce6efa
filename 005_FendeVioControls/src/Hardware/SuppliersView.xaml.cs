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
    }
}
