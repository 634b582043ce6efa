/*
 * Lists the measure tool's object snap types, starting with None.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.MeasureTool
{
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
}
