/*
 * Places a copy of a door on one panel of a job elevation. After checking the elevation's JobId
 * and type and the job part list, the public method deep-copies the door. It sets the copy's job,
 * elevation and panel, and links the copy to the catalog door it stems from. It then inserts the
 * door, each part it needs on the job, and each component part, and touches the job's
 * last-modified stamp. These writes are committed together or rolled back together on the
 * provider's connection, and missing parts are added to the caller's jobParts as they go.
 */
using System;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess {
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("3AC03137-6F2B-49BE-9F13-51D78A9437FD")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class ElevationDoorService : IElevationDoorService
    {
        private readonly IJobService jobService;
        private readonly IElevationService elevationService;
        private readonly IDoorService DoorService;
        private readonly IDoorComponentPartService DoorComponentPartService;
        private readonly IJobPartService jobPartService;
        private readonly IPartService partService;

        public ADODB.Connection Connection { get; }

        public ElevationDoorService(IVendorConnectionProvider vendorConnectionProvider, IJobService jobService, IElevationService elevationService, IDoorService DoorService, IDoorComponentPartService DoorComponentPartService, IJobPartService jobPartService, IPartService partService)
        {
            Connection = vendorConnectionProvider.Connection;
            this.jobService = jobService;
            this.elevationService = elevationService;
            this.DoorService = DoorService;
            this.DoorComponentPartService = DoorComponentPartService;
            this.jobPartService = jobPartService;
            this.partService = partService;
        }


        /// <param name="jobParts">All the parts attached to the given job.</param>
        public void CopyDoorToElevation(ElevationModel elevation, Door systemToCopy, PartDictionary jobParts, int panel)
        {
            // These checks run before the transaction starts, so they throw directly with nothing
            // to roll back.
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

                // Catalog doors have JobId 0, so OriginalDoorId is set to the source's Id. A door
                // already on a job passes on its own OriginalDoorId, so the link always leads back
                // to the catalog door. Catalog door 7 gives OriginalDoorId 7, and a copy of that
                // copy also gives 7.
                var isMasterCopy = systemToCopy.JobId == 0;
                copy.JobId = elevation.JobId;
                copy.ElevationId = elevation.Id;
                copy.Id = 0;
                copy.Panel = panel;
                copy.OriginalDoorId = (isMasterCopy) ? systemToCopy.Id : systemToCopy.OriginalDoorId;

                SaveCopyOfSystemAndComponentsToDatabase(jobParts, copy);
                // Runs inside the transaction, ahead of the commit.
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
        /// Inserts the door first, then sets every component part to Id 0 and the new door Id
        /// before inserting it.
        /// </summary>
        private void SaveCopyOfSystemAndComponentsToDatabase(PartDictionary jobParts, Door df)
        {
            DoorService.Insert(df);
            foreach (var cpList in df.Components.Values)
            {
                foreach (var cp in cpList)
                {
                    cp.Id = 0;
                    cp.SystemId = df.Id;
                    // Makes sure the job holds the part before the component part referring to it
                    // is written.
                    EnsurePartIsSavedToJob(jobParts, df.JobId, cp.PartId);
                    DoorComponentPartService.Insert(cp);
                }
            }
        }

        /// <summary>
        /// Looks the part up only when jobParts does not already contain it. If the part is found,
        /// its JobID is set, it is inserted as a job part, and it is added to jobParts so repeats
        /// are skipped. An unknown part id returns without adding anything.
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
                jobParts.Add(existingPart.PartID, existingPart);
            }
        }
    }
}
