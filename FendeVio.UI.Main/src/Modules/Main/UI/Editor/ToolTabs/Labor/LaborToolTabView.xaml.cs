using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Labor
{
    /// <summary>
    /// Interaction logic for the labor tool tab.
    /// </summary>
    public partial class LaborToolTabView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaborToolTabView"/> class.
        /// </summary>
        public LaborToolTabView()
        {
            // Builds the visual tree that the XAML declares; this call is needed before the
            // control is used.
            InitializeComponent();
        }
    }
}
