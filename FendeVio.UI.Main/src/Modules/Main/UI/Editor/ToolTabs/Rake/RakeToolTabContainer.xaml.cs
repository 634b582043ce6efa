/*
 * Code-behind for the rake tool tab container; its only job is loading the XAML layout through
 * InitializeComponent.
 */
#nullable disable
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake
{
    /// <summary>
    /// Interaction logic for RakeToolTabContainer.xaml
    /// </summary>
    public partial class RakeToolTabContainer : UserControl
    {

        public RakeToolTabContainer()
        {
            InitializeComponent();
        }

    }
}
