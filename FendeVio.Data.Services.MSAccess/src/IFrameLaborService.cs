/*
 * Exposes to COM data access for FrameLabor over a settable ADO connection, with insert, update
 * and lookups by id or elevation, and by job for .NET callers only.
 */
using System.Collections.Generic;
using ADODB;
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("34eb050b-4116-4f64-9eb0-ebed4d741b79")]
    public interface IFrameLaborService
    {
        Connection Connection { get; set; }

        void Insert(FrameLabor frameLabor);

        void Update(FrameLabor frameLabor);

        FrameLabor FindOne(int id);

        FrameLabor FindOneByElevationId(int id);

        [ComVisible(false)]
        IEnumerable<FrameLabor> FindByJobId(int jobId);
    }
}
