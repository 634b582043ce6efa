/*
 * Keeps stock length records for a job in the elevOptimizerStocks table. Insert writes a row and
 * then sets the item's Id from GetLastIdentity. FindByJobId returns only rows whose bSave is True,
 * each mapped with IsFromInventory set. DeleteByJobId removes the job's other rows, and DeleteAll
 * empties the table. The parameterless constructor leaves Connection unset, so it must be assigned
 * before use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using ADODB;
using log4net;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("726e9a4a-106e-4969-aa42-89d3077dbda2")]
    [ComDefaultInterface(typeof(IStockListItemService))]
    public class StockListItemService: AdoEntityServiceBase<StockListItem>, IStockListItemService
    {
        private const string TableName = "elevOptimizerStocks";
        private const string IdFieldName = "ID";
        private const string JobIdFieldName = "JobID";
        private const string PartIdFieldName = "PartID";
        private const string StockLengthFieldName = "pStockLength";
        private const string IsInInventoryFieldName = "bSave";

        /// <summary>
        /// With this constructor Connection stays unset. Insert and Update then throw
        /// InvalidOperationException, and the other methods do not check.
        /// </summary>
        public StockListItemService(): base(LogManager.GetLogger("StockListItemService"))
        {}
        
        public StockListItemService(IVendorConnectionProvider connectionProvider): this()
        {
            Connection = connectionProvider.Connection;
        }

        public void Insert(StockListItem item)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));

            // The length uses the invariant culture so its decimal point is a period. The bool is
            // written as True or False, which Access reads as Yes/No values.
            var sql = "INSERT INTO elevOptimizerStocks  (JobID, PartID, pStockLength, bSave) VALUES (" 
                + $"{item.JobId}, "
                + $"{item.PartId}, "
                + $"{item.Length.ToString(CultureInfo.InvariantCulture)}, "
                + $"{item.IsFromInventory})";

            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            // No row-count check is made. The Id is read right after the insert on the same
            // connection.
            item.Id = GetLastIdentity();
        }

        public StockListItems FindByJobId(int jobId)
        {
            // Only rows with bSave True are returned, so non-saved rows for the job are skipped.
            return new StockListItems(FindManyWithQuery($"SELECT * FROM [{TableName}] WHERE [{JobIdFieldName}] = {jobId} AND [{IsInInventoryFieldName}] = True"));
        }

        public Recordset FindAllAsRecordset()
        {
            // The client-side, static, batch-optimistic Recordset is returned open. Closing it is
            // left to the caller.
            var records = new Recordset();
            records.CursorLocation = CursorLocationEnum.adUseClient;
            records.Open("SELECT * FROM [elevOptimizerStocks]", Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockBatchOptimistic);
            return records;
        }

        protected override StockListItem CreateEntityFromFields(Fields fields)
        {
            // The stored double is narrowed to float, and Null becomes 0. The other three
            // constructor arguments are always 0. IsFromInventory is set to true without reading
            // bSave.
            var item = new StockListItem((float) (fields[StockLengthFieldName].Value as double?).GetValueOrDefault(), 0d, 0d, 0d)
            {
                Id = (int) fields[IdFieldName].Value,
                PartId = (int) fields[PartIdFieldName].Value,
                JobId = (int) fields[JobIdFieldName].Value,
                IsFromInventory = true
            };

            return item;
        }

        public void Update(StockListItem item)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));

            // Length, PartId and JobId are rewritten by Id, and bSave is left as it is. Exactly
            // one row must change.
            var sql = $"UPDATE [elevOptimizerStocks] SET [pStockLength] = " + item.Length.ToString(CultureInfo.InvariantCulture) + ", "
                + $"[{PartIdFieldName}] = {item.PartId}, "
                + $"[{JobIdFieldName}] = {item.JobId} "
                + $"WHERE [{IdFieldName}] = {item.Id}";

            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            if ((int)recordsAffected != 1)
                throw new Exception(string.Format("Issue updating inventory record. recordsAffected = {0}", recordsAffected));
        }

        public void DeleteOne(int id)
        {
            // Only an id of 0 is rejected. Negative ids still reach the query and then fail the
            // row-count check.
            if (id == 0)
                throw new ArgumentException("Cannot call DeleteOne with an ID of 0", "id");
            var sql = $"DELETE FROM [{TableName}] WHERE [{IdFieldName}] = {id}";
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            if ((int)recordsAffected != 1)
                throw new Exception(string.Format("Issue deleting stock inventory record. recordsAffected = {0}", recordsAffected));
        }

        public void DeleteByJobId(int jobId)
        {
            // This removes the job rows that FindByJobId does not return, and rows with bSave True
            // are kept. No row count is required.
            var sql = "DELETE FROM [elevOptimizerStocks] WHERE [bSave] <> True AND [JobID] = " + jobId;
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
        }

        public int DeleteAll()
        {
            // The result is the number of rows deleted. An empty table returns 0.
            var sql = "DELETE * FROM [elevOptimizerStocks]";
            _logger.Debug(sql);
            object recordsAffected;
            Connection.Execute(sql, out recordsAffected);
            return (int) recordsAffected;
        }
    }
}
