/*
 * Syncs the parts of a job, given by id, with the catalog in either direction.
 */
namespace FendeVio.Services
{
    public interface IJobPartSyncService
    {
        void UpdateJobPartsFromCatalog(int jobId);
        void UpdateCatalogFromJobParts(int jobId);
    }
}
