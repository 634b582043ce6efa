/*
 * Abstraction over a registry key that can create subkeys and read or write named values.
 */
namespace ValvoTec.FendeVio.Licensing.Services
{
    public interface IRegistryKey
    {
        IRegistryKey CreateSubKey(string subKey);
        void SetValue(string name, object value);
        object GetValue(string name);
    }
}
