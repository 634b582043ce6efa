/*
 * Code-behind whose constructor only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Labor
{
    public partial class ElevationLaborReportView : UserControl
    {
        public ElevationLaborReportView()
        {
            this.InitializeComponent();
        }
    }
}
