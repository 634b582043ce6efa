/*
 * COM contract for application startup, a hook handler that returns a bool, and creation of a
 * default sample vendor.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("69444520-A428-4C10-B7FE-6D0590DAA674")]
    [ComVisible(true)]
    public interface IStartupService
    {
        bool HandleSquirrelHooks(string arguments, string product);
        void Startup();
        string CreateDefaultSampleVendorIfItDoesNotExist();
    }
}
