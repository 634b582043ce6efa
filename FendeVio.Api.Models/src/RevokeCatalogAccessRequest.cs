/*
 * Catalog id and user email for an access revocation, read-only after construction.
 */
namespace FendeVio.Api.Models;

public class RevokeCatalogAccessRequest(string catalogId, string userEmail)
{
    public string CatalogId { get; } = catalogId;
    public string UserEmail { get; } = userEmail;
}
