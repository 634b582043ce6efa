/*
 * Exposes a get-only ADO Connection named for master data.
 */
using FendeVio.Utilities;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    public interface IMasterConnectionProvider
    {
        Connection Connection { get; }
    }
}
