/*
 * Exposes to COM a loader that builds a JobModel from a job id, user defaults, a vendor directory
 * and a horizontal-stops flag, plus an optional IntList elevationIdFilter defaulting to null and a
 * fromBackupDB flag defaulting to false.
 */
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("E6CA7995-5AE6-4963-AFFF-94B816ABCF29")]
    public interface IJobLoaderService
    {
        JobModel Load(int jobId, UserDefaults userDefaults, string vendorDirectory, bool horizontalStopsRunFullLength, IntList elevationIdFilter = null, bool fromBackupDB = false);
    }
}
