using System.Windows.Controls;

namespace FendeVio.Controls.Print
{
    public partial class PrintOptionsView : UserControl
    {
        public PrintOptionsView()
        {
            InitializeComponent();
        }
    }
}
