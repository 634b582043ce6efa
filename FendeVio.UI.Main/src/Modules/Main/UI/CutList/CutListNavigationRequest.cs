/*
 * Names one job, by its id, for cut list navigation.
 */
using FendeVio.Core.Processing;

namespace FendeVio.Modules.Main.UI.CutList;

public class CutListNavigationRequest
{
    public CutListNavigationRequest(string jobId)
    {
        JobId = jobId;
    }

    public string JobId { get; }
}
