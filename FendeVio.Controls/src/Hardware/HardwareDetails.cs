/*
 * Code-behind for the hardware part details view; it only loads the markup.
 */
using System.Windows.Controls;

namespace FendeVio.Controls.Hardware
{
    public partial class HardwareDetails : UserControl
    {
        public HardwareDetails()
        {
            InitializeComponent();
        }
    }
}
