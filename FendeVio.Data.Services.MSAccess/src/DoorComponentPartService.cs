/*
 * Exposes to COM, under its own Guid and default interface, a ComponentPartService built from the
 * provider and the strings "DoorParts" and "DoorID". It adds no behaviour of its own.
 */
namespace FendeVio.Data.Services.MSAccess
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("1d278e86-52b3-4cdc-ae48-14a68d82b824")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDoorComponentPartService))]
    public class DoorComponentPartService : ComponentPartService, IDoorComponentPartService
    {
        public DoorComponentPartService(IVendorConnectionProvider provider) : base(provider, "DoorParts", "DoorID")
        {
        }
    }
}
