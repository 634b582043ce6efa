/*
 * Batch upload body; Required only rejects a null Items list, so an empty list still passes
 * validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Api.Models;

public class BatchThumbnailUploadRequest
{
    [Required]
    public List<UploadStoredResourceRequest> Items { get; set; } = new();
}
