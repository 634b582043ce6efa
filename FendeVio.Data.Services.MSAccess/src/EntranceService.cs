/*
 * Reads rows of the Entrances table through the shared ADO base class and maps each one to an
 * Entrance. Find returns only rows whose JobID is 0.
 */
using ADODB;
using log4net;
using System.Collections.Generic;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess {
    public class EntranceService : AdoEntityServiceBase<Entrance>, IEntranceService
    {
        private const string TableName = "Entrances";

        private const string EntranceIdFieldName = "EntranceID";
        private const string DescriptionFieldName = "sDescription";
        private const string DoorFrameIdFieldName = "DoorFrameID";
        private const string DoorIdFieldName = "DoorID";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";

        public EntranceService(IVendorConnectionProvider provider) : base(LogManager.GetLogger("EntranceService"))
        {
            Connection = provider.Connection;
        }

        /// <summary>
        /// Rows with JobID 0 are those not assigned to a job.
        /// </summary>
        public IEnumerable<Entrance> Find()
        {
            var rs = FindManyWithQuery("SELECT * FROM [Entrances] WHERE [JobID] = 0");
            return rs;
        }

        /// <summary>
        /// Id is cast directly, so that column must hold an integer. The four link columns go
        /// through as int?, so a null or non-integer value becomes 0.
        /// </summary>
        protected override Entrance CreateEntityFromFields(Fields f)
        {
            return new Entrance
            {
                Id = (int)f[EntranceIdFieldName].Value,
                Description = f[DescriptionFieldName].Value as string,
                DoorFrameId = (f[DoorFrameIdFieldName].Value as int?) ?? 0,
                DoorId = (f[DoorIdFieldName].Value as int?) ?? 0,
                JobId = (f[JobIdFieldName].Value as int?) ?? 0,
                ElevationId = (f[ElevationIdFieldName].Value as int?) ?? 0
            };
        }
    }
}
