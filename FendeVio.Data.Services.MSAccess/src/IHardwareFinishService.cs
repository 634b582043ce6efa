/*
 * Exposes to COM the maintenance of hardware Finish entries keyed by name, where a rename passes
 * old and new names as plain strings.
 */
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("9A7AFDF7-5D9C-481C-BE00-FDB4A7EE535D")]
    public interface IHardwareFinishService
    {
        Finishes Find();
        void Insert(Finish finish);
        void UpdateName(string oldName, string newName);
        void Delete(string name);
    }
}
