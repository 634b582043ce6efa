/*
 * Keeps elevations and the framing systems copied onto them consistent, running each multi-table
 * change inside one ADODB transaction on the shared connection. Insert and update deep-copy a
 * framing system, point the copy at the elevation's job, then save the copy and each of its
 * component parts through the framing services. Before a component part is saved, its part is
 * added to the job's parts if it is missing there. Delete removes the elevation's frame, the
 * elevation row and rows keyed by ElevID in several tables through direct SQL. Each of the three
 * public operations begins a transaction, commits on success, and on any exception tries a
 * rollback and rethrows.
 */
using ADODB;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    [Guid("66796942-128d-460e-a92e-e48d0cb7d0c2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
	public class ElevationFramingSystemService : IElevationFramingSystemService
	{
        /// <summary>
        /// Taken from the vendor connection provider in the constructor; BeginTrans, the raw DELETE
        /// statements and the Data Source Name lookup all go through it.
        /// </summary>
        public Connection Connection { get; set; }

        private readonly IElevationService elevationService;
        private readonly IFramingSystemService framingSystemService;
        private readonly IDoorFrameComponentPartService doorFrameComponentPartService;
        private readonly IDoorComponentPartService doorComponentPartService;
        private readonly IJobService jobService;
        private readonly IFramingComponentPartService framingComponentPartService;
        private readonly IJobPartService jobPartService;
        private readonly IPartService partService;

        private readonly ILog logger;

		public ElevationFramingSystemService(
			IVendorConnectionProvider provider,
            IElevationService elevationService, 
			IFramingSystemService framingSystemService, 
			IDoorFrameComponentPartService doorFrameComponentPartService, 
			IDoorComponentPartService doorComponentPartService,
			IJobService jobService,
			IFramingComponentPartService framingComponentPartService,
			IJobPartService jobPartService,
			IPartService partService
		) {
            this.Connection = provider.Connection;
            this.elevationService = elevationService;
			this.framingSystemService = framingSystemService; 
			this.doorFrameComponentPartService = doorFrameComponentPartService;
			this.doorComponentPartService = doorComponentPartService;
			this.jobService = jobService;
			this.framingComponentPartService = framingComponentPartService;
			this.jobPartService = jobPartService;
			this.partService = partService;

            logger = LogManager.GetLogger("ElevationFramingSystemService");
		}

        public void InsertElevationWithMasterFrame(ElevationModel elevation, FramingSystem systemToCopy, PartDictionary jobParts)
        {
			Connection.BeginTrans();
			try {
                // The checks run inside the try, so a failed check also rolls back the transaction
                // begun just above.
                if(elevation.JobId <= 0) throw new ArgumentException("Cannot insert the elevation into the DB. Elevation does not have a valid JobId set.");
                if(elevation.Id != 0) throw new ArgumentException("Cannot insert the elevation into the DB. Elevation has already been assigned an Id.");

                if(jobParts == null) throw new ArgumentNullException("jobParts");

				if (elevation.Type == ElevationType.Standard)        // non-cut list standard elev
				{
                    if(systemToCopy == null) throw new ArgumentException("Elevation type is Standard, but no frame is set.");

                    var newSystem = systemToCopy.DeepCopy();

                    // A JobId of 0 marks a master system. Copying master 12 gives OriginalFrameId
                    // 12, and copying a job copy whose OriginalFrameId is 12 also gives 12, so the
                    // link always leads back to the master.
                    bool isMasterSystem = (systemToCopy.JobId == 0);

					newSystem.JobId = elevation.JobId;
                    newSystem.OriginalFrameId = (isMasterSystem ? systemToCopy.Id : systemToCopy.OriginalFrameId);
					newSystem.Id = 0;
                    newSystem.ElevationId = 0;      // insert the system first without the Elevation ID - a system can belong to multiple elevations.

					SaveCopyOfFrameAndComponentsToDatabase(jobParts, newSystem); 

					// The system must be inserted first so that its new Id can be stored as the
					// elevation's FrameId; the elevation's own Id exists only after its insert, so
					// it is written back with a second update.
					elevation.FrameId = newSystem.Id;
                    elevationService.Insert(elevation);

					newSystem.ElevationId = elevation.Id;
					framingSystemService.Update(newSystem);
				}
                else if (elevation.Type == ElevationType.CutListOnly)
                {
                    // Cut-list-only elevations get no framing system, so FrameId is left as passed
                    // in.
                    elevationService.Insert(elevation);
                }
                else {
                    throw new ArgumentException("Elevation being inserted does not have a valid 'Type' (ElevationType) value. Must be 0 (Standard) or 1 (CutListOnly).");
                }

                // Refreshed inside the same transaction, so the count rolls back with the insert
                // if the commit is never reached.
                jobService.UpdateElevationCount(elevation.JobId);

				Connection.CommitTrans();
            }
            catch (Exception e) {
                // A failing rollback is swallowed so the original exception is the one that
                // reaches the caller.
                try { Connection.RollbackTrans(); }
                catch { /* ignore */ }
                throw e;
            }
		}

		public void UpdateElevationWithMasterFrame(ElevationModel elevation, FramingSystem systemToCopy, PartDictionary jobParts)
		{
			Connection.BeginTrans();
			try {
				if (elevation.JobId <= 0 ) 
					throw new ArgumentException("Cannot insert the elevation into the DB. Elevation does not have a valid JobId set.");
				if (elevation.Id == 0)
					throw new ArgumentException("Cannot insert the elevation into the DB. Elevation has already been assigned an Id.");
                // Unlike insert, the source system is dereferenced unchecked, so a null
                // systemToCopy ends in a NullReferenceException, which also rolls back.
                if (systemToCopy.Id == 0)
                    throw new ArgumentException("Master system must have an Id > 0");
                if ( jobParts == null ) 
                    throw new ArgumentNullException("jobParts");

                // if the change was to normal w/ old frame
                if ( elevation.FrameId != 0)
                { 
                    // delete old frame if this elevation has a frame (normal)
					framingSystemService.DeleteByElevationId(elevation.Id);
				}

				bool isMasterSystem = (systemToCopy.JobId == 0);
                var newSystem = systemToCopy.DeepCopy();

				newSystem.JobId = elevation.JobId;
                newSystem.OriginalFrameId = (isMasterSystem ? systemToCopy.Id : systemToCopy.OriginalFrameId);
				newSystem.Id = 0;
                // The elevation already has an Id here, so the copy is saved with it directly and
                // needs no follow-up system update.
                newSystem.ElevationId = elevation.Id;

				SaveCopyOfFrameAndComponentsToDatabase(jobParts, newSystem);

                elevation.FrameId = newSystem.Id;
                elevationService.Update(elevation);

				Connection.CommitTrans();
            }
            catch (Exception e) {
                try { Connection.RollbackTrans(); }
                catch { /* ignore */ }
                throw e;
            }
		}


        private void SaveCopyOfFrameAndComponentsToDatabase(PartDictionary jobParts, FramingSystem fs)
		{
			// Sets the vendor folder from the directory of the connection's Data Source Name
			// before the insert, so the system is saved alongside the open database.
			framingSystemService.VendorDirectory = Path.GetDirectoryName((string)Connection.Properties["Data Source Name"].Value);
            // Insert is expected to fill fs.Id; the loop below reads it to attach every component
            // part to the new system.
            framingSystemService.Insert(fs);

            foreach (ComponentPartList cpl in fs.Components.Values) {
                foreach (ComponentPart cp in cpl) {
                    // Resetting Id to 0 and repointing SystemId makes each component part insert
                    // as a new row owned by the copy instead of the source system.
                    cp.Id = 0;
                    cp.SystemId = fs.Id;

					EnsurePartIsSavedToJob(jobParts, fs.JobId, cp.PartId);

                    framingComponentPartService.Insert(cp);
                }
            }
        }
		
		/// <summary>
		/// Checks to make sure that the Part being added to the Component
		/// exists in the Job's Part Dictionary.
		/// Adds it to the Job DB if not.
		/// </summary>
		private void EnsurePartIsSavedToJob(PartDictionary jobParts, int jobId, int partId)
		{
			// jobParts is updated after each insert, so a PartId repeated across components is
			// written to the job only once.
			if (! jobParts.ContainsKey(partId)) {
				var part = partService.FindOne(partId);
				// A part missing from the part catalog is skipped silently; the component part
				// that refers to it is still inserted by the caller.
				if(part == null) { return; }
				part.JobID = jobId;
				jobPartService.Insert(part);
				jobParts.Add(part.PartID, part);
			}
		}

		public void DeleteElevation(int id) 
		{
            Connection.BeginTrans();
			try {
                var elev = elevationService.FindOne(id);
                // Throwing here rolls back the empty transaction and reports the missing id to the
                // caller.
                if (elev == null) throw new InvalidOperationException(string.Format("Elevation with id '{0}' not found. Could not delete it.", id));

                // FrameId is 0 for cut-list-only elevations, so no framing system is deleted for
                // them.
                if (elev.FrameId > 0) { // don't bother if this elevation is cut list only or doesn't have a frame
                    try { 
                        framingSystemService.Delete(elev.FrameId); 
                    }
                    catch (Exception e) {
                        string m = e.Message;
                        // Only errors whose message starts with this text are tolerated: they are
                        // logged and the delete goes on. Any other error is rethrown and rolls
                        // back everything.
                        if (m.StartsWith("Attempted to remove")) {
                            // safety guard on Framing Parts indicated they should be saved instead of deleted,
                            // but deletion is fine, just log the information.
                            logger.Error(e.ToString());
                        } else {
                            throw e;
                        }
                    }
                }

                // finally delete the elevation - there may still be other tables containing related records (e.g. MiscJobParts)
                elevationService.Delete(id);
                // These tables hold rows keyed by ElevID that are removed together with the
                // elevation.
                DeleteRecordsForElevationFromTable("MiscJobParts", id);
                DeleteRecordsForElevationFromTable("JobCutParts", id);
                DeleteRecordsForElevationFromTable("JobGlass", id);
                DeleteRecordsForElevationFromTable("elevOptimizerCuts", id);

                // Doors and door frames are cleared per elevation, each with its part rows first
                // and then the system rows.
                DeleteSystemByElevationId("Doors", "DoorParts", "DoorID", id);
                DeleteSystemByElevationId("DoorFrames", "DoorFrameParts", "DoorFrameID", id);

                jobService.UpdateElevationCount(elev.JobId);
				
                Connection.CommitTrans();
            }
            catch (Exception) {
                try { Connection.RollbackTrans(); }
                catch { /* ignore */ }
                // A bare throw keeps the original stack trace of the failure.
                throw;
            }
		}

        private void DeleteRecordsForElevationFromTable(string tableName, int elevationId) 
        {
            // Only zero is rejected; the integer id goes straight into the SQL, e.g. table
            // JobGlass and id 42 give DELETE FROM [JobGlass] WHERE [ElevID] = 42.
            if (elevationId == 0) throw new ArgumentException("elevationId must be greater than 0.");
            string sql = String.Format("DELETE FROM [{0}] WHERE [ElevID] = {1}", tableName, elevationId);
            logger.Debug(sql);
            object _;
            Connection.Execute(sql, out _, (int)ExecuteOptionEnum.adOptionUnspecified);
        }

        private void DeleteSystemByElevationId(string systemTable, string componentPartsTableName, string systemIdFieldName, int elevationId)
        {
            // With Doors, DoorParts, DoorID and id 42 this gives DELETE [Doors].[ElevID],
            // [DoorParts].* FROM [DoorParts] INNER JOIN [Doors] ON [Doors].[DoorID] =
            // [DoorParts].[DoorID] WHERE [Doors].[ElevID] = 42, aimed at the part rows of doors
            // that belong to elevation 42.
            string sql = String.Format(
                "DELETE [{0}].[ElevID], [{1}].* FROM [{2}] INNER JOIN [{3}] ON [{4}].[{5}] = [{6}].[{7}] WHERE [{8}].[ElevID] = {9}", // WHERE clause is to prevent deleting system & parts not from this elevation
                  systemTable, componentPartsTableName, componentPartsTableName, systemTable, systemTable,
                  systemIdFieldName, componentPartsTableName, systemIdFieldName, systemTable, elevationId
            );
            logger.Debug(sql);
            object _;
            Connection.Execute(sql, out _, (int)ExecuteOptionEnum.adOptionUnspecified);

            // The system rows are deleted only after their parts, because the join above needs
            // them to find which part rows belong to this elevation.
            sql = String.Format("DELETE FROM [{0}] WHERE ElevID = {1}", systemTable, elevationId);
            logger.Debug(sql);
            Connection.Execute(sql, out _, (int)ExecuteOptionEnum.adOptionUnspecified);
        }
	}
}
