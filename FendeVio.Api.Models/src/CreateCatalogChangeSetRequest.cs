/*
 * Names a new change set and its catalog; both strings default to empty, not null.
 */
namespace FendeVio.Api.Models;

public class CreateCatalogChangeSetRequest
{
    public string CatalogId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
