using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    /// <summary>
    /// The view the code opens by name ("EditJobDetailsView"); behaviour lives in its view model.
    /// </summary>
    public partial class EditJobDetailsView : UserControl
    {
        public EditJobDetailsView()
        {
            InitializeComponent();
        }
    }
}
