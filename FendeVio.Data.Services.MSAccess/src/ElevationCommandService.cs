using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using FendeVio.Entities;
using FendeVio.Utilities;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Manages elevation commands stored in the 'ElevUserCommands' table.
    /// </summary>
    [Guid("95ECBD89-277D-4D87-9672-ED287FBDDEFE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationCommandService))]
    [ComVisible(true)]
    public class ElevationCommandService : AdoEntityServiceBase<ElevationCommand>, IElevationCommandService
    {
        private readonly ISelectedPanelService _selectedPanelService;
        private const string ElevationCommandTableName = "ElevUserCommands";
        private const string IdFieldName = "ID";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string AlternateFieldName = "bAlternate";
        private const string ComTypeFieldName = "sComType";
        private const string ComIndexFieldName = "iComIndex";
        private const string LabelFieldName = "sLabel";
        private const string Pan1FieldName = "Pan1";
        private const string Pan2FieldName = "Pan2";
        private const string QuantityFieldName = "Qty";
        private const string WthFieldName = "Wth";
        private const string Y1FieldName = "Y1";
        private const string Y2FieldName = "Y2";
        private const string Alt1FieldName = "Alt1";
        private const string Alt2FieldName = "Alt2";

        /// <summary>
        /// Initializes a new instance of the <see cref="ElevationCommandService" /> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="selectedPanelService">The selected panel service.</param>
        public ElevationCommandService(IVendorConnectionProvider provider, ISelectedPanelService selectedPanelService) : 
            base(LogManager.GetLogger("ElevationCommandService"))
        {
            Connection = provider.Connection;
            _selectedPanelService = selectedPanelService;
        }

        /// <summary>
        /// Gets or sets the unit accuracy.
        /// </summary>
        /// <value>The unit accuracy.</value>
        public int UnitAccuracy { get; set; }

        /// <summary>
        /// Inserts the specified elevation command into the database and stores the result in the provided command object.
        /// </summary>
        /// <param name="elevationCommand">The elevation command to insert into the database.</param>
        /// <param name="jobId">The identifier for the job.</param>
        public void Insert(ElevationCommand elevationCommand, int jobId)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(Insert)));
            }

            // Make sure the alt1-alt2 decimal numbers are convertible to a double by ensuring InvariantCulture format is used.
            elevationCommand.Alt1 = EnsureNumberStringIsInInvariantFormat(elevationCommand.Alt1);
            elevationCommand.Alt2 = EnsureNumberStringIsInInvariantFormat(elevationCommand.Alt2);
            elevationCommand.Width = EnsureNumberStringIsInInvariantFormat(elevationCommand.Width);

            // Field names and values are appended in the same order, so a column added to one list
            // must be added at the same spot in the other.
            var query = new StringBuilder();
            query.Append("INSERT INTO ");
            query.Append("[" + ElevationCommandTableName + "] (");
            query.Append(JobIdFieldName);
            query.Append(", ");
            query.Append(ElevationIdFieldName);
            query.Append(", ");
            query.Append(AlternateFieldName);
            query.Append(", ");
            query.Append(ComTypeFieldName);
            query.Append(", ");
            query.Append(ComIndexFieldName);
            query.Append(", ");
            query.Append(LabelFieldName);
            query.Append(", ");
            query.Append(Pan1FieldName);
            query.Append(", ");
            query.Append(Pan2FieldName);
            query.Append(", ");
            query.Append(QuantityFieldName);
            query.Append(", ");
            query.Append(WthFieldName);
            query.Append(", ");
            query.Append(Y1FieldName);
            query.Append(", ");
            query.Append(Y2FieldName);
            query.Append(", ");
            query.Append(Alt1FieldName);
            query.Append(", ");
            query.Append(Alt2FieldName);
            query.Append(") VALUES (");
            query.Append(jobId);
            query.Append(", ");
            query.Append(elevationCommand.ElevationId);
            query.Append(", ");
            // A bool appends as "True" or "False", which the database reads as the logical value.
            query.Append(elevationCommand.IsAlternate); // note: the SQL will convert the true/false into 1/0 for the LOGICAL data type
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevationCommand.CommandName));
            query.Append(", ");
            query.Append(elevationCommand.Index);
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevationCommand.Label));
            query.Append(", ");
            query.Append(elevationCommand.Panel);
            query.Append(", ");
            query.Append(elevationCommand.EndPanel);
            query.Append(", ");
            query.Append(elevationCommand.Quantity);
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevationCommand.Width));
            query.Append(", ");

            // Invariant formatting keeps a decimal point in the SQL text whatever the thread
            // culture, so 2.5 never becomes "2,5" and splits into two values.
            query.Append(elevationCommand.Y.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(elevationCommand.EndY.ToString(CultureInfo.InvariantCulture));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevationCommand.Alt1));
            query.Append(", ");
            query.Append(EscapedStringWithQuotes(elevationCommand.Alt2));
            query.Append(")");

            object recordsAffected;
            Connection.Execute(query.ToString(), out recordsAffected);

            // Any count other than exactly one row is treated as a failed insert, and no selected
            // panels are written.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert elevationCommand into the database.");
            }

            // This must read the identity straight after this insert, before the selected panel
            // rows below are inserted and become the last identity.
            elevationCommand.Id = GetLastIdentity();

            // Selected panels are keyed by job, elevation, command name and index, not by the new
            // Id, so they need ElevationId and Index already set on the command.
            InsertSelectedPanels(elevationCommand, jobId);
        }

        /// <summary>
        /// Inserts the selected panels from the API request into the database.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="jobId">The job identifier.</param>
        private void InsertSelectedPanels(ElevationCommand command, int jobId)
        {
            // A null panel list writes no rows; each panel number is narrowed to short, so values
            // outside the short range do not keep their value.
            if (command.Panels != null)
            {
                foreach (var panelNum in command.Panels)
                {
                    var sp = new SelectedPanel
                    {
                        Index = command.Index,
						PanelNumber = (short) panelNum,
						ElevationId = command.ElevationId,
						JobId = jobId,
						CommandName = command.CommandName
                    };
                    _selectedPanelService.Insert(sp);
                }
            }

            // Only "altvert" commands store component parts, as selected panel rows that carry a
            // part, length adjustment and quantity instead of a panel number.
            if (command.CommandName == "altvert" && command.ComponentParts != null)
            {
                foreach (var p in command.ComponentParts)
                {
                    var sp = new SelectedPanel
                    {
                        Index = command.Index,
                        CommandName = command.CommandName,
                        ElevationId = command.ElevationId,
                        JobId = jobId,
                        PartId = p.PartId,
                        LengthAdjustment = p.LengthAdjustment,
                        Quantity = p.Quantity
                    };

                    _selectedPanelService.Insert(sp);
                }
            }
        }

        /// <summary>
        /// Ensures the string that is expected to be a decimal number uses the invariant culture. This ensures that
        /// the value is parsable when we run InvariantCulture decimal.parse on the value downstream.
        /// </summary>
        /// <param name="numberStr">The number string.</param>
        /// <returns>String.</returns>
        private string EnsureNumberStringIsInInvariantFormat(string numberStr)
        {
            // Null passes through unchanged, so callers may keep a missing value as null.
            if (numberStr == null)
            {
                return null;
            }

            // Every comma becomes a point, for example "3,75" gives "3.75"; strings without a
            // comma are returned as they are.
            if (numberStr.Contains(","))
            {
                return numberStr.Replace(",", ".");
            }

            return numberStr;
        }

        /// <summary>
        /// Locates a single record based on its unqiue identifier.
        /// </summary>
        /// <param name="id">Unique Identifier to search with</param>
        /// <returns>Instance of an entity live populated from the database</returns>
        public ElevationCommand FindOne(int id)
        {
            // The id is an int, so it can only add digits to the SQL text.
            var query = "SELECT * FROM " + "[" + ElevationCommandTableName + "] " + $"WHERE [{IdFieldName}] = {id}";
            return FindOneWithQuery(query);
        }

        /// <summary>
        /// Locates all elevation commands by the elevation identifier.
        /// </summary>
        /// <param name="elevationId">The elevation identifier.</param>
        /// <returns>List of ElevationCommand.</returns>
        public ElevationCommandList FindByElevationId(int elevationId)
        {
            var commandList = new ElevationCommandList();
            var query = "SELECT * FROM " + "[" + ElevationCommandTableName + "] " + $"WHERE [{ElevationIdFieldName}] = {elevationId}";
            var fromQuery = FindManyWithQuery(query);
            // Selected panels are attached before the list is returned, so callers get commands
            // with their Panels and ComponentParts filled.
            JoinWithSelectedPanels(elevationId, fromQuery);
            commandList.AddRange(fromQuery);

            return commandList;
        }

        /// <summary>
        /// Joins elevation commands with the 'SelectedPanels' table from the database provided by the <see cref="_selectedPanelService"/>.
        /// </summary>
        /// <param name="elevationId">The elevation identifier.</param>
        /// <param name="entities">The entities.</param>
        private void JoinWithSelectedPanels(int elevationId, IEnumerable<ElevationCommand> entities)
        {
            // The key is elevation id, command name and index run together, matching the fields
            // InsertSelectedPanels writes, for example elevation 12, "altvert", index 3 gives
            // "12altvert3".
            var dict = new Dictionary<string, ElevationCommand>();
            foreach (var command in entities)
            {
                // Door frame and exclude commands get no selected panels, and their rows in that
                // table are ignored. Two other commands with the same key make Add throw.
                if (command.CommandName != "doorframe" && command.CommandName != "exclude")
                {
                    dict.Add($"{command.ElevationId}{command.CommandName}{command.Index}", command);
                }
            }

            var selectedPanels = _selectedPanelService.FindByElevationId(elevationId);
            foreach (var selectedPanel in selectedPanels)
            {
                var key = $"{selectedPanel.ElevationId}{selectedPanel.CommandName}{selectedPanel.Index}";
                // Selected panel rows with no matching command are skipped.
                if (dict.ContainsKey(key))
                {
                    var command = dict[key];
                    // For "altvert" the row becomes a component part rather than a panel number,
                    // as stored by InsertSelectedPanels.
                    if (command.CommandName == "altvert")
                    {
                        AddComponentPartToAlternateVerticalCommand(selectedPanel, command);
                        continue;
                    }

                    // Panels is not null-checked here, so this relies on the command creating its
                    // own Panels list.
                    command.Panels.Add(selectedPanel.PanelNumber);
                }
            }
        }

        /// <summary>
        /// Adds the component part to alternate vertical command.
        /// </summary>
        /// <param name="sp">The selected panel.</param>
        /// <param name="c">The ElevationCommand.</param>
        private static void AddComponentPartToAlternateVerticalCommand(SelectedPanel sp, ElevationCommand c)
        {
            // The list is created on first use, so an "altvert" command with no stored parts keeps
            // ComponentParts as it was loaded.
            if (c.ComponentParts == null)
            {
                c.ComponentParts = new ComponentPartList();
            }

            var cp = new ComponentPart(sp);
            // We need to add it to the elevation command provided as param 'c'.
            c.ComponentParts.Add(cp);
        }

        /// <summary>
        /// Creates a new instance of an entity based on the specified database row. This method is used to generically
        /// instantiate new entities returned from the methods like FindOneTransactionQuery()
        /// </summary>
        /// <param name="f">Fields collection that row is contained in</param>
        /// <returns>Instance of an entity live populated from the database</returns>
        protected override ElevationCommand CreateEntityFromFields(Fields f)
        {
            // Nullable columns are read with "as", so a database null becomes false, an empty
            // string or 0; Id, ElevID, sComType, iComIndex and Qty are cast directly and throw on
            // null.
            var c = new ElevationCommand
            {
                Id = (int)f[IdFieldName].Value,
                ElevationId = (int)f[ElevationIdFieldName].Value,
                IsAlternate = (f[AlternateFieldName].Value as bool?) ?? false,
                CommandName = (string)f[ComTypeFieldName].Value,
                Index = (int)f[ComIndexFieldName].Value,
                Label = f[LabelFieldName].Value as string ?? string.Empty,
                Panel = (f[Pan1FieldName].Value as short?).GetValueOrDefault(),
                EndPanel = (f[Pan2FieldName].Value as short?).GetValueOrDefault(),
                Quantity = (short)f[QuantityFieldName].Value,
            };

            // AF-8273 These get stored as decimal characters in the DB, so we need to re-calculate the value from the string.
            var widthStr = f[WthFieldName].Value as string;
            // The stored width text is parsed and written back as a string, then normalized below,
            // so a width read here always uses a point as decimal separator.
            if (!string.IsNullOrWhiteSpace(widthStr))
            {
                c.Width = MeasurementParser.ParseMeasurement(widthStr).ToString();
            }
            else
            {
                // This is expected, as many commands will not specify a width.
                c.Width = ""; 
            }


            // A null Y1 or Y2 reads as 0 before it is parsed.
            c.Y = MeasurementParser.ParseMeasurement((f[Y1FieldName].Value as float?).GetValueOrDefault().ToString()); 
            c.EndY = MeasurementParser.ParseMeasurement((f[Y2FieldName].Value as float?).GetValueOrDefault().ToString());
            c.Alt1 = f[Alt1FieldName].Value as string ?? string.Empty;
            c.Alt2 = f[Alt2FieldName].Value as string ?? string.Empty;

            // The same normalization as on insert, so loaded values and values about to be saved
            // share one format.
            c.Alt1 = EnsureNumberStringIsInInvariantFormat(c.Alt1);
            c.Alt2 = EnsureNumberStringIsInInvariantFormat(c.Alt2);
            c.Width = EnsureNumberStringIsInInvariantFormat(c.Width);

            return c;
        }

        /// <summary>
        /// Updates the specified elevation command inside the database with values from the command object.
        /// </summary>
        /// <param name="elevationCommand">The elevation command.</param>
        public void Update(ElevationCommand elevationCommand)
        {
            // A missing or closed connection is rejected before any SQL is built.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(Update)));
            }

            // Make sure the alt1-alt2 decimal numbers are convertible to a double by ensuring InvariantCulture format is used.
            elevationCommand.Alt1 = EnsureNumberStringIsInInvariantFormat(elevationCommand.Alt1);
            elevationCommand.Alt2 = EnsureNumberStringIsInInvariantFormat(elevationCommand.Alt2);
            elevationCommand.Width = EnsureNumberStringIsInInvariantFormat(elevationCommand.Width);

            var query = new StringBuilder();
            query.Append("UPDATE ");
            query.Append(ElevationCommandTableName);
            query.Append(" SET ");
            // JobID is not in the SET list, so an update never moves a command to another job.
            query.Append(ElevationIdFieldName + " = ");  query.Append(elevationCommand.ElevationId); query.AppendLine(", ");
            query.Append(AlternateFieldName + " = ");  query.Append(elevationCommand.IsAlternate); query.AppendLine(", "); // note: the SQL will convert the true/false into 1/0 for the LOGICAL data type
            query.Append(ComTypeFieldName + " = "); query.Append(EscapedStringWithQuotes(elevationCommand.CommandName)); query.AppendLine(", ");
            query.Append(ComIndexFieldName + " = "); query.Append(elevationCommand.Index); query.AppendLine(", ");
            query.Append(LabelFieldName + " = "); query.Append(EscapedStringWithQuotes(elevationCommand.Label)); query.AppendLine(", ");
            query.Append(Pan1FieldName + " = "); query.Append(elevationCommand.Panel); query.AppendLine(", ");
            query.Append(Pan2FieldName + " = "); query.Append(elevationCommand.EndPanel); query.AppendLine(", ");
            query.Append(QuantityFieldName + " = "); query.Append(elevationCommand.Quantity); query.AppendLine(", ");
            query.Append(WthFieldName + " = "); query.Append(EscapedStringWithQuotes(elevationCommand.Width)); query.AppendLine(", ");
            query.Append(Y1FieldName + " = "); query.Append(elevationCommand.Y.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(Y2FieldName + " = "); query.Append(elevationCommand.EndY.ToString(CultureInfo.InvariantCulture)); query.AppendLine(", ");
            query.Append(Alt1FieldName + " = "); query.Append(EscapedStringWithQuotes(elevationCommand.Alt1)); query.AppendLine(", ");
            query.Append(Alt2FieldName + " = "); query.Append(EscapedStringWithQuotes(elevationCommand.Alt2)); query.AppendLine(" ");
            query.AppendLine("WHERE ");
            // The row is matched by Id alone; an Id that matches nothing gives a count of zero and
            // the exception below.
            query.AppendLine($"{IdFieldName} = {elevationCommand.Id}");

            object recordsAffected;
            Connection.Execute(query.ToString(), out recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating ElevationCommand record. recordsAffected = {recordsAffected}");
            }
        }

		/// <summary>
		/// Deletes the given elevation command from the database.
		/// </summary>
		/// <param name="elevationCommand">The instance for which the database record will be removed.</param>
		public void Delete(ElevationCommand elevationCommand)
        {
            // Zero or negative means the command was never saved, so there is no row to remove.
            if (elevationCommand.Id <= 0)
            {
                throw new ArgumentException("Id of the command is not valid.");
            }

	        // Selected panels and the command row are removed in one transaction, so a failure
	        // leaves neither half deleted.
	        Connection.BeginTrans();
	        try
	        {
		        // Selected panel rows are deleted first; they point at the command only through
		        // elevation, name and index.
		        _selectedPanelService.Delete(elevationCommand);

		        var query = $"DELETE FROM [{ElevationCommandTableName}] WHERE [{IdFieldName}] = {elevationCommand.Id}";
		        _logger.Debug(query);
		        object recordsAffected;
		        Connection.Execute(query, out recordsAffected);
		        // Zero rows means the Id was not found, and the throw rolls back the selected
		        // panel delete as well.
		        if ((int)recordsAffected != 1)
		        {
			        throw new Exception($"Attempted to remove the command with ID '{elevationCommand.Id}' but no record was found in the database.");
		        }

		        Connection.CommitTrans();
	        }
	        catch
	        {
		        // A rollback failure is swallowed, so the rethrow below always reports the
		        // original error.
		        try
		        {
			        Connection.RollbackTrans();
		        }
		        catch { }
				// We don't need a super complex exception here, lets just re-throw the existing error to keep it simple.
		        throw;
	        }
        }
    }
}
