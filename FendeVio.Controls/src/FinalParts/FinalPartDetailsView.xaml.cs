/*
 * Puts keyboard focus in the quantity box when the view first loads; the handler unsubscribes
 * itself so later loads leave focus alone.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.FinalParts {
    public partial class FinalPartDetailsView : UserControl {
        public FinalPartDetailsView() {
            InitializeComponent();
            Loaded += FinalPartDetailsView_Loaded;
        }

        private void FinalPartDetailsView_Loaded(object sender, RoutedEventArgs e) {
            Loaded -= FinalPartDetailsView_Loaded;

            QuantityTextBox.Focus();
        }
    }
}
