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
        /// The export's scope, the open-folder choice and Export/Cancel, bound to the view model.
        /// </summary>
        public RhinoCutListExportView()
        {
            InitializeComponent();
        }
    }
}
