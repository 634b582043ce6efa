/*
 * Code-behind for the control hosting the arches tool tab region; it only loads XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{
    public partial class ArchesToolTabContainer : UserControl 
    { 
        public ArchesToolTabContainer() 
        { 
            InitializeComponent(); 
        } 
    }
}
