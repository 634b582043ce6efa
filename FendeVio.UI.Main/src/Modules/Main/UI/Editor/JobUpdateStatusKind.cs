/*
 * Save lifecycle of a job update: pending, saving, then saved.
 */
namespace FendeVio.Modules.Main.UI.Editor;

public enum JobUpdateStatusKind
{
    Pending,
    Saving,
    Saved
}
