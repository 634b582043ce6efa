/*
 * Exposes to COM data access for ElevationModel over a settable ADO connection: insert, update,
 * delete, single lookup, a job-wide finish update and per-job listing.
 */
using ADODB;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("ee75a5b8-e822-4182-981a-d072e6a95ff0")]
    public interface IElevationService
    {
        Connection Connection { get; set; }

        void Insert(ElevationModel elevation);

        ElevationModel FindOne(int elevationId);

        /// <summary>
        /// Hidden from COM because a generic IEnumerable can't be exported; GetByJobId takes the
        /// same job id and returns a COM-visible ElevationModelList.
        /// </summary>
        [ComVisible(false)]
        IEnumerable<ElevationModel> FindByJobId(int jobId);

        void Update(ElevationModel elevation);

        void UpdateFinishByJobId(int jobId, string finishName, int finishIndex);

        void Delete(int elevationId);

        ElevationModelList GetByJobId(int jobId);
    }
}
