namespace FendeVio.Data.Contracts;

/// <summary>
/// Nothing in the program calls this service yet; ApiClient exposes it.
/// </summary>
public interface IAdminGlassProductsService
{
}
