// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Navigation): the tab control. Plain WPF tabs.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadTabControl : TabControl { }

    public class RadTabItem : TabItem { }
}
