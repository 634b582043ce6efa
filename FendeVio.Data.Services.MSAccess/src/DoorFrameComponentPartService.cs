/*
 * Exposes to COM, under its own Guid and default interface, a ComponentPartService built from the
 * provider and the strings "DoorFrameParts" and "DoorFrameID". It adds no behaviour of its own.
 */
namespace FendeVio.Data.Services.MSAccess
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("587bafb9-8ce0-4340-ad5f-70be2a8dc326")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDoorFrameComponentPartService))]
    public class DoorFrameComponentPartService : ComponentPartService, IDoorFrameComponentPartService
    {
        public DoorFrameComponentPartService(IVendorConnectionProvider provider) : base(provider, "DoorFrameParts", "DoorFrameID")
        {
        }
    }
}
