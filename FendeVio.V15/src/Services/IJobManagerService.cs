/*
 * Job-level operations on elevations: delete by object or id, add or replace, recalculate job
 * totals, and reload one or several by id.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("4657cbe2-f34f-4e61-a0b3-ce675ebf0cf0")]
    [ComVisible(true)]
    public interface IJobManagerService
    {
        void DeleteElevation(Job job, Elevation elevation);
        void DeleteElevationById(Job job, int elevationId);
        void AddOrReplaceElevation(Job job, Elevation elevation);
        void CalculateJobTotals(Job job);
        void ReloadElevations(IntList elevationIds);
        void ReloadElevation(int elevationId);
    }
}
