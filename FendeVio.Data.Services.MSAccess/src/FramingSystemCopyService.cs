using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// FramingSystemCopyService class that provide method to copy a framing system
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C7E1889D-BEC6-4EF3-98DA-FF56470B7D49")]
    [ComVisible(true)]
    public class FramingSystemCopyService : IFramingSystemCopyService
    {
        private readonly ADODB.Connection connection;
        private readonly IFramingSystemService framingSystemService;
        private readonly IFramingComponentPartService framingComponentPartService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="provider">The vendor connection provider</param>
        /// <param name="framingSystemService">The framing system service</param>
        /// <param name="framingComponentPartService">The framing component part service</param>
        public FramingSystemCopyService(IVendorConnectionProvider provider, IFramingSystemService framingSystemService, IFramingComponentPartService framingComponentPartService)
        {
            connection = provider.Connection;
            this.framingSystemService = framingSystemService;
            // The system service is pointed at the same data source as the connection, so its
            // inserts should land where this transaction is open.
            this.framingSystemService.VendorDirectory = (string)connection.Properties["Data Source Name"].Value;
            this.framingComponentPartService = framingComponentPartService;
        }

        /// <summary>
        /// Copies a framing system from the catalog to a new framing system
        /// </summary>
        /// <param name="src">The catalog framing system to copy</param>
        /// <returns>The copied framing system</returns>
        /// <exception cref="Exception">The source is associated with a job or an elevation, or the copy couldn't be saved</exception>
        public FramingSystem CopyMasterSystem(FramingSystem src)
        {
            try
            {
                // Only catalog systems, where both JobId and ElevationId are zero, may be copied
                // here; job systems go through CopyJobSystemToMaster.
                if (src.JobId != 0)
                {
                    throw new InvalidOperationException("The system is associated with a job. This function is not for copying a framing system associated with a job.");
                }
                if (src.ElevationId != 0)
                {
                    throw new InvalidOperationException("The system is associated with an elevation. This function is not for copying a framing system associated with a job.");
                }

                FramingSystem copy = src.DeepCopy();
                // Clearing Id and OriginalFrameId makes the insert create a new row that does not
                // link to the source frame.
                copy.Id = 0;
                copy.OriginalFrameId = 0;
                copy.Description = "Copy of " + src.Description;

                // Everything written from here until CommitTrans runs on this one connection, so a
                // failed part insert leaves no half-copied system in the catalog.
                connection.BeginTrans();
                try
                {
                    framingSystemService.Insert(copy);

                    foreach (ComponentPartList component in copy.Components.Values)
                    {
                        foreach (ComponentPart part in component)
                        {
                            // Zeroing the id makes each part insert as a new row, which is why the
                            // parts of the deep copy are edited in place instead of the source's
                            // parts.
                            part.Id = 0;
                            // copy.Id is read only after framingSystemService.Insert(copy) has
                            // run, so each part points at the new system row rather than the
                            // source's.
                            part.SystemId = copy.Id;
                            framingComponentPartService.Insert(part);
                        }
                    }
                    connection.CommitTrans();
                }
                catch (Exception)
                {
                    // The rollback is wrapped so that a failure while rolling back cannot hide the
                    // exception that caused it; the original exception is rethrown below.
                    try
                    {
                        connection.RollbackTrans();
                    }
                    catch { }
                    throw;
                }
                return copy;
            }
            catch (Exception ex)
            {
                // Every failure, including the job and elevation checks above, reaches the caller
                // as a plain Exception that keeps the first error as its inner exception.
                throw new Exception("Failed to save a copy of the catalog system: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates a master association with the given framing system (usually for a job-level association)
        /// This function will deep copy the job association and remove the job and elevation associations.
        /// </summary>
        /// <param name="framingSystem">The framing system to create a master association with</param>
        /// <returns>The deep copied framing system with the values adjusted to be for a master association.</returns>
        public FramingSystem CopyJobSystemToMaster(FramingSystem framingSystem)
        {
            try
            {
                // Any JobId of zero or below is rejected, so a catalog system cannot be sent back
                // to the catalog by this path.
                if (framingSystem.JobId <= 0)
                {
                    throw new ArgumentException("The system to copy to the catalog did not reference a job.");
                }

                FramingSystem copy = framingSystem.DeepCopy();
                copy.Id = 0;
                copy.JobId = 0; // This denotes a master catalog item
                copy.ElevationId = 0;
                copy.OriginalFrameId = 0; // It needs to be a new original frame now.
                copy.Description = "Copy from elevation - " + copy.Description;

                connection.BeginTrans();
                try
                {
                    framingSystemService.Insert(copy);
                    foreach (ComponentPartList component in copy.Components.Values)
                    {
                        foreach (ComponentPart part in component)
                        {
                            part.Id = 0;
                            part.SystemId = copy.Id;
                            framingComponentPartService.Insert(part);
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
                    catch { }
                    throw;
                }

                return copy;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to save a copy to the master: " + ex.Message, ex);
            }
        }
    }
}
