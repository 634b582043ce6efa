/*
 * Names a horizontal to leave unhighlighted, by panel number and parent command.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public class AssemblySelection {
    public int PanelNumber { get; set; }
    public int Row { get; set; }
    public string? ParentCommandId { get; set; }
}
