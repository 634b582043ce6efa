/*
 * Adds typed reads to the ADODB base: derived classes supply CreateEntityFromFields, and both
 * query methods open a client-side static recordset on Connection, map rows through that method
 * and then close the recordset. FindOneWithQuery maps at most the first row, while
 * FindManyWithQuery maps every row.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ADODB;
using log4net;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(false)]
    public abstract class AdoEntityServiceBase<T> : AdoDbServiceBase
    {
        /// <summary>
        /// Called once per row while the recordset is positioned on that row, and must return the
        /// mapped entity.
        /// </summary>
        protected abstract T CreateEntityFromFields(Fields fields);

        /// <summary>
        /// Resolves the logger by name through log4net.
        /// </summary>
        public AdoEntityServiceBase(string loggerName) : base(LogManager.GetLogger(loggerName))
        {}

        public AdoEntityServiceBase(ILog logger) : base(logger)
        {}

        /// <summary>
        /// Throws InvalidOperationException when Connection is null or closed. When the query
        /// returns no rows it returns default(T), which is null for reference types, and rows after
        /// the first are ignored.
        /// </summary>
        protected virtual T FindOneWithQuery(string query)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindOneWithQuery"));
            }

            T value = default(T);
            
            var recordSet = new RecordsetClass();
            recordSet.CursorLocation = CursorLocationEnum.adUseClient;

            _logger.Debug(query);
            recordSet.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

            if (!recordSet.EOF)
            {
                value = CreateEntityFromFields(recordSet.Fields);
            }

            recordSet.Close();
            return value;
        }

        /// <summary>
        /// Same connection check as FindOneWithQuery. It advances with MoveNext until EOF, so an
        /// empty result gives an empty list, never null.
        /// </summary>
        public virtual IEnumerable<T> FindManyWithQuery(string query)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "FindManyWithQuery"));
            }

            var result = new List<T>();

            var recordSet = new RecordsetClass();
            recordSet.CursorLocation = CursorLocationEnum.adUseClient;

            _logger.Debug(query);
            recordSet.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

            while (!recordSet.EOF)
            {
                var resultItem = CreateEntityFromFields(recordSet.Fields);
                result.Add(resultItem);
                recordSet.MoveNext();
            }

            recordSet.Close();
            return result;
        }
    }
}
