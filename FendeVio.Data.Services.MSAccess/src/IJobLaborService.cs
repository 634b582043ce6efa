/*
 * Exposes to COM storage of LaborLineItem records for a job over a settable ADO connection.
 */
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using System.Collections.Generic;
using ADODB;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("050f38f8-2e4f-4d44-a4f6-258061c4a46c")]
    public interface IJobLaborService
    {
        void Insert(LaborLineItem jobLabor);
        
        void Update(LaborLineItem jobLabor);
        
        Connection Connection { get; set; }

        LaborLineItem FindOne(int id);

        LaborLineItemList FindListByJobId(int jobId);

        /// <summary>
        /// The generic FindByJobId is hidden from COM; FindListByJobId takes the same job id and
        /// returns a LaborLineItemList that COM can see.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<LaborLineItem> FindByJobId(int jobId);
    }
}
