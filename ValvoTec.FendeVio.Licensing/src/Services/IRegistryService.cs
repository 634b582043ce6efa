/*
 * Exposes the current user's registry root through the IRegistryKey abstraction.
 */
namespace ValvoTec.FendeVio.Licensing.Services
{
    public interface IRegistryService
    {
        IRegistryKey CurrentUser { get; }
    }
}
