using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.Services
{
    /// <summary>
    /// When a user 'gets' parts from the catalog, the part values copied to their job are a reference
    /// copy and have their JobId values set to the job's id value. This service can copy those 'get'
    /// prefixed values back to the catalog parts and copy updated catalog part values to the 'get'
    /// prefixed entries in the job.
    /// </summary>
    public class JobPartSyncService : IJobPartSyncService
    {
        private readonly IJobPartService jobPartService;
        private readonly IPartService partService;

        public JobPartSyncService(IJobPartService jobPartService, IPartService partService)
        {
            this.jobPartService = jobPartService;
            this.partService = partService;
        }

        public void UpdateCatalogFromJobParts(int jobId)
        {
            var catalogParts = partService.FindAll().ToDictionary(p => p.PartID);

            var jobParts = jobPartService.FindByJobId(jobId);
            foreach (var jobPart in jobParts)
            {
                // A part is synced only if the catalog has the same PartID and the same
                // PartNumber; other parts are left as they are.
                catalogParts.TryGetValue(jobPart.PartID, out Part catalogPart);

                if (catalogPart != null && catalogPart.PartNumber == jobPart.PartNumber)
                {
                    var clone = jobPart.DeepCopy();
                    // JobID 0 makes the clone a catalog row rather than a job part.
                    clone.JobID = 0;
                    partService.Update(clone);
                }
            }
        }

        public void UpdateJobPartsFromCatalog(int jobId)
        {
            var catalogParts = partService.FindAll().ToDictionary(p => p.PartID);

            var jobParts = jobPartService.FindByJobId(jobId);
            foreach (var jobPart in jobParts)
            {
                catalogParts.TryGetValue(jobPart.PartID, out Part catalogPart);

                if (catalogPart != null && catalogPart.PartNumber == jobPart.PartNumber)
                {
                    // The job's id is kept so the catalog copy is written back over the job's own
                    // row.
                    var partJobIdCache = jobPart.JobID;
                    var clone = catalogPart.DeepCopy();
                    clone.JobID = partJobIdCache;
                    jobPartService.Update(clone, partJobIdCache);
                }
            }
        }
    }
}
