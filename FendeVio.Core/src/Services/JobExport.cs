/*
 * Wraps a job for export with the local time of construction and the application version as text,
 * the shape the job importer deserializes.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Core.Services
{
    public class JobExport
    {

        public JobExport(Job job, Version applicationVersion)
        {
            Job = job;
            ExportedAt = DateTime.Now;
            ApplicationVersion = applicationVersion.ToString();
        }

        public DateTime ExportedAt { get; set; }
        public string ApplicationVersion { get; set; }
        public Job Job { get; set; }
    }
}
