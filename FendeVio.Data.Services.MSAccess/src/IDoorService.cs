/*
 * Exposes to COM data access for Door records over an ADO connection the caller sets, with lookups
 * by door id, by elevation and panel number, by job and by elevation, and deletes by id, job or
 * elevation.
 */
using ADODB;
using FendeVio.Entities;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("18dac470-891b-42aa-aa28-5aac78f1d1dd")]
    public interface IDoorService
    {
        void Insert(Door door);
        void Update(Door door);
        Connection Connection { get; set; }
        string VendorDirectory { get; }

        /// <summary>
        /// includeComponents defaults to true; as a C# optional value it is compiled into each .NET
        /// caller, so changing it needs those callers rebuilt.
        /// </summary>
        Door FindOne(int doorId, bool includeComponents = true);

        Door FindOne(int elevationId, int panelNumber, bool includeComponents = true);

        /// <summary>
        /// Generic IEnumerable results can't be exported to COM, so these two lookups serve .NET
        /// callers only, while FindByElevationId returns a COM-visible Doors.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<Door> Find();

        [ComVisible(false)]
        IEnumerable<Door> FindByJobId(int jobId);

        Doors FindByElevationId(int elevationId);

        void DeleteById(int id);

        void DeleteByJobId(int jobId);

        void DeleteByElevationId(int elevationId);
    }
}
