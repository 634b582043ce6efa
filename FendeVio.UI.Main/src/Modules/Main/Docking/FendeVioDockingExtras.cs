using System.Windows.Controls;

namespace FendeVio.Modules.Main.Docking
{
    /// <summary>The editor docking's factory for floating pane windows; the docking's own windows serve.</summary>
    public class FendeVioDockingFloatingWindowsFactory
    {
    }

    /// <summary>The editor docking's model of the pane-selection list; the docking's own list serves.</summary>
    public class FendeVioSelectPanesViewModel
    {
    }

    /// <summary>Styles the editor docking's panes; each pane keeps its default style.</summary>
    public class FendeVioDockingItemContainerStyleSelector : StyleSelector
    {
    }
}
