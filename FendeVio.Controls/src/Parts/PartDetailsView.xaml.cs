/*
 * Moves keyboard focus to the part number box the first time the view loads; the handler then
 * removes itself, so later Loaded events leave focus alone.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.Parts
{
    /// <summary>
    /// Interaction logic for PartDetailsView.xaml
    /// </summary>
    public partial class PartDetailsView : UserControl
    {
        public PartDetailsView()
        {
            InitializeComponent();
            this.Loaded += PartDetailsView_Loaded;
        }

        private void PartDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= PartDetailsView_Loaded;
            this.PartNumberTextBox.Focus();
        }
    }
}
