using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// The view the code opens by name ("ProfileImportView"); behaviour lives in its view model.
    /// </summary>
    public partial class ProfileImportView : UserControl
    {
        public ProfileImportView()
        {
            InitializeComponent();
        }
    }
}
