/*
 * Exposes to COM data access for FramingSystem records, with lookups and deletes by frame,
 * elevation and job, a settable vendor directory, and GetEntityFromFields for building an entity
 * from an ADO Fields collection.
 */
using System.Collections.Generic;
using ADODB;
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("7f09e1e2-5de8-4b28-a652-06844c316ed5")]
    public interface IFramingSystemService
    {
        string VendorDirectory { get; set; }

        void Insert(FramingSystem framingSystem);
        IEnumerable<FramingSystem> Find();
        /// <summary>
        /// includeComponents defaults to true on both single lookups; being a C# optional value, it
        /// is baked into compiled .NET callers.
        /// </summary>
        FramingSystem FindOne(int frameId, bool includeComponents = true);
        FramingSystem FindOneByElevationId(int elevationId, bool includeComponents = true);
        void Update(FramingSystem framingSystem);
        void Delete(int frameId);
        void DeleteByElevationId(int elevationId);
        void DeleteByJobId(int jobId);

        FramingSystem GetEntityFromFields(Fields fields);

        /// <summary>
        /// Both job-level listings return generic enumerables, so they are hidden from COM and
        /// serve .NET callers only.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<FramingSystem> FindByJobId(int jobId);

        [ComVisible(false)]
        IEnumerable<FramingSystem> FindMasterFramesReferencedByJob(int jobId);
    }
}
