/*
 * Code-behind for the PartsBulkEditView control; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.Parts
{
    /// <summary>
    /// Interaction logic for PartsBulkEditView.xaml
    /// </summary>
    public partial class PartsBulkEditView : UserControl
    {
        public PartsBulkEditView()
        {
            InitializeComponent();
        }
    }
}
