/*
 * Loads a Job by id from user defaults, a vendor directory and a required stops flag; only the
 * elevation filter is optional.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("CA14C383-E64E-4160-9A16-D8A82DECF749")]
    [ComVisible(true)]
    public interface IJobLoader
    {
        Job Load(int jobId, UserDefaults userDefaults, string vendorDirectory, bool horizontalStopsRunFullLength, IntList elevationIdFilter=null);
    }
}
