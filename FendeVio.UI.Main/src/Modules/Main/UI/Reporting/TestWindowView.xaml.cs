using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Reporting
{

    /// <summary>
    /// Interaction logic for TestWindowView.xaml
    /// </summary>
    public partial class TestWindowView : UserControl
    {
        public TestWindowView()
        {
            InitializeComponent();
        }
    }
}
