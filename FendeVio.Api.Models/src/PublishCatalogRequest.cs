/*
 * Publish request naming a catalog and a summary, with an optional selection, change set and
 * silent flag.
 */
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Api.Models;

public class PublishCatalogRequest()
{
    [Required]
    public string CatalogId { get; set; } = string.Empty;
    /// <summary>
    /// Required blocks null and whitespace, then MinLength needs at least 12 characters, so an
    /// 11-character summary fails.
    /// </summary>
    [Required]
    [MinLength(12, ErrorMessage = "Summary must be at least 12 characters long.")]
    public string Summary { get; set; } = string.Empty;
    public bool IsMajorUpdate { get; set; }
    public bool? IsSilentUpdate { get; set; }
    public PublishSelected? Selection { get; set; }
    public string? ChangeSetId { get; set; }
}
