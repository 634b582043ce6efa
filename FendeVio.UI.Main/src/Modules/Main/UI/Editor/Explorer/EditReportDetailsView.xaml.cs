/*
 * Code-behind for the edit report details view; its only job is loading the XAML layout through
 * InitializeComponent.
 */
#nullable disable
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    /// <summary>
    /// Interaction logic for EditReportDetailsView.xaml
    /// </summary>
    public partial class EditReportDetailsView : UserControl
    {
        public EditReportDetailsView()
        {
            InitializeComponent();
        }
    }
}
