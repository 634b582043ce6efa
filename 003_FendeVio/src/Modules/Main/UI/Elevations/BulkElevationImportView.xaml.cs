using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Preview and selection view for importing elevations in bulk.
    /// </summary>
    public partial class BulkElevationImportView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the grid has no columns or data source set here.
        /// </summary>
        public BulkElevationImportView()
        {
            this.InitializeComponent();
        }
    }
}
