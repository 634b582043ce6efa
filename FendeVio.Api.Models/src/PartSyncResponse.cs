/*
 * Counts of parts updated and inserted by a part sync, both zero by default.
 */
namespace FendeVio.Api.Models;

public class PartSyncResponse
{
    public int PartsUpdated { get; set; }
    public int PartsInserted { get; set; }
}
