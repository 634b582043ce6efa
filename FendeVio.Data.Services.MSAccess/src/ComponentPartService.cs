/*
 * Reads, inserts, updates and deletes component-part rows in an Access database over an ADO
 * connection, building each SQL statement as text. The table name and the system-id column name
 * come from the constructor, while the other column names are fixed constants. Reads go through
 * the base class query helpers, which turn each row into an entity via the CreateEntityFromFields
 * override. Insert and Update both stop with InvalidOperationException when the connection is
 * missing or closed, and then run one statement that must affect exactly one row. The three delete
 * methods share ExecuteDelete, which never checks how many rows were removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ADODB;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Service for one component-part table; each instance is bound to the connection it took from
    /// the provider at construction.
    /// </summary>
    public class ComponentPartService : AdoEntityServiceBase<ComponentPart>
    {
        /// <summary>
        /// Set once by the constructor, so one class can serve several tables; FindOne,
        /// FindBySystemId and the deletes wrap it in brackets, but Insert and Update do not.
        /// </summary>
        private readonly string ComponentPartTableName;
        private const string IdFieldName = "ID";
        /// <summary>
        /// Column that ties a part row to its system; like the table name it is supplied by the
        /// caller, and it is used in every WHERE clause except the one on the ID.
        /// </summary>
        private readonly string SystemIdFieldName;
        private const string PartIdFieldName = "PartID";
        private const string LengthAdjustmentFieldName = "pMoreLess";
        private const string ComponentIdFieldName = "ComponentID";
        private const string ItemIndexFieldName = "iItemIndex";
        private const string QuantityFieldName = "iQuantity";
        private const string EditDateFieldName = "dEditDate";
        private const string SpacingFieldName = "Spacing";
        private const string DistanceFromTheEndsFieldName = "DistanceFromTheEnds";

        public ComponentPartService(IVendorConnectionProvider provider, string tableName, string systemIdFieldName)
            : base(log4net.LogManager.GetLogger("ComponentPartService"))
        {
            // The connection is captured here once and never re-read, so the service only sees a
            // replacement connection if it is rebuilt.
            Connection = provider.Connection;
            ComponentPartTableName = tableName;
            SystemIdFieldName = systemIdFieldName;
        }

        public void Insert(ComponentPart componentPart)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // A non-zero Id means the entity already has a row; Insert gives Id its value only
            // after a successful insert.
            if (componentPart.Id != 0)
            {
                throw new ArgumentException("ComponentPart ID must be 0 when being inserted into the database.", "componentPart");
            }

            // Zero or negative system ids are rejected, e.g. SystemId 0 throws here before any SQL
            // is built.
            if (componentPart.SystemId <= 0)
            {
                throw new ArgumentException("ComponentPart System ID is not valid for inserting into the database.", "componentPart");
            }

            var builder = new StringBuilder();
            builder.Append("INSERT INTO ");
            builder.Append(ComponentPartTableName + " (");
            builder.Append(SystemIdFieldName);
            builder.Append(", ");
            builder.Append(PartIdFieldName);
            builder.Append(", ");
            builder.Append(LengthAdjustmentFieldName);
            builder.Append(", ");
            builder.Append(ComponentIdFieldName);
            builder.Append(", ");
            builder.Append(ItemIndexFieldName);
            builder.Append(", ");
            builder.Append(QuantityFieldName);
            builder.Append(", ");
            builder.Append(SpacingFieldName);
            builder.Append(", ");
            builder.Append(DistanceFromTheEndsFieldName);
            builder.Append(", ");
            builder.Append(EditDateFieldName);
            builder.Append(") VALUES (");
            builder.Append(componentPart.SystemId);
            builder.Append(", ");
            builder.Append(componentPart.PartId);
            builder.Append(", ");
            // Invariant culture keeps the decimal point a period: 1.5 becomes "1.5", whereas a
            // comma culture would give "1,5", which the VALUES list would read as two values.
            builder.Append(componentPart.LengthAdjustment.ToString(CultureInfo.InvariantCulture));
            builder.Append(", ");
            builder.Append(componentPart.ComponentId);
            builder.Append(", ");
            builder.Append(componentPart.Index);
            builder.Append(", ");
            builder.Append(componentPart.Quantity);
            builder.Append(", ");
            builder.Append(ValueOrNull(componentPart.Spacing));
            builder.Append(", ");
            builder.Append(ValueOrNull(componentPart.DistanceFromTheEnds));
            builder.Append(", ");
            // The entity's own LastModified is stored on insert, unlike Update, which always
            // stamps the current time.
            builder.Append(DateToDbString(componentPart.LastModified));
            builder.Append(")");

            object rows;
            Connection.Execute(builder.ToString(), out rows, (int)ExecuteOptionEnum.adOptionUnspecified);

            // rows holds the affected-row count ADO reports; anything but 1 is treated as failure,
            // and the entity's Id stays 0.
            if ((int)rows != 1)
            {
                throw new Exception("Failed to insert componentPart into the database.");
            }

            // Runs right after the insert on the same connection, so the value assigned to Id
            // belongs to this statement's row.
            componentPart.Id = GetLastIdentity();
        }

        public ComponentPart FindOne(int id)
        {
            // The id is an int, so it is formatted straight into the WHERE clause with no quoting.
            var query =
                "SELECT * FROM [" + ComponentPartTableName + "] " +
                string.Format("WHERE [{0}] = {1}", IdFieldName, id);
            return FindOneWithQuery(query);
        }

        public ComponentPartList FindBySystemId(int systemId)
        {
            var list = new ComponentPartList();

            // Ordering by component and then by item index returns a system's parts grouped per
            // component in index order, e.g. (component 2, index 1), (2, 2), (3, 1).
            var query =
                "SELECT * FROM [" + ComponentPartTableName + "] " +
                string.Format("WHERE [{0}] = {1} ORDER BY [{2}], [{3}]", SystemIdFieldName, systemId, ComponentIdFieldName,
                              ItemIndexFieldName);

            // The base helper's results are copied into a ComponentPartList; with no matching rows
            // the list comes back empty.
            var componentParts = FindManyWithQuery(query);
            list.AddRange(componentParts);

            return list;
        }

        protected override ComponentPart CreateEntityFromFields(Fields f)
        {
            // The ID, system, part, component and index columns are cast directly and throw if the
            // column is null. LengthAdjustment becomes 0 and Quantity becomes 1 when the value is
            // null or is not boxed as float or short. A null edit date is replaced with the
            // current time. Spacing and DistanceFromTheEnds stay null when their column is empty.
            var componentPart = new ComponentPart
                {
                    Id = (int)f[IdFieldName].Value,
                    SystemId = (int)f[SystemIdFieldName].Value,
                    PartId = (int)f[PartIdFieldName].Value,
                    LengthAdjustment = (f[LengthAdjustmentFieldName].Value as float?) ?? 0,
                    ComponentId = (int)f[ComponentIdFieldName].Value,
                    Index = (int)f[ItemIndexFieldName].Value,
                    Quantity = (f[QuantityFieldName].Value as short?) ?? 1,
                    LastModified = f[EditDateFieldName].Value != DBNull.Value ? Convert.ToDateTime(f[EditDateFieldName].Value) : DateTime.Now,
                    Spacing = f[SpacingFieldName].Value as double?,
                    DistanceFromTheEnds = f[DistanceFromTheEndsFieldName].Value as double?
                };

            return componentPart;
        }

        public void Update(ComponentPart componentPart)
        {
            // Unlike Insert, Update does not validate Id or SystemId; a bad Id only shows up as a
            // row count other than 1.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // One timestamp is taken up front, so the value written to the edit-date column and
            // the one copied into LastModified later are identical.
            var now = DateTime.Now;
            var builder = new StringBuilder();
            builder.Append("UPDATE ");
            builder.Append(ComponentPartTableName);
            builder.Append(" SET ");
            builder.Append(SystemIdFieldName);
            builder.Append(" = ");
            builder.Append(componentPart.SystemId);
            builder.AppendLine(", ");
            builder.Append(PartIdFieldName);
            builder.Append(" = ");
            builder.Append(componentPart.PartId);
            builder.AppendLine(", ");
            builder.Append(LengthAdjustmentFieldName);
            builder.Append(" = ");
            builder.Append(componentPart.LengthAdjustment.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine(", ");
            builder.Append(ComponentIdFieldName);
            builder.Append(" = ");
            builder.Append(componentPart.ComponentId);
            builder.AppendLine(", ");
            builder.Append(ItemIndexFieldName);
            builder.Append(" = ");
            builder.Append(componentPart.Index);
            builder.AppendLine(", ");
            builder.Append(QuantityFieldName);
            builder.Append(" = ");
            builder.Append(componentPart.Quantity);
            builder.AppendLine(", ");
            builder.Append(SpacingFieldName);
            builder.Append(" = ");
            builder.Append(ValueOrNull(componentPart.Spacing));
            builder.AppendLine(", ");
            builder.Append(DistanceFromTheEndsFieldName);
            builder.Append(" = ");
            builder.Append(ValueOrNull(componentPart.DistanceFromTheEnds));
            builder.AppendLine(", ");
            builder.Append(EditDateFieldName);
            builder.Append(" = ");
            builder.Append(DateToDbString(now));
            builder.AppendLine(" ");
            builder.AppendLine("WHERE ");
            // Matches on the ID column alone, so the system id in the SET list can move a row to
            // another system.
            builder.AppendLine(string.Format("{0} = {1}", IdFieldName, componentPart.Id));

            object recordsAffected;
            Connection.Execute(builder.ToString(), out recordsAffected, (int)ExecuteOptionEnum.adOptionUnspecified);
            // An Id with no matching row gives recordsAffected 0 and throws here, with the count
            // in the message.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating ComponentPart record. recordsAffected = {0}", recordsAffected));
            }

            // LastModified is updated only after the row count checks out, so a failed update
            // leaves the entity unchanged.
            componentPart.LastModified = now;
        }

        /// <summary>
        /// Shared by all three deletes: it logs the statement at debug level and runs it. The
        /// affected-row count is discarded, so deleting zero rows is not an error.
        /// </summary>
        private void ExecuteDelete(string statement)
        {
            _logger.Debug(statement);

            object unused;
            Connection.Execute(statement, out unused, (int)ExecuteOptionEnum.adOptionUnspecified);
        }

        /// <summary>
        /// Removes every part row for one system; non-positive ids throw before any SQL runs.
        /// </summary>
        public void DeleteBySystemId(int systemId)
        {
            if (systemId <= 0)
            {
                throw new ArgumentException("systemId must be greater than 0.", "systemId");
            }

            ExecuteDelete(
                string.Format("DELETE FROM [{0}] WHERE [{1}] = {2}", ComponentPartTableName, SystemIdFieldName, systemId));
        }

        /// <summary>
        /// Narrows the delete to one component within a system; both ids must be positive.
        /// </summary>
        public void DeleteByComponentId(int systemId, int componentId)
        {
            if (systemId <= 0)
            {
                throw new ArgumentException("systemId must be greater than 0.", "systemId");
            }

            if (componentId <= 0)
            {
                throw new ArgumentException("componentId must be greater than 0.", "componentId");
            }

            ExecuteDelete(
                string.Format("DELETE FROM [{0}] WHERE [{1}] = {2} AND [{3}] = {4}", ComponentPartTableName,
                              SystemIdFieldName, systemId, ComponentIdFieldName, componentId));
        }

        /// <summary>
        /// Deletes the row at one item index within a system and component. Index 0 is rejected, so
        /// a row stored with index 0 cannot be removed this way.
        /// </summary>
        public void DeleteOne(int systemId, int componentId, int index)
        {
            if (systemId <= 0)
            {
                throw new ArgumentException("systemId must be greater than 0.", "systemId");
            }

            if (componentId <= 0)
            {
                throw new ArgumentException("componentId must be greater than 0.", "componentId");
            }

            if (index <= 0)
            {
                throw new ArgumentException("index must be greater than 0.", "index");
            }

            ExecuteDelete(
                string.Format("DELETE FROM [{0}] WHERE [{1}] = {2} AND [{3}] = {4} AND [{5}] = {6}", ComponentPartTableName,
                              SystemIdFieldName, systemId, ComponentIdFieldName, componentId, ItemIndexFieldName, index));
        }
    }
}
