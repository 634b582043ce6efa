/*
 * Holds a master-database ADODB connection for the services that take an
 * IMasterConnectionProvider.
 */
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    public class MasterConnectionProvider : IMasterConnectionProvider
    {
        public MasterConnectionProvider(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }
    }
}
