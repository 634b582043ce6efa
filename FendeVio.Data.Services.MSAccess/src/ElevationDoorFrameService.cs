/*
 * Places a copy of a door frame on one panel of a job elevation. The public method validates the
 * elevation and the job part list, deep-copies the frame and points it at the elevation's job,
 * elevation and panel. It also keeps a link to the catalog frame the copy descends from. The
 * private helpers then insert the frame, make sure every part its components use is on the job,
 * and insert each component part. After that the job's last-modified stamp is updated. All of this
 * runs in one transaction on the provider's connection, and the caller's jobParts dictionary is
 * extended as parts are added to the job.
 */
using System;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess {
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("2888FE8D-30E7-4272-B324-86A97E841FE7")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class ElevationDoorFrameService : IElevationDoorFrameService
    {
        private readonly IJobService jobService;
        private readonly IElevationService elevationService;
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorFrameComponentPartService doorFrameComponentPartService;
        private readonly IJobPartService jobPartService;
        private readonly IPartService partService;

        public ADODB.Connection Connection { get; }

        public ElevationDoorFrameService(IVendorConnectionProvider vendorConnectionProvider, IJobService jobService, IElevationService elevationService, IDoorFrameService doorFrameService, IDoorFrameComponentPartService doorFrameComponentPartService, IJobPartService jobPartService, IPartService partService)
        {
            Connection = vendorConnectionProvider.Connection;
            this.jobService = jobService;
            this.elevationService = elevationService;
            this.doorFrameService = doorFrameService;
            this.doorFrameComponentPartService = doorFrameComponentPartService;
            this.jobPartService = jobPartService;
            this.partService = partService;
        }


        /// <param name="jobParts">All the parts attached to the given job.</param>
        public void CopyDoorFrameToElevation(ElevationModel elevation, DoorFrame systemToCopy, PartDictionary jobParts, int panel)
        {
            // Validation runs before BeginTrans, so these exceptions need no rollback and reach
            // the caller unwrapped.
            if (elevation.JobId <= 0)
            {
                throw new ArgumentException("Cannot insert the door frame into the DB. Elevation does not have a valid JobId set.");
            }
            if (jobParts == null)
            {
                throw new ArgumentNullException(nameof(jobParts));
            }
            if (elevation.Type == ElevationType.CutListOnly)
            {
                throw new InvalidOperationException("Cannot apply a door frame to an elevaiton of type 'CutListOnly");
            }

            Connection.BeginTrans();
            try
            {
                var copy = systemToCopy.DeepCopy();

                // A source with JobId 0 is a catalog frame, so OriginalId takes its Id. Otherwise
                // the source is already a job copy and its own OriginalId is carried over. Catalog
                // frame 12 gives a copy with OriginalId 12, and copying that copy (say Id 40)
                // again still gives 12.
                var isMasterCopy = systemToCopy.JobId == 0;
                copy.JobId = elevation.JobId;
                copy.ElevationId = elevation.Id;
                copy.Id = 0;
                copy.Panel = panel;
                copy.OriginalId = (isMasterCopy) ? systemToCopy.Id : systemToCopy.OriginalId;

                SaveCopyOfSystemAndComponentsToDatabase(jobParts, copy);
                // This runs before CommitTrans, so a failure here also leads to the rollback.
                jobService.UpdateLastModified(elevation.JobId);

                Connection.CommitTrans();
            }
            catch (Exception ex)
            {
                try
                {
                    Connection.RollbackTrans();
                }
                catch
                {

                }
                throw ex;
            }
        }

        /// <summary>
        /// The frame is inserted first so that df.Id holds its new key before the parts are
        /// re-pointed to it.
        /// </summary>
        private void SaveCopyOfSystemAndComponentsToDatabase(PartDictionary jobParts, DoorFrame df)
        {
            doorFrameService.Insert(df);
            foreach (var cpList in df.Components.Values)
            {
                foreach (var cp in cpList)
                {
                    cp.Id = 0;
                    cp.SystemId = df.Id;
                    // The part is registered on the job before the component part that uses it is
                    // inserted.
                    EnsurePartIsSavedToJob(jobParts, df.JobId, cp.PartId);
                    doorFrameComponentPartService.Insert(cp);
                }
            }
        }

        /// <summary>
        /// Adds a catalog part to the job when jobParts lacks it, and records it in jobParts so
        /// later components using the same part skip the lookup. If partService has no such part,
        /// nothing is added, and the caller still inserts the component part. Two components using
        /// part 501, missing from the job, cause one job part insert, not two.
        /// </summary>
        private void EnsurePartIsSavedToJob(PartDictionary jobParts, int jobId, int partId)
        {
            if (jobParts.ContainsKey(partId) == false)
            {
                var existingPart = partService.FindOne(partId);
                if (existingPart == null)
                {
                    return;
                }
                existingPart.JobID = jobId;
                jobPartService.Insert(existingPart);
                // Keyed by the found part's PartID, which is what the next ContainsKey check looks
                // up.
                jobParts.Add(existingPart.PartID, existingPart);
            }
        }
    }
}
