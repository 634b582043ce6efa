/*
 * Exposes to COM storage of Lite records over a settable ADO connection, listed per job or
 * elevation and deletable singly or per elevation.
 */
using FendeVio.Entities;
using ADODB;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("5ea56888-fcb2-411c-9544-7a3a5bde2bba")]
    public interface ILiteService
    {
        Connection Connection { get; set; }

        Lite FindOne(int id);

        /// <summary>
        /// manuallyAddedOnly defaults to false, a value compiled into each .NET caller.
        /// </summary>
        LiteList FindAllByJobId(int jobId, bool manuallyAddedOnly = false);

        LiteList FindByElevationId(int elevationId);

        void DeleteElevationLites(int elevationId);

        void Delete(int id);

        void Update(Lite lite);

        void Insert(Lite lite);

        /// <summary>
        /// Receives the prior Lite alongside the new one.
        /// </summary>
        void UpdateProductInfoForMatchingLites(Lite oldLite, Lite lite);
    }
}
