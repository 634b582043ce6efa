/*
 * Stores glazing labor lines in the JobGlazingLabor table, using the vendor connection given at
 * construction. Each line ties a job and an elevation to a labor code and a number of minutes.
 * Insert and Update build SQL text, require an open connection and expect exactly one affected
 * row; Insert then reads the new key back into Id. FindOne and FindByJobId map rows through
 * CreateEntityFromFields, and DeleteByJobId clears every line of a job in one statement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using FendeVio.Entities;
using System.Runtime.InteropServices;
using Fields = ADODB.Fields;
using Field = ADODB.Field;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// ComDefaultInterface makes IGlazingLaborLineItemService the interface COM clients get by
    /// default, since no class interface is generated.
    /// </summary>
    [ComVisible(true)]
    [Guid("163890bb-d550-45bf-a6d3-c320cd4e9fb7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IGlazingLaborLineItemService))]
    public class GlazingLaborLineItemService : AdoEntityServiceBase<GlazingLaborLineItem>, IGlazingLaborLineItemService
    {
        private const string GlazingLaborLineItemTableName = "JobGlazingLabor";
        private const string IdFieldName = "ID";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string LaborCodeFieldName = "iLaborCode";
        private const string MinutesFieldName = "pMinutes";

        public GlazingLaborLineItemService(IVendorConnectionProvider provider) : base(log4net.LogManager.GetLogger("GlazingLaborLineItemService"))
        {
            Connection = provider.Connection;
        }

        public void Insert(GlazingLaborLineItem glazingLaborLineItem)
        {
            if ((Connection == null) || (Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed))
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // Column names and values are listed in the same order, four of each, with ID left for
            // the database to assign.
            StringBuilder insertCommand = new StringBuilder();

            // Start with the INSERT INTO header
            insertCommand.Append("INSERT INTO ");

            // Adds the name of the table
            insertCommand.Append(GlazingLaborLineItemTableName);
            insertCommand.Append(" (");

            insertCommand.Append(JobIdFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(ElevationIdFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(LaborCodeFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(MinutesFieldName);
            insertCommand.Append(") VALUES (");

            insertCommand.Append(glazingLaborLineItem.JobId);
            insertCommand.Append(", ");

            insertCommand.Append(glazingLaborLineItem.ElevationId);
            insertCommand.Append(", ");

            insertCommand.Append(glazingLaborLineItem.LaborCode);
            insertCommand.Append(", ");

            // Minutes is formatted with the invariant culture, so a value such as 12.5 always uses
            // a period and cannot split into two SQL values.
            insertCommand.Append(glazingLaborLineItem.Minutes.ToString(CultureInfo.InvariantCulture));
            insertCommand.Append(")");

            Connection.Execute(insertCommand.ToString(), out var recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert glazingLaborLineItem into the database.");
            }

            // Read only after exactly one row was inserted, so Id stays untouched when the insert
            // fails.
            glazingLaborLineItem.Id = GetLastIdentity();
        }

        public GlazingLaborLineItem FindOne(int id)
        {
            return FindOneWithQuery("SELECT * FROM [JobGlazingLabor] " + string.Format(
                        "WHERE [{0}] = {1}",
                        IdFieldName, id
                ));
        }

        /// <summary>
        /// Returns every line whose JobID matches, in no stated order, since the query has no ORDER
        /// BY.
        /// </summary>
        public IEnumerable<GlazingLaborLineItem> FindByJobId(int jobId)
        {
            return FindManyWithQuery("SELECT * FROM [JobGlazingLabor] " + string.Format(
                "WHERE [{0}] = {1}",
                JobIdFieldName, jobId));
        }

        /// <summary>
        /// ID, JobID and ElevID are cast directly and throw on DBNull. A missing labor code falls
        /// back to Priceable.LABORCODE_AVERAGE rather than 0, and missing minutes fall back to 0.
        /// </summary>
        protected override GlazingLaborLineItem CreateEntityFromFields(Fields f)
        {
            var glazingLaborLineItem = new GlazingLaborLineItem
            {
                Id = (int)f[IdFieldName].Value,
                JobId = (int)f[JobIdFieldName].Value,
                ElevationId = (int)f[ElevationIdFieldName].Value,
                LaborCode = f[LaborCodeFieldName].Value as short? ?? Priceable.LABORCODE_AVERAGE,
                Minutes = f[MinutesFieldName].Value as float? ?? 0,
            };

            return glazingLaborLineItem;
        }

        public void Update(GlazingLaborLineItem glazingLaborLineItem)
        {
            if ((Connection == null) || (Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed))
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // Every column except ID is rewritten and the row is chosen by ID, so the entity must
            // carry the key it got from Insert or FindOne.
            StringBuilder updateCommand = new StringBuilder();

            // Adds the name of the table
            updateCommand.Append("UPDATE ");
            updateCommand.Append(GlazingLaborLineItemTableName);
            updateCommand.Append(" SET ");

            updateCommand.Append(JobIdFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glazingLaborLineItem.JobId);
            updateCommand.AppendLine(", ");

            updateCommand.Append(ElevationIdFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glazingLaborLineItem.ElevationId);
            updateCommand.AppendLine(", ");

            updateCommand.Append(LaborCodeFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glazingLaborLineItem.LaborCode);
            updateCommand.AppendLine(", ");

            updateCommand.Append(MinutesFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glazingLaborLineItem.Minutes.ToString(CultureInfo.InvariantCulture));

            updateCommand.AppendLine(" ");

            // Section where the record is identified
            updateCommand.AppendLine("WHERE ");
            updateCommand.AppendLine(string.Format("{0} = {1}",
                IdFieldName, glazingLaborLineItem.Id
            ));

            Connection.Execute(updateCommand.ToString(), out var recordsAffected);

            // Zero affected rows means no line has this ID.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", nameof(GlazingLaborLineItem), recordsAffected));
            }
        }

        /// <summary>
        /// Removes all lines of a job with one statement, after the same connection check as Insert
        /// and Update.
        /// </summary>
        public void DeleteByJobId(int jobId)
        {
            if ((Connection == null) || (Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed))
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            string queryString = string.Format("DELETE FROM [{0}] WHERE [{1}] = {2}", GlazingLaborLineItemTableName, JobIdFieldName, jobId);

            // The row count is not checked, so a job with no lines deletes nothing and raises no
            // error.
            Connection.Execute(queryString, out var recordsAffected);
        }
    }
}
