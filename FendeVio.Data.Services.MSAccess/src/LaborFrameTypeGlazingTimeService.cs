/*
 * Maps rows of the GlazingMen table to LaborFrameTypeGlazingTime entities over an ADO connection
 * taken from the provider at construction. Insert builds an INSERT statement as text, runs it,
 * checks the affected-row count and then reads the new identity back into the entity. The finders
 * build SELECT text and pass it to the base-class query helpers. Those helpers turn each row into
 * an entity through CreateEntityFromFields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5ee0b3d1-88c0-4b32-9584-843b94dd331b")]
    [ComVisible(true)]
    public class LaborFrameTypeGlazingTimeService : AdoEntityServiceBase<LaborFrameTypeGlazingTime>, ILaborFrameTypeGlazingTimeService
    {
        private const string TableName = "GlazingMen";
        //lookup fields
        private const string IdFieldName = "ID";
        /// <summary>
        /// Each row stores the frame type both as text and as a numeric id. FindByFrameType matches
        /// on the text column only.
        /// </summary>
        private const string FrameTypeFieldName = "sFrameType";
        private const string FrameTypeIdFieldName = "TypeID";

        //scalar fields
        private const string MinutesFieldName = "pMinutes";
        private const string LaborersFieldName = "pManCount";

        public LaborFrameTypeGlazingTimeService(IMasterConnectionProvider provider) : base(LogManager.GetLogger("LaborFrameTypeGlazingTimeService"))
        {
            // The connection reference is stored once, so the service keeps using the object the
            // provider returned at this moment.
            Connection = provider.Connection;
        }

        public void Insert(LaborFrameTypeGlazingTime entity)
        {
            // Insert stops before building any SQL if there is no connection or it is closed.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                throw new InvalidOperationException(String.Format(InvalidConnectionErrorMessage, "Insert"));

            var sb = new StringBuilder();
            sb.Append("INSERT INTO " + TableName + " (");
            sb.Append(FrameTypeFieldName);
            sb.Append(", ");
            sb.Append(FrameTypeIdFieldName);
            sb.Append(", ");
            sb.Append(LaborersFieldName );
            sb.Append(", ");
            sb.Append(MinutesFieldName );
            sb.Append(") VALUES (");
            // FrameType is the only text column. It goes through EscapedStringWithQuotes, and the
            // numeric values are appended in the invariant culture.
            sb.Append(EscapedStringWithQuotes(entity.FrameType));
            sb.Append(", ");
            // FrameTypeId is read back as an int, so it has no decimal separator that a culture
            // could change.
            sb.Append(entity.FrameTypeId);
            sb.Append(", ");
            sb.Append(entity.Laborers.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(entity.Minutes.ToString(CultureInfo.InvariantCulture));
            sb.Append(")");

            object recordsAffected;
            Connection.Execute(sb.ToString(), out recordsAffected);
            // Any count other than exactly one throws. In that case the identity lookup below is
            // skipped and entity.Id keeps its old value.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert glazing time record for frame type of '" + entity.FrameType + "' into the database.");
            }

            //set Id value
            entity.Id = GetLastIdentity();
        }

        #region ILaborFrameTypeGlazingTimeService Members

        public LaborFrameTypeGlazingTime FindOne(int id)
        {
            // The id is an int, so it can go straight into the SQL text without quoting.
            return FindOneWithQuery(string.Format("SELECT * FROM [{0}] WHERE [{1}] = {2}", TableName, IdFieldName, id));
        }

        public IEnumerable<LaborFrameTypeGlazingTime> FindAll()
        {
            return FindManyWithQuery("SELECT * FROM [" + TableName + "]");
        }

        public IEnumerable<LaborFrameTypeGlazingTime> FindByFrameType(string frameType)
        {
            // This uses the same quoting as Insert, so a value stored by Insert matches here only
            // on exact text equality.
            return FindManyWithQuery("SELECT * FROM [" + TableName + "] WHERE [" + FrameTypeFieldName + "] = " +
                                     EscapedStringWithQuotes(frameType));
        }

        #endregion

        /// <summary>
        /// The unboxing casts expect Int32 in ID and TypeID and Single in pMinutes and pManCount. A
        /// null or differently typed column makes them throw, while a non-string FrameType becomes
        /// null instead.
        /// </summary>
        protected override LaborFrameTypeGlazingTime CreateEntityFromFields(ADODB.Fields fields)
        {
            return new LaborFrameTypeGlazingTime
                       {
                           Id = (int)fields[IdFieldName].Value,
                           FrameTypeId = (int)fields[FrameTypeIdFieldName].Value,
                           FrameType = fields[FrameTypeFieldName].Value as string,
                           Minutes = (float)fields[MinutesFieldName].Value,
                           Laborers = (float)fields[LaborersFieldName].Value
                       };
        }
    }
}
