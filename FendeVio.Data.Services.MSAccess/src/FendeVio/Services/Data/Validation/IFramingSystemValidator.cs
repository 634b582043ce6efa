/*
 * Exposes to COM a check of a FramingSystem that reports its outcome as a string.
 */
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Data.Validation
{
    [ComVisible(true)]
    [Guid("B358E0BA-92EC-4A7D-B96C-2F544782F28E")]
    public interface IFramingSystemValidator
    {
        string Validate(FramingSystem system);
    }
}
