/*
 * Exposes a get-only ADO Connection named for vendor data.
 */
using FendeVio.Entities;
using FendeVio.Utilities;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    public interface IVendorConnectionProvider
    {
        Connection Connection { get; }
    }
}
