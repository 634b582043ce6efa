/*
 * Binds the shared component-part service to the FrameParts table and FrameID column, and exposes
 * it to COM through IFramingComponentPartService.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using FendeVio.Data.Services;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFramingComponentPartService))]
    [ComVisible(true)]
    [Guid("80A2FE3F-8363-4123-A276-EE23BB5A6C11")]
    public class FramingComponentPartService : ComponentPartService, IFramingComponentPartService
    {
        public FramingComponentPartService(IVendorConnectionProvider provider)
            : base(provider, "FrameParts", "FrameID")
        {
        }

        public void DeleteOne(ComponentPart cp)
        {
            // Unpacks the part into SystemId, ComponentId and Index for the base overload. A null
            // cp throws NullReferenceException.
            DeleteOne(cp.SystemId, cp.ComponentId, cp.Index);
        }
    }
}
