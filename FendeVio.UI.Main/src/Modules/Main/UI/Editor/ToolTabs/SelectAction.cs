/*
 * Lists the two selection actions used by tool tabs: select and deselect.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public enum SelectAction
    {
        Select,
        Deselect
    }
}
