/*
 * Exposes to COM data access for JobModel over a settable ADO connection, covering lookups by id,
 * name and first id, full and partial updates, listing, delete and a last-modified update
 * returning a DateTime.
 */
using System;
using FendeVio.Entities;
using ADODB;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("7df602bf-5d78-4d8d-8009-657df2f04d8f")]
    public interface IJobService
    {
        Connection Connection { get; set; }

        void Insert(JobModel job);

        JobModel FindOne(int jobId);

        JobModel FindByName(string jobName);

        int FindFirstJobId();

        void Update(JobModel job);

        void UpdateElevationCount(int jobId);

        void UpdateNotes(JobModel job);

        void UpdateEditableJobSummaryFields(JobModel job);

        IEnumerable<JobModel> Find();

        void DeleteById(int jobId);

        DateTime UpdateLastModified(int id);
    }
}
