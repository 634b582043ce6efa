/*
 * Blocks adding more than 10 rows to the finishes grid and tells the user to delete one first.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Controls.CatalogFinishes
{
    public partial class FinishesView : UserControl
    {
        public FinishesView()
        {
            InitializeComponent();
        }

        private void RadGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            // Checked before the new row exists, so a count of 10 means the grid is already full
            // and the add is cancelled.
            e.Cancel = (FinishesGrid.Items.Count >= 10);
            if (e.Cancel)
            {
                MessageBox.Show("Maximum of 10 finishes reached. Select one and press the \"delete\" key to remove a finish.");
            }
        }
    }
}
