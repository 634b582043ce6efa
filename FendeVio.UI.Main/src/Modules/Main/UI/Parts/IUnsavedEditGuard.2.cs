using System.Threading.Tasks;

namespace FendeVio.Modules.Main.UI.Parts;

/// <summary>
/// Lets list item view models ask the user to confirm before discarding unsaved edits
/// when changing selection.
/// </summary>
public interface IUnsavedEditGuard
{
    /// <returns><see langword="true"/> if it is OK to proceed (saved or discarded).</returns>
    Task<bool> ConfirmLeaveAsync();
}
