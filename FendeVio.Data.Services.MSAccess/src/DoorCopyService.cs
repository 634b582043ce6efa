/*
 * Creates a new catalog door by copying an existing door together with all of its component parts.
 * Both methods take the same path: check the source, deep-copy it, clear the copy's key and link
 * fields, prefix its description, then insert the door and afterwards each part inside one
 * transaction on the provider's connection. The door goes in first because each part is stamped
 * with the door's new Id as its SystemId. Any failure rolls back the transaction and reaches the
 * caller wrapped in a plain Exception whose message carries the inner one.
 */
using ADODB;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// COM-visible with a fixed Guid and no generated class interface, so COM clients reach the
    /// methods through IDoorCopyService.
    /// </summary>
    [ComVisible(true), Guid("40BE469E-92B0-49C8-8794-98A06BE77EE7"), ClassInterface(ClassInterfaceType.None)]
    public class DoorCopyService : IDoorCopyService
    {
        /// <summary>
        /// Taken once from the provider; both copy methods begin, commit or roll back their
        /// transaction on it.
        /// </summary>
        private readonly Connection connection;
        private readonly IDoorService doorService;
        private readonly IDoorComponentPartService doorComponentPartService;

        /// <summary>
        /// The third argument is stored as the door component part service, whatever its parameter
        /// name.
        /// </summary>
        public DoorCopyService(IVendorConnectionProvider provider, IDoorService doorService, IDoorComponentPartService framingComponentPartService)
        {
            this.connection = provider.Connection;
            this.doorService = doorService;
            this.doorComponentPartService = framingComponentPartService;
        }

        /// <summary>
        /// Accepts only a door with JobId 0 and ElevationId 0. The rejection is thrown inside the
        /// outer try, so callers get an Exception rather than an InvalidOperationException. A
        /// source described as "Entry 3070" yields a copy described as "Copy of Entry 3070".
        /// </summary>
        public Door CopyMasterSystem(Door src)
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
                // Zeroed so the copy is inserted as a new row. The loops below read dst.Id after
                // Insert, so the new key must be on dst by then.
                dst.Id = 0;
                dst.OriginalDoorId = 0;
                dst.Description = "Copy of " + src.Description;

                // save to the database
                connection.BeginTrans();
                try
                {
                    doorService.Insert(dst);
                    foreach (var cpList in dst.Components.Values)
                    {
                        foreach (var cp in cpList)
                        {
                            // Each part gets Id 0 so it is inserted as a new row. It is also
                            // re-pointed from the source door to the newly inserted one.
                            cp.Id = 0;
                            cp.SystemId = dst.Id;
                            doorComponentPartService.Insert(cp);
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
                    // throw; keeps the original stack trace, and the outer catch then wraps the
                    // exception.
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
        /// Turns a job door into a catalog entry. Only JobId is checked, and it must be above zero.
        /// JobId and ElevationId are both cleared on the copy. A door described as "Entry 3070" is
        /// saved as "Copy from elevation - Entry 3070".
        /// </summary>
        public Door CopyJobSystemToMaster(Door door)
        {
            try
            {
                // A JobId of zero or below fails here. The error surfaces wrapped as "Failed to
                // save a copy to the master: ...".
                if (door.JobId <= 0)
                {
                    throw new ArgumentException("The system to copy to the catalog did not reference a job.");
                }

                // copy the job system
                var dst = door.DeepCopy();
                dst.Id = 0;
                dst.JobId = 0;
                dst.ElevationId = 0;
                dst.OriginalDoorId = 0;
                dst.Description = "Copy from elevation - " + dst.Description;

                // save to the database
                connection.BeginTrans();
                try
                {
                    doorService.Insert(dst);
                    foreach (var cpList in dst.Components.Values)
                    {
                        foreach (var cp in cpList)
                        {
                            cp.Id = 0;
                            cp.SystemId = dst.Id;
                            doorComponentPartService.Insert(cp);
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
