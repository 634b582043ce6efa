/*
 * Returns the id of the catalog created by a copy; the id must be set at initialization.
 */
namespace FendeVio.Api.Models;

public class CopyCatalogResponse
{
    public required string NewCatalogId { get; set; }
}
