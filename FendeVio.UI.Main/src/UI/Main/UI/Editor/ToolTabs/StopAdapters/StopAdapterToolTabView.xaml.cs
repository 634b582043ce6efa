/*
 * Code-behind for the stop adapter tool tab. It only builds the tab's control tree from XAML
 * through InitializeComponent.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Models;
using Telerik.Windows;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters
{
    public partial class StopAdapterToolTabView : UserControl
    {

        public StopAdapterToolTabView()
        {
            InitializeComponent();
        }
    }
}
