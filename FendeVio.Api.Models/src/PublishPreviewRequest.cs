/*
 * Preview form of the publish request: only CatalogId is required, and Summary may be null or any
 * length.
 */
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Api.Models;

public class PublishPreviewRequest()
{
    [Required]
    public string CatalogId { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public bool IsMajorUpdate { get; set; }
    public bool? IsSilentUpdate { get; set; }
}
