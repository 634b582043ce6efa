/*
 * Stores and reads SelPanels rows, each linking a job, elevation and part to one elevation
 * command, which is named by its command name and index. Insert builds a literal SQL statement
 * from the entity's values and requires exactly one row to be written. FindByElevationId reads
 * rows back through the base class's FindManyWithQuery, and CreateEntityFromFields maps each row.
 * Delete removes every row that belongs to one elevation command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using ADODB;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5abac467-51b7-4b0d-b928-c9603c33b76b")]
    [ComDefaultInterface(typeof(ISelectedPanelService))]
    public class SelectedPanelService : AdoEntityServiceBase<SelectedPanel>, ISelectedPanelService
    {
        private const string SelectedPanelTableName = "SelPanels";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string PartIdFieldName = "PartID";
        private const string ComTypeFieldName = "sComType";
        private const string ComIndexFieldName = "iComIndex";
        private const string PanNoFieldName = "iPanNo";
        private const string QuantityFieldName = "iQty";
        private const string PlusMinusFieldName = "pPlusMinus";

        public SelectedPanelService(IVendorConnectionProvider provider)
            : base(log4net.LogManager.GetLogger("SelectedPanelService"))
        {
            Connection = provider.Connection;
        }

        public void Insert(SelectedPanel selectedPanel)
        {
            // Insert refuses to run without an open connection. The base class's message template
            // is given the operation name.
            if (Connection == null || Connection.State == (int) ObjectStateEnum.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));

            // Numbers are appended as literals. Only CommandName is a string, so only it is
            // escaped and quoted.
            var sql = new StringBuilder();
            sql.Append("INSERT INTO ")
                .Append("SelPanels (")
                .Append(JobIdFieldName).Append(", ")
                .Append(ElevationIdFieldName).Append(", ")
                .Append(PartIdFieldName).Append(", ")
                .Append(ComTypeFieldName).Append(", ")
                .Append(ComIndexFieldName).Append(", ")
                .Append(PanNoFieldName).Append(", ")
                .Append(QuantityFieldName).Append(", ")
                .Append(PlusMinusFieldName).Append(") VALUES (")
                .Append(selectedPanel.JobId).Append(", ")
                .Append(selectedPanel.ElevationId).Append(", ")
                .Append(selectedPanel.PartId).Append(", ")
                .Append(EscapedStringWithQuotes(selectedPanel.CommandName)).Append(", ")
                .Append(selectedPanel.Index).Append(", ")
                .Append(selectedPanel.PanelNumber).Append(", ")
                .Append(selectedPanel.Quantity).Append(", ")
                .Append(selectedPanel.LengthAdjustment.ToString(CultureInfo.InvariantCulture))
                .Append(")");

            var sqlString = sql.ToString();
            _logger.Debug(sqlString);
            object recordsAffected;
            Connection.Execute(sqlString, out recordsAffected);
            // Exactly one inserted row counts as success. Any other count throws.
            if ((int) recordsAffected != 1)
                throw new Exception("Failed to insert selectedPanel into the database.");
        }


        public IEnumerable<SelectedPanel> FindByElevationId(int elevationId)
        {
            // elevationId is an int, so it can be embedded directly. Every row for the elevation
            // is returned, across all of its commands.
            var sql = new StringBuilder("SELECT * FROM [SelPanels] ")
                .AppendFormat("WHERE [{0}] = {1}", ElevationIdFieldName, elevationId);

            return FindManyWithQuery(sql.ToString());
        }

        protected override SelectedPanel CreateEntityFromFields(Fields f)
        {
            // JobId, ElevationId, Index and CommandName are cast directly, so a Null value throws.
            // PartId, PanelNumber, Quantity and the length adjustment fall back to 0 on Null. They
            // also fall back to 0 on a boxed value of any other type, for example a double read
            // with "as float?".
            var selPanel = new SelectedPanel
            {
                JobId = (int) f[JobIdFieldName].Value,
                ElevationId = (int) f[ElevationIdFieldName].Value,
                PartId = (f[PartIdFieldName].Value as int?).GetValueOrDefault(),
                CommandName = (string) f[ComTypeFieldName].Value,
                Index = (int) f[ComIndexFieldName].Value,
                PanelNumber = (f[PanNoFieldName].Value as short?).GetValueOrDefault(),
                Quantity = (f[QuantityFieldName].Value as int?).GetValueOrDefault(),
                LengthAdjustment = (float) (f[PlusMinusFieldName].Value as float?).GetValueOrDefault()
            };

            return selPanel;
        }

        public void Delete(ElevationCommand elevationCommand)
        {
            // A command name is required. An Index of 0 is allowed, but an ElevationId of 0 or
            // less is rejected.
            if (string.IsNullOrEmpty(elevationCommand.CommandName))
                throw new ArgumentException("CommandName of the command is not set.");
            if (elevationCommand.Index < 0)
                throw new ArgumentException("Index of the command is not valid.");
            if (elevationCommand.ElevationId <= 0)
                throw new ArgumentException("ElevationId of the command is not valid.");

            // Rows must match the elevation, command index and command name all at once.
            var sql = new StringBuilder("DELETE FROM [SelPanels] WHERE ")
                .AppendFormat("[{0}] = {1} AND ", ElevationIdFieldName, elevationCommand.ElevationId)
                .AppendFormat("[{0}] = {1} AND ", ComIndexFieldName, elevationCommand.Index)
                .Append("[" + ComTypeFieldName + "] = " + EscapedStringWithQuotes(elevationCommand.CommandName));

            var sqlString = sql.ToString();
            _logger.Debug(sqlString);
            object recordsAffected;
            // The affected count is not checked, so deleting zero rows or many rows both count as
            // success.
            Connection.Execute(sqlString, out recordsAffected);
        }
    }
}
