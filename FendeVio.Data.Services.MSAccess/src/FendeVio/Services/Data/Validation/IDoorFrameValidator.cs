/*
 * Exposes to COM a check of a DoorFrame whose outcome comes back as a string rather than an
 * exception.
 */
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Data.Validation
{
    [ComVisible(true)]
    [Guid("6AA1528C-7EA8-4F42-A0FD-E32E3374528C")]
    public interface IDoorFrameValidator
    {
        string Validate(DoorFrame system);
    }
}
