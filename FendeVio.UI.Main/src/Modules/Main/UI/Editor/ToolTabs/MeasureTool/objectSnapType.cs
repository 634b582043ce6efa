/*
 * Object snap kinds for measuring, from none to nearest point.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.MeasureTool;

public enum objectSnapType
{
	None,
	Point,
	End,
	Mid,
	Center,
	Quad,
	Nearest
}
