/*
 * Code-behind for a WPF user control; the constructor only loads the markup-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Jobs
{
    /// <summary>
    /// Interaction logic for TransferCreateView.xaml
    /// </summary>
    public partial class TransferCreateView : UserControl
    {
        public TransferCreateView()
        {
            InitializeComponent();
        }
    }
}
