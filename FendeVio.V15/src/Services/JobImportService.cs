/*
 * ImportJob reads the file as text through IFileService and passes it to ImportJobFromJson. That
 * method deserializes a JobExport, checks its version, runs JobUpdater and then inserts rows
 * inside one vendor transaction. The order of inserts follows the dependencies: the job comes
 * first so its id exists, then its parts, then each elevation with its children, and last the
 * job-level lites, labor lines, misc parts and cut list items. Each deserialized object is changed
 * in place, with its Id set to 0 and its foreign keys pointed at the new rows. The id of the new
 * row is read back from the object after each Insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Migration;

namespace FendeVio.Services
{
    /// <summary>
    /// Reads a job written by JobExportService (a .wbpj file or its JSON) into the open vendor
    /// catalog as a new job, in one transaction, and returns the new job's id. Everything the
    /// export holds gets new ids: the job, its parts, elevations with their framing system copy,
    /// commands, door frames, doors, lites and labor, and the job's hand edits to the cut list and
    /// misc parts, which are pointed at the new elevations.
    /// </summary>
    [Guid("E234415A-E77F-402F-B146-68F3FD5CFF44")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IJobImportService))]
    public class JobImportService : IJobImportService
    {
        /// <summary>
        /// All dependencies come in through the constructor. No other state is kept between
        /// imports.
        /// </summary>
        private readonly IFileService fileService;
        private readonly IVendorTransactionService vendorTransactionService;
        private readonly IJobService jobService;
        private readonly IJobPartService jobPartService;
        private readonly IElevationFramingSystemService elevationFramingSystemService;
        private readonly IElevationCommandService elevationCommandService;
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorFrameComponentPartService doorFrameComponentPartService;
        private readonly IDoorService doorService;
        private readonly IDoorComponentPartService doorComponentPartService;
        private readonly ILiteService liteService;
        private readonly IFrameLaborService frameLaborService;
        private readonly IJobLaborService jobLaborService;
        private readonly IMiscJobPartService miscJobPartService;
        private readonly ICutListItemService cutListItemService;

        public JobImportService(IFileService fileService, IVendorTransactionService vendorTransactionService, IJobService jobService,
            IJobPartService jobPartService, IElevationFramingSystemService elevationFramingSystemService,
            IElevationCommandService elevationCommandService, IDoorFrameService doorFrameService,
            IDoorFrameComponentPartService doorFrameComponentPartService, IDoorService doorService,
            IDoorComponentPartService doorComponentPartService, ILiteService liteService, IFrameLaborService frameLaborService,
            IJobLaborService jobLaborService, IMiscJobPartService miscJobPartService, ICutListItemService cutListItemService)
        {
            this.fileService = fileService;
            this.vendorTransactionService = vendorTransactionService;
            this.jobService = jobService;
            this.jobPartService = jobPartService;
            this.elevationFramingSystemService = elevationFramingSystemService;
            this.elevationCommandService = elevationCommandService;
            this.doorFrameService = doorFrameService;
            this.doorFrameComponentPartService = doorFrameComponentPartService;
            this.doorService = doorService;
            this.doorComponentPartService = doorComponentPartService;
            this.liteService = liteService;
            this.frameLaborService = frameLaborService;
            this.jobLaborService = jobLaborService;
            this.miscJobPartService = miscJobPartService;
            this.cutListItemService = cutListItemService;
        }

        public int ImportJob(string filePath, Version appVersion)
        {
            // A read error is thrown before any transaction starts, so nothing is written.
            return ImportJobFromJson(fileService.ReadAllText(filePath), appVersion);
        }

        /// <summary>
        /// A job exported by a later version than appVersion is refused; an older export is first
        /// brought up to date by JobUpdater.
        /// </summary>
        public int ImportJobFromJson(string serializedJob, Version appVersion)
        {
            var jobExport = JsonConvert.DeserializeObject<JobExport>(serializedJob);
            // A null JobExport, from empty input or the JSON literal null, and an export without a
            // Job are both refused before any database work.
            if (jobExport?.Job == null)
            {
                throw new ArgumentException("The file holds no job.", nameof(serializedJob));
            }
            // The check is skipped when either version is null, and equal versions pass. For
            // example, an export from 15.2 is refused by 15.1 but taken by 15.2.
            if (jobExport.ApplicationVersion != null && appVersion != null && jobExport.ApplicationVersion > appVersion)
            {
                throw new InvalidOperationException($"The job was exported by version {jobExport.ApplicationVersion}, which is newer than this version ({appVersion}).");
            }

            // The update runs before the transaction, so the rollback does not undo its changes to
            // the in-memory export.
            JobUpdater.EnsureJobExportIsUpToDate(jobExport);
            JobModel job = jobExport.Job;

            vendorTransactionService.BeginTransaction();
            try
            {
                // With Id set to 0 the job is inserted as a new row, and jobId is read from job.Id
                // after Insert.
                job.Id = 0;
                job.LastModified = DateTime.Now;
                jobService.Insert(job);
                var jobId = job.Id;

                // Parts keep their PartID and get only the new JobID. The dictionary of inserted
                // parts is what the framing system insert receives.
                var jobParts = new PartDictionary();
                foreach (var part in (job.Parts ?? new PartDictionary()).Values)
                {
                    part.JobID = jobId;
                    jobPartService.Insert(part);
                    jobParts.Add(part.PartID, part);
                }

                var newElevationIds = new Dictionary<int, int>();
                foreach (var elevation in job.Elevations ?? new List<ElevationModel>())
                {
                    // The exported id is saved before it is reset so the misc parts and cut list
                    // items can be remapped later.
                    var oldElevationId = elevation.Id;
                    elevation.Id = 0;
                    elevation.JobId = jobId;
                    // FrameId is set to 0 so a new framing system copy is made from
                    // elevation.Frame. The new elevation id is then read back from elevation.
                    elevation.FrameId = 0;
                    elevationFramingSystemService.InsertElevationWithMasterFrame(elevation, elevation.Frame, jobParts);
                    var elevationId = elevation.Id;
                    // The indexer overwrites, so if two elevations share an old id, the last one's
                    // new id wins.
                    newElevationIds[oldElevationId] = elevationId;

                    foreach (var command in elevation.Commands)
                    {
                        command.Id = 0;
                        command.ElevationId = elevationId;
                        elevationCommandService.Insert(command, jobId);
                    }

                    foreach (var doorFrame in elevation.DoorFrames.Values)
                    {
                        doorFrame.Id = 0;
                        doorFrame.JobId = jobId;
                        doorFrame.ElevationId = elevationId;
                        doorFrameService.Insert(doorFrame);
                        // doorFrame.Id is read after Insert and becomes the SystemId of each of
                        // its component parts.
                        InsertComponents(doorFrame.Components, doorFrame.Id, doorFrameComponentPartService.Insert);
                    }

                    foreach (var door in elevation.Doors.Values)
                    {
                        door.Id = 0;
                        door.JobId = jobId;
                        door.ElevationId = elevationId;
                        doorService.Insert(door);
                        // Doors use the same helper as door frames, with their own component
                        // inserter.
                        InsertComponents(door.Components, door.Id, doorComponentPartService.Insert);
                    }

                    foreach (var lite in elevation.Lites)
                    {
                        lite.Id = 0;
                        lite.JobId = jobId;
                        lite.ElevationId = elevationId;
                        liteService.Insert(lite);
                    }

                    // Labor is optional for each elevation. An elevation without it inserts no
                    // labor row.
                    if (elevation.Labor != null)
                    {
                        elevation.Labor.Id = 0;
                        elevation.Labor.JobId = jobId;
                        elevation.Labor.ElevationId = elevationId;
                        frameLaborService.Insert(elevation.Labor);
                    }
                }

                // Lites of an elevation were inserted with it; only saved lites of no elevation
                // are left here.
                foreach (var lite in job.ManuallyAddedLites.Where(l => l.Save && l.ElevationId == 0))
                {
                    lite.Id = 0;
                    lite.JobId = jobId;
                    liteService.Insert(lite);
                }

                // Labor lines belong to the job only, so no elevation id is remapped.
                foreach (var laborLineItem in job.LaborLineItems)
                {
                    laborLineItem.Id = 0;
                    laborLineItem.JobId = jobId;
                    jobLaborService.Insert(laborLineItem);
                }

                // Hand edits of an elevation the export does not hold are dropped.
                foreach (var miscPart in job.ModifiedMiscParts)
                {
                    // ElevationId 0 marks a job-level part and is kept as 0. Any other id is
                    // mapped to its new one: with old 12 mapped to new 57, a part on 12 is saved
                    // on 57, and a part on 30 is skipped when 30 was not exported.
                    if (miscPart.ElevationId != 0 && !newElevationIds.ContainsKey(miscPart.ElevationId)) continue;
                    miscPart.Id = 0;
                    miscPart.JobId = jobId;
                    miscPart.ElevationId = miscPart.ElevationId == 0 ? 0 : newElevationIds[miscPart.ElevationId];
                    // InsertOrReplace is used here, where other rows use Insert.
                    miscJobPartService.InsertOrReplace(miscPart);
                }

                foreach (var cutListItem in job.ModifiedCutListItems)
                {
                    // Unlike misc parts, a cut list item needs a mapped elevation, so ElevationId
                    // 0 is skipped too unless an exported elevation had id 0.
                    if (!newElevationIds.ContainsKey(cutListItem.ElevationId)) continue;
                    cutListItem.Id = 0;
                    cutListItem.JobId = jobId;
                    cutListItem.ElevationId = newElevationIds[cutListItem.ElevationId];
                    cutListItemService.Insert(cutListItem);
                }

                // The commit comes only after every insert has succeeded, and only then is the new
                // job id returned.
                vendorTransactionService.CommitTransaction();
                return jobId;
            }
            catch
            {
                // Any failure rolls back every row of this import, and "throw;" rethrows the
                // original exception with its stack. The in-memory objects keep their reset ids.
                vendorTransactionService.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Walks each list in the dictionary and ignores the keys. Each part gets Id 0 and the
        /// owner's new id as SystemId before the given inserter runs. A null dictionary inserts
        /// nothing.
        /// </summary>
        private static void InsertComponents(ComponentDictionary components, int systemId, Action<ComponentPart> insert)
        {
            foreach (var componentPartList in (components ?? new ComponentDictionary()).Values)
            {
                foreach (var componentPart in componentPartList)
                {
                    componentPart.Id = 0;
                    componentPart.SystemId = systemId;
                    insert(componentPart);
                }
            }
        }
    }
}
