using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ADODB;
using Newtonsoft.Json;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Manages all copy operations related to elevations.
    /// </summary>
    [Guid("FC9E5C7B-2C9A-482C-BE86-3BD96FA3BA2D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ElevationCopyService : IElevationCopyService
    {
        private readonly Connection connection;

        private readonly IElevationService elevationService;
        private readonly IFramingSystemService framingSystemService;
        private readonly IFramingComponentPartService framingComponentPartService;
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorFrameComponentPartService doorFrameComponentPartService;
        private readonly IDoorService doorService;
        private readonly IDoorComponentPartService doorComponentPartService;
        private readonly IElevationCommandService elevationCommandService;
        private readonly ILiteService liteService;
        private readonly IFrameLaborService frameLaborService;
	    private readonly ICutListItemService cutListItemsService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ElevationCopyService"/> class.
		/// </summary>
		/// <param name="connectionProvider">The provider from which to obtain connection.</param>
		/// <param name="elevationService">The service responsible for copying elevations.</param>
		/// <param name="framingSystemService">The service responsible for copying framing systems.</param>
		/// <param name="framingComponentPartService">The service responsible for copying framing component parts.</param>
		/// <param name="doorFrameService">The door frame service.</param>
		/// <param name="doorFrameComponentPartService">The door frame component part service.</param>
		/// <param name="doorService">The door service.</param>
		/// <param name="doorComponentPartService">The door component part service.</param>
		/// <param name="elevationCommandService">The service responsible for copying elevation commands.</param>
		/// <param name="liteService">The lite service.</param>
		/// <param name="frameLaborService">The frame labor service.</param>
		/// <param name="cutListItemsService">The cut list item service.</param>
		public ElevationCopyService(IVendorConnectionProvider connectionProvider, IElevationService elevationService, IFramingSystemService framingSystemService, IFramingComponentPartService framingComponentPartService, IDoorFrameService doorFrameService, IDoorFrameComponentPartService doorFrameComponentPartService, IDoorService doorService, IDoorComponentPartService doorComponentPartService, IElevationCommandService elevationCommandService, ILiteService liteService, IFrameLaborService frameLaborService, ICutListItemService cutListItemsService)
        {
            connection = connectionProvider.Connection;
            this.elevationService = elevationService;
            this.framingSystemService = framingSystemService;
            this.framingComponentPartService = framingComponentPartService;
            this.doorFrameService = doorFrameService;
            this.doorFrameComponentPartService = doorFrameComponentPartService;
            this.doorService = doorService;
            this.doorComponentPartService = doorComponentPartService;
            this.elevationCommandService = elevationCommandService;
            this.liteService = liteService;
            this.frameLaborService = frameLaborService;
	        this.cutListItemsService = cutListItemsService;
        }

        /// <summary>
        /// Copies an elevation and its dependent entities from one project to another.
        /// </summary>
        /// <param name="sourceElevation">The source elevation to copy.</param>
        /// <param name="code">The new elevation's unique code.</param>
        /// <param name="description">The new elevation's descriptive title.</param>
        /// <param name="sortIndexOfCopy">The sort index of copy.</param>
        /// <param name="targetJobId">The target job identifier.</param>
        /// <returns>The new elevation's identifier.</returns>
        public int CopyElevation(ElevationModel sourceElevation, string code, string description, int sortIndexOfCopy, int targetJobId)
        {
            try
            {
                // Every insert and update below runs in this one transaction, so a failed copy
                // leaves no partial elevation behind.
                connection.BeginTrans();
                // We need copy our source elevation, but can't share objects between the source and target elevations. Deep clone.
                var clonedSource = JsonConvert.DeserializeObject<ElevationModel>(JsonConvert.SerializeObject(sourceElevation, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture } ));
                // The source id is kept to read its cut list items after Id is reset to 0 for the
                // insert.
                var sourceId = clonedSource.Id;
                clonedSource.Id = 0;
                clonedSource.Code = code;
                clonedSource.Name = description;
                clonedSource.FrameId = 0; // note we will handle setting this later if applicable.
                clonedSource.SortIndex = sortIndexOfCopy;
                
                FramingSystem targetFrame = null;
                // The frame is inserted before the elevation so the elevation can store its
                // FrameId; the frame gets its ElevationId in an update further down.
                if (clonedSource.Type == ElevationType.Standard)
                {
                    targetFrame = clonedSource.Frame;
                    targetFrame.Id = 0;
                    framingSystemService.Insert(targetFrame);
                    clonedSource.FrameId = targetFrame.Id;
                }
                
                // Create the elevation now with the new values that were provided to us.
                elevationService.Insert(clonedSource);
	            var targetElevationId = clonedSource.Id;

				// Copy the cut list items from the elevation with intent to save to the new elevation.
	            var items = cutListItemsService.FindByElevationId(sourceId);
	            foreach (var item in items)
	            {
		            if (!item.Save) { continue; }

		            item.ElevationId = targetElevationId;
		            cutListItemsService.Insert(item);
	            }
                
                // Elevations that are not of type Standard copy only the elevation row and their
                // saved cut list items.
                if (clonedSource.Type == ElevationType.Standard)
                {
                    // Now update the new frame with the new elevation id
                    targetFrame.ElevationId = targetElevationId;
                    // This closes the link between frame and elevation, since the elevation id did
                    // not exist when the frame was inserted.
                    framingSystemService.Update(targetFrame);
                    
                    // Copy framing component parts.
                    foreach (var component in targetFrame.Components.Values)
                    {
                        foreach (var part in component)
                        {
                            // Each part's Id is reset so the insert creates a new row, and
                            // SystemId points at the new frame.
                            part.Id = 0;
                            part.SystemId = targetFrame.Id;
                            framingComponentPartService.Insert(part);
                        }
                    }

                    // Copy door frames.
                    foreach (var doorFrame in clonedSource.DoorFrames.Values)
                    {
                        // JobId is set to the target job, so a copy into another job keeps its
                        // door frames with that job.
                        doorFrame.Id = 0;
                        doorFrame.ElevationId = targetElevationId;
                        doorFrame.JobId = targetJobId;
						// AF-8246 Not clear on a particular use case that would need this but it appears to be a valid bug fix.
						if (doorFrame.Profile == 0 && doorFrame.LeftJambProfile > 0)
			            {
				            doorFrame.Profile = doorFrame.LeftJambProfile;
			            }

                        // The door frame is inserted before its parts so that doorFrame.Id holds
                        // the new id they point to.
                        doorFrameService.Insert(doorFrame);

                        foreach (var component in doorFrame.Components.Values)
                        {
                            foreach (var part in component)
                            {
                                part.Id = 0;
                                part.SystemId = doorFrame.Id;
                                doorFrameComponentPartService.Insert(part);
                            }
                        }
                    }

                    // Copy doors
                    foreach (var door in clonedSource.Doors.Values)
                    {
                        door.Id = 0;
                        door.ElevationId = targetElevationId;
                        // The door is inserted first so that door.Id holds the new id for its
                        // parts.
                        doorService.Insert(door);

                        foreach (var component in door.Components.Values)
                        {
                            foreach (var part in component)
                            {
                                part.Id = 0;
                                part.SystemId = door.Id;
                                doorComponentPartService.Insert(part);
                            }
                        }
                    }

                    // Copy elevation commands
                    foreach (var elevationCommand in clonedSource.Commands)
                    {
                        elevationCommand.ElevationId = targetElevationId;

                        // Insert stores the command under the target job, gives it a new Id and
                        // writes its selected panels and parts too.
                        elevationCommandService.Insert(elevationCommand, targetJobId);
                    }

                    // Copy lites
                    foreach (var lite in clonedSource.Lites)
                    {
                        lite.Id = 0;
                        lite.JobId = targetJobId;
                        lite.ElevationId = targetElevationId;
                        liteService.Insert(lite);
                    }

                    // Copy labor
                    var liteLabor = clonedSource.Labor;
                    // An elevation without labor copies no labor row.
                    if (liteLabor != null)
                    {
                        liteLabor.Id = 0;
                        liteLabor.JobId = targetJobId;
                        liteLabor.ElevationId = targetElevationId;
                        frameLaborService.Insert(liteLabor);
                    }
                }

                connection.CommitTrans();
                return targetElevationId;
            }
            catch (Exception ex)
            {
                // A rollback failure is ignored so the original error is the one wrapped and
                // thrown.
                try
                {
                    connection.RollbackTrans();
                }
                catch { }

                throw new Exception("Error while copying the elevation: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies an elevation and its dependent entities from one project to another with the same job identifier.
        /// </summary>
        /// <param name="sourceElevation">The source elevation to copy.</param>
        /// <param name="code">The new elevation's unique code.</param>
        /// <param name="description">The new elevation's descriptive title.</param>
        /// <param name="sortIndexOfCopy">The sort index of copy.</param>
        /// <returns>The new elevation's identifier.</returns>
        public int CopyElevation(ElevationModel sourceElevation, string code, string description, int sortIndexOfCopy)
        {
            // Copies within the source elevation's own job.
            return CopyElevation(sourceElevation, code, description, sortIndexOfCopy, sourceElevation.JobId);

        }
    }
}
