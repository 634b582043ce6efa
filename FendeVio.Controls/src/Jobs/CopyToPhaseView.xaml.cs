using System.Windows.Controls;

namespace FendeVio.Controls.Jobs
{
    /// <summary>
    /// Interaction logic for CopyToPhase.xaml
    /// </summary>
    public partial class CopyToPhaseView : UserControl
    {
        public CopyToPhaseView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model copies the elevations in its SelectedElevations: the ones checked.
        /// </summary>
        private void ElevationCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var item = (ElevationCheckboxItem)checkBox.DataContext;
            var selected = ((CopyToPhaseViewModel)DataContext).SelectedElevations;
            selected.Remove(item);
            if (checkBox.IsChecked == true)
                selected.Add(item);
        }
    }
}
