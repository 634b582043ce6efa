/*
 * Source and target catalogs and teams must all be set; framing systems are left out unless
 * IncludeFramingSystems is true.
 */
namespace FendeVio.Api.Models;

public class MergeCatalogRequest
{
    public required string FromCatalog { get; set; }
    public required string ToCatalog { get; set; }
    public required string FromTeamId { get; set; }
    public required string ToTeamId { get; set; }
    public bool IncludeFramingSystems { get; set; } = false;
}
