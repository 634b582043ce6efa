using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Jobs
{
    /// <summary>
    /// Interaction logic for NewJobView.xaml
    /// </summary>
    public partial class NewJobView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in NewJobViewModel.
        /// </summary>
        public NewJobView()
        {
            this.InitializeComponent();
        }
    }
}
