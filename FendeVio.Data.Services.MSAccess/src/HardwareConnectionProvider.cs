/*
 * Passes the ADODB connection given to its constructor through unchanged as a read-only Connection
 * property.
 */
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    public class HardwareConnectionProvider : IHardwareConnectionProvider
    {
        public HardwareConnectionProvider(Connection connection)
        {
            Connection = connection;
        }
        public Connection Connection { get; }
    }
}
