using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.PatchNotes
{

    /// <summary>
    /// Interaction logic for PatchNotesView.xaml
    /// </summary>
    public partial class PatchNotesView : UserControl
    {
        /// <summary>
        /// All behaviour lives in PatchNotesViewModel; this only loads the markup.
        /// </summary>
        public PatchNotesView()
        {
            InitializeComponent();
        }
    }
}
