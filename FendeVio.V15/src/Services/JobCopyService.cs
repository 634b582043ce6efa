/*
 * Copies a job by deep-cloning its model through JSON and renaming it. It can keep only selected
 * elevations and their modified cut-list items, and it zeroes the stored totals. It then exports
 * the copy to JSON and imports that JSON as a new job. Copy returns whatever value
 * ImportJobFromJson returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("00961B6B-2547-4193-96C4-C8FCF1916B15")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class JobCopyService : IJobCopyService
    {
        private readonly IJobLoaderService jobLoaderService;
        private readonly IJobExportService jobExportService;
        private readonly IJobImportService jobImportService;

        public JobCopyService(IJobLoaderService jobLoaderService, IJobExportService jobExportService, IJobImportService jobImportService)
        {
            this.jobLoaderService = jobLoaderService;
            this.jobExportService = jobExportService;
            this.jobImportService = jobImportService;
        }
        public int Copy(JobModel jobModelSource, Version appVersion, IntList selectedElevationIds = null, string jobName = null)
        {
            // All later edits go to this duplicate, so the source model passed in is not modified.
            var jobModelTarget = DuplicateJobModel(jobModelSource);
            if (jobName != null)
            {
                jobModelTarget.Name = jobName;
            } 
            else
            {
                // Example: a source job named "Main St" with no jobName argument yields "Copy of
                // Main St".
                jobModelTarget.Name = "Copy of " + jobModelSource.Name;
            }

            if (selectedElevationIds != null)
            {
                RemoveElevations(selectedElevationIds, jobModelTarget.Elevations);
                // Cut-list edits that belong to elevations dropped from the copy are removed as
                // well.
                jobModelTarget.ModifiedCutListItems.RemoveAll(i => !selectedElevationIds.Contains(i.ElevationId));
            }

            // Runs after the elevations are filtered, so ElevationCount reflects only the
            // elevations kept.
            ResetJobCounts(jobModelTarget);

            // the shared revision is a -1 while customer revision is 0 so the job can't be shared at this point
            if (appVersion.Revision < 0)
            {
                appVersion = new Version(appVersion.Major, appVersion.Minor, appVersion.Build, 0);
            }

            var json = jobExportService.ExportJobToJson(jobModelTarget, appVersion, false);

            return jobImportService.ImportJobFromJson(json, appVersion);
        }

        private static JobModel DuplicateJobModel(JobModel jobModelSource)
        {
            return JsonConvert.DeserializeObject<JobModel>(
                JsonConvert.SerializeObject(jobModelSource, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture }));
        }

        private static void ResetJobCounts(JobModel job)
        {
            job.ElevationCount = job.Elevations.Count;
            job.DoorTotal = 0;
            job.StockTotal = 0;
            job.GlassTotal = 0;
            job.LaborTotal = 0;
            job.MiscPartsTotal = 0;
            job.TotalCuts = 0;
            job.TotalJoints = 0;
            job.TotalManHours = 0;
            job.JobArea = 0F;
            job.JobPerimeter = 0F;
        }

        private static void RemoveElevations(IntList selectedElevationIds, List<ElevationModel> elevations)
        {
            elevations.RemoveAll((e) => !selectedElevationIds.Contains(e.Id));
            ResetSortIndexesOfElevations(elevations);
        }

        private static void ResetSortIndexesOfElevations(List<ElevationModel> elevations)
        {
            // Sort indexes are 1-based and gap-free: elevations that had indexes 2, 5 and 9 become
            // 1, 2 and 3.
            for (var i = 1; i <= elevations.Count; ++i)
            {
                elevations[i - 1].SortIndex = i;
            }
        }
    }
}
