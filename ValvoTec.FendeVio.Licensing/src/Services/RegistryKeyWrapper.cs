/*
 * Adapts a Microsoft.Win32 RegistryKey to IRegistryKey by forwarding each call to the wrapped key,
 * and wraps any subkey it creates the same way.
 */
using Microsoft.Win32;

namespace ValvoTec.FendeVio.Licensing.Services
{
    class RegistryKeyWrapper : IRegistryKey
    {
        readonly RegistryKey _registryKey;

        public RegistryKeyWrapper(RegistryKey registryKey)
        {
            _registryKey = registryKey;
        }

        public IRegistryKey CreateSubKey(string subKey)
        {
            var registryKey = _registryKey.CreateSubKey(subKey);
            // A null from the underlying CreateSubKey is returned as null rather than wrapped, so
            // callers must check it before chaining further calls.
            return registryKey == null ? null : new RegistryKeyWrapper(registryKey);
        }

        public object GetValue(string name)
        {
            return _registryKey.GetValue(name);
        }

        public void SetValue(string name, object value)
        {
            _registryKey.SetValue(name, value);
        }
    }
}
