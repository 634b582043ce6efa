/*
 * Begin, commit and rollback operations for vendor data, kept off COM.
 */
namespace FendeVio.Data.Services.MSAccess
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public interface IVendorTransactionService
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
