/*
 * Action chosen for a lite selection: select, add or delete.
 */
namespace FendeVio.Modules.Main.UI.Editor;

public enum SelectedLiteAction
{
    Select,
    Add,
    Delete
}
