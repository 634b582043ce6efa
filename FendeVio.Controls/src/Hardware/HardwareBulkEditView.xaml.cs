/*
 * Code-behind that only builds the view's XAML-defined content and adds no logic of its own.
 */
using System.Windows.Controls;

namespace FendeVio.Controls.Hardware
{
    public partial class HardwareBulkEditView : UserControl
    {
        public HardwareBulkEditView()
        {
            InitializeComponent();
        }
    }
}
