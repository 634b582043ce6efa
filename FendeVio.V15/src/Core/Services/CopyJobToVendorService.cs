/*
 * Copies one job from the master database into a vendor database, swapping in the chosen framing
 * system, door frames, doors and finish. Copy loads the job through the master connection and
 * brings the vendor file's schema up to the app version. It then points the shared connection
 * manager at the vendor connection and resolves the data services only after that switch. All
 * inserts run in one vendor transaction that is rolled back on any exception, and a finally block
 * always points the manager back at the master connection. The door helpers and
 * EnsurePartIsSavedToJob share one PartDictionary, so each referenced part is added to the new job
 * once.
 */
using System;
using System.Linq;
using ADODB;
using Ninject;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Data.Services.MSAccess.Migration;
using FendeVio.Services;

namespace FendeVio.Core.Services
{
    /// <summary>
    /// Inputs for Copy, exposed to COM with a dual class interface. FramingSystem and the door
    /// frame and door properties may be null; Copy then keeps the source job's own system, frames
    /// and doors instead.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5759A2BC-6387-4A8D-8233-393A1DEDA1BD")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class CopyToVendorParameters
    {
        /// <summary>
        /// Id of the job to copy in the master database; the copy gets a new id when it is
        /// inserted.
        /// </summary>
        public int SourceJobId { get; set; }
        public Connection TargetConnection { get; set; }
        public User User { get; set; }
        /// <summary>
        /// Written to the job's DefaultFinish and to every elevation's FinishColor, while
        /// TargetFinishIndex goes to each elevation's FinishColumn.
        /// </summary>
        public string TargetFinishName { get; set; }
        public int TargetFinishIndex { get; set; }
        public FramingSystem FramingSystem { get; set; }
        /// <summary>
        /// Applied to doors with hinge "Left" or "Right", while the Pair properties are applied to
        /// hinge "Pair".
        /// </summary>
        public DoorFrame SingleDoorFrame { get; set; }
        public DoorFrame PairDoorFrame { get; set; }
        public Door SingleDoor { get; set; }
        public Door PairDoor { get; set; }
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("1BF202B1-55ED-4EF7-B2F2-28F1F24CF1B7")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class CopyJobToVendorService : ICopyJobToVendorService
    {
        private readonly IKernel kernel;
        /// <summary>
        /// Shared connection switch: Copy sets it to the vendor connection for the copy and
        /// restores the master connection afterwards.
        /// </summary>
        private readonly IConnectionManager connectionManager;

        // services
        private IJobService jobService;
        /// <summary>
        /// These fields are filled by Copy after the vendor connection is switched in, and the
        /// private helpers read them, so the helpers only work during a Copy call.
        /// </summary>
        private IElevationFramingSystemService elevationService;
        private IElevationCommandService elevationCommandService;
        private IFramingSystemService framingSystemService;
        private IDoorFrameService doorFrameService;
        private IDoorFrameComponentPartService doorFrameComponentPartService;
        private IDoorService doorService;
        private IDoorComponentPartService doorComponentPartService;
        private IPartService partService;
        private IJobPartService jobPartService;
        private ILiteService liteService;
        private IFinishService finishService;

        public CopyJobToVendorService(IKernel kernel, IConnectionManager connectionManager)
        {
            this.kernel = kernel;
            this.connectionManager = connectionManager;
        }

        /// <summary>
        /// Returns the id the vendor database assigns to the new job. If any insert throws, the
        /// vendor transaction is rolled back and the exception is rethrown; the schema update made
        /// before the transaction stays in place.
        /// </summary>
        public int Copy(CopyToVendorParameters parameters)
        {
            var masterConnectionProvider = kernel.Get<IVendorConnectionProvider>();
            var masterConnection = masterConnectionProvider.Connection;
            var jobLoader = kernel.Get<IJobLoaderService>();
            // The loaded objects are changed in place below and inserted again into the vendor
            // database, so ids and links are reset by hand.
            var job = jobLoader.Load(
                parameters.SourceJobId,
                new UserDefaults(),
                masterConnection.GetDatabaseFilePath(),
                false);
            var liteService = kernel.Get<ILiteService>();
            // Lites are fetched only when the loader left ManuallyAddedLites null. This service is
            // resolved before the connection switch, while the one used for inserts is resolved
            // afterwards.
            job.ManuallyAddedLites ??= liteService.FindAllByJobId(job.Id);
            
            var systemToBeCopiedTo = parameters.FramingSystem;
            var singleFrame = parameters.SingleDoorFrame;
            var singleDoor = parameters.SingleDoor;
            var pairFrame = parameters.PairDoorFrame;
            var pairDoor = parameters.PairDoor;
            
            var vendorConnection = parameters.TargetConnection;
            var vendorFinishName = parameters.TargetFinishName;
            var vendorFinishIndex = parameters.TargetFinishIndex;

            var updater = new Updater(new MigrationLogger("CopyJobToVendorService"));
            // Brings the vendor file up to the running app version before anything is written;
            // this step runs outside the transaction.
            updater.EnsureVendorIsUpToDate(vendorConnection, kernel.Get<IAppService>().AppVersion.ToString());
            try
            {
                // From here until the finally block the connection manager points at the vendor
                // database.
                connectionManager.SetVendorConnection(vendorConnection);
                jobService = kernel.Get<IJobService>();
                elevationService = kernel.Get<IElevationFramingSystemService>();
                elevationCommandService = kernel.Get<IElevationCommandService>();
                framingSystemService = kernel.Get<IFramingSystemService>();
                doorFrameService = kernel.Get<IDoorFrameService>();
                doorFrameComponentPartService = kernel.Get<IDoorFrameComponentPartService>();
                doorService = kernel.Get<IDoorService>();
                doorComponentPartService = kernel.Get<IDoorComponentPartService>();
                partService = kernel.Get<IPartService>();
                jobPartService = kernel.Get<IJobPartService>();
                this.liteService = kernel.Get<ILiteService>();
                finishService = kernel.Get<IFinishService>();

                // Parts already added to the new job, keyed by part id; shared with the elevation
                // insert and the door helpers.
                var jobParts = new PartDictionary();

                vendorConnection.BeginTrans();

                try
                {
                    // Id 0 lets the insert assign a new id, which is read back from job.Id on the
                    // next lines.
                    job.Id = 0;
                    job.Estimator = parameters.User.FullName;
                    job.EstimatorEmail = parameters.User.Email;
                    job.DefaultFinish = vendorFinishName;
                    job.LastModified = DateTime.Now;
                    jobService.Insert(job);
                    var jobId = job.Id; // new job's id

                    foreach (var elevation in job.Elevations)
                    {
                        // The source frames and doors are kept aside before the elevation's
                        // dictionaries are replaced with empty ones, so the loops below can insert
                        // them under the new elevation id.
                        var targetFrameDictionary = elevation.DoorFrames;
                        var targetDoorDictionary = elevation.Doors;
                        
                        elevation.Id = 0;
                        elevation.JobId = jobId;
                        elevation.FrameId = 0;
                        elevation.FinishColor = vendorFinishName;
                        elevation.FinishColumn = vendorFinishIndex;
                        elevation.DoorArea = 0;
                        elevation.DoorPerimeter = 0;
                        elevation.DoorFrames = new DoorFrameDictionary();
                        elevation.Doors = new DoorDictionary();

                        // With no target system given, the first Standard elevation's own system
                        // becomes the target for this and all later elevations. Its components,
                        // ids and details folder are cleared so that it is inserted as a new row.
                        if (elevation.Type == ElevationType.Standard && systemToBeCopiedTo is null)
                        {
                            systemToBeCopiedTo = elevation.Frame;
                            systemToBeCopiedTo.Components?.Clear();
                            systemToBeCopiedTo.ElevationId = 0;
                            systemToBeCopiedTo.Id = 0;
                            systemToBeCopiedTo.JobId = job.Id;
                            systemToBeCopiedTo.OriginalFrameId = 0;
                            systemToBeCopiedTo.DetailsDirectory = null;
                        }
                        
                        // For elevations that come before the first Standard one when no target
                        // system was given, systemToBeCopiedTo is still null here.
                        elevationService.InsertElevationWithMasterFrame(elevation, systemToBeCopiedTo, jobParts);

                        // Read after the insert, which gives the elevation its new id; commands,
                        // doors and lites below hang off it.
                        var elevationId = elevation.Id; // new elevation's id
                        foreach (var command in elevation.Commands)
                        {
                            command.ElevationId = elevationId;
                            // Only commands named "altvert" lose their component parts; every
                            // other command is inserted with its parts.
                            if (command.CommandName == "altvert")
                            {
                                ClearAlternateVerticalParts(command);
                            }

                            elevationCommandService.Insert(command, jobId);
                        }

                        // Left and Right frames take the single frame target and Pair frames the
                        // pair target; frames with any other hinge value are not copied.
                        foreach (var doorFrame in targetFrameDictionary.Values
                                     .Where(df => df.Hinge == "Left" || df.Hinge == "Right"))
                        {
                            ApplyNewDoorFrameTargetToElevation(jobParts, elevation, doorFrame, singleFrame);
                        }

                        foreach (var doorFrame in targetFrameDictionary.Values.Where(df => df.Hinge == "Pair"))
                        {
                            ApplyNewDoorFrameTargetToElevation(jobParts, elevation, doorFrame, pairFrame);
                        }

                        // Same split for doors: any hinge value other than Left, Right or Pair
                        // means the door is not copied.
                        foreach (var door in targetDoorDictionary.Values
                                     .Where(df => df.Hinge == "Left" || df.Hinge == "Right"))
                        {
                            ApplyNewDoorTargetToElevation(jobParts, elevation, door, singleDoor);
                        }

                        foreach (var door in targetDoorDictionary.Values.Where(df => df.Hinge == "Pair"))
                        {
                            ApplyNewDoorTargetToElevation(jobParts, elevation, door, pairDoor);
                        }

                        // The elevation's lites are inserted with fresh ids under the new job and
                        // elevation.
                        foreach (var lite in elevation.Lites)
                        {
                            lite.Id = 0;
                            lite.JobId = jobId;
                            lite.ElevationId = elevationId;

                            this.liteService.Insert(lite);
                        }
                    }

                    job.ModifiedCutListItems = new CutListItems();
                    job.ModifiedMiscParts = new MiscPartList();

                    foreach (var lite in job.ManuallyAddedLites)
                    {
                        // Lites not flagged Save, or tied to an elevation by a nonzero
                        // ElevationId, are skipped here.
                        if (!lite.Save || lite.ElevationId != 0) continue;
                        
                        lite.Id = 0;
                        lite.JobId = jobId;
                        lite.GlassId = 0;
                            
                        this.liteService.Insert(lite);
                    }

                    vendorConnection.CommitTrans();

                    return jobId;
                }
                catch
                {
                    // Undoes every insert of this copy before the exception goes up unchanged.
                    vendorConnection.RollbackTrans();
                    throw;
                }
            }
            finally
            {
                // Runs on success and on failure, so later callers of the connection manager see
                // the master connection again.
                connectionManager.SetVendorConnection(masterConnection);
            }
        }

        /// <summary>
        /// Inserts one door under the new elevation. With a master door, a deep copy of it and its
        /// components is inserted; the copy keeps the master unchanged, since it is applied to
        /// every matching door and its fields are overwritten below. Without one, the source door
        /// itself is reused with an empty component set.
        /// </summary>
        private void ApplyNewDoorTargetToElevation(PartDictionary jobParts, ElevationModel elevation,
            Door sourceDoor, Door masterDoorToApply)
        {
            // The elevation must already be inserted, so these are the new job and elevation ids.
            var jobId = elevation.JobId;
            var elevationId = elevation.Id;

            Door destinationDoor;
            if (masterDoorToApply != null)
            {
                destinationDoor = masterDoorToApply.DeepCopy();
            }
            else
            {
                destinationDoor = sourceDoor;
                destinationDoor.Components = new ComponentDictionary();
            }

            destinationDoor.Id = 0;
            destinationDoor.JobId = jobId;
            destinationDoor.ElevationId = elevationId;
            // Panel always comes from the source door, even when a master door is applied.
            destinationDoor.Panel = sourceDoor.Panel;

            // The insert gives the door its new id, which each component takes as SystemId below.
            doorService.Insert(destinationDoor);

            foreach (var componentPartList in destinationDoor.Components.Values)
            {
                foreach (var componentPart in componentPartList)
                {
                    componentPart.Id = 0;
                    componentPart.SystemId = destinationDoor.Id;

                    // The part is added to the job before the component that points to it is
                    // inserted.
                    EnsurePartIsSavedToJob(jobParts, jobId, componentPart.PartId);

                    doorComponentPartService.Insert(componentPart);
                }
            }
        }

        /// <summary>
        /// Door frame counterpart of ApplyNewDoorTargetToElevation. It also records in OriginalId
        /// which master frame was applied, or 0 when the source frame is reused. For a reused frame
        /// that is not a sub frame, Profile and both jamb profiles take the elevation frame's
        /// profile, so with an elevation profile of 4.5 all three become 4.5f.
        /// </summary>
        private void ApplyNewDoorFrameTargetToElevation(PartDictionary jobParts, ElevationModel elevation,
            DoorFrame sourceDoorFrame, DoorFrame masterDoorFrameToApply)
        {
            var jobId = elevation.JobId;
            var elevationId = elevation.Id;

            DoorFrame destinationDoorFrame;
            if (masterDoorFrameToApply != null)
            {
                destinationDoorFrame = masterDoorFrameToApply.DeepCopy();
                // Read before Id is reset to 0 below; in the other order OriginalId would always
                // be 0.
                destinationDoorFrame.OriginalId = destinationDoorFrame.Id;
            }
            else
            {
                destinationDoorFrame = sourceDoorFrame;
                destinationDoorFrame.Components = new ComponentDictionary();
                destinationDoorFrame.OriginalId = 0;

                if (!destinationDoorFrame.IsSubFrame)
                {
                    destinationDoorFrame.LeftJambProfile = destinationDoorFrame.RightJambProfile =
                        destinationDoorFrame.Profile = (float)elevation.Frame.Profile;
                }
            }

            destinationDoorFrame.Id = 0;
            destinationDoorFrame.JobId = jobId;
            destinationDoorFrame.ElevationId = elevationId;
            destinationDoorFrame.Panel = sourceDoorFrame.Panel;

            doorFrameService.Insert(destinationDoorFrame);

            foreach (var componentPartList in destinationDoorFrame.Components.Values)
            {
                foreach (var componentPart in componentPartList)
                {
                    componentPart.Id = 0;
                    componentPart.SystemId = destinationDoorFrame.Id;

                    EnsurePartIsSavedToJob(jobParts, jobId, componentPart.PartId);

                    doorFrameComponentPartService.Insert(componentPart);
                }
            }
        }

        /// <summary>
        /// Adds a part to the job's part list at most once per Copy call. A part id already in
        /// jobParts returns at once. A part that FindOne doesn't find is skipped and not recorded,
        /// so it is looked up again on its next use.
        /// </summary>
        private void EnsurePartIsSavedToJob(PartDictionary jobParts, int jobId, int partId)
        {
            if (jobParts.ContainsKey(partId)) return;
            
            var part = partService.FindOne(partId);
            if (part == null) return;

            part.JobID = jobId;

            jobPartService.Insert(part);

            // Keyed by the found part's PartID, which the ContainsKey check above matches against.
            jobParts.Add(part.PartID, part);
        }

        /// <summary>
        /// Used for "altvert" commands, whose component parts are not carried into the vendor job.
        /// </summary>
        private static void ClearAlternateVerticalParts(ElevationCommand command)
        {
            command.ComponentParts = new ComponentPartList();
        }
    }
}
