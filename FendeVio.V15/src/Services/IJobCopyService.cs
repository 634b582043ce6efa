/*
 * Copies a JobModel and returns an int; the elevation id list and the job name are optional and
 * default to null.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("93D5D19D-57FC-4A2E-8140-62D9FDE3CC53")]
    [ComVisible(true)]
    public interface IJobCopyService
    {
        int Copy(JobModel jobModelSource, System.Version appVersion, IntList selectedElevationIds = null, string jobName = null);
    }
}
