using System.Windows.Controls;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Interaction logic for ComponentPartView.xaml
    /// </summary>
    public partial class ComponentPartView : UserControl
    {
        /// <summary>
        /// Code-behind only. The layout and bindings are defined in XAML.
        /// </summary>
        public ComponentPartView()
        {
            InitializeComponent();
        }
    }
}
