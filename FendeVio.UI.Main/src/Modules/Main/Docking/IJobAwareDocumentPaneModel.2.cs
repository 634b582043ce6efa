/*
 * Document pane contract with callbacks for when the active job loads or closes.
 */
using FendeVio.Models;

namespace FendeVio.Modules.Main.Docking;

public interface IJobAwareDocumentPaneModel : IDocumentPaneModel
{
    void OnActiveJobChangedAndLoaded(Job job);

    void OnActiveJobClosed();
}
