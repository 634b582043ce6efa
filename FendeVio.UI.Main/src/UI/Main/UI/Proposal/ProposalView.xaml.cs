using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Proposal
{
    /// <summary>
    /// The view the code opens by name ("ProposalView"); behaviour lives in its view model.
    /// </summary>
    public partial class ProposalView : UserControl
    {
        public ProposalView()
        {
            InitializeComponent();
        }
    }
}
