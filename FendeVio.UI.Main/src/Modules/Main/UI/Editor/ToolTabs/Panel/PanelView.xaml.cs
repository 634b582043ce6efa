/*
 * How a panel height is measured: as a height or from the top.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel;

public enum PanelHeightMeasure
{
    Height,
    FromTop,
}
