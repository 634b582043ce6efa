using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
    public partial class EntranceComponentsPanel : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the view model is bound from outside.
        /// </summary>
        public EntranceComponentsPanel()
        {
            InitializeComponent();
        }
    }
}
