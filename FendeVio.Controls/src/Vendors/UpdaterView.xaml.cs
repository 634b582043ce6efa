using System.Windows.Controls;

namespace FendeVio.Controls.Vendors
{
    public partial class UpdaterView : UserControl
    {
        public UpdaterView()
        {
            InitializeComponent();
        }
    }
}
