/*
 * Assembles a complete JobModel for one job from the injected services: its parts, labor lines,
 * modified cut-list items, misc parts, cover page data, finish choice and elevations. Load follows
 * a fixed order. The default finish is taken from the elevations before it is turned into a finish
 * index, and the company name is applied last so it overrides the cover page's contractor. Returns
 * null when the job does not exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ADODB;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("343E8E9A-E69F-435D-9074-9F3BED08191C")]
    [ClassInterface(ClassInterfaceType.None)]
    public class JobLoaderService : IJobLoaderService
    {
        private readonly IJobService jobService;
        private readonly IElevationService elevationService;
        private readonly IElevationLoaderService elevationLoaderService;
        private readonly IJobPartService jobPartService;
        private readonly ICoverPageService coverPageService;
        private readonly ICutListItemService cutListItemService;
        private readonly IMiscJobPartService miscJobPartService;
        private readonly IJobLaborService jobLaborService;
        private readonly ICompanyService companyService;
        private readonly IFinishService finishService;

        public JobLoaderService(IJobService jobService,
            IElevationService elevationService,
            IElevationLoaderService elevationLoaderService,
            IJobPartService jobPartService,
            ICoverPageService coverPageService,
            ICutListItemService cutListItemService,
            IMiscJobPartService miscJobPartService,
            IJobLaborService jobLaborService,
            ICompanyService companyService,
            IFinishService finishService)
        {
            this.jobService = jobService;
            this.elevationService = elevationService;
            this.elevationLoaderService = elevationLoaderService;
            this.jobPartService = jobPartService;
            this.coverPageService = coverPageService;
            this.cutListItemService = cutListItemService;
            this.miscJobPartService = miscJobPartService;
            this.jobLaborService = jobLaborService;
            this.companyService = companyService;
            this.finishService = finishService;
        }

        /// <summary>
        /// A jobId of 0 or less throws ArgumentException before any lookup takes place.
        /// </summary>
        public JobModel Load(int jobId, UserDefaults userDefaults, string vendorDirectory, bool horizontalStopsRunFullLength, IntList elevationIdFilter = null, bool fromBackupDB = false)
        {
            if (jobId <= 0)
            {
                throw new ArgumentException($"{nameof(jobId)} must be greater than 0.");
            }

            var job = jobService.FindOne(jobId);

            if (job == null)
            {
                return null;
            }

            job.VendorPath = vendorDirectory;
            job.Elevations = new List<ElevationModel>();
            job.Parts = jobPartService.GetJobPartsDictionary(jobId);
            job.LaborLineItems = jobLaborService.FindListByJobId(jobId);
            job.ModifiedCutListItems = cutListItemService.FindByJobId(jobId);
            job.ModifiedMiscParts = miscJobPartService.FindListByJobId(jobId);

            EnsureCoverPageDataIsSet(jobId, job, fromBackupDB);

            var elevationList = elevationService.FindByJobId(jobId);

            // Runs on the unfiltered list, so the default finish comes from the job's first
            // elevation even when the filter later excludes that elevation.
            EnsureDefaultFinishIsSet(job, elevationList);

            // Looks the default finish name up in the finish list and takes its Index. Example: a
            // DefaultFinish of "Bronze" stored at Index 3 gives 3, while an unknown or empty name
            // gives 0, which is the same as the first slot.
            job.DefaultFinishIndex = finishService.Find()
                .FirstOrDefault(f => f.Name == job.DefaultFinish)?.Index ?? 0;

            // A null or empty filter loads every elevation; otherwise only elevations whose id
            // appears in the filter are kept.
            if (elevationIdFilter != null && elevationIdFilter.Count > 0)
            {
                elevationList = elevationList.Where(elevation => elevationIdFilter.Any(eid => eid == elevation.Id));
            }

            foreach (var elevation in elevationList)
            {
                // Each elevation is loaded in full by its id, and a null result is skipped rather
                // than added.
                var elev = elevationLoaderService.Load(elevation.Id, userDefaults, horizontalStopsRunFullLength);
                if (elev != null)
                {
                    job.Elevations.Add(elev);
                }
            }

            EnsureCompanyNameTakesPriorityInCoverPageData(job);
            return job;
        }

        /// <summary>
        /// When loading from a backup database, the cover page lookup is skipped and whatever job
        /// already holds is kept. In every case CoverPageData ends up non-null, which the company
        /// step relies on.
        /// </summary>
        private void EnsureCoverPageDataIsSet(int jobId, JobModel job, bool fromBackupDB)
        {
            if (!fromBackupDB)
            {
                job.CoverPageData = coverPageService.FindOne(jobId);
            }

            if (job.CoverPageData == null)
            {
                job.CoverPageData = new CoverPageData();
            }
        }

        /// <summary>
        /// Overwrites GlazingContractor only when a company exists and has a non-empty name;
        /// otherwise the cover page value stays.
        /// </summary>
        private void EnsureCompanyNameTakesPriorityInCoverPageData(JobModel job)
        {
            var company = companyService.FindFirst();

            if (!string.IsNullOrEmpty(company?.Name))
            {
                job.CoverPageData.GlazingContractor = company.Name;
            }
        }

        /// <summary>
        /// Fills DefaultFinish only when it is null or empty and at least one elevation exists; a
        /// value already on the job is kept.
        /// </summary>
        private void EnsureDefaultFinishIsSet(JobModel job, IEnumerable<ElevationModel> elevationList)
        {
            if (string.IsNullOrEmpty(job.DefaultFinish) && elevationList.Any())
            {
                job.DefaultFinish = elevationList.First().FinishColor;
            }
        }
    }
}
