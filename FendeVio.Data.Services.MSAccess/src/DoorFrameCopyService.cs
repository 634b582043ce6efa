/*
 * Copies a door frame and all of its component parts into a new catalog door frame, taken either
 * from another catalog frame or from a frame placed on a job. Each method validates the source and
 * deep-copies it. It resets the copy's Id and OriginalId, and for job frames also its JobId and
 * ElevationId. It then writes the frame and its parts inside one transaction on the provider's
 * connection. The frame row must be inserted first, since every part is stamped with the frame's
 * new Id as SystemId. On error the transaction is rolled back and the exception resurfaces wrapped
 * in a general Exception.
 */
using ADODB;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess {
    /// <summary>
    /// Exposed to COM under a fixed Guid. No class interface is generated, so callers use
    /// IDoorFrameCopyService.
    /// </summary>
    [ComVisible(true), Guid("1F9A9BED-CB69-412D-B973-E3D6855E4614"), ClassInterface(ClassInterfaceType.None)]
    public class DoorFrameCopyService : IDoorFrameCopyService
    {
        /// <summary>
        /// Shared by both copy methods for BeginTrans, CommitTrans and RollbackTrans.
        /// </summary>
        private readonly Connection connection;
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorFrameComponentPartService doorFrameComponentPartService;

        public DoorFrameCopyService(IVendorConnectionProvider provider, IDoorFrameService doorFrameService, IDoorFrameComponentPartService framingComponentPartService)
        {
            this.connection = provider.Connection;
            this.doorFrameService = doorFrameService;
            this.doorFrameComponentPartService = framingComponentPartService;
        }

        /// <summary>
        /// Rejects any frame tied to a job or an elevation. Both checks sit inside the outer try,
        /// so they surface wrapped as "Failed to save a copy of the catalog system: ...".
        /// </summary>
        public DoorFrame CopyMasterSystem(DoorFrame src)
        {
            try
            {
                if (src.JobId != 0)
                {
                    throw new InvalidOperationException("The system is associated with a job. This function is not for copying a framing system associated with a job.");
                }
                if (src.ElevationId != 0)
                {
                    throw new InvalidOperationException("The system is associated with an elevation. This function is not for copying a framing system associated with a job.");
                }

                // copy the master copy
                var dst = src.DeepCopy();
                // Cleared so Insert adds a new row. dst.Id is read again after Insert to stamp the
                // parts.
                dst.Id = 0;
                dst.OriginalId = 0;
                dst.Description = "Copy of " + src.Description;

                // save to the database
                connection.BeginTrans();
                try
                {
                    doorFrameService.Insert(dst);
                    // Components maps each component to its list of parts, and every part of every
                    // list is inserted. An empty map inserts just the frame.
                    foreach (var cpList in dst.Components.Values)
                    {
                        foreach (var cp in cpList)
                        {
                            cp.Id = 0;
                            cp.SystemId = dst.Id;
                            doorFrameComponentPartService.Insert(cp);
                        }
                    }
                    connection.CommitTrans();
                }
                catch (Exception)
                {
                    try
                    {
                        connection.RollbackTrans();
                    }
                    catch
                    {
                        // throw the original exception as it is the more important one should this exception encounter another exception
                    }
                    // Rethrows with the original stack so the outer catch can wrap it once.
                    throw;
                }

                return dst;
            }
            catch (Exception ex2)
            {
                throw new Exception("Failed to save a copy of the catalog system: " + ex2.Message, ex2);
            }
        }

        /// <summary>
        /// JobId must be above zero. The copy drops JobId and ElevationId so it stands as a catalog
        /// frame. A frame described as "Sill 2" is saved as "Copy from elevation - Sill 2".
        /// </summary>
        public DoorFrame CopyJobSystemToMaster(DoorFrame doorFrame)
        {
            try
            {
                if (doorFrame.JobId <= 0)
                {
                    throw new ArgumentException("The system to copy to the catalog did not reference a job.");
                }

                // copy the job system
                var dst = doorFrame.DeepCopy();
                dst.Id = 0;
                dst.JobId = 0;
                dst.ElevationId = 0;
                dst.OriginalId = 0;
                dst.Description = "Copy from elevation - " + dst.Description;

                // save to the database
                connection.BeginTrans();
                try
                {
                    doorFrameService.Insert(dst);
                    foreach (var cpList in dst.Components.Values)
                    {
                        foreach (var cp in cpList)
                        {
                            cp.Id = 0;
                            cp.SystemId = dst.Id;
                            doorFrameComponentPartService.Insert(cp);
                        }
                    }
                    connection.CommitTrans();
                }
                catch (Exception)
                {
                    try
                    {
                        connection.RollbackTrans();
                    }
                    catch
                    {
                        // throw the original exception as it is the more important one should this exception encounter another exception
                    }
                    throw;
                }

                return dst;
            }
            catch (Exception ex2)
            {
                throw new Exception("Failed to save a copy to the master: " + ex2.Message, ex2);
            }
        }
    }
}
