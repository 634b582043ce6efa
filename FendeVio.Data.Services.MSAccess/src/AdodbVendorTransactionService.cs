/*
 * Passes transaction control straight through to the ADODB connection that the provider supplies.
 * Statements run on that same Connection object between BeginTransaction and CommitTransaction or
 * RollbackTransaction take part in the transaction. No nesting or state checks are added; the
 * connection's own rules apply.
 */
using System.Runtime.InteropServices;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Provides basic transactional support and is implemented specifically for Access. 
    /// </summary>
    [ComVisible(false)]
    public class AdodbVendorTransactionService: IVendorTransactionService
    {
        /// <summary>
        /// Taken once in the constructor, so later changes to the provider's connection are not
        /// seen.
        /// </summary>
        private readonly Connection _connection;

        public AdodbVendorTransactionService(IVendorConnectionProvider vendorConnectionProvider)
        {
            _connection = vendorConnectionProvider.Connection;
        }

        public void CommitTransaction()
        {
            _connection.CommitTrans();
        }

        public void RollbackTransaction()
        {
            _connection.RollbackTrans();
        }

        public void BeginTransaction()
        {
            _connection.BeginTrans();
        }
    }
}
