/*
 * Exposes to COM a read of a single MasterInfo through FindFirst.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("b52b8974-99a8-4c5c-af92-a922487be03b")]
    public interface IMasterInfoService
    {
        MasterInfo FindFirst();
    }
}
