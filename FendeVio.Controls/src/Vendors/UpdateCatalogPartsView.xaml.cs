using System.Windows.Controls;

namespace FendeVio.Controls.Vendors
{
    public partial class UpdateCatalogPartsView : UserControl
    {
        public UpdateCatalogPartsView()
        {
            InitializeComponent();
        }
    }
}
