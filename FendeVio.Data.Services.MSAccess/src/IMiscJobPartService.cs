/*
 * Exposes to COM storage of MiscPart records over a settable ADO connection, with
 * insert-or-replace, delete and id lookup, listed by job or by elevation.
 */
using ADODB;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("cd4c8da0-3dfa-443c-9295-08a242821d02")]
    public interface IMiscJobPartService
    {
        void InsertOrReplace(MiscPart miscPart);

        Connection Connection { get; set; }

        MiscPartList FindListByJobId(int jobId);

        /// <summary>
        /// Each generic lookup is hidden from COM and paired with a MiscPartList variant taking the
        /// same id.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<MiscPart> FindByJobId(int jobId);

        MiscPartList FindListByElevationId(int elevationId);

        [ComVisible(false)]
        IEnumerable<MiscPart> FindByElevationId(int elevationId);

        void Delete(int id);

        MiscPart FindOne(int id);
    }
}
