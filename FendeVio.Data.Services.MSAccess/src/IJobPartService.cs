/*
 * Exposes to COM storage of Part records scoped to a job, found by id or part number, listed as
 * PartList or PartDictionary, and updated or deleted per job.
 */
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("6bf126fb-fd49-47c3-826d-6720408e3a65")]
    public interface IJobPartService
    {
        void Insert(Part part);
        Part FindOne(int partId, int jobId);
        Part FindOne(string partNumber, int jobId);

        [ComVisible(false)]
        IEnumerable<Part> FindByJobId(int jobId);
       
        PartList FindPartsByJobId(int jobId);

        PartDictionary GetJobPartsDictionary(int jobId);

        void Update(Part part, int jobId);

        void EnsurePartIsSavedToJob(int jobId, int partId);
        void SavePartToJobParts(int jobId, int partId);

        /// <summary>
        /// Generic collections can't cross into COM, so this part-number-keyed dictionary and
        /// FindByJobId serve .NET callers only.
        /// </summary>
        [ComVisible(false)]
        Dictionary<string, Part> GetDictionaryWithPartNumberKeys(int jobId);

        /// <summary>
        /// partID is typed object, which COM marshals as a VARIANT.
        /// </summary>
        void Delete(int jobId, object partID);
    }
}
