/*
 * Code-behind for the part sync view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts
{
    public partial class PartSyncView : UserControl
    {
        public PartSyncView()
        {
            InitializeComponent();
        }
    }
}
