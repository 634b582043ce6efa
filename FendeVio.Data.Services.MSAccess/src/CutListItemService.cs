/*
 * Stores and retrieves cut-list rows in the elevOptimizerCuts table over an ADO connection
 * supplied by the provider. Each row carries a bSave flag. Insert and Update force it to true, and
 * FindOne, FindByJobId and the WHERE clause of Update only see rows where it is True, while
 * FindByElevationId and DeleteOne ignore it. Insert writes the item and then stores the value of
 * GetLastIdentity in its Id, which Update and DeleteOne later match against ElevOptID.
 * CreateEntityFromFields turns one record into a CutListItem, and FindByJobId calls it directly
 * while walking its own read-only recordset.
 */
using System;
using System.Globalization;
using FendeVio.Data;
using FendeVio.Entities;
using ADODB;
using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;
using System.Diagnostics.CodeAnalysis;
using log4net;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// The fixed Guid keeps the COM class id stable. ClassInterfaceType.None means no class
    /// interface is generated, and ComDefaultInterface makes ICutListItemService the interface COM
    /// clients receive by default.
    /// </summary>
    [ComVisible(true)]
    [Guid("c2a6a7ea-a7a8-4e62-9f9a-a28720ebf5f9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ICutListItemService))]
    public class CutListItemService : AdoEntityServiceBase<CutListItem>, ICutListItemService
    {
        #region Constants
        /// <summary>
        /// CreateEntityFromFields reads fields by these exact strings, and Update uses some of them
        /// in its SET list. Insert and parts of Update spell column names out as literals, so
        /// renaming a column means changing both the constant and the literal text.
        /// </summary>
        private const string CutListItemTableName = "elevOptimizerCuts";
        private const string RecNumFieldName = "iRecNum";
        private const string SaveFieldName = "bSave";
        private const string QuantityFieldName = "iQuantity";
        private const string PartnumberFieldName = "sPartnumber";
        private const string CutLengthNumberFieldName = "pCutLength";
        private const string CutLengthStringFieldName = "sCutLength";
        private const string FracCutLengthFieldName = "sFracCutLength";
        private const string ElevationNameFieldName = "sElevname";
        private const string ElevationCodeFieldName = "ElevationCode";
        private const string ElevationSortIndexFieldName = "ElevationSortIndex";
        private const string StatusFieldName = "sStatus";
        private const string StockNumFieldName = "iStockNum";
        private const string StockLengthFieldName = "pStockLength";
        private const string PartTypeFieldName = "sPartType";
        private const string StocksReqdFieldName = "iStocksReqd";
        private const string LabelFieldName = "sLabel";
        private const string CalWeightFieldName = "pCalWeight";
        private const string CalCostFieldName = "pCalCost";
        private const string FinishFieldName = "sFinish";
        private const string JobnameFieldName = "sJobname";
        private const string PanelNumFieldName = "iPanelNum";
        private const string WeightFieldName = "pWeight";
        private const string CostFieldName = "pCost";
        private const string MultiplierFieldName = "pMultiplier";
        private const string DescriptionFieldName = "sDescription";
        private const string JobIdFieldName = "JobID";
        private const string ElevationIdFieldName = "ElevID";
        private const string PartIdFieldName = "PartID";
        private const string FinishColFieldName = "iFinishCol";
        private const string EditDateFieldName = "dEditDate";
        private const string EditTimeFieldName = "dEditTime";
        private const string AddedByFieldName = "sAddedBy";
        private const string IdFieldName = "ElevOptID";
        #endregion

        public CutListItemService(IVendorConnectionProvider provider)
            : base(LogManager.GetLogger("CutListItemService"))
        {
            // The connection is captured once. Each method that checks it looks at its State at
            // call time, so the connection only has to be open when a query runs.
            Connection = provider.Connection;
        }

        public void Insert(CutListItem cutListItem)
        {
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // Save is set on the caller's object before the query is built. This writes bSave =
            // True and keeps the in-memory item matching what is stored. A row inserted with False
            // would be invisible to FindOne, FindByJobId and Update.
            cutListItem.Save = true;
            // The VALUES list follows the column list position by position. pCalWeight, pCalCost,
            // dEditTime and ElevOptID are not written, so they take whatever the table supplies.
            // Doubles are formatted with the invariant culture so the decimal mark is always a
            // dot. For example, a CutLengthNumber of 12.5 on a machine that uses comma decimals
            // would print as "12,5", which SQL would read as two values and the column count would
            // no longer match.
            string query = "INSERT INTO elevOptimizerCuts " +
                           " (iRecNum, bSave, iQuantity, sPartnumber, pCutLength, sCutLength, " +
                           " sFracCutLength, sElevname, ElevationCode, ElevationSortIndex, sStatus, iStockNum, " +
                           " pStockLength, sPartType, iStocksReqd, sLabel, sFinish, " +
                           " sJobname, iPanelNum, pWeight, pCost, pMultiplier, sDescription, " +
                           " JobID, ElevID, PartID, iFinishCol, dEditDate, sAddedBy) VALUES (" +
                           $"{cutListItem.RecordNumber}, " +
                           $"{cutListItem.Save}, " +
                           $"{cutListItem.Quantity}, " +
                           EscapedStringWithQuotes(cutListItem.PartNumber) + ", " +
                           $"{cutListItem.CutLengthNumber.ToString(CultureInfo.InvariantCulture)}, " +
                           EscapedStringWithQuotes(cutListItem.CutLengthString) + ", " +
                           EscapedStringWithQuotes(cutListItem.FracCutLength) + ", " +
                           EscapedStringWithQuotes(cutListItem.ElevationName) + ", " +
                           EscapedStringWithQuotes(cutListItem.ElevationCode) + ", " +
                           $"{cutListItem.ElevationSortIndex}, " +
                           EscapedStringWithQuotes(cutListItem.Status) + ", " +
                           $"{cutListItem.StockNumber}, " +
                           $"{cutListItem.StockLength.ToString(CultureInfo.InvariantCulture)}, " +
                           EscapedStringWithQuotes(cutListItem.PartType) + ", " +
                           $"{cutListItem.StocksRequired}, " +
                           EscapedStringWithQuotes(cutListItem.Label) + ", " +

                           EscapedStringWithQuotes(cutListItem.Finish) + ", " +
                           EscapedStringWithQuotes(cutListItem.JobName) + ", " +
                           $"{cutListItem.PanelNumber}, " +
                           $"{cutListItem.Weight.ToString(CultureInfo.InvariantCulture)}, " +
                           $"{cutListItem.Cost.ToString(CultureInfo.InvariantCulture)}, " +
                           $"{cutListItem.Multiplier.ToString(CultureInfo.InvariantCulture)}, " +

                           EscapedStringWithQuotes(cutListItem.Description) + ", " +
                           $"{cutListItem.JobId}, " +
                           $"{cutListItem.ElevationId}, " +
                           $"{cutListItem.PartId}, " +
                           $"{cutListItem.FinishIndex}, " +
                           DateToDbString(cutListItem.EditDate) + ", " +
                           EscapedStringWithQuotes(cutListItem.AddedBy) + ")";

            _logger.Debug(query);
            object recordsAffected;
            // An options value of -1 leaves ADO to determine the command type. The affected-row
            // count is not checked for inserts.
            Connection.Execute(query, out recordsAffected, -1);
            // Id is assigned only after the insert has run. Update and DeleteOne later match Id
            // against ElevOptID, and DeleteOne rejects an item that still holds Id 0.
            cutListItem.Id = GetLastIdentity();
        }

        public CutListItem FindOne(int elevOptId)
        {
            // Only saved rows are returned. A row with bSave False is treated as absent even if
            // its ElevOptID matches.
            string query = $"SELECT * FROM [{CutListItemTableName}] WHERE [{IdFieldName}] = {elevOptId} " +
                           $"And [{SaveFieldName}] = True";

            return FindOneWithQuery(query);
        }

        public CutListItems FindByJobId(int jobId)
        {
            // This method opens its own recordset, so it needs an open connection and refuses a
            // missing or closed one up front.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindByJobId"));
            }

            // When the job has no saved rows, the caller gets this empty collection rather than
            // null.
            CutListItems cutListItems = new CutListItems();
            Recordset rs = new Recordset();
            // A client-side cursor opened static and read-only fetches the rows to the client,
            // where they are only read forward. No rows are locked or edited.
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            string query = $"SELECT * FROM [{CutListItemTableName}] WHERE [{JobIdFieldName}] = {jobId} " +
                           $"And [{SaveFieldName}] = True";

            _logger.Debug(query);
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);
            // EOF is true at once for an empty result, so the loop body never runs. MoveNext has
            // to stay at the end of the loop body, or the same record would be added over and
            // over.
            while (!rs.EOF)
            {
                cutListItems.Add(CreateEntityFromFields(rs.Fields));
                rs.MoveNext();
            }
            // Only the recordset is closed. The shared connection stays open for later calls.
            rs.Close();
            return cutListItems;
        }

        public CutListItems FindByElevationId(int elevationId)
        {
            // Unlike FindByJobId, no bSave filter is applied here, so rows whose flag is False are
            // included. The collection is built from whatever FindManyWithQuery returns.
            return new CutListItems(FindManyWithQuery($"SELECT * FROM [{CutListItemTableName}] " +
                                                      $"WHERE [{ElevationIdFieldName}] = {elevationId}"));
        }

        protected override CutListItem CreateEntityFromFields(ADODB.Fields f)
        {
            // This mapping checks no connection state and reads only from the Fields it is given.
            CutListItem cutListItem = new CutListItem();

            // RecordNumber, and Id at the end, are cast straight to int, so a Null in iRecNum or
            // ElevOptID throws InvalidCastException. Every other column falls back to a default.
            cutListItem.RecordNumber = (int)f[RecNumFieldName].Value;
            // bSave falls back to true when the value is not a boxed bool, for example when it is
            // Null.
            cutListItem.Save = f[SaveFieldName].Value as bool? ?? true;
            // "as int?" only unboxes a value boxed exactly as Int32. Null, or a number boxed as
            // any other type, gives null, and the ?? turns it into 0. The double and short fields
            // below follow the same rule, so FinishIndex needs iFinishCol to arrive as an Int16.
            cutListItem.Quantity = f[QuantityFieldName].Value as int? ?? default(int);
            cutListItem.PartNumber = f[PartnumberFieldName].Value as string;
            cutListItem.CutLengthNumber = f[CutLengthNumberFieldName].Value as double? ?? default(double);
            cutListItem.CutLengthString = f[CutLengthStringFieldName].Value as string;
            cutListItem.FracCutLength = f[FracCutLengthFieldName].Value as string;
            cutListItem.ElevationName = f[ElevationNameFieldName].Value as string;
            cutListItem.ElevationCode = f[ElevationCodeFieldName].Value as string;
            cutListItem.ElevationSortIndex = f[ElevationSortIndexFieldName].Value as int? ?? default(int);
            cutListItem.Status = f[StatusFieldName].Value as string;
            cutListItem.StockNumber = f[StockNumFieldName].Value as int? ?? default(int);
            cutListItem.StockLength = f[StockLengthFieldName].Value as double? ?? default(double);
            cutListItem.PartType = f[PartTypeFieldName].Value as string;
            cutListItem.StocksRequired = f[StocksReqdFieldName].Value as int? ?? default(int);
            cutListItem.Label = f[LabelFieldName].Value as string;
            cutListItem.Finish = f[FinishFieldName].Value as string;
            cutListItem.JobName = f[JobnameFieldName].Value as string;
            cutListItem.PanelNumber = f[PanelNumFieldName].Value as int? ?? default(int);
            cutListItem.Weight = f[WeightFieldName].Value as double? ?? default(double);
            cutListItem.Cost = f[CostFieldName].Value as double? ?? default(double);
            cutListItem.Multiplier = f[MultiplierFieldName].Value as double? ?? default(double);
            cutListItem.Description = f[DescriptionFieldName].Value as string;
            cutListItem.JobId = f[JobIdFieldName].Value as int? ?? default(int);
            cutListItem.ElevationId = f[ElevationIdFieldName].Value as int? ?? default(int);
            cutListItem.PartId = f[PartIdFieldName].Value as int? ?? default(int);
            cutListItem.FinishIndex = f[FinishColFieldName].Value as short? ?? default(short);
            // EditDate stays null when dEditDate is empty.
            cutListItem.EditDate = f[EditDateFieldName].Value as DateTime?;
            cutListItem.AddedBy = f[AddedByFieldName].Value as string;
            cutListItem.Id = (int)f[IdFieldName].Value;

            return cutListItem;
        }

        public void Update(CutListItem cutListItem)
        {
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // One timestamp is taken before the query. It is written to dEditDate and copied into
            // EditDate only after the row count check passes, so the stored and in-memory values
            // agree, and EditDate keeps its old value if the update throws.
            DateTime dt = DateTime.Now;
            // Must be present and equal true
            cutListItem.Save = true;

            // Every listed column is rewritten from the item, with dEditDate taken from dt rather
            // than from EditDate. The WHERE clause also requires bSave = True on the stored row. A
            // row whose flag is False therefore matches nothing and the check below throws, even
            // though this statement would set the flag back to True.
            string query = $"UPDATE {CutListItemTableName} SET " +
                           $"{RecNumFieldName} = " + $"{cutListItem.RecordNumber}, " +
                           $"{SaveFieldName} = {cutListItem.Save}, " +
                           $"{QuantityFieldName} = {cutListItem.Quantity}, " +
                           "sPartnumber = " + EscapedStringWithQuotes(cutListItem.PartNumber) + ", " +
                           "pCutLength = " + cutListItem.CutLengthNumber.ToString(CultureInfo.InvariantCulture) + ", " +
                           "sCutLength = " + EscapedStringWithQuotes(cutListItem.CutLengthString) + ", " +
                           "sFracCutLength = " + EscapedStringWithQuotes(cutListItem.FracCutLength) + ", " +
                           "sElevname = " + EscapedStringWithQuotes(cutListItem.ElevationName) + ", " +
                           "ElevationCode = " + EscapedStringWithQuotes(cutListItem.ElevationCode) + ", " +
                           $"{ElevationSortIndexFieldName} = {cutListItem.ElevationSortIndex}, " +
                           "sStatus = " + EscapedStringWithQuotes(cutListItem.Status) + ", " +
                           $"{StockNumFieldName} = {cutListItem.StockNumber}, " +
                           $"{StockLengthFieldName} = {cutListItem.StockLength.ToString(CultureInfo.InvariantCulture)}, " +
                           "sPartType = " + EscapedStringWithQuotes(cutListItem.PartType) + ", " +
                           $"{StocksReqdFieldName} = {cutListItem.StocksRequired}, " +
                           "sLabel = " + EscapedStringWithQuotes(cutListItem.Label) + ", " +
                           "sFinish = " + EscapedStringWithQuotes(cutListItem.Finish) + ", " +
                           "sJobname = " + EscapedStringWithQuotes(cutListItem.JobName) + ", " +
                           $"{PanelNumFieldName} = {cutListItem.PanelNumber}, " +
                           "pWeight = " + cutListItem.Weight.ToString(CultureInfo.InvariantCulture) + ", " +
                           "pCost = " + cutListItem.Cost.ToString(CultureInfo.InvariantCulture) + ", " +
                           "pMultiplier = " + cutListItem.Multiplier.ToString(CultureInfo.InvariantCulture) + ", " +
                           "sDescription = " + EscapedStringWithQuotes(cutListItem.Description) + ", " +
                           $"{JobIdFieldName} = {cutListItem.JobId}, " +
                           $"{ElevationIdFieldName} = {cutListItem.ElevationId}, " +
                           $"{PartIdFieldName} = {cutListItem.PartId}, " +
                           $"{FinishColFieldName} = {cutListItem.FinishIndex}, " +
                           "dEditDate = " + DateToDbString(dt) + ", " +
                           "sAddedBy = " + EscapedStringWithQuotes(cutListItem.AddedBy) +
                           $" WHERE {IdFieldName} = {cutListItem.Id} And [{SaveFieldName}] = True";

            _logger.Debug(query);
            object recordsAffected;
            Connection.Execute(query, out recordsAffected, -1);
            // Exactly one row must change. A count of 0 means no saved row has this Id, for
            // example Id 0 on an item that was never inserted. The statement has already run when
            // this throws.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating CutListItem record. recordsAffected = {0}",
                                                  recordsAffected));
            }

            // EditDate is updated only after the row count check has passed.
            cutListItem.EditDate = dt;
        }

        public void DeleteOne(int elevOptId)
        {
            // An Id of 0 is refused before any SQL is built. A negative Id passes this check and
            // fails on the row count below if no row matches.
            if (elevOptId == 0)
            {
                throw new ArgumentException("Cannot call CutListItemService.Delete with an ID of 0",
                                            nameof(elevOptId));
            }

            // The row is deleted by ElevOptID alone, without the bSave filter, so unsaved rows can
            // be removed too. No connection state check runs first, unlike the other writing
            // methods.
            string query = $"DELETE FROM [{CutListItemTableName}] WHERE [{IdFieldName}] = {elevOptId}";

            _logger.Debug(query);
            object recordsAffected;
            Connection.Execute(query, out recordsAffected, -1);
            // The call throws unless exactly one row was removed. For example, deleting an id that
            // was already deleted gives 0 and throws after the statement has run.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue deleting CutListItem record. recordsAffected = {0}",
                                                  recordsAffected));
            }
        }
    }
}
