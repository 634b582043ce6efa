/*
 * Reads the single application-info record from the MasterInfo table of the master database, whose
 * connection comes from an IMasterConnectionProvider at construction. It is exposed to COM with a
 * fixed class Guid, and it turns the row into a MasterInfo holding an id and a version.
 */
using ADODB;
using log4net;
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("80c68599-1c22-4dac-8894-59651078c668")]
    public class MasterInfoService : AdoEntityServiceBase<MasterInfo>, IMasterInfoService
    {
        #region Constructors

        public MasterInfoService(IMasterConnectionProvider provider)
            : base(LogManager.GetLogger("MasterInfoService"))
        {
            Connection = provider.Connection;
        }

        #endregion

        #region Fields

        private const string TableName = "MasterInfo";
        private const string IdFieldName = "ID";
        private const string AppVersionFieldName = "sAppVersion";

        #endregion

        #region IMasterInfoService

        public MasterInfo FindFirst()
        {
            // TOP 1 with no ORDER BY returns whichever row the provider yields first, so the table
            // is expected to hold one row.
            return FindOneWithQuery($"SELECT TOP 1 * FROM [{TableName}]");
        }

        #endregion

        #region Overridden Methods

        protected override MasterInfo CreateEntityFromFields(Fields fields)
        {
            // ID is stored as text and parsed into a Guid, so a null or malformed value throws. A
            // missing version falls back to "15.0", while a malformed version string throws.
            var entity = new MasterInfo
            {
                Id = new Guid(fields[IdFieldName].Value as string),
                Version = new Version(fields[AppVersionFieldName].Value as string ?? "15.0")
            };

            return entity;
        }

        #endregion
    }
}
