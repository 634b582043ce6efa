/*
 * Exposes a get-only ADO Connection named for hardware data.
 */
using FendeVio.Utilities;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    public interface IHardwareConnectionProvider
    {
        Connection Connection { get; }
    }
}
