using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.CutList
{
    /// <summary>
    /// Interaction logic for RhinoCutListExportView.xaml
    /// </summary>
    public partial class RhinoCutListExportView : UserControl
    {
        /// <summary>
        /// The markup declares no content, so this control renders empty.
        /// </summary>
        public RhinoCutListExportView()
        {
            InitializeComponent();
        }
    }
}
