/*
 * Implements IRegistryService on the real Windows registry, wrapping the HKEY_CURRENT_USER root
 * once at construction.
 */
using Microsoft.Win32;

namespace ValvoTec.FendeVio.Licensing.Services
{
    public class RegistryService : IRegistryService
    {
        public RegistryService()
        {
            CurrentUser = new RegistryKeyWrapper(Registry.CurrentUser);
        }

        public IRegistryKey CurrentUser { get; }
    }
}
