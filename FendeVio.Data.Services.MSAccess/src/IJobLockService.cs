/*
 * Exposes to COM job locking keyed by job id and a uid string: obtaining reports its result as a
 * bool with force defaulting to false, and the current holder's uid can be queried.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("2CFD98D7-09B5-438F-86D1-4EA1956DD42F")]
    public interface IJobLockService
    {
        bool ObtainJobLock(int jobId, string uid, bool force = false);

        void ReleaseJobLock(int jobId, string uid);

        string GetUidOfUserWithLock(int jobId);
    }
}
