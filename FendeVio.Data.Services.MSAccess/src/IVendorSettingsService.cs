/*
 * Exposes to COM a read and a save of the VendorSettings object, with no id or connection
 * parameter.
 */
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("C13C841B-9B4C-413A-9CE3-61B918633582")]
    public interface IVendorSettingsService
    {
        VendorSettings Find();

        void Save(VendorSettings vendorSettings);
    }
}
