/*
 * Names a catalog plus the source and destination team ids; all three must be set at
 * initialization.
 */
namespace FendeVio.Api.Models;

public class CopyCatalogRequest
{
    public required string CatalogId { get; set; }
    public required string FromTeamId { get; set; }
    public required string ToTeamId { get; set; }
}
