/*
 * Lists the three lite actions: select, add and delete.
 */
namespace FendeVio.Modules.Main.UI.Editor;

public enum SelectedLiteAction
{
    Select,
    Add,
    Delete
}
