/*
 * Begin, commit and rollback operations for master data, kept off COM by ComVisible(false).
 */
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(false)]
    public interface IMasterTransactionService
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
