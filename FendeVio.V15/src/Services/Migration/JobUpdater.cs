/*
 * Brings jobs and exported job data up to the current shape. EnsureUpToDate gives a job that has
 * no settings a new JobSettings seeded from the user's defaults, then saves it through the job
 * service without nested models. EnsureJobExportIsUpToDate only changes the export in memory. It
 * replaces null lists with empty ones, then runs migrations gated on the version of the
 * application that wrote the export.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Mappers;

namespace FendeVio.Services.Migration
{
    [ComVisible(true)]
    [Guid("67A2703E-3BA8-43E2-9EA8-2A391E01CC72")]
    [ClassInterface(ClassInterfaceType.None)]
    public class JobUpdater : IJobUpdater
    {
        private readonly IJobService jobService;
        private readonly IUserDefaultsService userDefaultsService;
        private readonly IJobMapper jobMapper;


        public JobUpdater(IJobService jobService, IUserDefaultsService userDefaultsService, IJobMapper jobMapper)
        {
            this.jobService = jobService;
            this.userDefaultsService = userDefaultsService;
            this.jobMapper = jobMapper;
        }

        public void EnsureUpToDate(Job job, int userId)
        {
            // Only a job with no settings is changed. A job that already has settings is neither
            // changed nor saved, so repeated calls do nothing after the first save.
            if (job.Settings == null)
            {
                job.Settings = new JobSettings();

                // Settings must exist before defaults are applied, because
                // ApplyJobSettingsFromDefaults writes into job.Settings.
                ApplyJobSettingsFromDefaults(job, userId);

                // Only job-level data is mapped for the save, but JobMapper.MapToModel still
                // throws if job.Elevations is not set.
                jobService.Update(jobMapper.MapToModel(job, ignoreNestedModels: true));
            }
        }

        private void ApplyJobSettingsFromDefaults(Job job, int userId)
        {
            // Only ProratePackagePrices is copied from the user's defaults. Other JobSettings
            // members keep the values the constructor gave them.
            UserDefaults userDefaults = userDefaultsService.FindOne(userId);

            job.Settings.ProratePackagePrices = userDefaults.ProratePackagePrices;
        }

        /// <summary>
        /// Kept off the COM interface. It is static and needs none of the injected services.
        /// </summary>
        [ComVisible(false)]
        public static void EnsureJobExportIsUpToDate(JobExport jobExport)
        {
            JobModel job = jobExport.Job;
            // Null collections on the exported job are replaced with empty ones, so later code can
            // iterate over or add to them without null checks.
            if (job.ModifiedCutListItems == null)
            {
                job.ModifiedCutListItems = new CutListItems();
            }

            if (job.ModifiedMiscParts == null)
            {
                job.ModifiedMiscParts = new MiscPartList();
            }

            if (job.LaborLineItems == null)
            {
                job.LaborLineItems = new LaborLineItemList();
            }

            if (job.ManuallyAddedLites == null)
            {
                job.ManuallyAddedLites = new LiteList();
            }

            if (job.LaborFrameTypes == null)
            {
                job.LaborFrameTypes = new List<LaborFrameType>();
            }

            // Each migration runs only if ApplicationVersion is below its threshold. An export at
            // 15.10.0 gets both migrations, door frames first. One at 15.10.2 gets only the finish
            // migration, and one at 15.11.0 gets neither.
            if (jobExport.ApplicationVersion < new Version("15.10.2"))
            {
                MigrateDoorFrameSideliteFillerSettingAndComponents(jobExport);
            }

            if (jobExport.ApplicationVersion < new Version("15.11.0"))
            {
                MigrateFinishPrices(jobExport);
            }
        }

        private static void MigrateFinishPrices(JobExport jobExport)
        {
            JobModel job = jobExport.Job;
            // The finish list is rebuilt rather than edited in place, so a null list comes out as
            // an empty list.
            var originalFinishes = job.Finishes;
            job.Finishes = new List<Finish>();

            if (originalFinishes != null)
            {
                for (var i = 0; i < originalFinishes.Count; i++)
                {
                    Finish finish = originalFinishes[i];
                    // Finishes named "NoFinish", or with a null, empty or whitespace-only name,
                    // are dropped. The remaining finishes keep their original order.
                    if (finish.Name == "NoFinish" || string.IsNullOrWhiteSpace(finish.Name))
                    {
                        continue;
                    }

                    job.Finishes.Add(finish);
                }
            }
        }

        private static void MigrateDoorFrameSideliteFillerSettingAndComponents(JobExport jobExportObject)
        {
            // Every elevation's door frames are visited. Frames that are not flagged get their
            // component lists copied to new keys and their filler handling switched.
            foreach (ElevationModel elevation in jobExportObject.Job.Elevations)
            {
                foreach (DoorFrame doorFrame in elevation.DoorFrames.Values)
                {
                    // Flagged frames are skipped entirely, so their SideliteFillerHandling is left
                    // as it was.
                    if (doorFrame.IncludeFillerForSidelitesOnly)
                    {
                        continue;
                    }

                    if (doorFrame.Components.ContainsKey(82))
                    {
                        ComponentPartList headLiteSideStopOpeningQty = doorFrame.Components[82];
                        var headLiteSideStopParentheticalQty = new ComponentPartList();
                        foreach (ComponentPart part in headLiteSideStopOpeningQty)
                        {
                            // Each copy takes the new component id 116, Id 0 and the current local
                            // time as LastModified. The originals stay in their list under key 82.
                            ComponentPart sidelitePart = part.DeepCopy();
                            sidelitePart.ComponentId = 116;
                            sidelitePart.Id = 0;
                            sidelitePart.LastModified = DateTime.Now;
                            headLiteSideStopParentheticalQty.Add(sidelitePart);
                        }

                        doorFrame.Components.Add(116, headLiteSideStopParentheticalQty);
                    }

                    if (doorFrame.Components.ContainsKey(85))
                    {
                        ComponentPartList headLiteSideStopParentheticalQty = doorFrame.Components[85];
                        var sidelitesSideStopParentheticalQty = new ComponentPartList();
                        foreach (ComponentPart part in headLiteSideStopParentheticalQty)
                        {
                            // Same copy rule as above: parts under key 85 are duplicated under key
                            // 117 with Id 0 and a fresh LastModified.
                            ComponentPart sidelitePart = part.DeepCopy();
                            sidelitePart.ComponentId = 117;
                            sidelitePart.Id = 0;
                            sidelitePart.LastModified = DateTime.Now;
                            sidelitesSideStopParentheticalQty.Add(sidelitePart);
                        }

                        doorFrame.Components.Add(117, sidelitesSideStopParentheticalQty);
                    }

                    // Set for every frame that reaches this point, whether or not either component
                    // key was present.
                    doorFrame.SideliteFillerHandling = SideliteFillerHandling.IncludeSeparateSideliteFillingSystem;
                }
            }
        }
    }
}
