using System.Windows.Controls;


namespace FendeVio.Controls.Commands
{
    /// <summary>
    /// Interaction logic for CommandTab.xaml
    /// </summary>
    public partial class CommandTab : UserControl
    {

        /// <summary>
        /// The control has no content of its own, and its XAML is empty.
        /// </summary>
        public CommandTab()
        {
            this.InitializeComponent();
        }
     
    }
}
