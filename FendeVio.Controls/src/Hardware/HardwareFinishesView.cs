/*
 * Code-behind for the hardware finishes list view; it only loads the markup.
 */
using System.Windows.Controls;

namespace FendeVio.Controls.Hardware
{
    public partial class HardwareFinishesView : UserControl
    {
        public HardwareFinishesView()
        {
            InitializeComponent();
        }
    }
}
