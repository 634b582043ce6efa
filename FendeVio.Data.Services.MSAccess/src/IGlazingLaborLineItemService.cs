/*
 * Exposes to COM storage of GlazingLaborLineItem records per job over a settable ADO connection,
 * with insert, update, id lookup, job listing and job-wide delete.
 */
using System.Collections.Generic;
using ADODB;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("002f71d7-5942-4c74-8eb3-51a23d0ac3e1")]
    public interface IGlazingLaborLineItemService
    {
        void Insert(GlazingLaborLineItem glazingLaborLineItem);

        void Update(GlazingLaborLineItem glazingLaborLineItem);

        Connection Connection { get; set; }

        GlazingLaborLineItem FindOne(int id);

        /// <summary>
        /// Only .NET callers can list by job, since the generic return type keeps this off COM.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<GlazingLaborLineItem> FindByJobId(int jobId);

        void DeleteByJobId(int jobId);
    }
}
