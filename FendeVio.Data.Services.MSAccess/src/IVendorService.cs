/*
 * Exposes to COM vendor record access over a settable ADO connection: insert, update, first
 * record, name and a System.Version.
 */
using FendeVio.Entities;
using ADODB;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("f0ec7a7e-92d1-47a5-8e1e-4efbafc84850")]
    public interface IVendorService
    {
        void Insert(Vendor vendor);

        void Update(Vendor vendor);

        Vendor FindFirst();

        string GetName();

        Connection Connection { get; set; }

        System.Version GetVersion();
    }
}
