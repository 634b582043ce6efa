/*
 * Lists three job update states: pending, saving and saved.
 */
namespace FendeVio.Modules.Main.UI.Editor;

public enum JobUpdateStatusKind
{
    Pending,
    Saving,
    Saved
}
