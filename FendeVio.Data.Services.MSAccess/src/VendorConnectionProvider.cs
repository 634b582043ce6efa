/*
 * Holds the ADO connection given at construction and exposes it read-only through
 * IVendorConnectionProvider.
 */
using ADODB;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.Data.Services.MSAccess
{
    public class VendorConnectionProvider : IVendorConnectionProvider
    {

        public VendorConnectionProvider(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }
    }
}
