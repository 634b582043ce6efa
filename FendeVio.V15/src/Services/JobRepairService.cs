/*
 * Repairs inconsistent job data in two ways. Duplicate part rows for a job are collapsed to one
 * per PartID. The job's default finish and each elevation's finish name and column are brought
 * into line with a catalog finish. Finish repair may open a dialog or show a message box, and it
 * writes changes both to the in-memory Job and through the job and elevation services.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services.Mappers;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Services
{
    [Guid("D1AF8FF6-9F1B-4D4B-A5BC-A3E6C50D18F2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class JobRepairService : IJobRepairService
    {
        private readonly IJobPartService jobPartService;
        private readonly IFinishService finishService;
        private readonly IElevationService elevationService;

        private readonly IFormNavigationService navigationService;
        private readonly IJobMapper jobMapper;
        private readonly IJobService jobService;

        public JobRepairService(IJobPartService jobPartService,
            IFinishService finishService,
            IElevationService elevationService,
            IFormNavigationService navigationService,
            IJobMapper jobMapper,
            IJobService jobService)
        {
            this.jobPartService = jobPartService;
            this.finishService = finishService;
            this.elevationService = elevationService;
            this.navigationService = navigationService;
            this.jobMapper = jobMapper;
            this.jobService = jobService;
        }

        /// <summary>
        /// For each PartID after the first, the rows are deleted and that later part is inserted
        /// again, leaving one row.
        /// </summary>
        public void RemoveDuplicateParts(int jobId)
        {
            // Only negative ids are rejected; 0 passes.
            if (jobId < 0)
            {
                throw new System.ArgumentException("JobId cannot be 0");
            }

            IEnumerable<Part> parts = jobPartService.FindByJobId(jobId);
            // The first part seen for each PartID is only recorded here; its row is left alone
            // until a later duplicate of the same id turns up.
            Dictionary<int, Part> addedParts = new Dictionary<int, Part>();

            foreach (Part part in parts)
            {
                if (!addedParts.ContainsKey(part.PartID))
                {
                    addedParts.Add(part.PartID, part);
                }
                else
                {
                    // Example: with PartID 7 listed three times, the second occurrence deletes the
                    // rows for 7 and reinserts itself. The third does the same, so one row
                    // remains, holding the third part's values.
                    jobPartService.Delete(jobId, part.PartID);
                    jobPartService.Insert(part);
                }
            }
        }

        public void EnsureValidFinish(Job job)
        {
            // An unknown job finish prompts the user, defaulting to the first catalog finish if
            // the dialog yields nothing; First throws when no finishes exist.
            var finishes = finishService.Find();
            var jobFinish = finishes.FirstOrDefault(f => f.Name == job.DefaultFinish);
            if (jobFinish == null)
            {
                Finish selectedFinish = finishes.First();
                var parameters = new DialogParameters();
                parameters.Add("currentFinish", job.DefaultFinish);
                // The callback replaces selectedFinish with the user's choice; if it has not run
                // by the time ShowDialog returns, the first catalog finish is used.
                navigationService.ShowDialog("JobFinishView", parameters, result => { selectedFinish = (Finish)result; });
                job.DefaultFinish = selectedFinish.Name;
                // The job is saved before elevation finishes are rewritten in memory and in the
                // database.
                UpdateTheJob(job);
                UpdateElevationFinishes(job, selectedFinish);
            }
            else if (job.Elevations.Any(e => e.FinishColor != jobFinish.Name || e.FinishColumn != jobFinish.Index))
            {
                // Reached when the job finish is in the catalog but an elevation differs in name
                // or column. Example: FinishColumn 2 against a catalog Index of 3. Every elevation
                // is then rewritten, not only the mismatched ones.
                UpdateElevationFinishes(job, jobFinish);
                System.Windows.MessageBox.Show("Some finish information in this job was found to be inconsistent. It has been automatically repaired.\n\n" +
                                               "It is recommended you review the prices and finishes to ensure they are what you expect.");
            }
        }

        private void UpdateTheJob(Job job)
        {
            // Called with ignoreNestedModels set to true; elevation finishes are stored separately
            // through UpdateElevationFinishes.
            var jobModel = jobMapper.MapToModel(job, ignoreNestedModels: true);
            jobService.Update(jobModel);
        }

        private void UpdateElevationFinishes(Job job, Finish jobFinish)
        {
            foreach (var elev in job.Elevations)
            {
                elev.FinishColor = jobFinish.Name;
                elev.FinishColumn = jobFinish.Index;
            }

            // The loop updates the loaded Elevation objects and this call updates the stored
            // elevations by job id, so memory and database agree without a reload.
            elevationService.UpdateFinishByJobId(job.Id, jobFinish.Name, jobFinish.Index);
        }
    }
}
