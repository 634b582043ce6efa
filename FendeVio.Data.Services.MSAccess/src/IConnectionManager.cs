/*
 * Sets the vendor database connection from a file path or an existing ADODB connection, then
 * returns it. Hidden from COM.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(false)]
    public interface IConnectionManager
    {
        void SetVendorConnection(string dbFilePath);
        void SetVendorConnection(ADODB.Connection connection);

        ADODB.Connection GetVendorConnection();
    }
}
