/*
 * Exposes to COM an operation copying parts from one connection, given as a plain string, to
 * another.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [ComVisible(true)]
    [Guid("E24E4937-9CD5-41D0-9FB9-16C9F150B6A4")]
    public interface IPartCopyService
    {
        void CopyAllPartsToVendor(string fromConnection, string toConnection);
    }
}
