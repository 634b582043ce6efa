using System.Windows.Controls;

namespace FendeVio.Controls.Vendors
{
    /// <summary>
    /// Interaction logic for VendorDownloaderView.xaml
    /// </summary>
    public partial class VendorDownloaderView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the view has no logic of its own.
        /// </summary>
        public VendorDownloaderView()
        {
            InitializeComponent();
        }
    }
}
