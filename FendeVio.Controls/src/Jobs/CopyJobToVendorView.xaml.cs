/*
 * Code-behind for the copy-to-vendor view that only loads its XAML layout and adds no logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.Jobs
{
    /// <summary>
    /// Interaction logic for CopyJobtoVendorView.xaml
    /// </summary>
    public partial class CopyJobToVendorView : UserControl
    {
        public CopyJobToVendorView()
        {
            InitializeComponent();
        }
    }
}
