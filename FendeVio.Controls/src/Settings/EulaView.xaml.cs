using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.Settings
{
    /// <summary>
    /// Interaction logic for EulaView.xaml
    /// </summary>
	public partial class EulaView : UserControl
	{
        /// <summary>
        /// Holds only markup; there is no logic beyond building the component.
        /// </summary>
        public EulaView()
        {
            this.InitializeComponent();
        }
    }
}
