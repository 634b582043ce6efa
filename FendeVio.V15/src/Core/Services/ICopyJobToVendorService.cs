/*
 * COM-visible contract with one method that takes copy parameters and returns an int.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Core.Services
{
    [Guid("1A790896-19B9-474B-9A69-B5E045098A9F")]
    [ComVisible(true)]
    public interface ICopyJobToVendorService
    {
        int Copy(CopyToVendorParameters parameters);
    }
}
