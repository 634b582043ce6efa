using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// The view the code opens by name ("NewElevationView"); behaviour lives in its view model.
    /// </summary>
    public partial class NewElevationView : UserControl
    {
        public NewElevationView()
        {
            InitializeComponent();
        }
    }
}
