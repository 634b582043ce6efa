/*
 * Exports a JobModel together with the application version, either directly, as a JSON string, or
 * into a given directory.
 */
using System;
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("EC00CACE-CB0A-45E0-8427-E2C9CD5F0316")]
    [ComVisible(true)]
    public interface IJobExportService
    {
        void ExportJob(JobModel job, Version applicationVersion);
        /// <summary>
        /// isBackupDB defaults to false, so ordinary callers pass only the job and the version.
        /// </summary>
        string ExportJobToJson(JobModel job, Version applicationVersion, bool isBackupDB = false);
        void ExportJobToDirectory(JobModel job, Version applicationVersion, string directory);
    }
}
