using FendeVio.Models;

namespace FendeVio.Modules.Main.Docking;

/// <summary>
/// Mirrors IJobAwareToolTabHost for document panes: the JobSingletonDocumentPaneTabHost
/// forwards Activate/Deactivate and the active-job life cycle to the inner pane model
/// when it implements this interface.
/// </summary>
public interface IJobAwareDocumentPaneModel : IDocumentPaneModel
{
    /// <summary>
    /// Called only after the new active job has finished loading, so the pane can read its data
    /// right away.
    /// </summary>
    void OnActiveJobChangedAndLoaded(Job job);
    /// <summary>
    /// Panes should drop any references to the closed job here so no stale job state survives into
    /// the next one.
    /// </summary>
    void OnActiveJobClosed();
}
