/*
 * Holds three display strings for one joint row, each starting empty.
 */
namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Joints;

public class JointDetailItem
{
    public string JointId { get; set; } = string.Empty;
    public string AssemblyInfo { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
}
